/*
 * Reads and writes text on top of CFile: CTextFileRead opens an existing file through a
 * StreamReader with a chosen encoding, and CTextFileWrite creates, truncates or appends through a
 * StreamWriter. Each Open asks the base Open whether and how the file may be opened, then builds
 * the reader or writer and publishes its stream as BaseStream for Position. Close releases them
 * and clears BaseStream. Read and write members catch and log errors and return -1, 0, null, an
 * empty string or false instead.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows;


namespace Common
{
    /// <summary>
    /// Shared by both subclasses; when it is null, the writer uses the StreamWriter default
    /// encoding, UTF-8 without a byte order mark.
    /// </summary>
    public abstract class CTextFile : CFile
    {
        protected Encoding Encoding;

        public CTextFile(string aFileName, FileModeEx aFileModeEx, LogModeEx aLogMode, Encoding aEncoding)
            : base(aFileName, aFileModeEx, aLogMode)
        {
            Encoding = aEncoding;
        }
    }

    public class CTextFileRead : CTextFile
    {
        protected StreamReader StreamReader;

        public CTextFileRead(string aFileName, LogModeEx aLogMode, Encoding aEncoding)
            : base(aFileName, FileModeEx.Open, aLogMode, aEncoding)
        {
        }

        /// <summary>
        /// The mode is fixed to Open, so a missing file returns false. The FileMode chosen by the
        /// base Open is not used, because the reader opens the file by name. When
        /// aDetectEncodingFromByteOrderMarks is true, a byte order mark overrides Encoding.
        /// </summary>
        public bool Open(bool aDetectEncodingFromByteOrderMarks)
        {
            try
            {
                FileMode outFileMode = FileMode.Open;
                if (Open(ref outFileMode))
                {
                    StreamReader = new StreamReader(FileName, Encoding, aDetectEncodingFromByteOrderMarks);
                    BaseStream = StreamReader.BaseStream;
                    return true;
                }

                return false;
            }
            catch (Exception e)
            {
                LogError(e);
                return false;
            }
        }

        /// <summary>
        /// BaseStream is cleared before closing, so Position then logs and returns -1. StreamReader
        /// is set to null even if closing throws, so a second Close does nothing.
        /// </summary>
        public override void Close()
        {
            if (StreamReader != null)
            {
                try
                {
                    BaseStream = null;
                    StreamReader.Close();
                }
                catch (Exception e)
                {
                    LogError(e);
                }

                StreamReader = null;
            }
        }

        /// <summary>
        /// Uses EndOfStream rather than the base position check because the reader buffers ahead,
        /// so the stream position can reach its length while characters are still unread.
        /// </summary>
        public override bool EOF
        {
            get
            {
                try
                {
                    return StreamReader.EndOfStream;
                }
                catch (Exception e)
                {
                    // An error or a closed reader counts as the end, so read loops stop.
                    LogError(e);
                    return true;
                }
            }
        }

        /// <summary>
        /// Returns the next character as an int, or -1 at the end of the file or on an error.
        /// </summary>
        public virtual int ReadChar()
        {
            try
            {
                return StreamReader.Read();
            }
            catch (Exception e)
            {
                LogError(e);
                return -1;
            }
        }

        /// <summary>
        /// May return fewer than aCount characters before the end; ReadBlock keeps reading until it
        /// has aCount or reaches the end.
        /// </summary>
        public virtual int Read(char[] aOutBuffer, int aIndex, int aCount)
        {
            try
            {
                return StreamReader.Read(aOutBuffer, aIndex, aCount);
            }
            catch (Exception e)
            {
                LogError(e);
                return 0;
            }
        }

        /// <summary>
        /// Builds a string of only the characters read; for example, aCount 10 with 4 left gives a
        /// 4-character string. A negative aCount gives an empty string.
        /// </summary>
        public virtual string Read(int aCount)
        {
            try
            {
                var result = new char[aCount];
                int cnt = Read(result, 0, aCount);
                return new string(result, 0, cnt);
            }
            catch (Exception e)
            {
                LogError(e);
                return "";
            }
        }

        /// <summary>
        /// Returns null both at the end of the file and on an error.
        /// </summary>
        public virtual string ReadLine()
        {
            try
            {
                return StreamReader.ReadLine();
            }
            catch (Exception e)
            {
                LogError(e);
                return null;
            }
        }

        /// <summary>
        /// Grows the array through UP.ResizeArray and stores each line in its last slot until the
        /// reader ends; when no line remains, the result is null, not an empty array. Unlike the
        /// other readers it catches nothing, so a reader error reaches the caller.
        /// </summary>
        public virtual string[] ReadLines()
        {
            string[] result = null;
            while (!StreamReader.EndOfStream)
            {
                UP.ResizeArray(ref result, 1);
                result[result.Length - 1] = ReadLine();
            }


            return result;
        }

        public virtual string ReadToEnd()
        {
            try
            {
                return StreamReader.ReadToEnd();
            }
            catch (Exception e)
            {
                LogError(e);
                return "";
            }
        }

        public virtual int ReadBlock(char[] aOutBuffer, int aIndex, int aCount)
        {
            try
            {
		  return StreamReader.ReadBlock(aOutBuffer, aIndex, aCount);
            }
            catch (Exception e)
            {
                LogError(e);
                return 0;
            }
        }
    }

    public class CTextFileWrite : CTextFile
    {
        protected StreamWriter StreamWriter;

        public CTextFileWrite(string aFileName, FileModeEx aFileModeEx, LogModeEx aLogMode, Encoding aEncoding)
            : base(aFileName, aFileModeEx, aLogMode, aEncoding)
        {
        }

        /// <summary>
        /// The mode starts as OpenOrCreate and is replaced by the base Open. Only Append keeps
        /// existing text; with any other mode StreamWriter overwrites the file. For example, Create
        /// on an existing file yields Truncate, so the old text is replaced.
        /// </summary>
        public virtual bool Open()
        {
            FileMode outFileMode = FileMode.OpenOrCreate;
            try
            {
                if (Open(ref outFileMode))
                {
                    if (Encoding == null)
                    {
                        StreamWriter = new StreamWriter(FileName, outFileMode == FileMode.Append);
                    }
                    else
                    {
                        StreamWriter = new StreamWriter(FileName, outFileMode == FileMode.Append, Encoding);
                    }
                    BaseStream = StreamWriter.BaseStream;
                    return true;
                }

                return false;
            }
            catch (Exception e)
            {
                LogError(e);
                return false;
            }
        }

        /// <summary>
        /// BaseStream is cleared first, and StreamWriter is dropped even if closing, which flushes
        /// pending text, throws.
        /// </summary>
        public override void Close()
        {
            if (StreamWriter != null)
            {
                try
                {
                    BaseStream = null;
                    StreamWriter.Close();
                }
                catch (Exception e)
                {
                    LogError(e);
                }

                StreamWriter = null;
            }
        }

        public virtual void Flush()
        {
            try
            {
                StreamWriter.Flush();
            }
            catch (Exception e)
            {
                LogError(e);
            }
        }

        public virtual bool AutoFlush
        {
            get
            {
                try
                {
                    return StreamWriter.AutoFlush;
                }
                catch (Exception e)
                {
                    LogError(e);
                    return false;
                }
            }
            set
            {
                try
                {
                    StreamWriter.AutoFlush = value;
                }
                catch (Exception e)
                {
                    LogError(e);
                }
            }
        }

        /// <summary>
        /// Returns false when no writer is open or the write throws; the text may stay in the
        /// writer's buffer until Flush, AutoFlush or Close.
        /// </summary>
        public virtual bool Write(string aString)
        {
            try
            {
                StreamWriter.Write(aString);
                return true;
            }
            catch (Exception e)
            {
                LogError(e);
                return false;
            }
        }

        public virtual bool WriteLine(string aString)
        {
            try
            {
                StreamWriter.WriteLine(aString);
                return true;
            }
            catch (Exception e)
            {
                LogError(e);
                return false;
            }
        }
    }
}
