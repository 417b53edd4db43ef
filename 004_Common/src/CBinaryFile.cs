/*
 * Wraps a FileStream for binary access and layers a BinaryReader or BinaryWriter over it. Callers
 * build a reader or writer subclass, call its Open, use the public Reader or Writer, and then call
 * Close. Close tears down the reader or writer first and then the stream through the base class.
 * Failures are logged and reported as false rather than thrown.
 */
using System;
using System.IO;

namespace Common {
public abstract class CBinaryFile: CFile {

  protected FileAccess  FileAccess;
  protected FileShare   FileShare;
  protected FileStream  FileStream;

  public CBinaryFile(string aFileName, FileModeEx aFileModeEx, FileAccess aFileAccess, FileShare aFileShare, LogModeEx aLogMode):
    base(aFileName, aFileModeEx, aLogMode) {
    FileAccess = aFileAccess;
    FileShare = aFileShare;       
  }

  /// <summary>
  /// Starts from FileMode.Open and lets the inherited Open(ref FileMode) decide whether to go on
  /// and which mode to use. Any exception, including one from the FileStream constructor, is logged
  /// and yields false.
  /// </summary>
  public virtual bool Open() {
    try {
      FileMode fileMode = FileMode.Open;
      if (Open(ref fileMode)) {
        FileStream = new FileStream(FileName, fileMode, FileAccess, FileShare);
        return true;
      }
      return false;
    } catch (Exception e) {
      LogError(e);
      return false;
    }
  }

  public override void Close() {
    if (FileStream != null) {
      try {
        FileStream.Close();
      } catch (Exception e) {
        LogError(e);
      }
      // Clearing the field makes a second Close do nothing.
      FileStream = null;
    }
  }
}


public class CBinaryFileRead: CBinaryFile {	//binäre Dateilesen

  public BinaryReader    Reader;

  public CBinaryFileRead(string aFileName, FileShare aFileShare, LogModeEx aLogMode):
    base(aFileName, FileModeEx.Open, FileAccess.Read, aFileShare, aLogMode) {
  }

  /// <summary>
  /// This hides the base Open rather than overriding it, so a call through a CBinaryFile reference
  /// opens the stream without creating Reader.
  /// </summary>
  public new bool
    Open() {
    if (base.Open()) {
      Reader = new BinaryReader(FileStream);
      BaseStream = Reader.BaseStream;
      return true;
    } else return false;
  }

  public override void Close() {
    if (Reader != null) {
      try {
        BaseStream = null;
        Reader.Close();
      } catch (Exception e) {
        LogError(e);
      }
      Reader = null;
    }
    base.Close();
  }
}


public class CBinaryFileWrite: CBinaryFile {	//binäre Datei schreiben

  public BinaryWriter  Writer;

  public CBinaryFileWrite(string aFileName, FileShare aFileShare, LogModeEx aLogMode):
    base(aFileName, FileModeEx.OpenOrCreate, FileAccess.ReadWrite, aFileShare, aLogMode) {
  }

  public new bool Open() {
    if (base.Open()) {
      Writer = new BinaryWriter(FileStream);
      BaseStream = Writer.BaseStream;
      return true;
    } else return false;
  }

  public override void Close() {
    if (Writer != null) {
      try {
        BaseStream = null;
        Writer.Close();
      } catch (Exception e) {
        LogError(e);
      }
      Writer = null;
    }
    base.Close();
  }
}
}
