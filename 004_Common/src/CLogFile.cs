/*
 * Writes timestamped lines to monthly text log files and keeps a process-wide standard log. Each
 * WriteLog call works out the month's file name and takes a named mutex for that file. It then
 * opens the file for append, writes one or more wrapped lines, closes it and releases the mutex,
 * so several processes can share one file. The static constructor creates the standard log, hooks
 * application exit to write a closing entry, and records startup details. The static StdLogFile
 * methods write to that log and do nothing in design mode.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Input;

namespace Common {
public class CLogFile: CTextFileWrite {    //Thread safe Version!!

  public const string LogFileAppendPath = "LogBuch";   //die aktuelle Logstext Datei
  private const int DateTimeWidth = 24;	//e.g. Mittwoch 27.08.2008 13:38:35.420
  /// <summary>
  /// This is the lower bound for line width. Wrapping raises any smaller width to it, and the
  /// MaxCharLine setter ignores smaller values other than zero.
  /// </summary>
  private const int MinMaxCharLine = 34;	//e.g. DateTimeWidth + FileName + FunctionName

  static CLogFile stdLogFile;
  protected string FileNameRoot;

  static CLogFile() {
    // An empty root gives files named Logb plus year and month, kept under the LogBuch folder of
    // the startup directory. A value of 60 removes monthly files older than 61 months.
    stdLogFile = new CLogFile("", 60);

    if (!UP.DesignMode) {
      // On exit, the handler logs the end, writes a blank line and closes the standard log.
      System.Windows.Application.Current.Exit += stdLogFile.OnApplicationExit; //anmelden
      // A blank line separates this run from earlier entries in the same monthly file.
      StdLogFile("");
      DateTime buildDateTime = UP.RetrieveLinkerTimestamp(System.Reflection.Assembly.GetEntryAssembly().Location);
      string windowsReleasedID = UP.Windows_ReleasedID;
      if (windowsReleasedID != "") {
        windowsReleasedID = " (" + windowsReleasedID + ")";
      }
      StdLogFile(Res.Das_Programm_x_Version_x_x_auf_dem_Rechner_x_mit_dem_Betriebssystem_x_wurde_vom_Benutzer_x_gestartet_Benutzt_x_Version_x_und_user_config_x_Verwendet_NET_Framework_Version_x,
        Environment.CommandLine,
        UP.GetApplicationAssemblyVersionToString3() + " (" + buildDateTime.ToString() + ")",
        InputLanguageManager.Current.CurrentInputLanguage.EnglishName + (Environment.Is64BitProcess ? " (64bit)" : " (32bit)"),
        UP.SystemInformationComputerName,
        Environment.OSVersion.ToString() + (Environment.Is64BitOperatingSystem ? " (64bit)" : " (32bit)") + " [" + UP.Windows_ProductName.Trim() + windowsReleasedID + "]",
        UP.SystemInformationUserName,
        UP.GetCommonDLLAssemblyName().Name,
        UP.GetCommonDLLAssemblyVersion(),
        UP.UserSettingsFileName,
        Environment.Version.ToString() + " (mscorlib.dll: " + UP.GetUsedMsCorlibProduktVersion()
          + "), VirtualMachine=" + UP.IsVirtualMachine()
          + string.Format(", CreationTime({0})={1}", UP.ApplicationStartupPath, Directory.GetCreationTime(UP.ApplicationStartupPath))
        );

      string memoryStatusString = UP.GetMemoryStatusString();
      if (!String.IsNullOrWhiteSpace(memoryStatusString)) {
        StdLogFile(memoryStatusString);
      }

    }
  }  // static CLogFile()

  /// <summary>
  /// The body is empty; calling it only forces the static constructor to run.
  /// </summary>
  internal static void Init() {
  }

  public CLogFile(string aFileNameRoot, int aDeleteLogbFilesAfterMonth):
    base(aFileNameRoot, FileModeEx.Append, LogModeEx.DbgView, null) {
    try {
      if (aDeleteLogbFilesAfterMonth > 0) {
        // The cutoff lies one month further back than the requested count. A file is deleted when
        // the first day of its month falls before the cutoff.
        DateTime dt = DateTime.Now.AddMonths(0 - aDeleteLogbFilesAfterMonth - 1);   // checked
        if (Directory.Exists(Path.GetDirectoryName(this.FileNameRoot))) {
          string[] fileNames = System.IO.Directory.GetFiles(
            Path.GetDirectoryName(this.FileNameRoot),
            Path.GetFileName(this.FileNameRoot) + "????.txt" );
          foreach (string fileName in fileNames) {
            try {
              // The last eight characters are read as YYMM.txt, with the year offset by 2000 and
              // the day fixed to 1. A name whose digits do not form a valid date throws, and the
              // empty catch skips it so the remaining files are still checked.
              DateTime fileDT = new DateTime(Convert.ToInt32(fileName.Substring(fileName.Length - 8, 2)) + 2000, Convert.ToInt32(fileName.Substring(fileName.Length - 6, 2)), 1);  // checked
              if (fileDT < dt) {
                File.Delete(fileName);
              }
            } catch {
            }
          }
        }
      }
    } catch (Exception e) {  // don't care
      LogError(e);
    }
  }

  public override  bool Open() {
    try {
      if (base.Open()) {
        return true;
      }
      return false;
    } catch (Exception e) {
      LogError(e);
      return false;
    }
  }

  private void OnApplicationExit(object sender, EventArgs e) {
    StdLogFile(Res.Das_Programm_x_wurde_beendet_, UP.ApplicationExecutablePath);
    StdLogFile("");
    stdLogFile.Close();
  }


  protected override void SetFileName(string aFileNameRoot) {
    try {
      // An empty root becomes Logb. A relative root is placed under LogBuch in the startup
      // directory, while an absolute root is used as given.
      if (aFileNameRoot == "") FileNameRoot = "Logb";
      else                     FileNameRoot = aFileNameRoot;
      if (!Path.IsPathRooted(FileNameRoot)) {
        FileNameRoot = Path.Combine(UP.ApplicationStartupPath, LogFileAppendPath, FileNameRoot);
      }
    } catch (Exception e) {
      LogError(e);
    }
  }


  private int maxCharLine = 145;

  public int MaxCharLine {
    set {
      // Zero turns wrapping off. Any other value below the minimum is ignored and the previous
      // width stays.
      if (value >= MinMaxCharLine || value == 0) maxCharLine = value;
    }
    get {
      return maxCharLine;
    }
  }

  //Logbuch Zeile
  public bool WriteLog(string aString, int aMaxCharLine) {  //wrapping indent = DateTimeWidth
    try {
      //Logdatei Datum String in Logdateiname eintragen
      DateTime dt = DateTime.Now;
      // The file name is rebuilt on every call from the two-digit year after 2000 and the
      // two-digit month, so logging moves to a new file when the month changes.
      FileName = FileNameRoot + String.Format("{0:D2}{1:D2}.txt", dt.Year - 2000, dt.Month);   // checked
      // The mutex is named after the full monthly file name with backslashes replaced, so every
      // process writing the same month's file serializes on it; backslashes are not allowed in
      // mutex names. The handle is disposed on leaving this block.
      using Mutex mutex = new Mutex(false, FileName.Replace(@"\", "_"));
      // Waits with no timeout until no other holder has the mutex. The finally below releases it
      // even when Open fails or writing throws.
      mutex.WaitOne();
      try {
        // The file is opened and closed for every entry, so it is not held between writes and
        // other processes can append in turn.
        if (Open()) {
          try {
            if (aString == "") {  //if aString="" just do a line break in log file
              return WriteLine("");
            } //endif aString = ""

            string logString = "";
            // The bracketed tag is the instance number when RunOnce holds; otherwise it is the
            // process id.
            if (UP.RunOnce) {
              logString = string.Format("{0:G}.{1:fff} [{2}] {3}", dt, dt, UP.InstanceNumberString, aString);
            } else {
              logString = string.Format("{0:G}.{1:fff} [{2}] {3}", dt, dt, UP.ProcessId, aString);
            }

            // The instance setting decides whether to wrap, while the width comes from the
            // argument.
            if (maxCharLine == 0) {   //without wrapping
              return WriteLine(logString);
            } else {                  //with wrapping
              // The width is raised to at least 34. The last argument to Wrap is the width minus
              // DateTimeWidth, for example 145 gives 121, which matches the 24-space indent added
              // to continuation lines below.
              int maxCharLine = Math.Max(aMaxCharLine, MinMaxCharLine);
              List<string> lines = UP.Wrap(logString, false, maxCharLine, maxCharLine - DateTimeWidth);
              bool first = true;
              bool result = false;
              foreach (string line in lines) {
                if (first) {
                  result = WriteLine(line);    //no indent for the first line
                  first = false;
                } else {
                  result = WriteLine(new string(' ', DateTimeWidth) + line);  //indent for Wrapping lines
                }
              }
              // Only the result of the last line written is returned.
              return result;
            }
          } finally {
            Close();
          }
        }
      } finally {
        mutex.ReleaseMutex();
      }
      // Reached only when Open fails.
      return false;
    } catch (Exception e) {
      LogError(e);
      return false;
    }
  }


  public bool WriteLog(string aString) {
    return WriteLog(aString, maxCharLine);
  }

  public bool WriteLog(Exception aException, string aComment, int aMaxCharLine) {
    try {
      string s = UP.ExceptionToString(aException, aComment);
      return WriteLog(s, aMaxCharLine);
    } catch (Exception e) {
      LogError(e);
      return false;
    }
  }


  public bool WriteLog(Exception aException, string aComment) {
    return WriteLog(aException, aComment, this.maxCharLine);
  }

  /// <summary>
  /// Does nothing in design mode, where the static constructor also skipped the exit hook and the
  /// startup entries.
  /// </summary>
  static public void StdLogFile(string aString) {
    if (!UP.DesignMode) {
      stdLogFile.WriteLog(aString);
    }
  }


  static public void StdLogFile(string aFormat, params object[] aArg) {
    StdLogFile(String.Format(aFormat, aArg));
  }


  static public void StdLogFile(Exception aException, string aComment) {
    if (!UP.DesignMode) {
      stdLogFile.WriteLog(aException, aComment);
    }
  }


  static public void StdLogFile(Exception aException) {
    if (!UP.DesignMode) {
      stdLogFile.WriteLog(aException, "");
    }
  }


  static public string StdLogFileGetLastName() {
    // After a write, this is the monthly file name built by WriteLog.
    return stdLogFile.FileName;
  }

}	//public class CLogFile
} //namespace
