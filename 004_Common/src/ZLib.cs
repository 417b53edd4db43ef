using System;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows;


namespace Common
{
  /// <summary>
  /// Wraps a native zip library to create an archive and append files to it; one archive handle is
  /// held at a time, and disposing closes it.
  /// </summary>
  public class ZLib : IDisposable
  {
    /// <summary>
    /// Pack = 2 and field order must match the native entry-info layout exactly, since the struct
    /// is passed by ref across the call.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2, CharSet = CharSet.Ansi)]
    struct ZipFileEntryInfo
    {
      public ZipDateTimeInfo DateTime;
      public uint DosDate;
      public uint InternalFileAttributes;
      public uint ExternalFileAttributes;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 2, CharSet = CharSet.Ansi)]
    struct ZipFileInfo
    {
      public uint EntryCount;
      public uint CommentLength;
    }

    /// <summary>
    /// Field order mirrors the native per-entry info record; uncompressed_size is read below as the
    /// byte count to copy.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2, CharSet = CharSet.Unicode)]
    struct UnzipFileInfoS
    {
      public uint Version; // Version made by
      public uint version_needed;
      public uint flag; // General purpose bit flag
      public uint compression_method;
      public uint dosDate; // Last mod file date in Dos fmt
      public uint crc;
      public uint compressed_size;
      public int uncompressed_size;
      public uint size_filename; // Filename length
      public uint size_file_extra; // Extra field length 
      public uint size_file_comment; // File comment length

      public uint disk_num_start; // Disk nr where file begins (multivolume .zip)
      public uint internal_fa;
      public uint external_fa;
      public ZipDateTimeInfo tmu_date;
    }

    internal enum ErrorCode : int
    {
      Ok = (0),
      Error = (-1),
      EndOfListOfFile = (-100),
      ParameterError = (-102),
      BadZipFile = (-103),
      InternalError = (-104),
      CrcError = (-105)
    }

    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    struct ZipDateTimeInfo
    {
      public uint Seconds;
      public uint Minutes;
      public uint Hours;
      public uint Day;
      public uint Month;
      public uint Year;

      /// <summary>
      /// Month is stored zero-based, so March (3) becomes 2; the other fields are copied as they
      /// are.
      /// </summary>
      public static implicit operator ZipDateTimeInfo(DateTime date)
      {
        return new ZipDateTimeInfo
                       {
                         Seconds = (uint) date.Second,
                         Minutes = (uint) date.Minute,
                         Hours = (uint) date.Hour,
                         Day = (uint) date.Day,
                         Month = (uint) (date.Month - 1),
                         Year = (uint) date.Year
                       };
      }
    }

    private const int Z_DEFLATED = 8;
    private const int Z_DEFAULT_COMPRESSION = -1;
    private const int BufSize = 32*1024;

    private IntPtr HZip;
    private string ZipFileName;
    private bool Clear;

    [DllImport("zlib.dll", EntryPoint = "zipOpen", ExactSpelling = true, CharSet = CharSet.Ansi), SuppressUnmanagedCodeSecurity]
    private static extern IntPtr ZipOpen(string aFileName, int aAppend);

    [DllImport("zlib.dll", EntryPoint = "zipOpenNewFileInZip", ExactSpelling = true, CharSet = CharSet.Ansi), SuppressUnmanagedCodeSecurity]
    private static extern int ZipOpenNewFileInZip(IntPtr aHandle, string aEntryName, ref ZipFileEntryInfo aEntryInfoPtr,
                                                  byte[] aExtraField, uint aExtraFieldLength, byte[] aExtraFieldGlobal,
                                                  uint aExtraFieldGlobalLength, string aComment, int aMethod,
                                                  int aLevel);

    [DllImport("zlib.dll", EntryPoint = "zipWriteInFileInZip"), SuppressUnmanagedCodeSecurity]
    private static extern int ZipWriteInFileInZip(IntPtr aHandle, byte[] aBuffer, int aCount);

    [DllImport("zlib.dll", EntryPoint = "zipCloseFileInZip"), SuppressUnmanagedCodeSecurity]
    private static extern int ZipCloseFileInZip(IntPtr aHandle);

    [DllImport("zlib.dll", EntryPoint = "zipClose", ExactSpelling = true, CharSet = CharSet.Ansi), SuppressUnmanagedCodeSecurity]
    private static extern int ZipClose(IntPtr aHandle, string aComment);

    [DllImport("zlib.dll", EntryPoint = "unzOpen", ExactSpelling = true, CharSet = CharSet.Ansi), SuppressUnmanagedCodeSecurity]
    private static extern IntPtr UnzipOpen(string aFileName);

    [DllImport("zlib.dll", EntryPoint = "unzClose"), SuppressUnmanagedCodeSecurity]
    public static extern int UnzipClose(IntPtr aHandle);

    [DllImport("zlib.dll", EntryPoint = "unzGetGlobalInfo"), SuppressUnmanagedCodeSecurity]
    private static extern int UnzipGetGlobalInfo(IntPtr aHandle, ref ZipFileInfo aGlobalInfoPtr);

    [DllImport("zlib.dll", EntryPoint = "unzGetGlobalComment"), SuppressUnmanagedCodeSecurity]
    private static extern int UnzipGetGlobalComment(IntPtr aHandle, sbyte[] aCommentBuffer, uint aCommentBufferLength);

    [DllImport("zlib.dll", EntryPoint = "unzGoToFirstFile"), SuppressUnmanagedCodeSecurity]
    private static extern int UnzipGoToFirstFile(IntPtr aHandle);

    [DllImport("zlib.dll", EntryPoint = "unzGoToNextFile"), SuppressUnmanagedCodeSecurity]
    private static extern int UnzipGoToNextFile(IntPtr aHandle);

    [DllImport("zlib.dll", EntryPoint = "unzLocateFile", ExactSpelling = true, CharSet = CharSet.Ansi), SuppressUnmanagedCodeSecurity]
    private static extern int UnzipLocateFile(IntPtr aHandle, string aEntryName, int aCaseSensitivity);

    [DllImport("zlib.dll", EntryPoint = "unzOpenCurrentFile"), SuppressUnmanagedCodeSecurity]
    private static extern int UnzipOpenCurrentFile(IntPtr aHandle);

    [DllImport("zlib.dll", EntryPoint = "unzCloseCurrentFile"), SuppressUnmanagedCodeSecurity]
    private static extern int UnzipCloseCurrentFile(IntPtr handle);

    [DllImport("zlib.dll", EntryPoint = "unzReadCurrentFile"), SuppressUnmanagedCodeSecurity]
    private static extern int UnzipReadCurrentFile(IntPtr handle, byte[] buffer, int count);

    [DllImport("zlib.dll", EntryPoint = "unzeof"), SuppressUnmanagedCodeSecurity]
    private static extern int UnzipEof(IntPtr aHandle);

    [DllImport("zlib.dll", EntryPoint = "unzGetCurrentFileInfo", CharSet = CharSet.Ansi), SuppressUnmanagedCodeSecurity]
    private static extern int UnzipGetCurrentFileInfo(IntPtr aHandle, ref UnzipFileInfoS aFileInfo,
                                                      System.Text.StringBuilder szFileName, int FileNameBufLen,
                                                      System.Text.StringBuilder pExtra, int pExtraLen,
                                                      System.Text.StringBuilder szComment, int szCommentLen);

    /// <summary>
    /// With aClear false, an existing archive keeps its entries when OpenZip runs; with true it is
    /// replaced.
    /// </summary>
    public ZLib(string aZipFileName, bool aClear)
    {
      ZipFileName = aZipFileName;
      Clear = aClear;
    }

    public void Dispose()
    {
      CloseZip();
    }

    /// <summary>
    /// Returns true when a writable archive handle was obtained and every kept entry was copied in
    /// full, else the old archive stays as it was; any handle already open is closed first.
    /// </summary>
    public bool OpenZip()
    {
      bool allCopied = true;
      CloseZip();
      string zipFileName = Path.GetFullPath(ZipFileName);
      // The native open call with 0 creates a new archive, so existing entries are carried over by
      // moving the old file aside and copying each entry into the new archive.
      if (!Clear && File.Exists(zipFileName))
      {
        // The temporary name is fixed, so two archives opened at once in the same directory would
        // use the same file.
        var tmpFileName = Path.Combine(Path.GetDirectoryName(zipFileName), "Tmp$Zip");
        // Clears any leftover temporary file from an earlier run so the move below does not fail
        // on an existing target.
        UP.DeleteAllFilesAndSubdirectories(tmpFileName);
        File.Move(zipFileName, tmpFileName);
        HZip = ZipOpen(zipFileName, 0);
        if (HZip != IntPtr.Zero)
        {
          var hUnzip = UnzipOpen(tmpFileName);
          if (hUnzip != IntPtr.Zero)
          {
            try
            {
              int err = UnzipGoToFirstFile(hUnzip);
              // Copies entries until the go-to-next call returns a nonzero code, such as end of
              // list.
              while (err == 0)
              {
                var fileInfo = new UnzipFileInfoS();
                var szFilename = new StringBuilder(260);
                var szExtra = new StringBuilder(260);
                var szComment = new StringBuilder(260);
                UnzipGetCurrentFileInfo(hUnzip, ref fileInfo, szFilename, szFilename.Capacity, szExtra,
                                        szExtra.Capacity, szComment, szComment.Capacity);

                // Entries that cannot be opened are skipped, but traversal still continues with
                // the next one.
                err = UnzipOpenCurrentFile(hUnzip);

                if (err == 0)
                {
                  ZipFileEntryInfo entryInfo;
                  // Keeps the original entry timestamp instead of the time of copying.
                  entryInfo.DateTime = fileInfo.tmu_date;
                  entryInfo.DosDate = 0;
                  entryInfo.InternalFileAttributes = 0;
                  entryInfo.ExternalFileAttributes = 0;
                  err = ZipOpenNewFileInZip(HZip, szFilename.ToString(), ref entryInfo, null, 0, null, 0, null, Z_DEFLATED,
                                            Z_DEFAULT_COMPRESSION);
                  var buff = new byte[BufSize];
                  int toDoBytes = fileInfo.uncompressed_size;
                  // Copies in chunks of at most BufSize bytes; for example, 70000 bytes gives
                  // 32768, 32768 and 4464. An empty entry runs once with a count of zero. A failed
                  // or short read, or a failed write, ends the entry and fails the open.
                  do
                  {
                    int chunkBytes = (toDoBytes > BufSize) ? BufSize : toDoBytes;
                    err = UnzipReadCurrentFile(hUnzip, buff, chunkBytes);
                    if (err == chunkBytes)
                      err = ZipWriteInFileInZip(HZip, buff, chunkBytes);
                    else
                      err = (int) ErrorCode.Error;
                    toDoBytes -= chunkBytes;
                  } while (toDoBytes > 0 && err == 0);
                  allCopied &= (err == 0);
                  err = ZipCloseFileInZip(HZip);
                }
                err = UnzipGoToNextFile(hUnzip);
              }
              if (!allCopied)
                CloseZip();
            }
            finally
            {
              // Runs even if copying throws, so the temporary copy is always closed, and removed
              // unless the open failed and the old archive gets its name back below.
              UnzipClose(hUnzip);
              if (HZip != IntPtr.Zero)
                File.Delete(tmpFileName);
            }
          }
          else
          {
            // The old entries can't be read, so the open fails rather than drop them.
            CloseZip();
          }
        }
        // On failure the old archive gets its name back.
        if (HZip == IntPtr.Zero)
        {
          File.Delete(zipFileName);
          File.Move(tmpFileName, zipFileName);
        }
      }
      else
      {
        HZip = ZipOpen(zipFileName, 0);
      }
      return (HZip != IntPtr.Zero);
    }

    public void CloseZip()
    {
      if (HZip != IntPtr.Zero)
      {
        ZipClose(HZip, null);
        HZip = IntPtr.Zero;
      }
    }

    /// <summary>
    /// Adds one file under its bare name, with no folder part, so two files with the same name
    /// create duplicate entries. Returns false when no archive is open, the file does not exist or
    /// can't be read, or a zip call fails.
    /// </summary>
    public bool AddToZip(string aSourceFileName)
    {
      string sourceFileName = Path.GetFullPath(aSourceFileName);
      if ((HZip != IntPtr.Zero) && File.Exists(sourceFileName))
      {
        ZipFileEntryInfo entryInfo;
        // Uses the file's last write time, with the month zero-based as described in the
        // conversion.
        entryInfo.DateTime = (ZipDateTimeInfo) File.GetLastWriteTime(sourceFileName);
        entryInfo.DosDate = 0;
        entryInfo.InternalFileAttributes = 0;
        entryInfo.ExternalFileAttributes = 0;
        int err = ZipOpenNewFileInZip(HZip, Path.GetFileName(sourceFileName), ref entryInfo, null, 0, null, 0, null,
                                      Z_DEFLATED, Z_DEFAULT_COMPRESSION);
        if (err != 0)
          return false;
        long fileLength = UP.FileLength(sourceFileName);
        using (var aFile = new CBinaryFileRead(sourceFileName, FileShare.Read, LogModeEx.StdLogFile))
        {
          if (aFile.Open())
          {
            var buff = new byte[BufSize];
            // Reads at most BufSize bytes per pass until the file position reaches its length, a
            // write fails or a read brings nothing more.
            while (!aFile.EOF && err == 0 && buff.Length > 0)
            {
              long toDo = fileLength - aFile.Position;
              if (toDo > BufSize) toDo = BufSize;
              buff = aFile.Reader.ReadBytes((int) toDo);
              err = ZipWriteInFileInZip(HZip, buff, buff.Length);
            }
          }
          else
            err = (int) ErrorCode.Error;
        }
        // Runs even when the source could not be opened, closing the entry opened above, which is
        // then left empty and gives false.
        return (ZipCloseFileInZip(HZip) == 0) && (err == 0);
      }
      return false;
    }

    /// <summary>
    /// Extracts every entry of aZipFileName under aDestinationPath; the folders of the entry paths
    /// are created. Returns the number of files written, 0 when the archive can't be opened.
    /// </summary>
    public int ExtractFromzip(string aZipFileName, string aDestinationPath)
    {
      int count = 0;
      var hUnzip = UnzipOpen(Path.GetFullPath(aZipFileName));
      if (hUnzip != IntPtr.Zero)
      {
        try
        {
          int err = UnzipGoToFirstFile(hUnzip);
          while (err == 0)
          {
            var fileInfo = new UnzipFileInfoS();
            var szFilename = new StringBuilder(260);
            var szExtra = new StringBuilder(260);
            var szComment = new StringBuilder(260);
            UnzipGetCurrentFileInfo(hUnzip, ref fileInfo, szFilename, szFilename.Capacity, szExtra,
                                    szExtra.Capacity, szComment, szComment.Capacity);
            string entryName = szFilename.ToString().Replace('/', Path.DirectorySeparatorChar);
            string fileName = Path.Combine(aDestinationPath, entryName);
            // An entry whose name ends with a separator is a folder.
            if (entryName.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
              UP.CreateDirectory(fileName);
            }
            else if (UnzipOpenCurrentFile(hUnzip) == 0)
            {
              UP.CreateDirectoryForFileName(fileName);
              int readBytes;
              using (var aFile = new FileStream(fileName, FileMode.Create, FileAccess.Write))
              {
                var buff = new byte[BufSize];
                // The read call returns the bytes read, 0 at the end of the entry and a negative
                // code on an error such as a CRC error.
                while ((readBytes = UnzipReadCurrentFile(hUnzip, buff, BufSize)) > 0)
                {
                  aFile.Write(buff, 0, readBytes);
                }
              }
              UnzipCloseCurrentFile(hUnzip);
              if (readBytes == 0) count++;
            }
            err = UnzipGoToNextFile(hUnzip);
          }
        }
        finally
        {
          UnzipClose(hUnzip);
        }
      }
      return count;
    }
  }
}
