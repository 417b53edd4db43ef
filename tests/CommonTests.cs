/*
 * Unit tests for the Common library. They pin known answers and byte layouts for the CRC helpers
 * and the little-endian array packing, and the defaults of the lenient DataRow readers. They also
 * cover BoolValue and its slot array, the ini helpers, the WLAN text helpers, the UP byte helpers
 * and AdoTbl record handling. Each test builds its own data, so the classes do not depend on each
 * other. The ini test works in a fresh temp folder. The Ado tests send all database work to an
 * in-memory Ado whose update only accepts the DataTable's changes.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using Common;
using Xunit;

namespace Tests
{
  public class CrcTests
  {
    /// <summary>
    /// The nine ASCII digits are the conventional CRC check input, so the expected values below can
    /// be compared with catalogued check values.
    /// </summary>
    static readonly byte[] Check = Encoding.ASCII.GetBytes("123456789");

    [Fact]
    public void Crc32KnownAnswerAndAppend()
    {
      Assert.Equal(0xCBF43926u, CRC32.CRC(Check));
      // Offset 2 and count 9 skip the "xx" prefix, so this overload must give the same value as
      // the whole-array call above.
      Assert.Equal(0xCBF43926u, CRC32.CRC(Encoding.ASCII.GetBytes("xx123456789"), 2, 9));

      // A UDP frame: payload then the CRC32 of the bytes before it, low byte first.
      byte[] frame = new byte[9 + 4];
      Array.Copy(Check, frame, 9);
      // Append computes the CRC of frame[0..9) and writes it into the four bytes after the
      // payload, so the frame must be at least payload length plus 4.
      CRC32.Append(frame, 9);
      // 0xCBF43926 written low byte first gives 26 39 F4 CB, which shows Append stores the CRC
      // little-endian.
      Assert.Equal(new byte[] { 0x26, 0x39, 0xF4, 0xCB }, new[] { frame[9], frame[10], frame[11], frame[12] });
    }

    [Fact]
    public void Crc16KnownAnswersAndAppend()
    {
      // The two 16-bit variants give different values for the same input, so a swapped polynomial
      // or start value shows up here.
      Assert.Equal((ushort)0x2189, CRC16.CCITT(Check));
      Assert.Equal((ushort)0xBB3D, CRC16.IBM(Check));

      byte[] frame = new byte[9 + 2];
      Array.Copy(Check, frame, 9);
      CRC16.AppendCCITT(frame, 9);
      // 0x2189 low byte first is 89 21, so AppendCCITT writes the CCITT value little-endian right
      // after the nine payload bytes.
      Assert.Equal(new byte[] { 0x89, 0x21 }, new[] { frame[9], frame[10] });
    }
  }

  public class BytePackingTests
  {
    [Fact]
    public void ShortUShortAndBoolArraysRoundTrip()
    {
      short[] shorts = { -2, 0x1234, short.MinValue };
      byte[] bytes = new byte[1 + 6];
      // The arguments are source start, count, target array and target offset; writing starts at
      // byte 1, so byte 0 keeps its zero.
      shorts.ToByteArray(0, 3, bytes, 1);
      // -2 is 0xFFFE, giving FE FF; 0x1234 gives 34 12; short.MinValue is 0x8000, giving 00 80.
      Assert.Equal(new byte[] { 0, 0xFE, 0xFF, 0x34, 0x12, 0x00, 0x80 }, bytes);
      short[] shortsBack = new short[3];
      // For the reverse call the order is source bytes, byte offset, target start and count.
      shortsBack.FromByteArray(bytes, 1, 0, 3);
      Assert.Equal(shorts, shortsBack);

      ushort[] ushorts = { 0xFFFE, 0x0102 };
      byte[] ubytes = new byte[4];
      ushorts.ToByteArray(0, 2, ubytes, 0);
      // 0xFFFE gives FE FF and 0x0102 gives 02 01, each value taking two bytes low first.
      Assert.Equal(new byte[] { 0xFE, 0xFF, 0x02, 0x01 }, ubytes);
      ushort[] ushortsBack = new ushort[2];
      ushortsBack.FromByteArray(ubytes, 0, 0, 2);
      Assert.Equal(ushorts, ushortsBack);

      bool[] bools = { true, false, true };
      byte[] bbytes = new byte[3];
      bools.ToByteArray(0, 3, bbytes, 0);
      Assert.Equal(new byte[] { 1, 0, 1 }, bbytes);
      bool[] boolsBack = new bool[3];
      // On reading, any non-zero byte (7, 0xFF) becomes true, so only the written direction is
      // strict 0/1.
      boolsBack.FromByteArray(new byte[] { 7, 0, 0xFF }, 0, 0, 3);
      Assert.Equal(bools, boolsBack);
    }

    [Fact]
    public void NullableBoolKeepsThreeStates()
    {
      bool?[] values = { true, null, false };
      byte[] bytes = new byte[3];
      values.ToByteArray(0, 3, bytes, 0);
      // null is written as 0xFF, true as 1 and false as 0, which lets the three states survive the
      // round trip.
      Assert.Equal(new byte[] { 1, 0xFF, 0 }, bytes);
      bool?[] back = new bool?[3];
      back.FromByteArray(bytes, 0, 0, 3);
      Assert.Equal(values, back);
    }

    [Fact]
    public void IsBetweenOnBytesIncludesTheBounds()
    {
      // byte.CompareTo gives the difference, not -1, 0 or 1
      Assert.False(((byte)10).IsBetween((byte)1, (byte)5));
      // The bounds may come in either order: (5, 1) acts as the range 1..5, and 0 lies outside it.
      Assert.False(((byte)0).IsBetween((byte)5, (byte)1));
      Assert.True(((byte)3).IsBetween((byte)5, (byte)1));
      // The upper bound itself counts as inside.
      Assert.True(((byte)5).IsBetween((byte)1, (byte)5));
    }
  }

  public class DataRowHelperTests
  {
    [Fact]
    public void LenientReadsGiveTheDefault()
    {
      var table = new DataTable();
      table.Columns.Add("Name", typeof(string));
      table.Columns.Add("Zahl", typeof(int));
      table.Columns.Add("Lang", typeof(long));
      // GetIntIdx builds the column name from a base name and an index in parentheses: "X" with 3
      // reads column "X(3)".
      table.Columns.Add("X(3)", typeof(int));
      DataRow row = table.Rows.Add("abc", 42, 7L, 9);
      DataRow empty = table.Rows.Add(DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value);

      Assert.Equal("abc", DataRowHelper.GetString(row, "Name"));
      // With no default given, a present int cell is returned as stored.
      Assert.Equal(42, DataRowHelper.GetInt(row, "Zahl"));
      Assert.Equal(9, DataRowHelper.GetIntIdx(row, "X", 3));
      // no conversion: a long cell read as int gives the default
      Assert.Equal(-1, DataRowHelper.GetInt(row, "Lang", -1));
      // a missing column gives the default
      Assert.Equal("def", DataRowHelper.GetString(row, "Fehlt", "def"));
      // A missing column with no explicit default gives the type's default, here Guid.Empty.
      Assert.Equal(Guid.Empty, DataRowHelper.GetGuid(row, "Fehlt"));
      // DBNull gives the default
      Assert.Equal("", DataRowHelper.GetString(empty, "Name"));
      Assert.Equal(DateTime.MinValue, DataRowHelper.GetDateTime(empty, "Name"));
      // An explicit default (1.5f) is returned for a DBNull cell even though the column is an int
      // column.
      Assert.Equal(1.5f, DataRowHelper.GetSingle(empty, "Zahl", 1.5f));
    }
  }

  public class BoolValueTests
  {
    [Fact]
    public void AvailabilityAndBitRange()
    {
      bool available = false;
      // The third argument is asked on every ToString, so flipping the captured local changes the
      // text without touching Value.
      var value = new BoolValue(5, true, () => available);
      Assert.True(value.Value);
      // While the callback returns false, ToString reports "Not Available" even though Value is
      // true.
      Assert.Equal("Not Available", value.ToString());
      available = true;
      Assert.Equal("True", value.ToString());

      // Bit numbers 128 and -1 are both rejected with ArgumentException.
      Assert.Throws<ArgumentException>(() => new BoolValue(128, false));
      Assert.Throws<ArgumentException>(() => new BoolValue(-1, false));
    }

    [Fact]
    public void ArraySlotsByDefaultAndBit()
    {
      // BoolValueArray keeps two slot arrays, BoolValueF and BoolValueT, one for each constructor
      // default, indexed by bit number.
      var array = new BoolValueArray();
      var falseAt3 = new BoolValue(3, false);
      var trueAt3 = new BoolValue(3, true);
      Assert.True(array.Add(falseAt3));
      // The same bit 3 may be added twice because the two values have different defaults and so
      // land in different arrays.
      Assert.True(array.Add(trueAt3));
      Assert.Same(falseAt3, array.BoolValueF[3]);
      Assert.Same(trueAt3, array.BoolValueT[3]);
      Assert.True(array.Contains(trueAt3));
      // Bit 4 was never added, so Contains is false even though a value with default true exists.
      Assert.False(array.Contains(new BoolValue(4, true)));

      // A second value with bit 3 and default true finds its slot taken and throws
      // ProgrammersException; the message names the slot as "[3]".
      var ex = Assert.Throws<ProgrammersException>(() => array.Add(new BoolValue(3, true)));
      Assert.Contains("[3]", ex.Message);
    }
  }

  public class IniFileTests
  {
    [Fact]
    public void MissingReadsDefaultSaveCreatesRemoveResets()
    {
      // A fresh folder named by a GUID holds the ini, so no earlier run can leave values behind;
      // the folder does not exist yet when the first save runs.
      string dir = Path.Combine(Path.GetTempPath(), "ini-" + Guid.NewGuid().ToString("N"));
      string ini = Path.Combine(dir, "Settings.ini");

      // The file does not exist yet, so the read returns the given default true.
      Assert.True(IniFile.GetSettingIniNoMsgBox("RenderModeSoftwareOnly", "Fenster", true, ini));
      // Saving into a not yet existing folder must create both the folder and the file for the
      // reads below to succeed.
      IniFile.SaveSettingIni("RenderModeSoftwareOnly", "Fenster", false, ini);
      IniFile.SaveSettingIni("Culture", "Benutzer", "de-DE", ini);
      Assert.False(IniFile.GetSettingIniNoMsgBox("RenderModeSoftwareOnly", "Fenster", true, ini));
      Assert.Equal("de-DE", IniFile.GetSettingIniNoMsgBox("Culture", "Benutzer", "", ini));
      // a key of another section is not found
      Assert.Equal("x", IniFile.GetSettingIniNoMsgBox("Culture", "Fenster", "x", ini));

      // Write goes to the section set in SectionName; the static reader sees the value once the
      // using block has disposed the instance.
      using (var file = new IniFile(ini))
      {
        file.SectionName = "WirelessHostedNetwork";
        file.Write("SSID", "symelia WLAN A1");
      }
      Assert.Equal("symelia WLAN A1", IniFile.GetSettingIniNoMsgBox("SSID", "WirelessHostedNetwork", "", ini));

      IniFile.RemoveSettingIni("Culture", "Benutzer", ini);
      // After RemoveSettingIni the key is gone, so the read falls back to the default "en".
      Assert.Equal("en", IniFile.GetSettingIniNoMsgBox("Culture", "Benutzer", "en", ini));
      Directory.Delete(dir, true);
    }
  }

  public class WlanTextTests
  {
    [Fact]
    public void GetXmlElementReadsAWlanProfile()
    {
      // The profile holds two name elements: the profile name first, then the SSID name under
      // SSIDConfig/SSID.
      string profile = "<?xml version=\"1.0\"?><WLANProfile xmlns=\"http://www.microsoft.com/networking/WLAN/profile/v1\">" +
        "<name>symelia WLAN A1-adhoc</name><SSIDConfig><SSID><name>symelia WLAN A1</name></SSID></SSIDConfig>" +
        "<connectionType>IBSS</connectionType><MSM><security><sharedKey><keyMaterial>1234567890</keyMaterial></sharedKey></security></MSM></WLANProfile>";

      // With one element name, the first match in the document is returned, which is the profile
      // name, not the SSID name.
      Assert.Equal("symelia WLAN A1-adhoc", profile.GetXmlElement("name"));
      // A parent name limits the search to elements inside that parent, so this gives the SSID
      // name.
      Assert.Equal("symelia WLAN A1", profile.GetXmlElement("SSID", "name"));
      Assert.Equal("1234567890", profile.GetXmlElement("keyMaterial"));
      // An element that does not exist gives the empty string, not null.
      Assert.Equal("", profile.GetXmlElement("connectionMode"));
      // keyMaterial exists, but not inside SSIDConfig, so the scoped search finds nothing.
      Assert.Equal("", profile.GetXmlElement("SSIDConfig", "keyMaterial"));
    }

    [Fact]
    public void KeyCodingIsSymmetricAndPrintable()
    {
      string ssid = "symelia WLAN B8191 ~";
      // The number is the key of the coding; 8191 is the largest class B subnet number used
      // elsewhere.
      string coded = ssid.CodeOrDecodeString20To7E(8191);

      Assert.NotEqual(ssid, coded);
      // Every coded character stays in the printable range from space to tilde, even for the two
      // characters at the ends of that range in the input.
      Assert.All(coded, c => Assert.InRange(c, ' ', '~'));
      // Coding twice with the same number restores the input, so the one method both codes and
      // decodes.
      Assert.Equal(ssid, coded.CodeOrDecodeString20To7E(8191));
      Assert.NotEqual(coded, ssid.CodeOrDecodeString20To7E(8190));
      // Each character becomes two uppercase hex digits (A=41, ~=7E, space=20); with an empty
      // separator the pairs are joined directly.
      Assert.Equal("417E20", "A~ ".ToHexString(string.Empty));
      // The separator only goes between pairs, not after the last one.
      Assert.Equal("41-7E", "A~".ToHexString("-"));
    }
  }

  public class UPBytesTests
  {
    [Fact]
    public void LittleEndianValuesAnsiTextAndArrays()
    {
      byte[] data = { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x88, 0x34, 0x12 };
      // Eight bytes are read with data[0] as the lowest byte; the top byte 0x88 has its high bit
      // set, so the expected long is negative and needs unchecked.
      Assert.Equal(unchecked((long)0x8807060504030201), UP.ByteArrayToInt64(data, 0));
      // The two bytes at offset 8, 34 12, are read low byte first as 0x1234.
      Assert.Equal((ushort)0x1234, data.ByteArrayToUInt16(8));
      // 0xBEEF is written as EF BE at offsets 1 and 2; byte 0 keeps 0x01.
      UP.UInt16ToByteArray(0xBEEF, data, 1);
      Assert.Equal(new byte[] { 0x01, 0xEF, 0xBE }, new[] { data[0], data[1], data[2] });

      // an error quit: Windows-1252 text up to the first NUL
      byte[] text = { 0xFF, 0xFF, (byte)'F', 0xE4, (byte)'h', (byte)'l', 0, (byte)'x' };
      // Decoding starts at index 2 and stops at the NUL at index 6; 0xE4 is ä in Windows-1252.
      Assert.Equal("Fähl", UP.ByteArrayToStringAnsiWesternEurope(text, 2));
      // From index 7 there is no NUL, so the text runs to the end of the array.
      Assert.Equal("x", UP.ByteArrayToStringAnsiWesternEurope(text, 7));

      float first, second;
      // Two singles are packed into one double and unpacked again; both come back equal to what
      // went in.
      UP.DoubleToTwoSingle(UP.TwoSingleToDouble(1.5f, -2.25f), out first, out second);
      Assert.Equal(1.5f, first);
      Assert.Equal(-2.25f, second);

      int[] grown = null;
      // A null array is allocated at the requested length, filled with zeros.
      UP.ResizeArray(ref grown, 2);
      Assert.Equal(new int[2], grown);
      // Two nulls compare equal; null against an array is unequal; arrays of the same length
      // differ on a single element.
      Assert.True(((byte[])null).CompareArray(null));
      Assert.False(new byte[] { 1 }.CompareArray(null));
      Assert.False(new short[] { 1, 2 }.CompareArray(new short[] { 1, 3 }));
    }
  }

  public class AdoTblTests
  {
    /// <summary>
    /// The smallest Ado in the place of Jet or Sql: tables live only in memory, an update accepts
    /// the changes as a data adapter does.
    /// </summary>
    class MemoryAdo : Ado
    {
      public MemoryAdo() : base("Speicher", false, false, false, null) { }
      /// <summary>
      /// Any database error is rethrown, so it fails the test instead of being handled silently.
      /// </summary>
      protected override void ExceptionHandler(Exception aException) { throw aException; }
      public override bool OpenDatabase() { return true; }
      public override bool DeleteDatabase(int aTimeout) { return false; }
      protected override DataTable GetSchemaTables() { return new DataTable(); }
      protected override bool Update(AdoTbl aTbl, object aAdapter) { return _Update(aTbl); }
      /// <summary>
      /// AcceptChanges turns added and modified rows into unchanged ones and removes rows marked
      /// deleted, as a data adapter update does after writing.
      /// </summary>
      public override bool _Update(AdoTbl aTbl) { aTbl._dataTable.AcceptChanges(); return true; }
      public override bool _Update(AdoTbl aTbl, string aColumnName) { return _Update(aTbl); }
      public override bool _UpdateSchema(DataTable aTbl) { return true; }
      protected override object FillDataset(string aTableName) { return null; }
      protected override void CreateTable(string aTableName, Type aAdoTblType) { }
      protected override void DropTable(string aTableName) { }
      public override bool RenameColumn(string aTableName, string aOldColumnName, string aNewColumnName) { return false; }
    }

    [Fact]
    public void RecordWithValuesFoundAfterDeleteAndNaNByIndex()
    {
      // The table starts with only the ID column; the later reads of Name, Kraft and Weg succeed
      // all the same.
      var table = new DataTable("Personen");
      table.Columns.Add(AdoTblID.MDB_ID, typeof(int));
      var persons = new AdoTblID(new MemoryAdo(), table, false, false, false, AdoTblID.AddRecordNewID.FirstFree, LogMode.StdLogFile);

      Assert.True(persons.AddNewRecord(new NameValueStruct("Name", "Anna")));
      Assert.True(persons.AddNewRecord(new NameValueStruct("Name", "Bob")));
      // With FirstFree the second record gets ID 2, and the newly added record becomes the current
      // one.
      Assert.Equal(2, persons.GetID());
      Assert.Equal("Bob", persons.GetString("Name"));
      Assert.True(persons.Update());

      // the row before the match is deleted, not yet written
      table.Rows[0].Delete();
      // Row 0 is marked deleted, and a DataTable throws when a deleted row's values are read, so
      // the search must pass over it to find ID 2.
      Assert.True(persons.FindIDRecord(2));
      Assert.Equal("Bob", persons.GetString("Name"));
      // The only row with ID 1 is deleted, so it counts as absent.
      Assert.False(persons.FindIDRecord(1));

      Assert.True(persons.SetValueIdx("Kraft", 3, float.NaN));
      // NaN written into an indexed value must come back as NaN for float and double.
      Assert.True(float.IsNaN(persons.GetSingleIdx("Kraft", 3)));
      Assert.True(persons.SetValueIdx("Weg", 3, double.NaN));
      Assert.True(double.IsNaN(persons.GetDoubleIdx("Weg", 3)));
    }

    [Fact]
    public void FirstFreeIdAfterDeleteAndCopyWithTextGuid()
    {
      var table = new DataTable("Geraete");
      table.Columns.Add(AdoTblID.MDB_ID, typeof(int));
      table.Columns.Add("GUID", typeof(string));
      var devices = new AdoTblID(new MemoryAdo(), table, false, false, false, AdoTblID.AddRecordNewID.FirstFree, LogMode.StdLogFile);

      Assert.True(devices.AddNewRecord());
      Assert.True(devices.AddNewRecord());
      Assert.True(devices.Update());
      // ID 2 is deleted, not yet written: ID 1 stays taken
      table.Rows[1].Delete();
      // The deleted row's ID 2 counts as free again under FirstFree, so the new record reuses it.
      Assert.True(devices.AddNewRecord());
      Assert.Equal(2, devices.GetID());

      string guid = Guid.NewGuid().ToString();
      Assert.True(devices.FindIDRecord(1));
      Assert.True(devices.SetValue("GUID", guid));
      // The column named in the second argument is not taken over: the copy gets the next free ID,
      // 3, since 1 and 2 are taken, and becomes current.
      Assert.True(devices.CopyRecord(devices, AdoTblID.MDB_ID));
      Assert.Equal(3, devices.GetID());
      // The GUID is held as text and copied unchanged.
      Assert.Equal(guid, devices.GetString("GUID"));
    }

    [Fact]
    public void BlankJetDatabaseIsAResource()
    {
      // Jet writes it when it creates a new database
      byte[] mdb = Res.Empty_mdb;
      // The resource is 98304 bytes, 96 KiB.
      Assert.Equal(98304, mdb.Length);
      // Bytes 4 to 18 hold the ASCII signature that marks a Jet database file.
      Assert.Equal("Standard Jet DB", Encoding.ASCII.GetString(mdb, 4, 15));
    }
  }
}
