using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Text;

namespace Common
{
  /// <summary>
  /// Settings in an ini file ([Section] lines followed by Key=Value lines), read and written with
  /// managed file code. Section and key names are compared without regard to case, as Windows
  /// does; lines that are no key of interest (comments, other sections) stay as they are.
  /// An instance reads the file once, Write changes it in memory and Dispose saves it. The static
  /// methods work on the default ini file that UP.Init was given.
  /// </summary>
  public class IniFile : IDisposable
  {
    #region Felder
    /// <summary>
    /// One lock for all ini files, so that a static call and an instance never read and write
    /// the same file at the same time within this process.
    /// </summary>
    private static readonly object s_Lock = new object();

    private readonly string fileName;
    private readonly List<string> lines = new List<string>();
    private readonly Encoding encoding = Encoding.Default;
    private bool changed;
    #endregion

    #region Konstruktor
    /// <summary>
    /// Reads aFileName; a missing file counts as an empty one and is created by the first save.
    /// A relative name is taken relative to the program's folder.
    /// </summary>
    public IniFile(string aFileName)
    {
      fileName = FullFileName(aFileName);
      SectionName = "";

      lock (s_Lock)
      {
        if (File.Exists(fileName))
        {
          using (StreamReader lReader = new StreamReader(fileName, Encoding.Default, true))
          {
            string lLine;
            while ((lLine = lReader.ReadLine()) != null)
            {
              lines.Add(lLine);
            }
            encoding = lReader.CurrentEncoding;
          }
        }
      }
    }
    #endregion

    #region Properties
    /// <summary>
    /// The section that Write and the reads work on.
    /// </summary>
    public string SectionName { get; set; }
    #endregion

    #region Write, Read, Remove
    /// <summary>
    /// Sets aKey in the current section to aValue; the section and the key are added if missing.
    /// </summary>
    public void Write(string aKey, string aValue)
    {
      string lNewLine = aKey.Trim() + "=" + (aValue ?? "");
      int lSectionLine = FindSection(SectionName);
      if (lSectionLine < 0)
      {
        if (lines.Count > 0 && lines[lines.Count - 1].Trim() != "")
        {
          lines.Add("");
        }
        lines.Add("[" + SectionName.Trim() + "]");
        lines.Add(lNewLine);
        changed = true;
        return;
      }

      int lKeyLine = FindKey(lSectionLine, aKey);
      if (lKeyLine >= 0)
      {
        if (lines[lKeyLine] != lNewLine)
        {
          lines[lKeyLine] = lNewLine;
          changed = true;
        }
        return;
      }

      // A new key goes after the last non-empty line of the section.
      int lInsert = lSectionLine + 1;
      for (int i = lSectionLine + 1; i < lines.Count && !IsSectionLine(lines[i]); i++)
      {
        if (lines[i].Trim() != "")
        {
          lInsert = i + 1;
        }
      }
      lines.Insert(lInsert, lNewLine);
      changed = true;
    }

    /// <summary>
    /// The value of aKey in the current section, or null if the section or the key is missing.
    /// As with Windows, blanks around the value and one pair of enclosing quotes are removed.
    /// </summary>
    internal string Read(string aKey)
    {
      int lSectionLine = FindSection(SectionName);
      if (lSectionLine < 0)
      {
        return null;
      }
      int lKeyLine = FindKey(lSectionLine, aKey);
      if (lKeyLine < 0)
      {
        return null;
      }
      string lLine = lines[lKeyLine];
      string lValue = lLine.Substring(lLine.IndexOf('=') + 1).Trim();
      if (lValue.Length >= 2
        && ((lValue[0] == '"' && lValue[lValue.Length - 1] == '"') || (lValue[0] == '\'' && lValue[lValue.Length - 1] == '\'')))
      {
        lValue = lValue.Substring(1, lValue.Length - 2);
      }
      return lValue;
    }

    /// <summary>
    /// Removes aKey from the current section, if it is there.
    /// </summary>
    internal void Remove(string aKey)
    {
      int lSectionLine = FindSection(SectionName);
      if (lSectionLine >= 0)
      {
        int lKeyLine = FindKey(lSectionLine, aKey);
        if (lKeyLine >= 0)
        {
          lines.RemoveAt(lKeyLine);
          changed = true;
        }
      }
    }
    #endregion

    #region Save, Dispose
    /// <summary>
    /// Writes the file if something was changed; a missing folder is created.
    /// </summary>
    private void Save()
    {
      if (!changed)
      {
        return;
      }
      lock (s_Lock)
      {
        string lDirectory = Path.GetDirectoryName(fileName);
        if (!string.IsNullOrEmpty(lDirectory))
        {
          Directory.CreateDirectory(lDirectory);
        }
        using (StreamWriter lWriter = new StreamWriter(fileName, false, encoding))
        {
          foreach (string lLine in lines)
          {
            lWriter.Write(lLine);
            lWriter.Write("\r\n");
          }
        }
      }
      changed = false;
    }

    public void Dispose()
    {
      Save();
    }
    #endregion

    #region static: GetSettingIniNoMsgBox, SaveSettingIni, RemoveSettingIni
    /// <summary>
    /// Reads aKey of aSection from the ini file aIniFileName (null or empty: the default ini
    /// file of UP.Init). A missing file, section or key, or a value that can't be converted to T,
    /// gives aDefault; no message is shown.
    /// </summary>
    public static T GetSettingIniNoMsgBox<T>(string aKey, string aSection, T aDefault, string aIniFileName = null)
    {
      try
      {
        string lValue;
        using (IniFile lIni = new IniFile(IniFileOrDefault(aIniFileName)))
        {
          lIni.SectionName = aSection;
          lValue = lIni.Read(aKey);
        }
        if (lValue == null)
        {
          return aDefault;
        }
        if (typeof(T) == typeof(string))
        {
          return (T)(object)lValue;
        }
        return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(lValue);
      }
      catch (Exception)
      {
        return aDefault;
      }
    }

    /// <summary>
    /// Writes aValue as aKey of aSection into the ini file aIniFileName (null or empty: the
    /// default ini file of UP.Init); file, section and key are created if missing. A file that
    /// can't be written (e.g. no write access) is only logged, so the caller goes on.
    /// </summary>
    public static void SaveSettingIni<T>(string aKey, string aSection, T aValue, string aIniFileName = null)
    {
      try
      {
        string lValue = aValue == null ? "" : TypeDescriptor.GetConverter(typeof(T)).ConvertToInvariantString(aValue);
        using (IniFile lIni = new IniFile(IniFileOrDefault(aIniFileName)))
        {
          lIni.SectionName = aSection;
          lIni.Write(aKey, lValue);
        }
      }
      catch (Exception ex)
      {
        UP.SilentLog("IniFile.SaveSettingIni [{0}] {1}: {2}", aSection, aKey, ex.Message);
      }
    }

    /// <summary>
    /// Removes aKey of aSection from the ini file aIniFileName (null or empty: the default ini
    /// file of UP.Init), so that the next read gives the default again. A missing file stays
    /// missing; a failure is only logged.
    /// </summary>
    public static void RemoveSettingIni(string aKey, string aSection, string aIniFileName = null)
    {
      try
      {
        using (IniFile lIni = new IniFile(IniFileOrDefault(aIniFileName)))
        {
          lIni.SectionName = aSection;
          lIni.Remove(aKey);
        }
      }
      catch (Exception ex)
      {
        UP.SilentLog("IniFile.RemoveSettingIni [{0}] {1}: {2}", aSection, aKey, ex.Message);
      }
    }
    #endregion

    #region private
    /// <summary>
    /// aIniFileName, or else the default ini file of UP.Init; before UP.Init names one, the ini
    /// file named after the program beside its exe.
    /// </summary>
    private static string IniFileOrDefault(string aIniFileName)
    {
      if (!string.IsNullOrEmpty(aIniFileName))
      {
        return aIniFileName;
      }
      if (!string.IsNullOrEmpty(UP.DefaultIniFile))
      {
        return UP.DefaultIniFile;
      }
      return Path.ChangeExtension(UP.ApplicationExecutablePath, ".ini");
    }

    private static string FullFileName(string aFileName)
    {
      string lFileName = aFileName;
      if (!Path.IsPathRooted(lFileName))
      {
        lFileName = Path.Combine(UP.ApplicationStartupPath, lFileName);
      }
      return Path.GetFullPath(lFileName);
    }

    private static bool IsSectionLine(string aLine)
    {
      string lLine = aLine.Trim();
      return lLine.StartsWith("[") && lLine.EndsWith("]");
    }

    private int FindSection(string aSection)
    {
      string lSection = (aSection ?? "").Trim();
      for (int i = 0; i < lines.Count; i++)
      {
        if (IsSectionLine(lines[i]))
        {
          string lName = lines[i].Trim();
          if (string.Equals(lName.Substring(1, lName.Length - 2).Trim(), lSection, StringComparison.OrdinalIgnoreCase))
          {
            return i;
          }
        }
      }
      return -1;
    }

    private int FindKey(int aSectionLine, string aKey)
    {
      string lKey = aKey.Trim();
      for (int i = aSectionLine + 1; i < lines.Count && !IsSectionLine(lines[i]); i++)
      {
        string lLine = lines[i];
        int lEquals = lLine.IndexOf('=');
        if (lEquals > 0 && !lLine.TrimStart().StartsWith(";")
          && string.Equals(lLine.Substring(0, lEquals).Trim(), lKey, StringComparison.OrdinalIgnoreCase))
        {
          return i;
        }
      }
      return -1;
    }
    #endregion
  }
}
