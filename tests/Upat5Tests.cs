/*
 * Tests for the Upat5 network naming, subnet addressing, config info serialisation, measurement
 * buffers and playback. NetworkStringTests check the two text forms of a net class and subnet
 * number in both directions and the addresses derived from them. ConfigInfoTests build one sample
 * config and check its byte layout, round trip and tolerant comparison. MeasurementBufferTests
 * cover CMWFFArr resizing, special slots and averaging. PlayBackTests call private Upat5WLAN
 * methods through reflection on an object made without running its constructors.
 */
using System;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using Upat5;
using Xunit;

namespace Tests
{
  public class NetworkStringTests
  {
    [Fact]
    public void NetzwerkAndSsidStringsBothWays()
    {
      Assert.Equal("A12", Upat5WLAN.NetClassAndSubnetNumberToNetzwerkString(Upat5WLAN.ENetClass.ClassA, 12));
      Assert.Equal("symelia WLAN B8191", Upat5WLAN.NetClassAndSubnetNumberToSsidString(Upat5WLAN.ENetClass.ClassB, 8191));
      // 8192 is beyond the class B range; the formatting methods return "" instead of throwing.
      Assert.Equal("", Upat5WLAN.NetClassAndSubnetNumberToNetzwerkString(Upat5WLAN.ENetClass.ClassB, 8192));
      Assert.Equal("", Upat5WLAN.NetClassAndSubnetNumberToSsidString(Upat5WLAN.ENetClass.None, 1));

      Upat5WLAN.ENetClass netClass;
      int number;
      // 16383 is still valid for class A.
      Assert.True(Upat5WLAN.NetzwerkStringToNetClassAndSubnetNumber("A16383", out netClass, out number));
      Assert.Equal(Upat5WLAN.ENetClass.ClassA, netClass);
      Assert.Equal(16383, number);
      Assert.True(Upat5WLAN.SsidStringToNetClassAndSubnetNumber("symelia WLAN B3", out netClass, out number));
      Assert.Equal(Upat5WLAN.ENetClass.ClassB, netClass);
      Assert.Equal(3, number);

      // These are rejected: no digits, a non-digit, an unknown class letter, 16384 for class A,
      // 8192 for class B, and a negative number. Each failure also resets netClass to None.
      foreach (string invalid in new[] { "A", "Ax", "C5", "A16384", "B8192", "B-1" })
      {
        Assert.False(Upat5WLAN.NetzwerkStringToNetClassAndSubnetNumber(invalid, out netClass, out number));
        Assert.Equal(Upat5WLAN.ENetClass.None, netClass);
      }
      // An SSID without the expected prefix is not parsed.
      Assert.False(Upat5WLAN.SsidStringToNetClassAndSubnetNumber("other WLAN B3", out netClass, out number));
    }

    [Fact]
    public void FillSubnet8ClassAAndBAndRange()
    {
      Upat5WLAN.CSubnet8 a = Upat5WLAN.FillSubnet8(Upat5WLAN.ENetClass.ClassA, 1);
      Assert.Equal("10.222.0.9", a.IpPC.ToString());
      Assert.Equal("10.222.0.10", a.IpLinks.ToString());
      Assert.Equal("10.222.0.11", a.IpRechts.ToString());
      Assert.Equal("10.222.0.12", a.IpZusatz.ToString());
      Assert.Equal("10.222.0.13", a.IpZusatz2.ToString());
      Assert.Equal("255.255.255.248", a.SubnetMask.ToString());
      Assert.Equal("symelia WLAN A1", a.SsidString);

      // Class B uses the 172.22 prefix with the same offsets inside the subnet.
      Upat5WLAN.CSubnet8 b = Upat5WLAN.FillSubnet8(Upat5WLAN.ENetClass.ClassB, 1);
      Assert.Equal("172.22.0.9", b.IpPC.ToString());
      Assert.Equal("172.22.0.10", b.IpLinks.ToString());

      IPAddress ip, mask;
      // Parsing the SSID gives the PC address of the same subnet that FillSubnet8 built.
      Assert.True(Upat5WLAN.SsidStringToIPAddressesAndSubnetMasks("symelia WLAN B1", out ip, out mask));
      Assert.Equal(b.IpPC, ip);

      // Unlike the string methods, FillSubnet8 throws for numbers out of range.
      Assert.Throws<System.ArgumentOutOfRangeException>(() => Upat5WLAN.FillSubnet8(Upat5WLAN.ENetClass.ClassA, 16384));
      Assert.Throws<System.ArgumentOutOfRangeException>(() => Upat5WLAN.FillSubnet8(Upat5WLAN.ENetClass.ClassB, -1));
    }
  }

  public class ConfigInfoTests
  {
    static Upat5WLAN.TConfigInfo Sample()
    {
      var ci = new Upat5WLAN.TConfigInfo();
      ci.Fixed.SensorType = IICTyp.SS240;
      ci.Fixed.SensorMaxPressure = 6400;
      ci.Fixed.UpatSoftwareVersion = 0x01020304;
      // This value does not survive the round trip; the read-back date is 0.
      ci.Fixed.SensorDateOfManufacture = long.MaxValue;
      ci.SBoundaryPoints = new[] { Point(1, 2), Point(-3, 4), Point(5, -6) };
      ci.SLines = new short[] { 700, -1, 3800 };
      ci.SColumns = new short[] { 1200, 3099 };
      ci.SExists = new[] { true, false, true, true };
      return ci;
    }

    static Upat5WLAN.TCIPoint Point(short aX, short aY)
    {
      return new Upat5WLAN.TCIPoint { X = aX, Y = aY };
    }

    [Fact]
    public void ToByteArrayFromByteArrRoundTrip()
    {
      Upat5WLAN.TConfigInfo ci = Sample();
      byte[] blob = ci.ToByteArray();

      // fixed block of 170 bytes (IICTyp is 2 bytes), then 3 points, 3 lines, 2 columns, 4 exists
      Assert.Equal(170, ci.Fixed.Length);
      // 170 + 3 points × 4 + 3 lines × 2 + 2 columns × 2 + 4 flags × 1 = 196 bytes: a point is two
      // shorts, a line or column one short, an exists flag one byte.
      Assert.Equal(170 + 3 * 4 + 3 * 2 + 2 * 2 + 4, blob.Length);
      Assert.Equal(8, blob[44]);
      Assert.Equal(0, blob[45]);

      var back = new Upat5WLAN.TConfigInfo();
      Assert.True(back.FromByteArr(blob, 0));
      Assert.Equal(IICTyp.SS240, back.Fixed.SensorType);
      Assert.Equal(6400, back.Fixed.SensorMaxPressure);
      Assert.Equal(0x01020304u, back.Fixed.UpatSoftwareVersion);
      Assert.Equal(0, back.Fixed.SensorDateOfManufacture);
      Assert.Equal(ci.SBoundaryPoints, back.SBoundaryPoints);
      Assert.Equal(ci.SLines, back.SLines);
      Assert.Equal(ci.SColumns, back.SColumns);
      Assert.Equal(ci.SExists, back.SExists);
      // With strict comparison, a config equals its own round trip.
      Assert.True(ci.FlexEqual(back, false));

      // a blob with a shorter fixed block is no config info
      blob[0] = 100;
      Assert.False(new Upat5WLAN.TConfigInfo().FromByteArr(blob, 0));
      // Twenty zero bytes are too short to hold a config info.
      Assert.False(new Upat5WLAN.TConfigInfo().FromByteArr(new byte[20], 0));
    }

    [Fact]
    public void FlexEqualAllowsOnlyTheClosingPoint()
    {
      Upat5WLAN.TConfigInfo open = Sample();
      Upat5WLAN.TConfigInfo closed = Sample();
      closed.SBoundaryPoints = new[] { Point(1, 2), Point(-3, 4), Point(5, -6), Point(1, 2) };

      // With true, one extra last point equal to the first is tolerated; with false, the differing
      // point count makes them unequal.
      Assert.True(open.FlexEqual(closed, true));
      Assert.False(open.FlexEqual(closed, false));

      Upat5WLAN.TConfigInfo otherLines = Sample();
      otherLines.SLines[1] = 0;
      // The flexibility covers only the boundary points: a changed line or exists flag still makes
      // the configs unequal.
      Assert.False(open.FlexEqual(otherLines, true));
      Upat5WLAN.TConfigInfo otherExists = Sample();
      otherExists.SExists[1] = true;
      Assert.False(open.FlexEqual(otherExists, false));
    }

    [Fact]
    public void VersionTexts()
    {
      var cif = new Upat5WLAN.TConfigInfoFixed();
      cif.UpatSoftwareVersion = 0x01020304;
      cif.UpatBootloaderVersion = 0x05060708;
      cif.UpatHardwareVersion = 0x0A0B;
      cif.UpatWlanFWVersion_Haupt = 3;
      cif.UpatWlanFWVersion_Neben = 14;
      cif.UpatWlanFWVersion_Revision = 7;
      cif.UpatUnitNumber = 5;
      cif.UpatUnitNumber_High = 1;
      cif.SensorSoftwareVersion = 0xFF000001;

      // 0x01020304 is read byte by byte from the top: 1.2.3, then "Rev." and the low byte 4.
      Assert.Equal("1.2.3 Rev. 4", Upat5WLAN.GetUpatSoftwareVersion(cif));
      Assert.Equal("5.6.7 Rev. 8", Upat5WLAN.GetUpatBootloaderVersion(cif));
      // The hardware version is the high and low byte of 0x0A0B in decimal: 10.11.
      Assert.Equal("10.11", Upat5WLAN.GetUpatHardwareVersion(cif));
      Assert.Equal("3.14 Rev. 7", Upat5WLAN.GetWlanFirmwareVersion(cif));
      // The high part counts in units of 2^32: 1 × 4294967296 + 5 = 4294967301.
      Assert.Equal("4294967301", Upat5WLAN.GetUpatUnitNumber(cif));
      // The top byte 0xFF is read as an unsigned 255.
      Assert.Equal("255.0.0 Rev. 1", Upat5WLAN.GetSensorSoftwareVersion(cif));
      // An unset date (0) gives an empty string.
      Assert.Equal("", Upat5WLAN.GetUpatDateOfManufacture(cif));
    }
  }

  public class MeasurementBufferTests
  {
    [Fact]
    public void ReDimWithAndWithoutPreserveAndSpecialSlots()
    {
      var arr = new CMWFFArr(3);
      // The position array holds count + 1 entries, slots 0 to 3 for a count of 3.
      Assert.Equal(4, arr.MWFFArrPos.Length);
      arr[1].MWF[0].MW[7] = 99;
      arr[1].HasMW[0] = true;

      // Growing to 5 with preserve keeps slot 1's values and fills the new slots with frames.
      arr.ReDim(5, true);
      Assert.Equal(6, arr.MWFFArrPos.Length);
      Assert.Equal(99, arr[1].MWF[0].MW[7]);
      Assert.NotNull(arr[5].MWF[1]);

      // Without preserve every slot is reset, values and HasMW flags alike.
      arr.ReDim(5, false);
      Assert.Equal(0, arr[1].MWF[0].MW[7]);
      Assert.False(arr[1].HasMW[0]);

      // -1 and -2 are two frames of their own
      arr[-1].MWF[0].MW[0] = 1;
      // Slots -1 and -2 lie outside the position array and keep separate frames.
      arr[-2].MWF[0].MW[0] = 2;
      Assert.Equal(1, arr[-1].MWF[0].MW[0]);
      Assert.Equal(2, arr[-2].MWF[0].MW[0]);

      // a read past the end gives a new empty frame that is not stored
      arr[10].MWF[0].MW[0] = 5;
      Assert.Equal(0, arr[10].MWF[0].MW[0]);
      // Writing past the end throws, while reading past the end gives a throwaway frame.
      Assert.Throws<System.IndexOutOfRangeException>(() => arr[10] = new CMWFF(P.IIC, P.SensorAnz));
    }

    [Fact]
    public void DuSchniAveragesOnlyExistingSensors()
    {
      var messung = new CMessung();
      // Frames 0 and 1 exist after the resize; only frame 1 gets values.
      messung.ReDimMWFF(1, false);
      messung.SensorExist[0][0] = true;
      messung.SensorExist[0][2] = true;
      messung.MWFFArr[1].MWF[0].MW[0] = 10;
      // Sensor 1 is not marked as existing, so its 1000 stays out of the average.
      messung.MWFFArr[1].MWF[0].MW[1] = 1000;
      messung.MWFFArr[1].MWF[0].MW[2] = 20;
      messung.MWFFArr[1].MWF[1].MW[0] = 50;

      messung.DuSchni();

      // Only sensors 0 and 2 count: (10 + 20) / 2 = 15.
      Assert.Equal(15f, messung.MWFFArr[1].DuSchni[0]);
      // Set 1 has no existing sensors, so its 50 is ignored and its average is 0.
      Assert.Equal(0f, messung.MWFFArr[1].DuSchni[1]);
      // Frame 0 holds no values, so its average stays 0.
      Assert.Equal(0f, messung.MWFFArr[0].DuSchni[0]);
    }
  }

  public class PlayBackTests
  {
    static object Call(Upat5WLAN aUpat5, string aMethod, params object[] aArgs)
    {
      // Looks up a private instance method by name and invokes it on the given object.
      return typeof(Upat5WLAN).GetMethod(aMethod, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(aUpat5, aArgs);
    }

    static void Set(Upat5WLAN aUpat5, string aField, object aValue)
    {
      typeof(Upat5WLAN).GetField(aField, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(aUpat5, aValue);
    }

    [Fact]
    public void PlayBackFrameBeforeAnyOnlineMeasurement()
    {
      // the constructors need a window, so the fields they set are set here
      var upat5 = (Upat5WLAN)FormatterServices.GetUninitializedObject(typeof(Upat5WLAN));
      // These values match the CMWFF(2, 240) frames below: two sensor sets of 240 sensors.
      Set(upat5, "UpatMaxAnz", 2);
      Set(upat5, "SensorAnz", 240);
      Set(upat5, "Subnet", new Upat5WLAN.CSubnet8());
      var frames = new CMWFF[3];
      for (int i = 0; i < frames.Length; i++)
      {
        frames[i] = new CMWFF(2, 240);
      }
      frames[0].TimeStamp = new DateTime(2024, 1, 1);
      TimeSpan cycle = TimeSpan.FromMilliseconds(10);
      // One cycle after frame 0's timestamp is the time the test expects to land in slot 1.
      DateTime first = frames[0].TimeStamp + cycle;

      // no device answers the request here; it is armed as while the request waits for the quit
      Assert.False(upat5.SendMeasurementData(frames, SensorSet.Links, first, cycle, new byte[] { 1 }));
      // Arms playback for these frames and the Links set, as a pending request would.
      Call(upat5, "SetPlayBack", frames, SensorSet.Links);

      // the device's frame for slot 1: timestamp, 2 bytes, 240 values of 0
      byte[] payload = new byte[10 + 360];
      // The ticks of first go at offset 0, so the frame carries the timestamp expected for slot 1.
      BitConverter.GetBytes(first.Ticks).CopyTo(payload, 0);
      Call(upat5, "AddMeasurementData", SensorSet.Links, payload, 0, payload.Length, true, TMeasurementDataMode.PlayBack);

      // Slot 1 must now hold values for set 0, be flagged as playback and carry the payload's
      // timestamp.
      Assert.True(frames[1].HasMW[0]);
      Assert.True(frames[1].IsPlayBack[0]);
      Assert.Equal(first, frames[1].TimeStamp);
    }
  }
}
