/*
 * Base for file wrappers that resolve a relative name against the application startup folder and
 * decide, from a FileModeEx and whether the file exists, if it may be opened and with which
 * FileMode. Subclasses call Open, build their reader or writer, set BaseStream to its stream for
 * the position and end checks, and clear BaseStream again in Close. Errors are caught and logged
 * through UP.LogError with the file name, and members return a fallback value instead of throwing.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Interop;
using System.Windows.Forms;
using System.Timers;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Windows.Media.Effects;
using System.Printing;
using System.Xml.XPath;
using Ionic.Zip;


namespace Common
{
  public abstract class CFile : IDisposable
  {
    protected string FileName;
    protected LogModeEx LogMode;
    protected FileModeEx FileModeEx;
    protected Stream BaseStream;

    public abstract void Close();

    /// <summary>
    /// SetFileName is virtual and runs here in the base constructor, so an override runs before the
    /// derived constructor body.
    /// </summary>
    public CFile(string aFileName, FileModeEx aFileModeEx, LogModeEx aLogMode)
    {
      SetFileName(aFileName);
      FileModeEx = aFileModeEx;
      LogMode = aLogMode;
    }

    ~CFile()
    {
    }

    /// <summary>
    /// If Close throws, the error is logged and the finalizer is not suppressed.
    /// </summary>
    public void Dispose()
    {
      try
      {
        Close();
        GC.SuppressFinalize(this);
      }
      catch (Exception e)
      {
        LogError(e);
      }
    }

    protected void LogError(Exception aException)
    {
      UP.LogError(1, LogMode, aException, FileName);
    }

    /// <summary>
    /// A rooted name is kept as given and a relative one is combined with the startup path; an
    /// empty name leaves FileName unchanged, which is null after construction.
    /// </summary>
    protected virtual void SetFileName(string aFileName)
    {
      try
      {
        if (Path.IsPathRooted(aFileName))
        {
          FileName = aFileName;
        }
        else
        {
          if (aFileName != "")
          {
            FileName = Path.Combine(UP.ApplicationStartupPath, aFileName);
          }
        }
      }
      catch (Exception e)
      {
        LogError(e);
      }
    }

    public bool Exists
    {
      get { return File.Exists(FileName); }
    }

    /// <summary>
    /// Closes any open stream and creates the target folder first. If the file exists, CreateNew
    /// refuses, and Create or a confirmed CreateNewQuestion gives Truncate. If it does not exist,
    /// Open and Truncate refuse, and Create and CreateNewQuestion give CreateNew. Any other case
    /// casts FileModeEx to the FileMode with the same number; for example, an existing file under
    /// Open yields FileMode.Open.
    /// </summary>
    protected bool Open(ref FileMode aOutFileMode)
    {
      try
      {
        Close();
        UP.CreateDirectoryForFileName(FileName);
        if (File.Exists(FileName))
        {
          if (FileModeEx == FileModeEx.CreateNew)
          {
            return false;
          }
          if (FileModeEx == FileModeEx.Create)
          {
            aOutFileMode = FileMode.Truncate;
            return true;
          }
          if (FileModeEx == FileModeEx.CreateNewQuestion)
          {
            MessageBoxResult msgBoxRes = UP.MsgBox(String.Format(Res.Datei_x_existiert_bereits_ + UP.NewLine + Res.Überschreiben_, FileName), null, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
            if (msgBoxRes ==  MessageBoxResult.Yes)
            {
              aOutFileMode = FileMode.Truncate;
              return true;
            }

              return false;
            }
          }
          else
          {
            if ((FileModeEx == FileModeEx.Open) || (FileModeEx == FileModeEx.Truncate))
            {
              return false;
            }
            if (FileModeEx == FileModeEx.Create)
            {
              aOutFileMode = FileMode.CreateNew;
              return true;
            }
          }
          if (FileModeEx == FileModeEx.CreateNewQuestion)
            aOutFileMode = FileMode.CreateNew;
          else
            aOutFileMode = (FileMode) FileModeEx;
          return true;
      }
      catch (Exception e)
      {
        LogError(e);
        return false;
      }
    }

    /// <summary>
    /// Compares position with length, so it suits seekable streams; on error, or without a stream,
    /// it returns true, so a read loop stops.
    /// </summary>
    public virtual bool EOF
    {
      get
      {
        try
        {
          return BaseStream.Position == BaseStream.Length;
        }
        catch (Exception e)
        {
          LogError(e);
          return true;
        }
      }
    }

    /// <summary>
    /// Returns -1 and logs when there is no stream, as after Close.
    /// </summary>
    public long Position
    {
      get
      {
        try
        {
          return BaseStream.Position;
        }
        catch (Exception e)
        {
          LogError(e);
          return -1;
        }
      }
      set
      {
        try
        {
          BaseStream.Position = value;
        }
        catch (Exception e)
        {
          LogError(e);
        }
      }
    }

  }
}
