using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Text;
using System.Threading;

namespace Common
{
  public static partial class UP
  {
    #region Directories and files
    /// <summary>
    /// aPath with a trailing directory separator; null and "" (the current directory) stay as
    /// they are.
    /// </summary>
    public static string AddDirSep(string aPath)
    {
      if (string.IsNullOrEmpty(aPath))
      {
        return aPath;
      }
      char lLast = aPath[aPath.Length - 1];
      if (lLast == Path.DirectorySeparatorChar || lLast == Path.AltDirectorySeparatorChar)
      {
        return aPath;
      }
      return aPath + Path.DirectorySeparatorChar;
    }

    /// <summary>
    /// Creates the directory with all missing parents; an existing one is fine. Throws when it
    /// can't be created.
    /// </summary>
    public static void CreateDirectory(string aPath)
    {
      Directory.CreateDirectory(aPath);
    }

    /// <summary>
    /// Creates the directory the file aFileName lies in; a bare file name needs none.
    /// </summary>
    public static void CreateDirectoryForFileName(string aFileName)
    {
      string lDirectory = Path.GetDirectoryName(aFileName);
      if (!string.IsNullOrEmpty(lDirectory))
      {
        CreateDirectory(lDirectory);
      }
    }

    /// <summary>
    /// Tries to create, write and delete a file in aDirectory ("" is the current directory).
    /// False with the reason in aException when that fails; true with aException null.
    /// </summary>
    public static bool DirectoryCanWrite(string aDirectory, out Exception aException)
    {
      aException = null;
      string lFileName = Path.Combine(string.IsNullOrEmpty(aDirectory) ? Directory.GetCurrentDirectory() : aDirectory,
        "~" + Guid.NewGuid().ToString("N") + ".tmp");
      try
      {
        using (FileStream lStream = new FileStream(lFileName, FileMode.CreateNew, FileAccess.Write, FileShare.None))
        {
          lStream.WriteByte(0);
        }
        File.Delete(lFileName);
        return true;
      }
      catch (Exception ex)
      {
        aException = ex;
        return false;
      }
    }

    /// <summary>
    /// Clears aPath away: a file is deleted; a directory loses all its files and subdirectories
    /// and is then removed itself (a linked directory only loses the link). Read-only attributes
    /// don't stop it; a missing path is fine.
    /// </summary>
    public static void DeleteAllFilesAndSubdirectories(string aPath)
    {
      if (File.Exists(aPath))
      {
        FileInfo lFile = new FileInfo(aPath);
        if (lFile.IsReadOnly)
        {
          lFile.IsReadOnly = false;
        }
        lFile.Delete();
      }
      else if (Directory.Exists(aPath))
      {
        DirectoryInfo lDirectory = new DirectoryInfo(aPath);
        if ((lDirectory.Attributes & FileAttributes.ReadOnly) != 0)
        {
          lDirectory.Attributes &= ~FileAttributes.ReadOnly;
        }
        if ((lDirectory.Attributes & FileAttributes.ReparsePoint) == 0)
        {
          foreach (string lEntry in Directory.GetFileSystemEntries(aPath))
          {
            DeleteAllFilesAndSubdirectories(lEntry);
          }
        }
        lDirectory.Delete(false);
      }
    }

    /// <summary>
    /// The length of the file in bytes; throws FileNotFoundException when it doesn't exist.
    /// </summary>
    public static long FileLength(string aFileName)
    {
      return new FileInfo(aFileName).Length;
    }
    #endregion

    #region CloseFileHandle
    /// <summary>
    /// Closes every handle that aProcess holds open on the file aFileName, so other processes
    /// can open, replace or delete it (e.g. a handle on a Jet database left behind after its
    /// connection was closed). It walks the system handle table.
    /// </summary>
    public static void CloseFileHandle(Process aProcess, string aFileName)
    {
      string lFullName = Path.GetFullPath(aFileName);
      bool lOwnProcess;
      using (Process lCurrentProcess = Process.GetCurrentProcess())
      {
        lOwnProcess = aProcess.Id == lCurrentProcess.Id;
      }
      // The name as the handles report it (mapped and subst drives, short names resolved).
      string lFinalName = GetFinalPathNameOfFile(lFullName) ?? lFullName;
      IntPtr lProcessHandle = lOwnProcess ? FileHandleNative.GetCurrentProcess() : FileHandleNative.OpenProcess(FileHandleNative.PROCESS_DUP_HANDLE, false, aProcess.Id);
      if (lProcessHandle == IntPtr.Zero)
      {
        throw new Win32Exception();
      }
      try
      {
        foreach (IntPtr lHandle in GetProcessHandles(aProcess.Id))
        {
          IntPtr lLocalHandle = lHandle;
          if (!lOwnProcess && !FileHandleNative.DuplicateHandle(lProcessHandle, lHandle, FileHandleNative.GetCurrentProcess(), out lLocalHandle, 0, false, FileHandleNative.DUPLICATE_SAME_ACCESS))
          {
            continue;
          }
          bool lMatch;
          try
          {
            // Only disk files are asked for their name: asking a pipe can block.
            lMatch = FileHandleNative.GetFileType(lLocalHandle) == FileHandleNative.FILE_TYPE_DISK
              && string.Equals(GetFinalPathName(lLocalHandle), lFinalName, StringComparison.OrdinalIgnoreCase);
          }
          finally
          {
            if (!lOwnProcess)
            {
              FileHandleNative.CloseHandle(lLocalHandle);
            }
          }
          if (lMatch)
          {
            if (lOwnProcess)
            {
              FileHandleNative.CloseHandle(lHandle);
            }
            else
            {
              // Closes the handle inside the other process.
              IntPtr lDummy;
              FileHandleNative.DuplicateHandle(lProcessHandle, lHandle, IntPtr.Zero, out lDummy, 0, false, FileHandleNative.DUPLICATE_CLOSE_SOURCE);
            }
            DbgView(@"CloseFileHandle: {0} handle 0x{1:X} closed in process {2}", aFileName, lHandle.ToInt64(), aProcess.Id);
          }
        }
      }
      finally
      {
        if (!lOwnProcess)
        {
          FileHandleNative.CloseHandle(lProcessHandle);
        }
      }
    }

    /// <summary>
    /// The handle values of process aProcessId from the system handle table.
    /// </summary>
    private static System.Collections.Generic.List<IntPtr> GetProcessHandles(int aProcessId)
    {
      var lResult = new System.Collections.Generic.List<IntPtr>();
      int lSize = 0x100000;
      while (true)
      {
        IntPtr lBuffer = Marshal.AllocHGlobal(lSize);
        try
        {
          int lNeeded;
          int lStatus = FileHandleNative.NtQuerySystemInformation(FileHandleNative.SystemExtendedHandleInformation, lBuffer, lSize, out lNeeded);
          if (lStatus == FileHandleNative.STATUS_INFO_LENGTH_MISMATCH)
          {
            lSize = Math.Max(lSize * 2, lNeeded + 0x10000);
            continue;
          }
          if (lStatus < 0)
          {
            throw new Win32Exception(FileHandleNative.RtlNtStatusToDosError(lStatus));
          }
          long lCount = Marshal.ReadIntPtr(lBuffer).ToInt64();
          int lEntrySize = Marshal.SizeOf(typeof(FileHandleNative.SYSTEM_HANDLE_TABLE_ENTRY_INFO_EX));
          int lProcessIdOffset = Marshal.OffsetOf(typeof(FileHandleNative.SYSTEM_HANDLE_TABLE_ENTRY_INFO_EX), "UniqueProcessId").ToInt32();
          int lHandleOffset = Marshal.OffsetOf(typeof(FileHandleNative.SYSTEM_HANDLE_TABLE_ENTRY_INFO_EX), "HandleValue").ToInt32();
          // The table starts after NumberOfHandles and Reserved.
          long lEntry = lBuffer.ToInt64() + 2 * IntPtr.Size;
          for (long i = 0; i < lCount; i++, lEntry += lEntrySize)
          {
            if (Marshal.ReadIntPtr(new IntPtr(lEntry + lProcessIdOffset)).ToInt64() == aProcessId)
            {
              lResult.Add(Marshal.ReadIntPtr(new IntPtr(lEntry + lHandleOffset)));
            }
          }
          return lResult;
        }
        finally
        {
          Marshal.FreeHGlobal(lBuffer);
        }
      }
    }

    /// <summary>
    /// The full path of the file behind aHandle in the usual form (without \\?\), or null.
    /// </summary>
    private static string GetFinalPathName(IntPtr aHandle)
    {
      StringBuilder lName = new StringBuilder(1024);
      uint lLength = FileHandleNative.GetFinalPathNameByHandle(aHandle, lName, (uint)lName.Capacity, 0);
      if (lLength >= lName.Capacity)
      {
        lName = new StringBuilder((int)lLength + 1);
        lLength = FileHandleNative.GetFinalPathNameByHandle(aHandle, lName, (uint)lName.Capacity, 0);
      }
      if (lLength == 0 || lLength >= lName.Capacity)
      {
        return null;
      }
      string lPath = lName.ToString();
      if (lPath.StartsWith(@"\\?\UNC\", StringComparison.OrdinalIgnoreCase))
      {
        return @"\\" + lPath.Substring(8);
      }
      if (lPath.StartsWith(@"\\?\"))
      {
        return lPath.Substring(4);
      }
      return lPath;
    }

    /// <summary>
    /// The final path of the file aFullName, read from a handle without access rights, which
    /// even a file opened exclusively gives; null when it can't be opened.
    /// </summary>
    private static string GetFinalPathNameOfFile(string aFullName)
    {
      using (SafeFileHandle lFile = FileHandleNative.CreateFile(aFullName, 0, FileHandleNative.FILE_SHARE_ALL, IntPtr.Zero, FileHandleNative.OPEN_EXISTING, 0, IntPtr.Zero))
      {
        return lFile.IsInvalid ? null : GetFinalPathName(lFile.DangerousGetHandle());
      }
    }

    /// <summary>
    /// The ntdll and kernel32 calls of CloseFileHandle.
    /// </summary>
    private static class FileHandleNative
    {
      [StructLayout(LayoutKind.Sequential)]
      internal struct SYSTEM_HANDLE_TABLE_ENTRY_INFO_EX
      {
        public IntPtr Object;
        public IntPtr UniqueProcessId;
        public IntPtr HandleValue;
        public uint GrantedAccess;
        public ushort CreatorBackTraceIndex;
        public ushort ObjectTypeIndex;
        public uint HandleAttributes;
        public uint Reserved;
      }

      internal const int SystemExtendedHandleInformation = 64;
      internal const int STATUS_INFO_LENGTH_MISMATCH = unchecked((int)0xC0000004);
      internal const uint PROCESS_DUP_HANDLE = 0x0040;
      internal const uint DUPLICATE_CLOSE_SOURCE = 0x00000001;
      internal const uint DUPLICATE_SAME_ACCESS = 0x00000002;
      internal const uint FILE_TYPE_DISK = 0x0001;
      internal const uint FILE_SHARE_ALL = 0x00000007;
      internal const uint OPEN_EXISTING = 3;

      [DllImport("ntdll.dll")]
      internal static extern int NtQuerySystemInformation(int aSystemInformationClass, IntPtr aSystemInformation, int aSystemInformationLength, out int aReturnLength);

      [DllImport("ntdll.dll")]
      internal static extern int RtlNtStatusToDosError(int aStatus);

      [DllImport("kernel32.dll")]
      internal static extern IntPtr GetCurrentProcess();

      [DllImport("kernel32.dll", SetLastError = true)]
      internal static extern IntPtr OpenProcess(uint aDesiredAccess, bool aInheritHandle, int aProcessId);

      [DllImport("kernel32.dll", SetLastError = true)]
      internal static extern bool DuplicateHandle(IntPtr aSourceProcessHandle, IntPtr aSourceHandle, IntPtr aTargetProcessHandle,
        out IntPtr aTargetHandle, uint aDesiredAccess, bool aInheritHandle, uint aOptions);

      [DllImport("kernel32.dll", SetLastError = true)]
      internal static extern bool CloseHandle(IntPtr aHandle);

      [DllImport("kernel32.dll")]
      internal static extern uint GetFileType(IntPtr aFile);

      [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
      internal static extern SafeFileHandle CreateFile(string aFileName, uint aDesiredAccess, uint aShareMode, IntPtr aSecurityAttributes,
        uint aCreationDisposition, uint aFlagsAndAttributes, IntPtr aTemplateFile);

      [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
      internal static extern uint GetFinalPathNameByHandle(IntPtr aFile, StringBuilder aFilePath, uint aFilePathLength, uint aFlags);
    }
    #endregion

    #region Processes and services
    /// <summary>
    /// Starts aFileName with aArguments, as administrator (UAC, hidden window) when
    /// aRunAsAdministrator, and waits for its end at most aWaitTime (Timeout.InfiniteTimeSpan:
    /// without limit). Gives the exit code when it ended in that time, otherwise null. Throws
    /// when it can't be started (e.g. the UAC question was declined).
    /// </summary>
    public static int? CommandStart(string aFileName, bool aRunAsAdministrator, string aArguments, TimeSpan aWaitTime)
    {
      ProcessStartInfo lStartInfo = new ProcessStartInfo(aFileName, aArguments ?? string.Empty);
      if (aRunAsAdministrator)
      {
        lStartInfo.UseShellExecute = true;
        lStartInfo.Verb = @"runas";
        lStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
      }
      else
      {
        lStartInfo.UseShellExecute = false;
      }
      if (Path.IsPathRooted(aFileName))
      {
        lStartInfo.WorkingDirectory = Path.GetDirectoryName(aFileName);
      }
      using (Process lProcess = Process.Start(lStartInfo))
      {
        if (lProcess == null)
        {
          return null;
        }
        bool lExited = aWaitTime == Timeout.InfiniteTimeSpan
          ? lProcess.WaitForExit(Timeout.Infinite)
          : lProcess.WaitForExit((int)Math.Min(Math.Max(aWaitTime.TotalMilliseconds, 0), int.MaxValue));
        DbgView(@"CommandStart: {0} {1}: {2}", aFileName, aArguments, lExited ? lProcess.ExitCode.ToString() : @"running");
        return lExited ? (int?)lProcess.ExitCode : null;
      }
    }

    /// <summary>
    /// Runs aFileName with aArguments (as administrator when aRunAsAdministrator) to its end.
    /// True when it ran and ended with exit code 0; false when it failed or couldn't be started.
    /// </summary>
    public static bool CommandOK(string aFileName, bool aRunAsAdministrator, string aArguments)
    {
      return CommandExitCode(aFileName, aRunAsAdministrator, aArguments) == 0;
    }

    /// <summary>
    /// The exit code of aFileName run to its end, or null when it couldn't be started.
    /// </summary>
    private static int? CommandExitCode(string aFileName, bool aRunAsAdministrator, string aArguments)
    {
      try
      {
        return CommandStart(aFileName, aRunAsAdministrator, aArguments, Timeout.InfiniteTimeSpan);
      }
      catch (Exception ex)
      {
        DbgView(@"CommandExitCode: {0} {1}: {2}", aFileName, aArguments, ex.Message);
        return null;
      }
    }

    /// <summary>
    /// True when the service aService on aMachine ("." or "" is this computer) runs, false when
    /// it is in any other state, null when its state can't be read (no such service, no
    /// rights).
    /// </summary>
    public static bool? ServiceRuns(string aService, string aMachine)
    {
      try
      {
        using (ServiceController lService = new ServiceController(aService, string.IsNullOrEmpty(aMachine) ? @"." : aMachine))
        {
          return lService.Status == ServiceControllerStatus.Running;
        }
      }
      catch (Exception ex)
      {
        DbgView(@"ServiceRuns: {0}: {1}", aService, ex.Message);
        return null;
      }
    }
    #endregion

    #region Registry
    /// <summary>
    /// HKEY_CURRENT_USER\Software\company\product\aSection (empty parts left out).
    /// </summary>
    private static string ApplRegKeyName(string aSection)
    {
      StringBuilder lName = new StringBuilder(@"Software");
      foreach (string lPart in new string[] { ApplicationCompanyName, ApplicationProductName, aSection })
      {
        if (!string.IsNullOrEmpty(lPart))
        {
          lName.Append('\\').Append(lPart);
        }
      }
      return lName.ToString();
    }

    private static object GetApplRegValue(string aSection, string aKey)
    {
      using (RegistryKey lKey = Registry.CurrentUser.OpenSubKey(ApplRegKeyName(aSection)))
      {
        return lKey == null ? null : lKey.GetValue(aKey);
      }
    }

    private static void SetApplRegValue(string aSection, string aKey, object aValue, RegistryValueKind aKind)
    {
      using (RegistryKey lKey = Registry.CurrentUser.CreateSubKey(ApplRegKeyName(aSection)))
      {
        lKey.SetValue(aKey, aValue, aKind);
      }
    }

    /// <summary>
    /// The text stored under aSection, aKey of the application's registry key; aDefault when
    /// there is none.
    /// </summary>
    public static string GetApplReg(string aSection, string aKey, string aDefault)
    {
      object lValue = GetApplRegValue(aSection, aKey);
      return lValue == null ? aDefault : lValue.ToString();
    }

    /// <summary>
    /// The number stored under aSection, aKey of the application's registry key; aDefault when
    /// there is none or it isn't a number.
    /// </summary>
    public static int GetApplReg(string aSection, string aKey, int aDefault)
    {
      object lValue = GetApplRegValue(aSection, aKey);
      if (lValue is int)
      {
        return (int)lValue;
      }
      int lResult;
      if (lValue != null && int.TryParse(lValue.ToString(), out lResult))
      {
        return lResult;
      }
      return aDefault;
    }

    /// <summary>
    /// Stores aValue (null as "") under aSection, aKey of the application's registry key, creating
    /// the key when missing.
    /// </summary>
    public static void SetApplReg(string aSection, string aKey, string aValue)
    {
      SetApplRegValue(aSection, aKey, aValue ?? string.Empty, RegistryValueKind.String);
    }

    /// <summary>
    /// Stores aValue as a DWORD under aSection, aKey of the application's registry key.
    /// </summary>
    public static void SetApplReg(string aSection, string aKey, int aValue)
    {
      SetApplRegValue(aSection, aKey, aValue, RegistryValueKind.DWord);
    }
    #endregion
  }
}
