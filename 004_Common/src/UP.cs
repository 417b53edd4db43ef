using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Text;

namespace Common
{
  /// <summary>
  /// Static helpers of namespace Common. This part names no WPF type, neither in a field nor in a
  /// method body, so it loads and runs where WPF is missing; what needs WPF is in UP.Windows.cs and
  /// is reached from here only through methods whose signatures name no WPF type.
  /// </summary>
  public static partial class UP
  {
    /// <summary>
    /// A property getter passed as a value; AvailableValue and BoolValue ask it whether their value
    /// is available.
    /// </summary>
    public delegate bool PropertyGetBool();

    #region Start and application facts

    /// <summary>
    /// The ini file IniFile's static methods read and write; set by Init.
    /// </summary>
    internal static string DefaultIniFile = "";

    /// <summary>
    /// The address error reports name (ExceptionHandler); set by Init.
    /// </summary>
    internal static string ExceptionReceivingAddress = "";

    private static bool runOnce;

    /// <summary>
    /// Called once at start, on the main thread. aFlag2 and aFlag3 are taken for the caller's
    /// sake: no member of the program reads them. With aRunOnce, another running instance is
    /// looked for first (RunOnceCheck). Writes the start entry of the standard log file and makes
    /// sure the user settings file holds the section programSettings.
    /// </summary>
    public static void Init(bool aRunOnce, bool aFlag2, bool aFlag3, string aExceptionReceivingAddress, string aDefaultIniFile)
    {
      runOnce = aRunOnce;
      ExceptionReceivingAddress = aExceptionReceivingAddress ?? "";
      DefaultIniFile = aDefaultIniFile ?? "";
      if (aRunOnce)
      {
        RunOnceCheck();
      }
      CLogFile.Init();
      AddProgramSettingsSection();
    }

    /// <summary>
    /// The section of the user settings file in which WindowWk.WriteSetting and ReadSetting keep
    /// their values.
    /// </summary>
    private const string ProgramSettingsSectionName = "programSettings";

    /// <summary>
    /// Adds the section programSettings to the user settings file when it is missing, as WindowWk
    /// does for its own section.
    /// </summary>
    private static void AddProgramSettingsSection()
    {
      try
      {
        Configuration lConfig = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap
        { ExeConfigFilename = UserSettingsFileName }, ConfigurationUserLevel.None);
        if (lConfig.Sections[ProgramSettingsSectionName] == null)
        {
          AppSettingsSection lSection = new AppSettingsSection();
          lSection.SectionInformation.AllowExeDefinition = ConfigurationAllowExeDefinition.MachineToLocalUser;
          lSection.SectionInformation.RequirePermission = false;
          lConfig.Sections.Add(ProgramSettingsSectionName, lSection);
          lConfig.Save(ConfigurationSaveMode.Full);
        }
      }
      catch (Exception lException)
      {
        ExceptionHandler(lException);
      }
    }

    /// <summary>
    /// Set by Init; CLogFile then tags its lines with InstanceNumberString instead of ProcessId.
    /// </summary>
    public static bool RunOnce
    {
      get { return runOnce; }
    }

    /// <summary>
    /// The program's assembly; where there is none (e.g. in a designer host), this assembly.
    /// </summary>
    private static Assembly ApplicationAssembly
    {
      get { return Assembly.GetEntryAssembly() ?? typeof(UP).Assembly; }
    }

    private static T GetApplicationAttribute<T>() where T : Attribute
    {
      return (T)Attribute.GetCustomAttribute(ApplicationAssembly, typeof(T));
    }

    public static string ApplicationCompanyName
    {
      get
      {
        AssemblyCompanyAttribute lAttribute = GetApplicationAttribute<AssemblyCompanyAttribute>();
        return lAttribute == null ? "" : lAttribute.Company;
      }
    }

    public static string ApplicationExecutablePath
    {
      get
      {
        Assembly lEntry = Assembly.GetEntryAssembly();
        if (lEntry != null && !string.IsNullOrEmpty(lEntry.Location))
        {
          return lEntry.Location;
        }
        using (Process lProcess = Process.GetCurrentProcess())
        {
          return lProcess.MainModule.FileName;
        }
      }
    }

    public static string ApplicationProductName
    {
      get
      {
        AssemblyProductAttribute lAttribute = GetApplicationAttribute<AssemblyProductAttribute>();
        if (lAttribute != null && !string.IsNullOrWhiteSpace(lAttribute.Product))
        {
          return lAttribute.Product;
        }
        return ApplicationAssembly.GetName().Name;
      }
    }

    /// <summary>
    /// The folder of the program's exe, without a trailing separator.
    /// </summary>
    public static string ApplicationStartupPath
    {
      get
      {
        Assembly lEntry = Assembly.GetEntryAssembly();
        if (lEntry != null && !string.IsNullOrEmpty(lEntry.Location))
        {
          return Path.GetDirectoryName(lEntry.Location);
        }
        return AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
      }
    }

    private static string userSettingsFileName;

    /// <summary>
    /// The per-user (local) user.config of the program, as .NET's settings place it, e.g.
    /// %LOCALAPPDATA%\Company\App.exe_Url_xxx\1.0.0.0\user.config. The file need not exist yet.
    /// </summary>
    public static string UserSettingsFileName
    {
      get
      {
        if (userSettingsFileName == null)
        {
          try
          {
            userSettingsFileName = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath;
          }
          catch (ConfigurationErrorsException lException)
          {
            // A damaged user.config can't be opened, but its name is known.
            if (string.IsNullOrEmpty(lException.Filename))
            {
              throw;
            }
            userSettingsFileName = lException.Filename;
          }
        }
        return userSettingsFileName;
      }
    }

    private static bool? designMode;
    private static readonly string[] DesignerProcessNames = { "devenv", "XDesProc", "WpfSurface", "Blend" };

    /// <summary>
    /// True when the code runs inside a designer (Visual Studio, Blend) rather than in the program:
    /// the WPF designers run it in their own processes.
    /// </summary>
    public static bool DesignMode
    {
      get
      {
        if (designMode == null)
        {
          designMode = Array.Exists(DesignerProcessNames, lName => string.Equals(ProcessName, lName, StringComparison.OrdinalIgnoreCase));
        }
        return designMode.Value;
      }
    }

    public static bool IsGerman
    {
      get { return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "de"; }
    }

    public static bool IsWin7OrGreater
    {
      get { return Environment.OSVersion.Version >= new Version(6, 1); }
    }

    private static int processId;
    private static string processName;

    public static int ProcessId
    {
      get
      {
        if (processId == 0)
        {
          using (Process lProcess = Process.GetCurrentProcess())
          {
            processId = lProcess.Id;
          }
        }
        return processId;
      }
    }

    public static string ProcessName
    {
      get
      {
        if (processName == null)
        {
          using (Process lProcess = Process.GetCurrentProcess())
          {
            processName = lProcess.ProcessName;
          }
        }
        return processName;
      }
    }

    private static string instanceNumberString;

    /// <summary>
    /// The number of this instance among the running instances of the program, counted by start
    /// time when first asked: "1" for the first, "2" for one started while the first runs, ...
    /// </summary>
    public static string InstanceNumberString
    {
      get
      {
        if (instanceNumberString == null)
        {
          int lNumber = 1;
          using (Process lMe = Process.GetCurrentProcess())
          {
            DateTime lMyStart = lMe.StartTime;
            foreach (Process lOther in Process.GetProcessesByName(lMe.ProcessName))
            {
              try
              {
                if (lOther.Id != lMe.Id && lOther.StartTime < lMyStart)
                {
                  lNumber++;
                }
              }
              catch (Exception)
              {
                // The start time of another user's process can't be read: it is not counted.
              }
              finally
              {
                lOther.Dispose();
              }
            }
          }
          instanceNumberString = lNumber.ToString(CultureInfo.InvariantCulture);
        }
        return instanceNumberString;
      }
    }

    public static string NewLine
    {
      get { return Environment.NewLine; }
    }

    /// <summary>
    /// The list separator of the user's regional settings, the one Excel reads CSV with (";" for
    /// German, "," for English).
    /// </summary>
    public static string ExcelListSeparator
    {
      get { return CultureInfo.CurrentCulture.TextInfo.ListSeparator; }
    }

    public static string SystemInformationComputerName
    {
      get { return Environment.MachineName; }
    }

    public static string SystemInformationUserName
    {
      get { return Environment.UserName; }
    }

    private const string WindowsCurrentVersionKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";

    private static string GetWindowsCurrentVersionValue(string aName)
    {
      using (RegistryKey lKey = Registry.LocalMachine.OpenSubKey(WindowsCurrentVersionKey))
      {
        object lValue = lKey == null ? null : lKey.GetValue(aName);
        return lValue == null ? "" : lValue.ToString();
      }
    }

    /// <summary>
    /// e.g. "Windows 10 Pro"; "" when the registry doesn't say.
    /// </summary>
    public static string Windows_ProductName
    {
      get { return GetWindowsCurrentVersionValue("ProductName"); }
    }

    /// <summary>
    /// The release id of Windows 10 and later, e.g. "1909"; "" for older Windows.
    /// </summary>
    public static string Windows_ReleasedID
    {
      get { return GetWindowsCurrentVersionValue("ReleaseId"); }
    }

    /// <summary>
    /// Version of the program's assembly as major.minor.build.
    /// </summary>
    public static string GetApplicationAssemblyVersionToString3()
    {
      return ApplicationAssembly.GetName().Version.ToString(3);
    }

    public static AssemblyName GetCommonDLLAssemblyName()
    {
      return typeof(UP).Assembly.GetName();
    }

    public static string GetCommonDLLAssemblyVersion()
    {
      return typeof(UP).Assembly.GetName().Version.ToString();
    }

    /// <summary>
    /// The product version of the mscorlib.dll in use, e.g. "4.8.4645.0".
    /// </summary>
    public static string GetUsedMsCorlibProduktVersion()
    {
      return FileVersionInfo.GetVersionInfo(typeof(object).Assembly.Location).ProductVersion;
    }

    /// <summary>
    /// The link time the linker wrote into the file's PE header, as local time; DateTime.MinValue
    /// when the file can't be read or is no PE file.
    /// </summary>
    public static DateTime RetrieveLinkerTimestamp(string aFilePath)
    {
      const int cPeHeaderOffset = 60;
      const int cLinkerTimestampOffset = 8;
      byte[] lBuffer = new byte[2048];
      int lRead;
      try
      {
        using (FileStream lStream = new FileStream(aFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        {
          lRead = lStream.Read(lBuffer, 0, lBuffer.Length);
        }
      }
      catch (Exception lException)
      {
        DbgView("RetrieveLinkerTimestamp(" + aFilePath + "): " + lException.Message);
        return DateTime.MinValue;
      }
      if (lRead < cPeHeaderOffset + 4 || lBuffer[0] != 'M' || lBuffer[1] != 'Z')
      {
        return DateTime.MinValue;
      }
      int lPeHeader = BitConverter.ToInt32(lBuffer, cPeHeaderOffset);
      if (lPeHeader < 0 || lPeHeader + cLinkerTimestampOffset + 4 > lRead
        || lBuffer[lPeHeader] != 'P' || lBuffer[lPeHeader + 1] != 'E' || lBuffer[lPeHeader + 2] != 0 || lBuffer[lPeHeader + 3] != 0)
      {
        return DateTime.MinValue;
      }
      uint lSecondsSince1970 = BitConverter.ToUInt32(lBuffer, lPeHeader + cLinkerTimestampOffset);
      return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(lSecondsSince1970).ToLocalTime();
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct MEMORYSTATUSEX
    {
      public uint dwLength;
      public uint dwMemoryLoad;
      public ulong ullTotalPhys;
      public ulong ullAvailPhys;
      public ulong ullTotalPageFile;
      public ulong ullAvailPageFile;
      public ulong ullTotalVirtual;
      public ulong ullAvailVirtual;
      public ulong ullAvailExtendedVirtual;
    }

    [DllImport("kernel32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool GlobalMemoryStatusEx(ref MEMORYSTATUSEX lpBuffer);

    /// <summary>
    /// Memory load, free/total physical, page file and virtual memory in MB, and the process's
    /// working set; "" where Windows can't tell.
    /// </summary>
    public static string GetMemoryStatusString()
    {
      const ulong cMB = 1024 * 1024;
      MEMORYSTATUSEX lStatus = new MEMORYSTATUSEX();
      lStatus.dwLength = (uint)Marshal.SizeOf(typeof(MEMORYSTATUSEX));
      if (!GlobalMemoryStatusEx(ref lStatus))
      {
        return "";
      }
      return string.Format(CultureInfo.InvariantCulture,
        "MemoryLoad={0}%, Physical={1}/{2} MB free, PageFile={3}/{4} MB free, Virtual={5}/{6} MB free, WorkingSet={7} MB",
        lStatus.dwMemoryLoad,
        lStatus.ullAvailPhys / cMB, lStatus.ullTotalPhys / cMB,
        lStatus.ullAvailPageFile / cMB, lStatus.ullTotalPageFile / cMB,
        lStatus.ullAvailVirtual / cMB, lStatus.ullTotalVirtual / cMB,
        Environment.WorkingSet / (long)cMB);
    }

    private static readonly string[] VirtualMachineMarks =
      { "VMware", "VirtualBox", "VBOX", "innotek", "QEMU", "KVM", "Xen", "Parallels", "Bochs", "Virtual Machine", "VRTUAL", "bhyve" };

    /// <summary>
    /// True when the BIOS data Windows keeps in the registry name a hypervisor (VMware, VirtualBox,
    /// Hyper-V, QEMU/KVM, Xen, Parallels, ...).
    /// </summary>
    public static bool IsVirtualMachine()
    {
      List<string> lValues = new List<string>();
      using (RegistryKey lBios = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DESCRIPTION\System\BIOS"))
      {
        if (lBios != null)
        {
          foreach (string lName in new[] { "SystemManufacturer", "SystemProductName", "BIOSVendor", "BaseBoardManufacturer" })
          {
            object lValue = lBios.GetValue(lName);
            if (lValue != null) lValues.Add(lValue.ToString());
          }
        }
      }
      using (RegistryKey lSystem = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DESCRIPTION\System"))
      {
        if (lSystem != null)
        {
          foreach (string lName in new[] { "SystemBiosVersion", "VideoBiosVersion" })
          {
            object lValue = lSystem.GetValue(lName);
            if (lValue is string[] lLines) lValues.AddRange(lLines);
            else if (lValue != null) lValues.Add(lValue.ToString());
          }
        }
      }
      foreach (string lValue in lValues)
      {
        foreach (string lMark in VirtualMachineMarks)
        {
          if (lValue.IndexOf(lMark, StringComparison.OrdinalIgnoreCase) >= 0)
          {
            return true;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// The cultures with satellite resources beside the program: each subfolder of the startup
    /// folder that is named after a culture and holds a *.resources.dll.
    /// </summary>
    public static List<CultureInfo> GetResCultures()
    {
      List<CultureInfo> lResult = new List<CultureInfo>();
      foreach (string lDirectory in Directory.GetDirectories(ApplicationStartupPath))
      {
        CultureInfo lCulture;
        try
        {
          lCulture = CultureInfo.GetCultureInfo(Path.GetFileName(lDirectory));
        }
        catch (CultureNotFoundException)
        {
          continue;
        }
        if (lCulture.Name != "" && Directory.GetFiles(lDirectory, "*.resources.dll").Length > 0)
        {
          lResult.Add(lCulture);
        }
      }
      return lResult;
    }

    /// <summary>
    /// The culture whose EnglishName is aEnglishName; null when none is (e.g. the "Standard"
    /// entry of wndAbout).
    /// </summary>
    public static CultureInfo GetCultureFromEnglishName(string aEnglishName)
    {
      foreach (CultureInfo lCulture in CultureInfo.GetCultures(CultureTypes.AllCultures))
      {
        if (lCulture.Name != "" && lCulture.EnglishName == aEnglishName)
        {
          return lCulture;
        }
      }
      return null;
    }

    #endregion

    #region Messages and logging

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
    private static extern void OutputDebugString(string lpOutputString);

    /// <summary>
    /// Without arguments the text is taken as it is, so braces in it need no escaping.
    /// </summary>
    private static string FormatText(string aFormat, object[] aArgs)
    {
      if (aArgs == null || aArgs.Length == 0)
      {
        return aFormat;
      }
      return string.Format(aFormat, aArgs);
    }

    /// <summary>
    /// One line of debug output of the formatted text (Sysinternals DebugView, the debugger's
    /// output window).
    /// </summary>
    public static void DbgView(string aFormat, params object[] aArgs)
    {
      OutputDebugString("[" + ProcessName + "] " + FormatText(aFormat, aArgs) + "\r\n");
    }

    /// <summary>
    /// Logs without telling the user: debug output and the standard log file.
    /// </summary>
    public static void SilentLog(string aFormat, params object[] aArgs)
    {
      LogError(LogMode.DbgView | LogMode.StdLogFile, FormatText(aFormat, aArgs));
    }

    /// <summary>
    /// Sends aText to each target aLogMode names: debug output, standard log file, the user note
    /// window (BenutzerHinweis), an error message box.
    /// </summary>
    public static void LogError(LogMode aLogMode, string aText)
    {
      if ((aLogMode & LogMode.DbgView) != 0)
      {
        DbgView(aText);
      }
      if ((aLogMode & LogMode.StdLogFile) != 0)
      {
        CLogFile.StdLogFile(aText);
      }
      if ((aLogMode & LogMode.StdHinweis) != 0)
      {
        BenutzerHinweis(aText);
      }
      if ((aLogMode & LogMode.MsgBox) != 0)
      {
        ErrorMsgBox(aText);
      }
    }

    /// <summary>
    /// Logs the exception (ExceptionToString, headed by the calling method and aComment) to the
    /// targets of aLogMode, then, if aLogMode has LogModeEx.Exception, throws it on. aSkipFrames
    /// counts the frames above the caller to skip when naming the method, e.g. 1 when the caller
    /// is a LogError wrapper of its own.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void LogError(int aSkipFrames, LogModeEx aLogMode, Exception aException, string aComment)
    {
      string lText = ExceptionToString(aException, CallerComment(aSkipFrames + 1, aComment));
      LogError((LogMode)(aLogMode & LogModeEx.AllWithoutException), lText);
      if ((aLogMode & LogModeEx.Exception) != 0 && aException != null)
      {
        ExceptionDispatchInfo.Capture(aException).Throw();
      }
    }

    /// <summary>
    /// "Namespace.Class.Method: aComment" of the method aFrame frames above the caller of
    /// CallerComment (0 = that caller itself).
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static string CallerComment(int aFrame, string aComment)
    {
      string lCaller = "";
      try
      {
        MethodBase lMethod = new StackFrame(aFrame + 1, false).GetMethod();
        if (lMethod != null)
        {
          lCaller = (lMethod.DeclaringType == null ? "" : lMethod.DeclaringType.FullName + ".") + lMethod.Name;
        }
      }
      catch (Exception)
      {
        // Without a stack frame the comment stands alone.
      }
      if (string.IsNullOrEmpty(aComment)) return lCaller;
      if (lCaller == "") return aComment;
      return lCaller + ": " + aComment;
    }

    /// <summary>
    /// aComment on the first line, then for the exception and each inner exception its type,
    /// message, HResult and stack trace.
    /// </summary>
    public static string ExceptionToString(Exception aException, string aComment)
    {
      StringBuilder lText = new StringBuilder();
      if (!string.IsNullOrEmpty(aComment))
      {
        lText.Append(aComment);
      }
      Exception lException = aException;
      bool lInner = false;
      while (lException != null)
      {
        if (lText.Length > 0) lText.Append(NewLine);
        if (lInner) lText.Append("---> ");
        lText.AppendFormat(CultureInfo.InvariantCulture, "{0}: {1} (HResult=0x{2:X8})", lException.GetType().FullName, lException.Message, lException.HResult);
        if (!string.IsNullOrEmpty(lException.StackTrace))
        {
          lText.Append(NewLine).Append(lException.StackTrace);
        }
        lException = lException.InnerException;
        lInner = true;
      }
      return lText.ToString();
    }

    /// <summary>
    /// The HRESULT the exception carries, e.g. E_FAIL (-2147467259) for a Win32Exception.
    /// </summary>
    public static int GetHResultFromException(Exception aException)
    {
      return aException.HResult;
    }

    /// <summary>
    /// Does nothing on purpose: a place to set a breakpoint.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void Dummy()
    {
    }

    /// <summary>
    /// Does nothing on purpose: a place to set a breakpoint where aObject (e.g. a caught exception)
    /// can be looked at.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void Dummy(object aObject)
    {
    }

    /// <summary>
    /// Splits aText into lines of at most aFirstLineWidth characters for the first line and
    /// aNextLineWidth for the others (0 or less: no limit). Line breaks in aText start a new line.
    /// Without aBreakWords a line ends at its last blank if it has one; words longer than a line
    /// are cut in any case.
    /// </summary>
    public static List<string> Wrap(string aText, bool aBreakWords, int aFirstLineWidth, int aNextLineWidth)
    {
      List<string> lResult = new List<string>();
      string[] lParagraphs = (aText ?? "").Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
      foreach (string lParagraph in lParagraphs)
      {
        string lRest = lParagraph.TrimEnd();
        while (true)
        {
          int lWidth = lResult.Count == 0 ? aFirstLineWidth : aNextLineWidth;
          if (lWidth <= 0 || lRest.Length <= lWidth)
          {
            lResult.Add(lRest);
            break;
          }
          int lCut = lWidth;
          if (!aBreakWords)
          {
            int lBlank = lRest.LastIndexOf(' ', lWidth);
            if (lBlank > 0 && lRest.Substring(0, lBlank).Trim().Length > 0)
            {
              lCut = lBlank;
            }
          }
          lResult.Add(lRest.Substring(0, lCut).TrimEnd());
          lRest = lRest.Substring(lCut).TrimStart();
          if (lRest.Length == 0)
          {
            break;
          }
        }
      }
      return lResult;
    }

    #endregion
  }
}
