/*
 * Runs a UDP link between this PC and up to four wireless measurement units, each held in one
 * SensorSet slot of a small subnet that is worked out from a net class and a subnet number. The
 * second constructor reads the stored settings and lets the user pick and set up a WLAN adapter in
 * the chosen mode. Both constructors then bind a UdpClient to the PC address and start a receive
 * thread. Each datagram goes from ReceiveThreadMethod to PacketProcessing, which checks its length
 * and CRC, and then either straight to DataSetProcessing or first through AddPacket, which joins
 * multi-part messages. SendData splits outgoing payloads into framed parts and can wait for an
 * acknowledgement, which the receive thread reports through WaitForQuit_Lock. A one-second
 * dispatcher timer pings silent units, retries the connection and drops stale partial messages;
 * sign-of-life times drive LivingUpats, the registration sequence and the grouping of measurement
 * frames in DSDataBuf by timestamp.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using GARBELIOControls;
using Common;

namespace Upat5
{
	public class Upat5WLAN : Upat
	{
		/// <summary>
		/// FindWindow looks for a window with exactly this caption, so the trailing spaces are part
		/// of the match.
		/// </summary>
		internal const string s_WirelessHostedNetworkUWPCaption = "WirelessHostedNetworkUWP   ";
		/// <summary>
		/// Sent as wParam with the registered window message that carries the owner's window handle
		/// in SendWirelessHostedNetworkUWPsymeliaHandle.
		/// </summary>
		const int umt_Handle32 = 8;
		/// <summary>
		/// Returned by WlanKey in every mode except InfraViaMicrosoftWiFiDirectVirtualAdapter,
		/// which derives its key from the SSID.
		/// </summary>
		public const string DefWlanKey = "1234567890";
		public const int SyncIdx = 228;
		/// <summary>
		/// Appended to the SSID to form the profile name in ad-hoc mode, both when the profile is
		/// written in SetWlanProfile and when ConnectWlan connects with it.
		/// </summary>
		public const string s_adhoc_post = "-adhoc";
		/// <summary>
		/// Every unit SSID is this prefix followed by "A" or "B" and the subnet number, e.g. prefix
		/// + "A12"; SsidStringToNetClassAndSubnetNumber strips it again.
		/// </summary>
		public const string s_symelia_WLAN_Pre = "symelia WLAN ";
		/// <summary>
		/// Upper bound on the bitmap length accepted by SendMeasurementData.
		/// </summary>
		public const int MeasurementData_1B_BitmapBytes = 64;

		private enum VHErr
		{
			Exception = -100,
			AnzCmdLineArgs = -99,
			NoWlanInterface = -98,
			WlanInterfaceNotFound = -97,
			StopHostedNetwork = -96,
			DisableWlanAdapter = -95,
			EnableWlanAdapter = -94,
			CreateHostedNetwork = -93,
			StartHostedNetwork = -92,
			SetIPHostedNetwork = -91,
			UnavailableHostedNetwork = -90,
			IniFileArgs = -89
		}

		/// <summary>
		/// None means no network has been chosen: CreateUdpClient(aNetClass, ...) refuses it,
		/// FillSubnet8 throws for it, and Timer1sec_Tick then skips reconnect attempts.
		/// </summary>
		public enum ENetClass
		{
			None = 0,
			ClassA = 1,
			ClassB = 2
		}

		/// <summary>
		/// The PC binds to LocalPortNum. PacketProcessing accepts datagrams only from
		/// RemotePortNum, so the DHCP source ports below are mapped to it in the receive thread
		/// before processing.
		/// </summary>
		const int LocalPortNum = 62740;
		const int RemotePortNum = 62741;
		/// <summary>
		/// Datagrams from this port are not processed; in the virtual-adapter mode the receive
		/// thread relays them to the living left and right units on the same port.
		/// </summary>
		const int RemotePortNumSync = 62743;
		const int RemotePortNumDHCPLinks = 62750;
		const int RemotePortNumDHCPRechts = 62751;
		const int RemotePortNumDHCPZusatz = 62752;
		const int RemotePortNumDHCPZusatz2 = 62753;
		const int ReceiveBufSize = 2048;
		const bool ShowSignOfLife = true;

		/// <summary>
		/// Set in the constructor from the marshalled head size: 2+4+4+2 = 12 bytes with Pack = 1,
		/// and PacketFrameSize adds the 4 CRC bytes, giving 16.
		/// </summary>
		readonly int PacketHeadSize;
		readonly int PacketFrameSize;

		/// <summary>
		/// Only the low 12 bits of TPacketHead.Type hold this value; bit 0x8000 marks an
		/// acknowledgement, 0x4000 a recording frame and 0x2000 a playback frame. Unknown is sent
		/// only by SendUnknown.
		/// </summary>
		private enum ETyp : ushort
		{
			SignOfLife = 1,
			ErrorsAndWarnungs = 2,
			OffCountDown = 3,
			ConfigInfoRead = 4,
			ConfigInfoWrite = 5,
			Measurement_Old = 6,
			TimeSynchronization = 7,
			Calibration = 8,
			CalibrationPressure = 9,
			CalibrationError = 10,
			MeasurementData_0B = 11,
			ConfigInfoReadX = 20,
			ConfigInfoWriteX = 21,
			Measurement = 22,
			MeasurementData_1B_SendOnly = 27,
			FileRead = 260,
			FileWrite = 261,
			FileDelete = 262,

			Unknown = 0x410e
		}

		/// <summary>
		/// Wire header at the start of every datagram. Length must equal the whole datagram length
		/// including the CRC; the low 31 bits of PartNo give the part index and the top bit marks
		/// the last part.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		struct TPacketHead
		{
			public UInt16 Length;
			public UInt32 ID;
			public UInt32 PartNo;
			public UInt16 Type;
		};
		#region Statistic
		/// <summary>
		/// Counters raised by the receive and send paths and written to the debug log once a second
		/// by Timer1sec_Tick.
		/// </summary>
		public struct TStatistic
		{
			public Int64 PacketOK;
			public Int64 PacketLengthError;
			public Int64 PacketCRCError;
			public Int64 PacketSyntaxError;
			public Int64 GeneralError;
			public Int64 DataSetRemoved;
			public Int64 SendDatagramSync;
			public Int64 SendDatagramSyncSendError;
			public Int64 SendDatagramAsync;
			public Int64 OnSend;
			public Int64 OnReceive;
			public Int64 QuitPacket;
		};
		private TStatistic Statistics;
		#endregion
		/// <summary>
		/// Addresses of one 8-address block as built by FillSubnet8: base+1 for the PC, base+2 to
		/// base+5 for the four unit slots. The ports start at RemotePortNum; in the virtual-adapter
		/// mode the receive thread overwrites addresses and ports with what the units send from.
		/// </summary>
		public class CSubnet8
		{
			public bool OK;
			public ENetClass NetClass;
			public Int32 SubnetNumber;
			public IPAddress IpPC;
			public IPAddress IpLinks;
			public IPAddress IpRechts;
			public IPAddress IpZusatz;
			public IPAddress IpZusatz2;
			public IPAddress SubnetMask;
			public IPAddress IpBroadcast;
			public Int32 PortLinks;
			public Int32 PortRechts;
			public Int32 PortZusatz;
			public Int32 PortZusatz2;
			public string SubnetName;
			public string SsidString;
			/// <summary>
			/// All four unit ports default to the normal remote port; SensorSetToPort reads them
			/// when sending.
			/// </summary>
			public CSubnet8()
			{
				PortLinks = RemotePortNum;
				PortRechts = RemotePortNum;
				PortZusatz = RemotePortNum;
				PortZusatz2 = RemotePortNum;
			}
		}
		/// <summary>
		/// Top bit of PartNo: set on the last part of a message, so a single-part message carries
		/// exactly this value and PacketProcessing passes it straight to DataSetProcessing.
		/// </summary>
		const UInt32 PartNoZeroAndOnly = 0x80000000;
		/// <summary>
		/// Both limits equal GetSubnet8MaxLfdNr for their class: (0x0ae00000 - 0x0ade0000) / 8 - 1
		/// = 16383 and (0xac170000 - 0xac160000) / 8 - 1 = 8191.
		/// </summary>
		internal const Int32 ClassAMaxSubnetNumber = 16383;
		internal const Int32 ClassBMaxSubnetNumber = 8191;

		#region UdpClient
		/// <summary>
		/// Largest datagram SendDatagram accepts; after the 16-byte frame 1254 payload bytes are
		/// left per part (UdpDatagramDataSize).
		/// </summary>
		readonly int UdpDatagramSize = 1270;
		readonly int UdpDatagramDataSize;
		/// <summary>
		/// Handed as state object to BeginSend; DestroyUdpClient clears its UdpClient reference
		/// before closing the socket.
		/// </summary>
		private class TUdpClientReceiveState
		{
			public UdpClient UdpClient;
			public IPEndPoint RemoteIPEP;
		}
		/// <summary>
		/// Replaced by CreateUdpClient and set to null by DestroyUdpClient while the receive thread
		/// may still read it, which is why the thread checks it for null on every loop.
		/// </summary>
		private volatile UdpClient UdpClient;
		private Thread ThreadReceive;
		/// <summary>
		/// Set by DestroyUdpClient; the receive thread checks it after each datagram and before
		/// each pause.
		/// </summary>
		private volatile bool ReceiveThreadMethodEnd;
		private volatile CSubnet8 Subnet;
		private IPEndPoint LocalIPEP;
		private TUdpClientReceiveState UdpClientReceiveState;
		private Byte[] ReceiveBuf;
		#endregion

		#region SignOfLife
		/// <summary>
		/// Last time each slot was heard from. DateTime.MinValue means the slot is not registered,
		/// so the next sign of life starts UpatRegistrationIntern; LivingUpats counts a slot as
		/// alive for 5 s after this time.
		/// </summary>
		volatile DateTime[] SignOfLife;
		/// <summary>
		/// Reset number last reported in a sign-of-life packet per slot; a different number makes
		/// SignOfLifeHandler register the unit again.
		/// </summary>
		volatile UInt16[] SignOfLifeResetNumber;
		#endregion

		#region exchange structs
		/// <summary>
		/// One-slot handshake: SendData fills it and enables it before sending, and
		/// DataSetProcessing on the receive thread disables it when a matching acknowledgement
		/// arrives. Only one acknowledgement can be awaited at a time.
		/// </summary>
		private class TWaitForQuit
		{
			public Boolean Enabled;
			public SensorSet SensorSet;
			public UInt32 ID;
			public UInt32 PartNo;
			public ETyp Typ;
			public Boolean IsOKQuit;
		};
		/// <summary>
		/// A message still being joined from its parts. Data[n] holds the payload of part n;
		/// LastPartInData is set once the part carrying the last-part bit has arrived.
		/// </summary>
		private class CDataSet
		{
			public DateTime TimePacketAdded;
			public UInt32 ID;
			public UInt16 Typ;
			public Boolean LastPartInData;
			public Byte[][] Data;
		};
		/// <summary>
		/// Also serves as the lock object for its own fields.
		/// </summary>
		private TWaitForQuit WaitForQuit_Lock;
		#endregion

		#region DataSet
		/// <summary>
		/// One list per slot of partial messages; the array itself is the lock shared by AddPacket,
		/// PacketProcessing and Timer1sec_Tick.
		/// </summary>
		readonly List<CDataSet>[] DataSet;
		#endregion
		/// <summary>
		/// PC address reported through WirelessHostedNetworkUWPConnected; in the virtual-adapter
		/// mode CreateUdpClient binds to it instead of the computed address.
		/// </summary>
		internal System.Net.IPAddress WirelessHostedNetworkUWPPC;
		/// <summary>
		/// Unit addresses reported as connected, keyed by the address bytes read as UInt32 in
		/// machine byte order.
		/// </summary>
		Dictionary<Int64, Int32> WirelessHostedNetworkUWPUpat5;
		public bool RestartSymelia;
		public bool CreatedWirelessHostedNetwork;
		string WlanPnpInstanceId;
		// held as object, so the class and its static helpers also load where WPF is missing (Mono)
		object OwnerObject;
		Common.WindowWk Owner { get { return (Common.WindowWk)OwnerObject; } set { OwnerObject = value; } }
		readonly string ProgDescription;
		Common.LogMode LogMode;

		/// <summary>
		/// Playback target fields, written together in SetPlayBack under the "MWFFArr" lock and
		/// read under the same lock in AddMeasurementData.
		/// </summary>
		volatile CMWFF[] PlayBackMWFFArr;
		volatile SensorSet PlayBackSensorSet;
		volatile Boolean InPlayBack;

		/// <summary>
		/// Used by SendMeasurement to work out how many measurement cycles lie between two online
		/// frames sent by a unit.
		/// </summary>
		public volatile int Upat5OnlineMaxMessJeSec;
		public bool InCalibration;

		private long TimeLastReset_InterLocked;
		private int UpatMaxAnz;
		private int SensorAnz;
		private DispatcherTimer Timer1sec;
		/// <summary>
		/// Configuration per slot, filled by SendConfigInfoRead. A null entry means the unit was
		/// never read; online frames from that slot are then ignored.
		/// </summary>
		public TConfigInfo[] ConfigInfo;
		/// <summary>
		/// Handoff from the receive thread to SendConfigInfoRead, which clears both before sending
		/// and polls them until one is set.
		/// </summary>
		private volatile TConfigInfo ReceivedConfigInfo;
		private volatile string ReceivedConfigInfoErrString;
		private volatile Byte[] ReceivedFileRead;
		private volatile string ReceivedFileReadErrString;
		private UInt16 CalibrationPressureNow;
		/// <summary>
		/// Measurement cycle in microseconds; 0 keeps IsInMeasurement false, and AddMeasurementData
		/// uses it as the timestamp grid.
		/// </summary>
		private volatile int MeasurementTimeSpan_µs;
		private TMeasurementMode _MeasurementMode;
		/// <summary>
		/// The mode seen by the last online frame; when MeasurementMode differs from it,
		/// AddMeasurementData clears DSDataBuf before inserting.
		/// </summary>
		private TMeasurementMode addMeasurementData_LastOKMeasurementMode;
		/// <summary>
		/// Message ID source for SendData, raised once per message and shared by all its parts.
		/// </summary>
		private UInt32 OwnID;

		/// <summary>
		/// Smallest cycle accepted by the public SendMeasurement.
		/// </summary>
		internal static readonly TimeSpan TS2ms = new TimeSpan(0, 0, 0, 0, 2);

		/// <summary>
		/// Unit configuration as sent on the wire: a fixed header followed by four variable arrays,
		/// each described in the header by a count and a byte offset from the start of the block.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public class TConfigInfo
		{
			public TConfigInfoFixed Fixed;
			public TCIPoint[] SBoundaryPoints;
			public Int16[] SLines;
			public Int16[] SColumns;
			public Boolean[] SExists;
			public TConfigInfo()
			{
				// The header length is its marshalled size, so ToByteArray places the first array
				// right behind it and FromByteArr can check the sender's layout against it.
				Fixed.Length = (UInt16)Marshal.SizeOf(Fixed.GetType());
			}
			/// <summary>
			/// Reads a text file of "Key:value,value,..." lines. Any exception from parsing
			/// propagates to the caller after the file is closed.
			/// </summary>
			public void ReadTxtFile(string aFileName)
			{
				CTextFileRead tc = new CTextFileRead(aFileName, Common.LogModeEx.Exception, System.Text.Encoding.ASCII);
				if (tc.Open(false))
				{
					try
					{
						int I;
						// All fields this parser can set are cleared first, so a key missing from
						// the file leaves its array null or its value zero instead of keeping an
						// older value.
						string[] sa1 = tc.ReadLines();
						//            0001INFO1,V12.02,32mm,Nr:2877<CR><LF>
						//            SohlenRand:69,7,61,1,29,1,19,2,4,4,2,19,1,29,1,61,7<CR><LF>
						//            ZeilenPositionen:700,3799,3800,3801,3802,3803,3804<CR><LF>
						//            SpaltenPositionen:1200,3099,3098,3097,3096,3095,3094,3093,3092,3091,3090,3089,3088,3087,3086,3085,3084,3083,3082,3081,3080,3079,3078,3077<CR><LF>
						//            SensorExist:1,1,1,0,1,0,1,1,0,0,0,1,...<cr><lf>
						//            Sohlenbereiche:111,444,555<cr><lf>
						//            X1000:60000<cr><lf>
						//            Y1000:2400<cr><lf>
						//            SohlenGroesse:2401<cr><lf>
						SBoundaryPoints = null;
						SLines = null;
						SColumns = null;
						SExists = null;
						Fixed.SensorPosLR = 0;
						Fixed.SensorPosMF = 0;
						Fixed.SensorPosVM = 0;
						Fixed.SensorSize1000X = 0;
						Fixed.SensorSize1000Y = 0;
						Fixed.SensorSize = 0;
						if (sa1 != null)
							foreach (string s1 in sa1)
							{
								// Splitting at both ':' and ',' puts the key in sa2[0] and the
								// values from sa2[1] on.
								string[] sa2 = s1.Split(new char[] { ':', ',' });
								switch (sa2[0])
								{
									case "SohlenRand":
										// Values come in X,Y pairs: "SohlenRand:69,7,61,1" gives 4
										// values and two points (69,7) and (61,1); an odd trailing
										// value is dropped by the integer division.
										SBoundaryPoints = new TCIPoint[(sa2.Length - 1) / 2];
										I = 0;
										while (I < SBoundaryPoints.Length)
										{
											SBoundaryPoints[I].X = Int16.Parse(sa2[1 + I * 2]);
											SBoundaryPoints[I].Y = Int16.Parse(sa2[1 + I * 2 + 1]);
											I++;
										}
										break;
									case "ZeilenPositionen":
										// The array is 3 shorter than sa2 and reading starts at
										// sa2[2], so the first and the last value are not stored.
										// For "ZeilenPositionen:700,3799,3800,3801,3802,3803,3804"
										// sa2 has 8 entries and SLines gets 5: 3799 to 3803. A
										// line with fewer than two values gives a negative length,
										// and the allocation throws.
										SLines = new Int16[sa2.Length - 1 - 2];
										I = 0;
										while (I < SLines.Length)
										{
											SLines[I] = Int16.Parse(sa2[I + 1 + 1]);
											I++;
										}
										break;
									case "SpaltenPositionen":
										SColumns = new Int16[sa2.Length - 1 - 2];
										I = 0;
										while (I < SColumns.Length)
										{
											SColumns[I] = Int16.Parse(sa2[I + 1 + 1]);
											I++;
										}
										break;
									case "SensorExist":
										// "0" stores false; any other text stores true.
										SExists = new Boolean[sa2.Length - 1];
										I = 0;
										while (I < SExists.Length)
										{
											SExists[I] = sa2[I + 1] == "0" ? false : true;
											I++;
										}
										break;
									// The three values go in the order VM, MF, LR; fewer than
									// three values make the index throw.
									case "Sohlenbereiche":
										Fixed.SensorPosVM = UInt16.Parse(sa2[1]);
										Fixed.SensorPosMF = UInt16.Parse(sa2[2]);
										Fixed.SensorPosLR = UInt16.Parse(sa2[3]);
										break;
									case "X1000":
										Fixed.SensorSize1000X = UInt16.Parse(sa2[1]);
										break;
									case "Y1000":
										Fixed.SensorSize1000Y = UInt16.Parse(sa2[1]);
										break;
									case "SohlenGroesse":
										Fixed.SensorSize = UInt16.Parse(sa2[1]);
										break;
								}
							}
					}
					finally
					{
						// Closes the file even when a parse error is thrown.
						tc.Close();
					}
				}
			}
			/// <summary>
			/// MemberwiseClone copies the Fixed struct by value, but the four arrays would still be
			/// shared, so each non-null array is copied into a new one.
			/// </summary>
			public TConfigInfo Copy()
			{
				TConfigInfo ki = (TConfigInfo)MemberwiseClone();
				if (SBoundaryPoints != null)
				{
					ki.SBoundaryPoints = new TCIPoint[SBoundaryPoints.Length];
					SBoundaryPoints.CopyTo(ki.SBoundaryPoints, 0);
				}
				if (SLines != null)
				{
					ki.SLines = new Int16[SLines.Length];
					SLines.CopyTo(ki.SLines, 0);
				}
				if (SColumns != null)
				{
					ki.SColumns = new Int16[SColumns.Length];
					SColumns.CopyTo(ki.SColumns, 0);
				}
				if (SExists != null)
				{
					ki.SExists = new Boolean[SExists.Length];
					SExists.CopyTo(ki.SExists, 0);
				}
				return ki;
			}
			/// <summary>
			/// True when all four arrays match. With aAllowLastDiff the boundary points also count
			/// as equal when aKI has exactly one point more, its last point repeats its first, and
			/// the others match in order: 3 points against 4 points whose last equals the first
			/// passes.
			/// </summary>
			public Boolean FlexEqual(TConfigInfo aKI, Boolean aAllowLastDiff)
			{
				Boolean b = false;
				if (aAllowLastDiff && SBoundaryPoints != null && aKI != null && aKI.SBoundaryPoints != null && SBoundaryPoints.Length + 1 == aKI.SBoundaryPoints.Length && aKI.SBoundaryPoints[0].X == aKI.SBoundaryPoints[aKI.SBoundaryPoints.Length - 1].X && aKI.SBoundaryPoints[0].Y == aKI.SBoundaryPoints[aKI.SBoundaryPoints.Length - 1].Y)
				{
					Int32 I;
					Boolean bPointDiffers = false;
					for (I = 0 ; I < SBoundaryPoints.Length ; I++)
					{
						if (SBoundaryPoints[I].X != aKI.SBoundaryPoints[I].X || SBoundaryPoints[I].Y != aKI.SBoundaryPoints[I].Y)
						{
							bPointDiffers = true;
							break;
						}
					}
					if (!bPointDiffers)
						b = true;
				}
				// The same reference, which includes both arrays being null, counts as equal
				// without calling CompareArray.
				if (SBoundaryPoints == aKI.SBoundaryPoints || SBoundaryPoints.CompareArray(aKI.SBoundaryPoints))
					b = true;
				if (b)
				{
					if (SLines == aKI.SLines || SLines.CompareArray(aKI.SLines))
					{
						if (SColumns == aKI.SColumns || SColumns.CompareArray(aKI.SColumns))
						{
							if (SExists == aKI.SExists || SExists.CompareArray(aKI.SExists))
								return true;
						}
					}
				}
				return false;
			}
			/// <summary>
			/// Copies an outline into the four arrays. Convert.ToInt16 rounds each float to the
			/// nearest whole number and throws OverflowException outside the Int16 range.
			/// </summary>
			public void FillFlex(CUmriss aUmriss)
			{
				Int32 I;
				SBoundaryPoints = new TCIPoint[aUmriss.RandPunkte.Length];
				for (I = 0; I < SBoundaryPoints.Length; I++)
				{
					SBoundaryPoints[I].X = Convert.ToInt16(aUmriss.RandPunkte[I].X);
					SBoundaryPoints[I].Y = Convert.ToInt16(aUmriss.RandPunkte[I].Y);
				}
				SLines = new Int16[aUmriss.Zeilen.Length];
				for (I = 0; I < SLines.Length; I++)
				{
					SLines[I] = Convert.ToInt16(aUmriss.Zeilen[I]);
				}
				SColumns = new Int16[aUmriss.Spalten.Length];
				for (I = 0; I < SColumns.Length; I++)
				{
					SColumns[I] = Convert.ToInt16(aUmriss.Spalten[I]);
				}
				SExists = new Boolean[aUmriss.SenExist.Length];
				for (I = 0; I < SExists.Length; I++)
				{
					SExists[I] = aUmriss.SenExist[I];
				}
			}
			/// <summary>
			/// Writes the count and byte offset of one array into its descriptor and advances the
			/// running offset behind it. A null array gets count 0 and offset 0 and takes no room.
			/// Both values are cast to UInt16.
			/// </summary>
			private void KorrTKIVariable(Array aArr, ref TCIVariables aKIV, ref Int32 aOffset)
			{
				if (aArr == null)
				{
					aKIV.Number = 0;
					aKIV.Offset = 0;
					return;
				}
				aKIV.Number = (UInt16)aArr.Length;
				aKIV.Offset = (UInt16)aOffset;
				// Marshal.SizeOf reports 4 for a Boolean, but these arrays go out one byte per
				// element, so they are counted by length. Other types use the size of their first
				// element: 17 TCIPoint entries take 17 × 4 = 68 bytes.
				if (aArr.GetType() == typeof(Boolean[]))
					aOffset += aArr.Length;
				else
					aOffset += aArr.Length * Marshal.SizeOf(aArr.GetValue(0));
			}
			/// <summary>
			/// Ticks outside the DateTime range become 0, so later new DateTime(ticks) cannot
			/// throw, and the date getters show 0 as an empty string.
			/// </summary>
			private void KorrDateTimeTicks(ref Int64 aTicks)
			{
				if (aTicks < DateTime.MinValue.Ticks || aTicks > DateTime.MaxValue.Ticks)
					aTicks = 0;
			}
			/// <summary>
			/// The descriptors must be filled before the buffer is sized. With header length H, 3
			/// boundary points and 2 lines, the points lie at H to H+11 and the lines at H+12 to
			/// H+15, and the buffer is H+16 bytes long.
			/// </summary>
			public Byte[] ToByteArray()
			{
				Int32 len = Fixed.Length;
				KorrTKIVariable(SBoundaryPoints, ref Fixed.SensorBoundaryPoints, ref len);
				KorrTKIVariable(SLines, ref Fixed.SensorLines, ref len);
				KorrTKIVariable(SColumns, ref Fixed.SensorColumns, ref len);
				KorrTKIVariable(SExists, ref Fixed.SensorExists, ref len);
				Byte[] ba = new Byte[len];
				UP.StructToByteArray(Fixed, (Int32)Fixed.Length, ba, 0);
				for (Int32 i = 0; i < Fixed.SensorBoundaryPoints.Number; i++)
					UP.StructToByteArray(SBoundaryPoints[i], ba, Fixed.SensorBoundaryPoints.Offset + i * Marshal.SizeOf(typeof(TCIPoint)));
				if (SLines != null)
					Common.ExtensionMethods.ToByteArray(SLines, 0, SLines.Length, ba, (Int32)Fixed.SensorLines.Offset);
				if (SColumns != null)
					Common.ExtensionMethods.ToByteArray(SColumns, 0, SColumns.Length, ba, (Int32)Fixed.SensorColumns.Offset);
				if (SExists != null)
					Common.ExtensionMethods.ToByteArray(SExists, 0, SExists.Length, ba, (Int32)Fixed.SensorExists.Offset);
				return ba;
			}
			/// <summary>
			/// Returns false when the buffer is shorter than this header or the sender's header
			/// length differs from it. DataSetProcessing then reads the same bytes as an error
			/// text.
			/// </summary>
			public Boolean FromByteArr(Byte[] aBA, Int32 aOffset)
			{
				if (aBA != null && aBA.Length - aOffset >= Marshal.SizeOf(Fixed.GetType()))
				{
					// This first read is limited to 4 bytes and only its Length field is used, so
					// that the second read takes no more than the sender says its header holds.
					Fixed = (TConfigInfoFixed)UP.ByteArrayToStruct(aBA, aOffset, typeof(TConfigInfoFixed), 4);
					Int32 size = Marshal.SizeOf(Fixed.GetType());
					Fixed = (TConfigInfoFixed)UP.ByteArrayToStruct(aBA, aOffset, typeof(TConfigInfoFixed), Math.Min((Int32)Fixed.Length, size));
					// The header is accepted only when its size matches exactly; any other layout
					// is rejected as a whole.
					if (Fixed.Length == size)
					{
						KorrDateTimeTicks(ref Fixed.UpatDateOfManufacture);
						KorrDateTimeTicks(ref Fixed.SensorDateOfManufacture);
						KorrDateTimeTicks(ref Fixed.SensorDateOfLastCalibration);
						Int32 number = Fixed.SensorBoundaryPoints.Number;
						Int32 offset = Fixed.SensorBoundaryPoints.Offset;
						// An array is read only when it has entries and its offset lies behind the
						// header; otherwise it stays null.
						if (number > 0 && offset >= Fixed.Length)
						{
							SBoundaryPoints = new TCIPoint[number];
							for (Int32 i = 0; i < number; i++)
								SBoundaryPoints[i] = (TCIPoint)UP.ByteArrayToStruct(aBA, aOffset + Fixed.SensorBoundaryPoints.Offset + i * Marshal.SizeOf(typeof(TCIPoint)), typeof(TCIPoint));
						}
						else
							SBoundaryPoints = null;
						number = Fixed.SensorLines.Number;
						offset = Fixed.SensorLines.Offset;
						if (number > 0 && offset >= Fixed.Length)
						{
							SLines = new Int16[number];
							Common.ExtensionMethods.FromByteArray(SLines, aBA, aOffset + Fixed.SensorLines.Offset, 0, number);
						}
						else
							SLines = null;
						number = Fixed.SensorColumns.Number;
						offset = Fixed.SensorColumns.Offset;
						if (number > 0 && offset >= Fixed.Length)
						{
							SColumns = new Int16[number];
							Common.ExtensionMethods.FromByteArray(SColumns, aBA, aOffset + Fixed.SensorColumns.Offset, 0, number);
						}
						else
							SColumns = null;
						number = Fixed.SensorExists.Number;
						offset = Fixed.SensorExists.Offset;
						if (number > 0 && offset >= Fixed.Length)
						{
							SExists = new Boolean[number];
							Common.ExtensionMethods.FromByteArray(SExists, aBA, aOffset + Fixed.SensorExists.Offset, 0, number);
						}
						else
							SExists = null;
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Four bytes on the wire: X then Y, each Int16.
		/// </summary>
		[Serializable]
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct TCIPoint
		{
			public Int16 X;
			public Int16 Y;
		}
		/// <summary>
		/// Count of entries and their byte offset from the start of the configuration block.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct TCIVariables
		{
			public UInt16 Number;
			public UInt16 Offset;
		}
		/// <summary>
		/// Byte image of the unit header. With Pack = 1 every field sits back to back, so adding,
		/// removing or reordering a field changes the marshalled size, and FromByteArr then rejects
		/// every header the units send.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct TConfigInfoFixed
		{
			public UInt16 Length;

			public UInt32 UpatCustomerNumber;
			public UInt32 UpatSoftwareVersion;
			public UInt16 UpatHardwareVersion;
			public UInt32 UpatUnitNumber;
			public Int64 UpatDateOfManufacture;
			public TimeSpan UpatHourMeter;
			public UInt32 UpatOptions;
			public UInt64 UpatSdCardSize;

			public IICTyp SensorType;
			public UInt32 SensorCustomerNumber;
			public UInt32 SensorSoftwareVersion;
			public UInt16 SensorHardwareVersion;
			public UInt32 SensorUnitNumber;
			public Int64 SensorDateOfManufacture;
			public TimeSpan SensorHourMeter;
			public UInt32 SensorStepCounter;
			public UInt16 SensorNumberOfCalibrations;
			public Int64 SensorDateOfLastCalibration;
			public UInt16 SensorSize;
			public UInt16 SensorMaxPressure;
			public UInt16 SensorValueBits;
			public TCIVariables SensorBoundaryPoints;
			public TCIVariables SensorLines;
			public TCIVariables SensorColumns;
			public TCIVariables SensorExists;

			public UInt16 SensorSize1000X;
			public UInt16 SensorSize1000Y;
			public UInt16 SensorPosVM;
			public UInt16 SensorPosMF;
			public UInt16 SensorPosLR;

			public Int64 SensorMinimumCycleTime;

			public Int32 UpatBootloaderVersion;
			public Byte SensorSuppressCalpoints;

			public Byte UpatWlanFWVersion_Revision;
			public Byte UpatWlanFWVersion_Neben;
			public Byte UpatWlanFWVersion_Haupt;
			public Int32 UpatUnitNumber_High;
			public Int32 SensorUnitNumber_High;
			public UInt16 Sensor0PosX;
			public UInt16 Sensor0PosY;
			public Byte SensorCount;
			public Byte frei6_1;
			public Byte frei6_2;
			public Byte frei6_3;

			public Int32 frei7;
			public Int32 frei8;
			public Int32 frei9;
			public Int32 frei10;
		}
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct TEEPROMInfo
		{
			public Byte InfoGroesse;
			public Byte AnzPunkte;
			public Byte AnzZeilen;
			public Byte AnzSpalten;
			public Int32 AnzSensoren;
			public Int16 Size1000X;
			public Int16 Size1000Y;
			public Int32 PosnVMHLR;
			public Int32 OffRandPunkte;
			public Int32 OffZeilen;
			public Int32 OffSpalten;
			public Int32 OffSenExist;
			public Int32 AnzSensoren64;
			public Int32 OffSenExist64;
		};

		#region Versions
		/// <summary>
		/// Splits the 32-bit value into four bytes, high to low: 0x01020304 gives "1.2.3 Rev. 4".
		/// This field is Int32, so &gt;&gt; 24 keeps the sign and a top byte of 0x80 or more shows
		/// as negative.
		/// </summary>
		public static string GetUpatBootloaderVersion(TConfigInfoFixed aCif)
		{
			return string.Format(@"{0}.{1}.{2} Rev. {3}", aCif.UpatBootloaderVersion >> 24, (aCif.UpatBootloaderVersion >> 16) & 0xff, (aCif.UpatBootloaderVersion >> 8) & 0xff, aCif.UpatBootloaderVersion & 0xff);
		}
		/// <summary>
		/// Same split as the bootloader version, but on an unsigned field, so the first part cannot
		/// be negative.
		/// </summary>
		public static string GetUpatSoftwareVersion(TConfigInfoFixed aCif)
		{
			return string.Format(@"{0}.{1}.{2} Rev. {3}", aCif.UpatSoftwareVersion >> 24, (aCif.UpatSoftwareVersion >> 16) & 0xffu, (aCif.UpatSoftwareVersion >> 8) & 0xffu, aCif.UpatSoftwareVersion & 0xffu);
		}
		public static string GetWlanFirmwareVersion(TConfigInfoFixed aCif)
		{
			return string.Format(@"{0}.{1} Rev. {2}", aCif.UpatWlanFWVersion_Haupt, aCif.UpatWlanFWVersion_Neben, aCif.UpatWlanFWVersion_Revision);
		}
		/// <summary>
		/// High byte, then low byte: 0x0203 gives "2.3".
		/// </summary>
		public static string GetUpatHardwareVersion(TConfigInfoFixed aCif)
		{
			return string.Format(@"{0}.{1}", aCif.UpatHardwareVersion >> 8, aCif.UpatHardwareVersion & 0xff);
		}
		/// <summary>
		/// The Int32 high part is shifted above the 32-bit low part: high 1 and low 5 give
		/// 4294967301.
		/// </summary>
		public static string GetUpatUnitNumber(TConfigInfoFixed aCif)
		{
			return (((Int64)aCif.UpatUnitNumber_High << 32) + aCif.UpatUnitNumber).ToString();
		}
		/// <summary>
		/// Zero, which KorrDateTimeTicks also uses for an out-of-range value, gives an empty
		/// string.
		/// </summary>
		public static string GetUpatDateOfManufacture(TConfigInfoFixed aCif)
		{
			if (aCif.UpatDateOfManufacture != 0)
				return new DateTime(aCif.UpatDateOfManufacture).ToString();
			return string.Empty;
		}
		public static string GetSensorType(TConfigInfoFixed aCif)
		{
			return IICTypToText(aCif.SensorType);
		}
		public static string GetSensorSoftwareVersion(TConfigInfoFixed aCif)
		{
			return string.Format(@"{0}.{1}.{2} Rev. {3}", aCif.SensorSoftwareVersion >> 24, (aCif.SensorSoftwareVersion >> 16) & 0xffu, (aCif.SensorSoftwareVersion >> 8) & 0xffu, aCif.SensorSoftwareVersion & 0xffu);
		}
		public static string GetSensorHardwareVersion(TConfigInfoFixed aCif)
		{
			return string.Format(@"{0}.{1}", aCif.SensorHardwareVersion >> 8, aCif.SensorHardwareVersion & 0xff);
		}
		public static string GetSensorUnitNumber(TConfigInfoFixed aCif)
		{
			return (((Int64)aCif.SensorUnitNumber_High << 32) + aCif.SensorUnitNumber).ToString();
		}
		public static string GetSensorDateOfManufacture(TConfigInfoFixed aCif)
		{
			if (aCif.SensorDateOfManufacture != 0)
				return new DateTime(aCif.SensorDateOfManufacture).ToString();
			return string.Empty;
		}
		#endregion

		#region MeasurementData_1B_FehlerQuittung
		public volatile Boolean[] MeasurementData_1B_FehlerQuittung;
		#endregion
		#region MeasurementData_0B

		private readonly StdHinweisDelegate StdHinweisProc;
		private delegate void StdHinweisDelegate(string aNote);
		private readonly StdHinweisRemoveDelegate StdHinweisRemoveProc;
		private delegate void StdHinweisRemoveDelegate(string aNote);

		#endregion

		#region Programminterne Hilfsroutinen: für jedermann
		/// <summary>
		/// Host-order start of the address range for each class; None or any other value throws.
		/// </summary>
		private static UInt32 GetSubnet8StartIP(Upat5WLAN.ENetClass aNetClass)
		{
			switch (aNetClass)
			{
				case Upat5WLAN.ENetClass.ClassA:
					return 0x0ade0000;
				case Upat5WLAN.ENetClass.ClassB:
					return 0xac160000;
				default:
					throw new NotImplementedException(string.Format(@"aNetClass={0}", aNetClass.ToString()));
			}
		}

		private static UInt32 GetSubnet8StopIP(Upat5WLAN.ENetClass aNetClass)
		{
			switch (aNetClass)
			{
				case Upat5WLAN.ENetClass.ClassA:
					return 0x0ae00000;
				case Upat5WLAN.ENetClass.ClassB:
					return 0xac170000;
				default:
					throw new NotImplementedException(string.Format(@"aNetClass={0}", aNetClass.ToString()));
			}
		}
		/// <summary>
		/// Number of 8-address blocks in the range, minus one, because numbering starts at 0; it
		/// equals the ClassAMaxSubnetNumber and ClassBMaxSubnetNumber constants.
		/// </summary>
		public static int GetSubnet8MaxLfdNr(Upat5WLAN.ENetClass aNetClass)
		{
			return (int)((GetSubnet8StopIP(aNetClass) - GetSubnet8StartIP(aNetClass)) / 8) - 1;
		}

		/// <summary>
		/// Builds the address plan for one subnet; the subnet number must lie from 0 to
		/// GetSubnet8MaxLfdNr for the class.
		/// </summary>
		public static Upat5WLAN.CSubnet8 FillSubnet8(ENetClass aNetClass, Int32 aSubnetNumber)
		{
			if (!aSubnetNumber.IsBetween(0, GetSubnet8MaxLfdNr(aNetClass)))
				throw new ArgumentOutOfRangeException(@"aLfdNr", string.Format(@"FillSubnet8: Im {0} muss aLfdNr={1} im Bereich von 0 bis {2} liegen.",
				  aNetClass.ToString(), aSubnetNumber, GetSubnet8MaxLfdNr(aNetClass).ToString()));
			Upat5WLAN.CSubnet8 s8 = new Upat5WLAN.CSubnet8();
			// The shift by 3 multiplies by 8, so subnet 5 starts 40 addresses into the range; the
			// PC then gets +41, left +42, right +43, Zusatz +44 and Zusatz2 +45.
			Int64 i64 = GetSubnet8StartIP(aNetClass) + (aSubnetNumber << 3);
			s8.NetClass = aNetClass;
			s8.SubnetNumber = aSubnetNumber;
			// IPAddress(Int64) takes the address in network byte order, so each host-order value
			// is converted first.
			s8.IpPC = new IPAddress((Int64)(UInt32)IPAddress.HostToNetworkOrder((Int32)(i64 + 1)));
			s8.IpLinks = new IPAddress((Int64)(UInt32)IPAddress.HostToNetworkOrder((Int32)(i64 + 2)));
			s8.IpRechts = new IPAddress((Int64)(UInt32)IPAddress.HostToNetworkOrder((Int32)(i64 + 3)));
			s8.IpZusatz = new IPAddress((Int64)(UInt32)IPAddress.HostToNetworkOrder((Int32)(i64 + 4)));
			s8.IpZusatz2 = new IPAddress((Int64)(UInt32)IPAddress.HostToNetworkOrder((Int32)(i64 + 5)));
			// Sends to the broadcast slot go to the limited broadcast address, and the /29 mask
			// matches the 8-address blocks.
			s8.IpBroadcast = IPAddress.Parse("255.255.255.255");
			s8.SubnetMask = IPAddress.Parse("255.255.255.248");
			s8.SubnetName = Upat5WLAN.NetClassAndSubnetNumberToString(aNetClass, aSubnetNumber);
			s8.SsidString = Upat5WLAN.NetClassAndSubnetNumberToSsidString(aNetClass, aSubnetNumber);
			s8.OK = true;
			return s8;
		}
		#endregion

		#region Programminterne Hilfsroutinen: nur für die Klasse
		/// <summary>
		/// Matches a source address against the current plan by text. An address that fits no unit
		/// slot gives None, and PacketProcessing drops the datagram.
		/// </summary>
		private SensorSet IPAddressToSensorSet(IPAddress aIPAddress)
		{
			string sIA = aIPAddress.ToString();
			if (sIA == Subnet.IpLinks.ToString())
				return SensorSet.Links;
			if (sIA == Subnet.IpRechts.ToString())
				return SensorSet.Rechts;
			if (sIA == Subnet.IpZusatz.ToString())
				return SensorSet.Zusatz;
			if (sIA == Subnet.IpZusatz2.ToString())
				return SensorSet.Zusatz2;
			return SensorSet.None;
		}

		/// <summary>
		/// Broadcast maps to the broadcast address; None and other values give null, and SendData
		/// then refuses to send.
		/// </summary>
		private IPAddress SensorSetToIPAddress(SensorSet aSensorSet)
		{
			switch (aSensorSet)
			{
				case SensorSet.Links:
					return Subnet.IpLinks;
				case SensorSet.Rechts:
					return Subnet.IpRechts;
				case SensorSet.Zusatz:
					return Subnet.IpZusatz;
				case SensorSet.Zusatz2:
					return Subnet.IpZusatz2;
				case SensorSet.Broadcast:
					return Subnet.IpBroadcast;
				default:
					return null;
			}
		}

		/// <summary>
		/// In the virtual-adapter mode these ports may have been replaced by the DHCP source ports
		/// seen in the receive thread.
		/// </summary>
		private Int32 SensorSetToPort(SensorSet aSensorSet)
		{
			switch (aSensorSet)
			{
				case SensorSet.Links:
					return Subnet.PortLinks;
				case SensorSet.Rechts:
					return Subnet.PortRechts;
				case SensorSet.Zusatz:
					return Subnet.PortZusatz;
				case SensorSet.Zusatz2:
					return Subnet.PortZusatz2;
				case SensorSet.Broadcast:
					return RemotePortNum;
				default:
					return RemotePortNum;
			}
		}

		/// <summary>
		/// Unit error texts may hold two language variants separated by '\n': the second is used
		/// when UP.IsGerman is set, the first otherwise. Any further pieces are ignored.
		/// </summary>
		private string GetErrorString(Byte[] aData, Int32 aOffset)
		{
			string s = UP.ByteArrayToStringAnsiWesternEurope(aData, aOffset);
			if (s.Contains('\n'))
			{
				string[] sa = s.Split('\n');
				if (UP.IsGerman)
					s = sa[1];
				else
					s = sa[0];
			}
			return s;
		}

		private void ResetLivingUpats()
		{
			for (Int32 i = 0 ; i < SignOfLife.Length ; i++)
				SignOfLife[i] = DateTime.MinValue;
		}

		private DateTime GetSignOfLife(int aIIC)
		{
			return SignOfLife[aIIC];
		}

		/// <summary>
		/// Latest time any slot was heard from, or DateTime.MinValue when none was.
		/// </summary>
		private DateTime GetSignOfLife()
		{
			DateTime dt = DateTime.MinValue;
			for (Int32 i = 0 ; i < SignOfLife.Length ; i++)
				if (SignOfLife[i] > dt)
					dt = SignOfLife[i];
			return dt;
		}
		#endregion

		#region public Members

		/// <summary>
		/// A slot counts as alive when it was heard from within the last 5 s; DateTime.MinValue is
		/// far older, so unregistered slots are false.
		/// </summary>
		public bool[] LivingUpats
		{
			get
			{
				DateTime dtnow = DateTime.Now;
				Boolean[] ba = new Boolean[SignOfLife.Length];
				for (Int32 i = 0 ; i < ba.Length ; i++)
					ba[i] = dtnow.Subtract(SignOfLife[i]).TotalSeconds <= 5d;
				return ba;
			}
		}

		public TWlanMode WlanMode { get; private set; }
		
		public ENetClass NetClass { get; private set; }
		
		public Int32 SubnetNumber { get; private set; }
		
		public string WlanInterfaceName { get; private set; }
		
		public string WlanUpat5NetClassesAndSubnetNumbers { get; private set; }

		#endregion
		private void GeneralError()
		{
			Statistics.GeneralError++;
		}
		#region Sign Of Life
		public Common.WlanClient WlanClient { get; private set; }
		#endregion

		#region Programminterne Hilfsroutinen: für jedermann
		/// <summary>
		/// The last 4 bytes hold the CRC, least significant byte first, over everything before
		/// them. PacketProcessing checks the minimum length first, so the index cannot go negative
		/// here.
		/// </summary>
		private bool IsCRCOK(Byte[] aBuf)
		{
			Int32 LenWOCRC = aBuf.Length - 4;
			UInt32 CRC = ((UInt32)aBuf[LenWOCRC + 3] << 24) +
			  ((UInt32)aBuf[LenWOCRC + 2] << 16) +
			  ((UInt32)aBuf[LenWOCRC + 1] << 8) +
			  (UInt32)aBuf[LenWOCRC + 0];
			return CRC32.CRC(aBuf, LenWOCRC) == CRC;
		}
		/// <summary>
		/// The caller must leave the last 4 bytes of the buffer free; the CRC of everything before
		/// them is written there.
		/// </summary>
		private void AppendCRC(Byte[] aBuf)
		{
			CRC32.Append(aBuf, aBuf.Length - 4);
		}

		/// <summary>
		/// In the virtual-adapter mode the key is built from the SSID through
		/// CodeOrDecodeString20To7E with the subnet number, then shown as hex. Other modes use the
		/// default constant.
		/// </summary>
		public string WlanKey
		{
			get
			{
				if (WlanMode == TWlanMode.InfraViaMicrosoftWiFiDirectVirtualAdapter)
				{
					string s = NetClassAndSubnetNumberToSsidString(NetClass, SubnetNumber).CodeOrDecodeString20To7E(SubnetNumber).ToHexString(string.Empty);
					// Only the last 31 characters are kept; Remove cuts the surplus from the
					// front.
					if (s.Length > 31)
						s = s.Remove(0, s.Length - 31);
					return s;
				}
				return DefWlanKey;
			}
		}
		private volatile int[] _AllowedIICs;
		public int[] AllowedIICs
		{
			get { return _AllowedIICs; }
			set { _AllowedIICs = value; }
		}

		/// <summary>
		/// The setter takes the same string lock as AddMeasurementData, so the mode cannot change
		/// while a frame is being inserted.
		/// </summary>
		public TMeasurementMode MeasurementMode
		{
			get { return _MeasurementMode; }
			private set
			{
				lock (@"DSDataBuf")
					_MeasurementMode = value;
			}
		}

		public int MessZyklusZeit_µs { get { return MeasurementTimeSpan_µs; } }

		public long MessZyklusZeit_Ticks { get { return MeasurementTimeSpan_µs * UP.TimeSpan_TicksPerMicrosecond; } }

		/// <summary>
		/// Needs a nonzero cycle and one of the two online modes. Playback after
		/// SendMeasurementData sets the cycle but not the mode, so it does not count as measuring.
		/// </summary>
		public bool IsInMeasurement
		{
			get
			{
				return MeasurementTimeSpan_µs != 0 && UP.IsIn(MeasurementMode, TMeasurementMode.Online, TMeasurementMode.OnlineAndRecording);
			}
		}
		#endregion

		/// <summary>
		/// Shared setup for both public constructors: four slots in every per-unit array, an empty
		/// frame buffer and the header sizes.
		/// </summary>
		private Upat5WLAN()
		{
			WirelessHostedNetworkUWPUpat5 = new Dictionary<Int64, Int32>();
			Subnet = new CSubnet8();
			ReceiveBuf = new Byte[ReceiveBufSize];
			WaitForQuit_Lock = new TWaitForQuit();
			DSDataBuf = new CMWFF[0];
			NextRegistrationAllowedTicks = DateTime.MinValue.Ticks;
			StdHinweisProc = new StdHinweisDelegate(Common.wndHinweis.StdHinweis);
			StdHinweisRemoveProc = new StdHinweisRemoveDelegate(Common.wndHinweis.StdHinweisRemove);
			PacketHeadSize = Marshal.SizeOf(typeof(TPacketHead));
			// Header plus the 4 CRC bytes; an acknowledgement is exactly this long.
			PacketFrameSize = Marshal.SizeOf(typeof(TPacketHead)) + 4;
			UdpDatagramDataSize = UdpDatagramSize - PacketFrameSize;
			int anz = 4;
			SignOfLife = new DateTime[anz];
			SignOfLifeResetNumber = new UInt16[anz];
			MeasurementData_1B_FehlerQuittung = new Boolean[anz];
			DataSet = new List<CDataSet>[anz];
			for (Int32 i = 0 ; i < DataSet.Length ; i++)
				DataSet[i] = new List<CDataSet>();
			ConfigInfo = new TConfigInfo[anz];
			// These are static events, so they keep this instance reachable until Dispose removes
			// the handlers.
			NetworkChange.NetworkAddressChanged += NetworkChange_NetworkAddressChanged;
			NetworkChange.NetworkAvailabilityChanged += NetworkChange_NetworkAvailabilityChanged;
		}

		/// <summary>
		/// Uses a WlanClient and network given by the caller, with no settings dialog. Below
		/// Windows 7 the ad-hoc mode is forced whatever was asked for.
		/// </summary>
		public Upat5WLAN(Common.WindowWk aOwner, Common.WlanClient aClient, string aProgDescription, TWlanMode aWlanMode, ENetClass aNetClass, Int32 aSubnetNumber, Common.LogMode aLogMode, int aUpatMaxAnz, int aSensorAnz, int aUpat5OnlineMaxMessJeSec)
			: this()
		{
			LogMode = aLogMode;
			Owner = aOwner;
			WlanClient = aClient;
			ProgDescription = aProgDescription;
			WlanMode = aWlanMode;
			if (!UP.IsWin7OrGreater)
				WlanMode = TWlanMode.Adhoc;
			UpatMaxAnz = aUpatMaxAnz;
			SensorAnz = aSensorAnz;
			Upat5OnlineMaxMessJeSec = aUpat5OnlineMaxMessJeSec;
			// Must be set before the receive thread starts, so that events raised from that thread
			// are posted to the owner's dispatcher.
			SynchronizingObject = aOwner.Dispatcher;
			CreateUdpClient(aNetClass, aSubnetNumber);
			// This DispatcherTimer overload starts the timer at once; its first tick comes one
			// second later.
			Timer1sec = new DispatcherTimer(new TimeSpan(0, 0, 1), DispatcherPriority.Background, Timer1sec_Tick, aOwner.Dispatcher);
		}

		/// <summary>
		/// Creates its own WlanClient, reads the stored settings and runs the adapter setup for the
		/// mode before opening the socket.
		/// </summary>
		public Upat5WLAN(Common.WindowWk aOwner, string aProgDescription, TWlanMode aWlanMode, Common.LogMode aLogMode, int aUpatMaxAnz, int aSensorAnz, int aUpat5OnlineMaxMessJeSec, Boolean aErrorHinweis)
			: this()
		{
			Owner = aOwner;
			ProgDescription = aProgDescription;
			WlanMode = aWlanMode;
			if (!UP.IsWin7OrGreater)
				WlanMode = TWlanMode.Adhoc;
			LogMode = aLogMode;
			UpatMaxAnz = aUpatMaxAnz;
			SensorAnz = aSensorAnz;
			Upat5OnlineMaxMessJeSec = aUpat5OnlineMaxMessJeSec;
			try
			{
				// When this throws with the checked HRESULT and the WLAN service is stopped, the
				// service is started and the constructor returns early, so settings, the UDP
				// client and the timer are not set up on that path.
				WlanClient = new Common.WlanClient();
			}
			catch (Exception ex)
			{
				int hr = UP.GetHResultFromException(ex);
				if (hr == -2147467259)
				{
					bool? b = UP.ServiceRuns("Wlansvc", ".");
					if (b == false)
						if (UP.CommandOK("net.exe", true, "start wlansvc"))
						{
							UP.BenutzerHinweis(ResU5.Der_Dienst_Automatische_WLAN_Konfiguration_wlansvc_wurde_gestartet_usw);
							return;
						}
				}
				// For other failures the notice is shown only when aErrorHinweis is set, and setup
				// carries on without a WlanClient.
				if (aErrorHinweis)
					UP.BenutzerHinweis(string.Format(@"{0}: {1}", ResU5.Kein_WLAN_Adapter_installiert_, ex.Message));
			}
			// The setup works on copies, so the properties change only when it succeeds, and only
			// then are they written back.
			ReadProgWlanSettings();
			ENetClass NetClass1;
			Int32 SubnetNumber1;
			string WlanInterfaceName1;
			NetClass1 = NetClass;
			SubnetNumber1 = SubnetNumber;
			WlanInterfaceName1 = WlanInterfaceName;
			if (Symelia_WLAN_SelectAndConfig(ref NetClass1, ref SubnetNumber1, ref WlanPnpInstanceId, ref WlanInterfaceName1, aErrorHinweis))
			{
				NetClass = NetClass1;
				SubnetNumber = SubnetNumber1;
				WlanInterfaceName = WlanInterfaceName1;
				WriteProgWlanSettings();
			}
			SynchronizingObject = Owner.Dispatcher;
			CreateUdpClient(NetClass, SubnetNumber);
			Timer1sec = new DispatcherTimer(new TimeSpan(0, 0, 1), DispatcherPriority.Background, Timer1sec_Tick, aOwner.Dispatcher);
		}
		/// <summary>
		/// The timer is stopped first, so a late tick cannot create a new socket after
		/// DestroyUdpClient has run.
		/// </summary>
		public void Dispose()
		{
			if (Timer1sec != null)
			{
				Timer1sec.Stop();
				Timer1sec = null;
			}
			DestroyUdpClient();
			if (WlanClient != null)
				if (WlanClient.HostedNetwork != null)
					if (WlanClient.HostedNetwork.State == Common.WlanHostedNetworkState.Active)
						WlanClient.HostedNetwork.Stop();
			// With RestartSymelia set, the helper program is left running.
			if (!RestartSymelia)
				CloseWirelessHostedNetworkUWP(0);
			NetworkChange.NetworkAddressChanged -= NetworkChange_NetworkAddressChanged;
			NetworkChange.NetworkAvailabilityChanged -= NetworkChange_NetworkAvailabilityChanged;
		}

		/// <summary>
		/// Polls for the helper window for up to 10 s without sleeping, then posts it the owner
		/// handle with a message registered by name; the helper must register the same name.
		/// </summary>
		public void SendWirelessHostedNetworkUWPsymeliaHandle(IntPtr aSymeliaHandle)
		{
			if (WlanMode == TWlanMode.InfraViaMicrosoftWiFiDirectVirtualAdapter)
			{
				IntPtr wirelessHostedNetworkUWPHandle = IntPtr.Zero;
				long startTicks;
				startTicks = UP.TicksNow;
				do
				{
					wirelessHostedNetworkUWPHandle = WinAPI.FindWindow(null, s_WirelessHostedNetworkUWPCaption);
				} while (wirelessHostedNetworkUWPHandle == IntPtr.Zero && !startTicks.TicksAreMsOver(10000));
				if (wirelessHostedNetworkUWPHandle != IntPtr.Zero)
				{
					WinAPI.PostMessage(wirelessHostedNetworkUWPHandle, WinAPI.RegisterWindowMessage("um_WirelessHostedNetworkUWP"), umt_Handle32, aSymeliaHandle.ToInt32());
				}
				else
					UP.LogError(Common.LogMode.StdLogFile, "wirelessHostedNetworkUWPHandle == IntPtr.Zero");
			}
		}

		/// <summary>
		/// Sends WM_CLOSE to the helper window and waits aDelayMs, so a new instance started right
		/// after does not find the old window.
		/// </summary>
		public void CloseWirelessHostedNetworkUWP(int aDelayMs)
		{
			if (WlanMode == TWlanMode.InfraViaMicrosoftWiFiDirectVirtualAdapter)
			{
				IntPtr h = WinAPI.FindWindow(null, s_WirelessHostedNetworkUWPCaption);
				if (h != IntPtr.Zero)
				{
					WinAPI.SendMessage(h, WinAPI.WM_CLOSE, 0, 0);
					UP.Delay(aDelayMs);
				}
			}
		}

		#region UdpClient
		bool IsUdpClientOK { get { return UdpClient != null; } }
		#endregion

		#region ReadWriteSettings
		/// <summary>
		/// Each value is read first under the shared key and then under the key prefixed with
		/// ProgDescription, which is read last. The settings are written back at the end, so the
		/// prefixed keys exist from then on.
		/// </summary>
		private void ReadProgWlanSettings()
		{
			Int32 i;
			i = 0;
			Owner.ReadSetting(@"NetClass", ref i);
			Owner.ReadSetting(ProgDescription + @".NetClass", ref i);
			NetClass = (ENetClass)i;

			i = SubnetNumber;
			Owner.ReadSetting(@"SubNetNumber", ref i);
			Owner.ReadSetting(ProgDescription + @".SubNetNumber", ref i);
			SubnetNumber = i;

			string s;
			s = WlanPnpInstanceId;
			Owner.ReadSetting(@"WlanPnpInstanceID", ref s);
			Owner.ReadSetting(ProgDescription + @".WlanPnpInstanceID", ref s);

			WlanPnpInstanceId = s;

			s = WlanInterfaceName;
			Owner.ReadSetting(@"WlanInterfaceName", ref s);
			Owner.ReadSetting(ProgDescription + @".WlanInterfaceName", ref s);
			WlanInterfaceName = s;

			s = WlanUpat5NetClassesAndSubnetNumbers;
			Owner.ReadSetting(@"WlanUpat5NetClassesAndSubnetNumbers", ref s);
			WlanUpat5NetClassesAndSubnetNumbers = s;
			if (WlanUpat5NetClassesAndSubnetNumbers == null)
				WlanUpat5NetClassesAndSubnetNumbers = string.Empty;
			// Also registers this program's description in the shared list.
			WriteProgWlanSettings();
		}

		/// <summary>
		/// Network, adapter and PnP ID are stored per program; the list of known unit networks is
		/// shared by all programs.
		/// </summary>
		private void WriteProgWlanSettings()
		{
			AddProgDescriptions();
			Owner.WriteSetting(ProgDescription + @".NetClass", ((Int32)NetClass).ToString());
			Owner.WriteSetting(ProgDescription + @".SubNetNumber", SubnetNumber.ToString());
			Owner.WriteSetting(ProgDescription + @".WlanPnpInstanceID", WlanPnpInstanceId);
			Owner.WriteSetting(ProgDescription + @".WlanInterfaceName", WlanInterfaceName);
			Owner.WriteSetting(@"WlanUpat5NetClassesAndSubnetNumbers", WlanUpat5NetClassesAndSubnetNumbers);
		}

		/// <summary>
		/// Descriptions are stored as one dot-separated string, so a description that itself
		/// contains a dot would be split.
		/// </summary>
		private string[] GetProgDescriptions(out string aProgDescriptions)
		{
			aProgDescriptions = string.Empty;
			Owner.ReadSetting(@"ProgDescriptions", ref aProgDescriptions);
			if (string.IsNullOrWhiteSpace(aProgDescriptions))
				return new string[] { };
			else
				return aProgDescriptions.Split('.');
		}

		/// <summary>
		/// Adds this program's description only when it is missing, so repeated writes do not
		/// duplicate it.
		/// </summary>
		private void AddProgDescriptions()
		{
			string s;
			if (!GetProgDescriptions(out s).Contains(ProgDescription))
			{
				if (!string.IsNullOrEmpty(s))
					s += @".";
				s += ProgDescription;
				Owner.WriteSetting(@"ProgDescriptions", s);
			}
		}

		#endregion

		#region static methods
		/// <summary>
		/// "A12" gives ClassA and 12; "B9000" fails because 9000 is above 8191; strings shorter
		/// than 2 characters fail.
		/// </summary>
		public static bool NetzwerkStringToNetClassAndSubnetNumber(string aNetzwerkString, out ENetClass aOutNetClass, out Int32 aOutSubnetNumber)
		{
			aOutNetClass = ENetClass.None;
			aOutSubnetNumber = 0;
			if (aNetzwerkString.Length >= 2)
			{
				string s1 = aNetzwerkString.Substring(0, 1);
				Int32 i1;
				if (int.TryParse(aNetzwerkString.Substring(1), out i1))
				{
					if (s1 == @"A" && i1 >= 0 && i1 <= ClassAMaxSubnetNumber)
					{
						aOutNetClass = ENetClass.ClassA;
						aOutSubnetNumber = i1;
						return true;
					}
					if (s1 == @"B" && i1 >= 0 && i1 <= ClassBMaxSubnetNumber)
					{
						aOutNetClass = ENetClass.ClassB;
						aOutSubnetNumber = i1;
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Inverse of NetzwerkStringToNetClassAndSubnetNumber; an invalid pair gives an empty
		/// string.
		/// </summary>
		public static string NetClassAndSubnetNumberToNetzwerkString(ENetClass aNetClass, Int32 aSubnetNumber)
		{
			if (aNetClass == ENetClass.ClassA && aSubnetNumber >= 0 && aSubnetNumber <= ClassAMaxSubnetNumber)
			{
				return string.Format(@"A{0}", aSubnetNumber);
			}
			if (aNetClass == ENetClass.ClassB && aSubnetNumber >= 0 && aSubnetNumber <= ClassBMaxSubnetNumber)
			{
				return string.Format(@"B{0}", aSubnetNumber);
			}
			return string.Empty;
		}

		/// <summary>
		/// The SSID must start with the prefix constant and the rest must be a valid network string
		/// such as "B7".
		/// </summary>
		public static bool SsidStringToNetClassAndSubnetNumber(string aSsidString, out ENetClass aOutNetClass, out Int32 aOutSubnetNumber)
		{
			aOutNetClass = ENetClass.None;
			aOutSubnetNumber = 0;
			return aSsidString.StartsWith(s_symelia_WLAN_Pre) &&
				NetzwerkStringToNetClassAndSubnetNumber(aSsidString.Substring(s_symelia_WLAN_Pre.Length), out aOutNetClass, out aOutSubnetNumber);
		}

		public static string NetClassAndSubnetNumberToSsidString(ENetClass aNetClass, Int32 aSubnetNumber)
		{
			string s1 = NetClassAndSubnetNumberToNetzwerkString(aNetClass, aSubnetNumber);
			if (s1.Length <= 0)
				return string.Empty;
			return s_symelia_WLAN_Pre + s1;
		}

		/// <summary>
		/// Returns false and null addresses when the SSID is not a unit SSID.
		/// </summary>
		public static bool SsidStringToIPAddressesAndSubnetMasks(string aSsidString, out IPAddress aOutIPAddress, out IPAddress aOutSubnetMask)
		{
			ENetClass NetClass1;
			Int32 SubnetNumber1;
			aOutIPAddress = null;
			aOutSubnetMask = null;
			if (SsidStringToNetClassAndSubnetNumber(aSsidString, out NetClass1, out SubnetNumber1))
			{
				Upat5WLAN.CSubnet8 S8;
				S8 = FillSubnet8(NetClass1, SubnetNumber1);
				aOutIPAddress = S8.IpPC;
				aOutSubnetMask = S8.SubnetMask;
				return true;
			}
			return false;
		}

		public static void NetClassAndSubnetNumberToIPAddressesAndSubnetMasks(ENetClass aNetClass, Int32 aSubnetNumber, out IPAddress aOutIPAddress, out IPAddress aOutSubnetMask)
		{
			aOutIPAddress = null;
			aOutSubnetMask = null;
			Upat5WLAN.CSubnet8 S8;
			S8 = FillSubnet8(aNetClass, aSubnetNumber);
			aOutIPAddress = S8.IpPC;
			aOutSubnetMask = S8.SubnetMask;
		}

		/// <summary>
		/// Display text only; unlike the network string it does not check the subnet range.
		/// </summary>
		public static string NetClassAndSubnetNumberToString(ENetClass aNetClass, Int32 aSubnetNumber)
		{
			switch (aNetClass)
			{
				case ENetClass.None:
					return @"None";
				case ENetClass.ClassA:
					return @"A" + aSubnetNumber.ToString();
				case ENetClass.ClassB:
					return @"B" + aSubnetNumber.ToString();
				default:
					return @"Unknown";
			}
		}

		#endregion

		#region Wlan interface
		/// <summary>
		/// ToString supplies the text shown for each entry in the selection dialogs.
		/// </summary>
		internal class CInterface
		{
			public Common.WlanInterface Interface;
			public override string ToString()
			{
				return Interface.Name;
			}
		}
		internal class CInterfaceNetwork
		{
			public Common.WlanInterface Interface;
			public Common.WlanAvailableNetwork Network;
			public override string ToString()
			{
				return string.Format(@"'{0}' - '{1}'", Interface.Name, Network.Ssid.ToString());
			}
		}

		public event UnderVoltageLockoutInMinutesEventHandler UnderVoltageLockoutInMinutes;
		public delegate void UnderVoltageLockoutInMinutesEventHandler(SensorSet aSensorSet, UInt16 aMinutes);
		public event OffCountDownInMinutesEventHandler OffCountDownInMinutes;
		public delegate void OffCountDownInMinutesEventHandler(SensorSet aSensorSet, UInt16 aMinutes);

		public event NetworkChangedEventHandler NetworkChanged;
		public delegate void NetworkChangedEventHandler();
		private delegate void NetworkChangedInternDelegate();
		/// <summary>
		/// The socket is rebuilt only when no unit has been heard from within the last second, so
		/// an address change during active traffic keeps the link. NetworkChanged is raised in both
		/// cases.
		/// </summary>
		public void NetworkChangedIntern()
		{
			if (GetSignOfLife().AddSeconds(1) < DateTime.Now)
			{
				ResetLivingUpats();
				UP.DbgView(@"NetworkChangedIntern1");
				CreateUdpClient();
				UP.DbgView(@"NetworkChangedIntern2");
			}
			if (NetworkChanged != null)
			{
				NetworkChanged();
			}
		}
		/// <summary>
		/// NetworkChange events may arrive on a different thread, so the work is posted to the
		/// owner's dispatcher.
		/// </summary>
		private void NetworkChange_NetworkAvailabilityChanged(Object sender, NetworkAvailabilityEventArgs e)
		{
			if (SynchronizingObject != null && !SynchronizingObject.CheckAccess())
			{
				SynchronizingObject.BeginInvoke(new Action(NetworkChangedIntern), null);
				return;
			}
			NetworkChangedIntern();
		}
		private void NetworkChange_NetworkAddressChanged(Object aSender, EventArgs aE)
		{
			if (SynchronizingObject != null && !SynchronizingObject.CheckAccess())
			{
				SynchronizingObject.BeginInvoke(new Action(NetworkChangedIntern), null);
				return;
			}
			NetworkChangedIntern();
		}
		/// <summary>
		/// Runs once a second on the dispatcher: pings silent units, tries to reconnect when a
		/// network is chosen, drops partial messages older than one minute and logs the counters.
		/// </summary>
		private void Timer1sec_Tick(object aSender, EventArgs aEventArgs)
		{
			SignOfLifeToAllNoLivingUpats();
			if (Subnet.NetClass != ENetClass.None)
				ConnectWlanUpat5IfPossible();
			lock (DataSet)
			{
				DateTime dtLTD = DateTime.Now.Add(new TimeSpan(0, -1, 0));
				// Walks each list backwards, so RemoveAt does not skip the entry that moves into
				// the removed place.
				for (Int32 k = 0; k < DataSet.Length; k++)
					for (Int32 i = DataSet[k].Count - 1; i >= 0; i--)
					{
						if (DataSet[k][i].TimePacketAdded < dtLTD)
						{
							DataSet[k].RemoveAt(i);
							Statistics.DataSetRemoved++;
						}
					}
			}
			UP.DbgView(@"Err: Len={0} CRC={1} Syntax={2} SyncSend={10} General={11}; Packet: OK={3} Quit={4}; DataSet: Remove={5}; On: Rec.={6} Send={7}; Datagram-Send: Async={8} Sync={9}",
				Statistics.PacketLengthError, Statistics.PacketCRCError, Statistics.PacketSyntaxError,
				Statistics.PacketOK, Statistics.QuitPacket,
				Statistics.DataSetRemoved,
				Statistics.OnReceive, Statistics.OnSend,
				Statistics.SendDatagramAsync, Statistics.SendDatagramSync, Statistics.SendDatagramSyncSendError,
				Statistics.GeneralError);
		}

		private volatile int testCount;
		/// <summary>
		/// Completes a send started by BeginSend; exceptions, for example after DestroyUdpClient
		/// closed the socket, are dropped.
		/// </summary>
		private void OnSend(IAsyncResult aAR)
		{
			try
			{
				UdpClient.EndSend(aAR);
				Statistics.OnSend++;
			}
			catch { }
		}

		private bool IsInUpatRegistrationIntern;
		/// <summary>
		/// Registers a unit that has just shown up: stops its measurement, syncs time, reads its
		/// configuration, checks that its sensor type is allowed, raises UpatRegistration and, if a
		/// measurement is running, starts it again for this unit.
		/// </summary>
		private void UpatRegistrationIntern(SensorSet aSensorSet, ETyp aETyp)
		{
			// A call made while another is still running returns at once.
			if (IsInUpatRegistrationIntern)
			{
				UP.DbgView(@"if (IsInUpatRegistrationIntern)  -> raus");
				return;
			}

			UP.DbgView(@"Begin *************************** UpatRegistrationIntern: {0} StartMeasurement={1}", aSensorSet, IsInMeasurement);
			IsInUpatRegistrationIntern = true;
			try
			{
				// Any failed step sets the slot back to unregistered, so the next sign of life
				// from that unit starts registration again.
				if (!SendMeasurement(aSensorSet, TMeasurementMode.Off, new TimeSpan(0)))
				{
					SignOfLife[(int)aSensorSet] = DateTime.MinValue;
						UP.DbgView(@"UpatRegistrationIntern-Fail 1");
					return;
				}
				SendTimeSynchronization();
				if (!SendConfigInfoRead(aSensorSet))
				{
					SignOfLife[(int)aSensorSet] = DateTime.MinValue;
						UP.DbgView(@"UpatRegistrationIntern-Fail 2");
					return;
				}
				// An entry of -1 allows any sensor type; a null array allows none.
				int[] I = AllowedIICs;
				#region Abfrage ob der Upat angemeldet werden darf
				TConfigInfoFixed KIO = ConfigInfo[(int)aSensorSet].Fixed;
				Boolean b = false;
				if (I != null)
					for (Int32 i = 0 ; i < I.Length ; i++)
						if (I[i] == -1 || I[i] == (ushort)KIO.SensorType)
						{
							b = true;
							break;
						}
				if (!b)
				{
					UP.DbgView(@"UpatRegistrationIntern: Upat darf sich jetzt nicht anmelden");
					SignOfLife[(int)aSensorSet] = DateTime.MinValue;
					SignOfLifeResetNumber[(int)aSensorSet] = 0;
					// Blocks registration for every slot for the next 5 s; SignOfLifeHandler
					// checks this time first.
					Interlocked.Exchange(ref NextRegistrationAllowedTicks, DateTime.Now.Add(new TimeSpan(0, 0, 5)).Ticks);
					return;
				}
				#endregion

				if (UpatRegistration != null)
					UpatRegistration(aSensorSet);
				// Restarts the unit with the running mode and cycle, so a unit that joins late
				// delivers frames on the same grid.
				if (IsInMeasurement)
					if (!SendMeasurement(aSensorSet, MeasurementMode, new TimeSpan(MessZyklusZeit_Ticks)))
					{
						SignOfLife[(int)aSensorSet] = DateTime.MinValue;
						UP.DbgView(@"UpatRegistrationIntern-Fail 4");
					}
			}
			finally
			{
				IsInUpatRegistrationIntern = false;
				UP.DbgView(@"End *************************** UpatRegistrationIntern: {0} StartMeasurement={1}", aSensorSet, IsInMeasurement);
			}

		}

		private long NextRegistrationAllowedTicks;

		/// <summary>
		/// Called for every valid packet: sign-of-life packets pass their data, other packets pass
		/// false and reset number 0. It either starts registration or only refreshes the slot time.
		/// </summary>
		private void SignOfLifeHandler(SensorSet aSensorSet, ETyp aETyp, Boolean aMustTimeSynchronization, UInt16 aResetNumber)
		{
			// The Zusatz slot is never registered by this handler, and nothing registers while
			// AllowedIICs is null.
			if (aSensorSet == SensorSet.Zusatz)
				return;
			if (AllowedIICs == null)
				return;
			if (DateTime.Now.Ticks < Interlocked.Read(ref NextRegistrationAllowedTicks))
				return;
			// Only real sign-of-life packets can report a changed reset number.
			Boolean bResetNumberChanged = aETyp == ETyp.SignOfLife && SignOfLifeResetNumber[(int)aSensorSet] != aResetNumber;
			if (SignOfLife[(int)aSensorSet] == DateTime.MinValue || bResetNumberChanged)
			{
				if (MeasurementMode != TMeasurementMode.OnlineAndRecording)
				{
					SignOfLife[(int)aSensorSet] = DateTime.Now;
					// Zero is not stored, because other packet types pass 0 here.
					if (aResetNumber != 0)
						SignOfLifeResetNumber[(int)aSensorSet] = aResetNumber;
					if (SynchronizingObject != null && !SynchronizingObject.CheckAccess())
					{
						SynchronizingObject.BeginInvoke(new Action<SensorSet, ETyp>(UpatRegistrationIntern), aSensorSet, aETyp);
						return;
					}
					UpatRegistrationIntern(aSensorSet, aETyp);
				}
			}
			else
			{
				// An already registered unit only refreshes its time; a zero first data byte in
				// its sign of life asks for a time sync.
				SignOfLife[(int)aSensorSet] = DateTime.Now;
				if (aMustTimeSynchronization)
					SendTimeSynchronization();
			}
		}

		/// <summary>
		/// Notices are shown on the owner's dispatcher; calls from the receive thread are posted
		/// there.
		/// </summary>
		private void StdHinweis(string aNote)
		{
			if (SynchronizingObject != null && !SynchronizingObject.CheckAccess())
			{
				SynchronizingObject.BeginInvoke(StdHinweisProc, aNote);
				return;
			}
			StdHinweisProc(aNote);
		}

		private void StdHinweis(string aFormat, params object[] aArg)
		{
			StdHinweis(string.Format(aFormat, aArg));
		}

		private void StdHinweisRemove(string aNote)
		{
			if (SynchronizingObject != null && !SynchronizingObject.CheckAccess())
			{
				SynchronizingObject.BeginInvoke(StdHinweisRemoveProc, aNote);
				return;
			}
			StdHinweisRemoveProc(aNote);
		}

		private void StdHinweisRemove(string aFormat, params object[] aArg)
		{
			StdHinweisRemove(string.Format(aFormat, aArg));
		}

		private UInt32 GetMeasurementDataCheckSum(Byte[] aData, Int32 aOffset, Int32 aLength)
		{
			return CRC32.CRC(aData, aOffset, aLength);
		}

		/// <summary>
		/// Unpacks 10-bit values packed two to three bytes. aFFError stays true when the data is
		/// too short, an exception occurs, or every value is 0x3ff.
		/// </summary>
		private CMWF GetMeasurementData(Byte[] aData, Int32 aOffset, Int32 aLength, out Boolean aFFError)
		{
			aFFError = true;
			CMWF mw = new CMWF(SensorAnz);
			try
			{
				UInt16[] m = mw.MW;
				Int32 VS = m.Length;
				// Needs 1.5 bytes per value, rounded up: 4 values need 6 bytes, 5 values need 8,
				// because the last odd value takes 2 bytes.
				if (aLength >= VS * 3 / 2 + VS % 2)
				{
					Int32 i = 0;
					do
					{
						// Relies on left-to-right evaluation: the first byte is read and the
						// offset raised before the second byte is read. Bytes 0x08, 0x21 give 2 +
						// (1 << 6) = 66.
						m[i++] = (UInt16)((aData[aOffset++] >> 2) + ((aData[aOffset] & 0x0F) << 6));
						if (i >= VS)
						{
							aOffset++;
							break;
						}
						// Takes bits 6 and 7 of the middle byte and all of the third: middle 0x21
						// and third 0x05 give 0 + 20 = 20.
						m[i++] = (UInt16)(((aData[aOffset++] & 0xF0) >> 6) + (aData[aOffset++] << 2));
					} while (i < VS);
					// A frame in which every value has all ten bits set counts as carrying no
					// data.
					foreach (UInt16 u in m)
						if (u != 0x3ff)
						{
							aFFError = false;
							break;
						}
				}
				else
				{
					GeneralError();
				}

			}
			catch (Exception e)
			{
				UP.ExceptionHandler(e);
			}
			return mw;
		}

		#region CMWFF DSData

		/// <summary>
		/// Rows ordered by timestamp, oldest first, each exactly one measurement cycle after the
		/// one before; AddMeasurementData keeps this order by inserting gap rows.
		/// </summary>
		private CMWFF[] DSDataBuf;
		#endregion

		/// <summary>
		/// aMeasurementDataMode: 0 = online, 1 = OnlineAndRecording 
		/// </summary>
		/// <param name="aSensorSet"></param>
		/// <param name="aData"></param>
		/// <param name="aOffset"></param>
		/// <param name="aLength"></param>
		/// <param name="aDSNewDataEvent"></param>
		private void AddMeasurementData(SensorSet aSensorSet, Byte[] aData, Int32 aOffset, Int32 aLength, Boolean aDSNewDataEvent, TMeasurementDataMode aMeasurementDataMode)
		{
			// A frame holds 8 bytes of timestamp ticks, 2 further bytes and the packed values.
			// Online frames are merged into DSDataBuf by timestamp and handed on through
			// DSNewDataEvent; playback frames are written into PlayBackMWFFArr. Slots at or above
			// UpatMaxAnz are ignored.
			if ((Int32)aSensorSet >= UpatMaxAnz)
				return;
			testCount++;

			// A timestamp outside the DateTime range is counted as an error here; new DateTime
			// below then throws, and the receive thread's handler catches it.
			Int64 ui = UP.ByteArrayToInt64(aData, aOffset);

			if (ui <= UP.DateTimeMinTicks || ui > UP.DateTimeMaxTicks)
				GeneralError();
			TimeSpan ts = new TimeSpan(MessZyklusZeit_Ticks);
			DateTime d = new DateTime(ui);

			// Timestamps must lie on the cycle grid: with a 10 ms cycle, that is 100000 ticks, the
			// ticks must be a multiple of 100000.
			if (ui % ts.Ticks == 0)
			{
				lock (@"DSDataBuf")
				{
					if (UP.IsIn(aMeasurementDataMode, TMeasurementDataMode.Online, TMeasurementDataMode.OnlineAndRecording))
					{
						// Frames of the other online mode are dropped, so a unit still running the
						// previous mode cannot mix into the buffer.
						if (MeasurementMode == TMeasurementMode.Online && aMeasurementDataMode != TMeasurementDataMode.Online)
							return;
						if (MeasurementMode == TMeasurementMode.OnlineAndRecording && aMeasurementDataMode != TMeasurementDataMode.OnlineAndRecording)
							return;
						// After a mode switch the buffer is cleared once, on the first frame of
						// the new mode.
						if (MeasurementMode != addMeasurementData_LastOKMeasurementMode)
						{
							addMeasurementData_LastOKMeasurementMode = MeasurementMode;
							RemoveAllDSData();
						}
						DateTime dtnow = DateTime.Now;
						// Only frames whose time lies within the allowed window around now are
						// stored; others trigger a time sync.
						if (d >= dtnow.Subtract(TSDataValidBackward) && d <= dtnow.Add(TSDataValidForward))
						{
							#region DSData new
							try
							{
								
								dtnow = DateTime.Now;
								RemoveOldDSData(dtnow.Subtract(TSDataValidBackward));
								Int32 iInd = -1;
								DateTime dtTS = DateTime.MinValue;
								// When no row matches, dtTS ends up holding the newest row's
								// timestamp, or DateTime.MinValue when the buffer is empty.
								for (Int32 ii = 0 ; ii < DSDataBuf.Length ; ii++)
								{
									dtTS = DSDataBuf[ii].TimeStamp;
									if (dtTS == d)
									{
										DSDataBuf[ii].MWF[(int)aSensorSet] =
										  GetMeasurementData(aData, aOffset + 8 + 2, aLength - 8 - 2, out DSDataBuf[ii].HasMW[(int)aSensorSet]);
										DSDataBuf[ii].HasMW[(int)aSensorSet] = !DSDataBuf[ii].HasMW[(int)aSensorSet];
										iInd = ii;
										break;
                                    }
								}
								if (iInd < 0)
								{
									// An empty buffer starts with this frame as its only row.
									if (dtTS == DateTime.MinValue)
									{
										Array.Resize(ref DSDataBuf, 1);
										iInd = 0;
									}
									else
									{
										int iCycles = 0, iRemainder = 0;

										// The frame is placed whole cycles after the newest row:
										// newest t and frame t + 3 cycles add three rows, two
										// empty and the last filled. A frame older than the newest
										// row gives iCycles ≤ 0 and is dropped.
										TimeSpan tsd = d.Subtract(dtTS);
										iCycles = (int)(tsd.Ticks / ts.Ticks);
										iRemainder = (int)(tsd.Ticks % ts.Ticks);
										if (iRemainder != 0)
											GeneralError();
										if (iCycles > 0 && iRemainder == 0)
										{
											// The new rows get consecutive timestamps, keeping the
											// one-cycle spacing of the buffer.
											int iOld = DSDataBuf.Length;
											int iNew = iOld + iCycles;
											UP.ResizeArray(ref DSDataBuf, iCycles);
											try
											{
												for (Int32 ii = iOld ; ii < iNew ; ii++)
												{
													DSDataBuf[ii] = new CMWFF(UpatMaxAnz, SensorAnz);
													DSDataBuf[ii].TimeStamp = DSDataBuf[ii - 1].TimeStamp.Add(ts);
												}
											}
											catch (Exception e)
											{
												UP.ExceptionHandler(e);
											}
											iInd = iNew - 1;
										}
									}
									if (iInd >= 0)
									{
										// The target row is created fresh, replacing the
										// placeholder from the gap loop or the null slot after the
										// first resize.
										DSDataBuf[iInd] = new CMWFF(UpatMaxAnz, SensorAnz);
										DSDataBuf[iInd].TimeStamp = d;
										DSDataBuf[iInd].MWF[(int)aSensorSet] =
										  GetMeasurementData(aData, aOffset + 8 + 2, aLength - 8 - 2, out DSDataBuf[iInd].HasMW[(int)aSensorSet]);
										DSDataBuf[iInd].HasMW[(int)aSensorSet] = !DSDataBuf[iInd].HasMW[(int)aSensorSet];
									}
								}
								// A row counts as complete when every living slot below UpatMaxAnz
								// has data in it; with no living unit every row counts. Everything
								// from the first to the last complete row is passed on, including
								// incomplete rows between them.
								if (iInd >= 0 & aDSNewDataEvent)
								{
									bool[] LivingUpats1 = LivingUpats;
									int iLast = -1;
									int iFirst = -1;
									for (Int32 ii = 0 ; ii < DSDataBuf.Length ; ii++)
									{
										Boolean b = true;
										for (Int32 i = 0 ; i < LivingUpats1.Length ; i++)
											if (i < UpatMaxAnz)
												if (LivingUpats1[i])
													if (!DSDataBuf[ii].HasMW[i])
														b = false;
										if (b)
										{
											if (iFirst < 0)
												iFirst = ii;
											iLast = ii;
										}
									}
									if (iLast >= 0)
									{
										// Rows passed on are flagged as not from playback.
										CMWFF[] NewData = new CMWFF[iLast - iFirst + 1];
										for (Int32 ii = 0 ; ii < NewData.Length ; ii++)
										{
											NewData[ii] = DSDataBuf[iFirst + ii];
											for (Int32 k = 0 ; k < NewData[ii].IsPlayBack.Length ; k++)
												NewData[ii].IsPlayBack[k] = false;
										}
										// Removes rows up to the last complete one, including any
										// incomplete rows before the first, so each row is passed
										// on once.
										RemoveOldDSData(iLast);
										DSNewDataEvent(ref NewData, aMeasurementDataMode == TMeasurementDataMode.OnlineAndRecording);
									}
								}
							}
							catch (Exception e)
							{
								UP.ExceptionHandler(e);
							}
							#endregion
						}
						else
						{
							UP.DbgView(@"***** AddMeasurementData-{0}: Now={1} ungültiger TimeStamp={2}",
							  aSensorSet, DateTime.Now, d.ToString(@"dd.MM.yyyy HH:mm:ss.fffffff"));
							GeneralError();
							if (SynchronizingObject != null && !SynchronizingObject.CheckAccess())
								SynchronizingObject.BeginInvoke(new Action(SendTimeSynchronization));
							else
								SendTimeSynchronization();
						}
					}
				}
				if (aMeasurementDataMode == TMeasurementDataMode.PlayBack)
				{
					lock (@"MWFFArr")
					{
						if (PlayBackMWFFArr != null)
						{
							// Index relative to the first array entry: a frame 5 cycles after it
							// gives index 5. Index 0 and indexes beyond the array are ignored.
							Int32 iIndex = (Int32)((ui - PlayBackMWFFArr[0].TimeStamp.Ticks) / MessZyklusZeit_Ticks);
							if (PlayBackSensorSet != aSensorSet)
								UP.BenutzerHinweis(string.Format(@"Upat5WLAN.AddMeasurementData: Empfang vom unerwarteten UPAT. Erwartet={0}, Empfangen={1}, Index={2}",
									PlayBackSensorSet, aSensorSet, iIndex));
							if (iIndex > 0 && iIndex < PlayBackMWFFArr.Length)
							{
								// A frame with no values only marks the slot as having no data for
								// that row.
								if (aLength-8-2 == 0)
								{
									PlayBackMWFFArr[iIndex].TimeStamp = d;
									PlayBackMWFFArr[iIndex].UpatNoMW[(int)aSensorSet] = true;
								}
								else
								{										
									Boolean b;
									PlayBackMWFFArr[iIndex].MWF[(int)aSensorSet] =
									  GetMeasurementData(aData, aOffset + 8 + 2, aLength - 8 - 2, out b);
									PlayBackMWFFArr[iIndex].TimeStamp = d;
									PlayBackMWFFArr[iIndex].HasMW[(int)aSensorSet] = !b;
									PlayBackMWFFArr[iIndex].IsPlayBack[(int)aSensorSet] = !b;
								}
							}
						}
					}
				}
			}
			else
			{
				UP.DbgView(@"***** AddMeasurementData-{0}: ungültiger TimeStamp={1} liegt nicht im Raster {2}",
				  aSensorSet, d.ToString(@"dd.MM.yyyy HH:mm:ss.fffffff"), ts.ToString(@"s\.fffffff"));
				GeneralError();
			}
		}

		/// <summary>
		/// Builds an outline from a slot's configuration: sizes are divided by 10, and the
		/// positions are limited to 0 to 1000. A slot without configuration gives an empty outline;
		/// null is returned only when ConfigInfo itself is null.
		/// </summary>
		public CUmriss ReadUmriss(SensorSet aSensorSet)
		{
			if (ConfigInfo == null)
				return null;
			CUmriss u = new CUmriss();
			TConfigInfo ki = ConfigInfo[(int)aSensorSet];
			if (ki != null)
			{
				TConfigInfoFixed cif = ki.Fixed;
				u.Size1000X = cif.SensorSize1000X / 10f;
				u.Size1000Y = cif.SensorSize1000Y / 10f;
				u.VorMittelfuss = UP.MinMax((int)cif.SensorPosVM, 0, 1000);
				u.MittelfussFerse = UP.MinMax((int)cif.SensorPosMF, 0, 1000);
				u.LinksRechts = UP.MinMax((int)cif.SensorPosLR, 0, 1000);
				if (cif.SensorBoundaryPoints.Number != 0)
				{
					u.RandPunkte = new DXPoint[cif.SensorBoundaryPoints.Number];
					for (Int32 i = 0; i < cif.SensorBoundaryPoints.Number; i++)
					{
						u.RandPunkte[i].X = ki.SBoundaryPoints[i].X;
						u.RandPunkte[i].Y = ki.SBoundaryPoints[i].Y;
					}
					// For SS240 sensors an open boundary is closed by appending a copy of the
					// first point.
					if (cif.SensorType == IICTyp.SS240 && !u.RandPunkte[0].Equal(u.RandPunkte[cif.SensorBoundaryPoints.Number - 1]))
					{
						UP.ResizeArray(ref u.RandPunkte, 1);
						u.RandPunkte[u.RandPunkte.Length - 1] = u.RandPunkte[0];
					}
				}
				if (cif.SensorLines.Number != 0)
				{
					u.Zeilen = new float[cif.SensorLines.Number];
					for (Int32 i = 0; i < cif.SensorLines.Number; i++)
						u.Zeilen[i] = ki.SLines[i];
				}
				if (cif.SensorColumns.Number != 0)
				{
					u.Spalten = new float[cif.SensorColumns.Number];
					for (Int32 i = 0; i < cif.SensorColumns.Number; i++)
						u.Spalten[i] = ki.SColumns[i];
				}
				u.SenExist = ki.SExists;
				u.SenExist64 = null;
			}
			return u;
		}

		/// <summary>
		/// Handles one complete message. Acknowledgements are matched against the pending wait in
		/// SendData; other messages are dispatched by type. A false result makes PacketProcessing
		/// count a syntax error and send no acknowledgement.
		/// </summary>
		private bool DataSetProcessing(SensorSet aSensorSet, IPEndPoint aRemoteEndPoint, TPacketHead aPacketHead, Byte[] aData, Int32 aOffset, Int32 aLength, Boolean aDSNewDataEvent)
		{
			// Bit 0x8000 marks an acknowledgement; the upper 4 bits are masked off to get the
			// type.
			Boolean bQuit = (aPacketHead.Type & 0x8000) != 0;
			ETyp Typ = (ETyp)(UInt16)(aPacketHead.Type & 0x0fff);
			if (bQuit)
			{
				#region QuitPacket, ErrorPacket
				// An empty acknowledgement is positive. A non-empty one holds a 2-byte error
				// position followed by an error text.
				if (aLength == 0)
					Statistics.QuitPacket++;
				else
				{
					UInt16 ReadWriteErrorAtOffset = aData.ByteArrayToUInt16(aOffset);
					string sError = GetErrorString(aData, aOffset + 2);
					// Position 0xffff means the error has no position.
					if (ReadWriteErrorAtOffset == 0xffff)
					{
						UP.DbgView(@"***** UPAT5-{0} sendet Fehler-Quittung: Typ {1}: {2}", aSensorSet, Typ, sError);
						StdHinweis(ResU5.Das_UPAT5_x_sendet_eine_Fehler_Quittung_Typ_x_x, aSensorSet.ToTranslatedString(), Typ, sError);

					}
					else
					{
						UP.DbgView(@"***** UPAT5-{0} sendet Fehler-Quittung: Typ {1}, Position {2}: {3}", aSensorSet, Typ, ReadWriteErrorAtOffset, sError);
						StdHinweis(ResU5.Das_UPAT5_x_sendet_eine_Fehler_Quittung_Typ_x_Position_x_x, aSensorSet.ToTranslatedString(), Typ, ReadWriteErrorAtOffset, sError);
					}
					if (Typ == ETyp.MeasurementData_1B_SendOnly)
						MeasurementData_1B_FehlerQuittung[(int)aSensorSet] = true;
				}
				// The acknowledgement ends the wait only when type, slot, ID and part number all
				// match what SendData stored. A negative acknowledgement also ends the wait.
				lock (WaitForQuit_Lock)
				{
					if (WaitForQuit_Lock.Enabled && WaitForQuit_Lock.Typ == Typ &&
					  WaitForQuit_Lock.SensorSet == aSensorSet &&
					  WaitForQuit_Lock.ID == aPacketHead.ID && WaitForQuit_Lock.PartNo == aPacketHead.PartNo)
					{
						WaitForQuit_Lock.Enabled = false;
						WaitForQuit_Lock.IsOKQuit = aLength == 0;
					}
				}
				#endregion
			}
			else
			{
				switch (Typ)
				{
					case ETyp.SignOfLife:
						// The payload is 3 bytes: a zero first byte asks for a time sync, and
						// bytes 1 and 2 hold the unit's reset number.
						if (aLength != 3)
							GeneralError();
						UP.DbgView(@"Lebenszeichen[{0}]: {1} data={2}", aSensorSet, SignOfLife[(int)aSensorSet], aData[aOffset]);
						SignOfLifeHandler(aSensorSet, ETyp.SignOfLife, aData[aOffset] == 0, aData.ByteArrayToUInt16(aOffset + 1));
						break;
					case ETyp.ErrorsAndWarnungs:
						// The first two bytes select the report. Code 0 needs no action, code 1
						// reports minutes to undervoltage lockout, the listed error codes show a
						// notice, and any other code is rejected.
						switch (aData.ByteArrayToUInt16(aOffset))
						{
							case 0x0000:
								aData.ByteArrayToUInt16(aOffset + 2);
								break;
							case 0x0001:
								if (UnderVoltageLockoutInMinutes != null)
								{
									if (SynchronizingObject != null && !SynchronizingObject.CheckAccess())
										SynchronizingObject.BeginInvoke(UnderVoltageLockoutInMinutes, aSensorSet, aData.ByteArrayToUInt16(aOffset + 2));
									else
										UnderVoltageLockoutInMinutes(aSensorSet, aData.ByteArrayToUInt16(aOffset + 2));
								}
								break;

							case 0xfff0:
								StdHinweis(ResU5.UPAT5_x_Allgemeiner_Fehler_x, aSensorSet, GetErrorString(aData, aOffset + 2));
								break;
							case 0xfff8:
								StdHinweis(ResU5.UPAT5_x_NX_Sensorik_Allgemeiner_Fehler_x, aSensorSet, GetErrorString(aData, aOffset + 2));
								break;
							case 0x0004:
							case 0x0014:
								StdHinweis(ResU5.UPAT5_x_Allgemeiner_Fehler_x, aSensorSet, GetErrorString(aData, aOffset + 2));
								UP.DbgView(ResU5.UPAT5_x_Allgemeiner_Fehler_x, aSensorSet, GetErrorString(aData, aOffset + 2));
								break;
							default:
								GeneralError();
								return false;
						}
						break;
					case ETyp.OffCountDown:
						UInt16 ui;
						ui = aData.ByteArrayToUInt16(aOffset);
						// The countdown notice appears only below 3 minutes; the event is raised
						// for every value.
						if (ui < 3)
							StdHinweis(ResU5.UPAT5_x_Abschalt_Countdown_Noch_x_Minuten_, aSensorSet.ToTranslatedString(), ui);
						if (OffCountDownInMinutes != null)
						{
							if (SynchronizingObject != null && !SynchronizingObject.CheckAccess())
								SynchronizingObject.BeginInvoke(OffCountDownInMinutes, aSensorSet, ui);
							else
								OffCountDownInMinutes(aSensorSet, ui);
						}
						break;
					case ETyp.ConfigInfoRead:
						TConfigInfo KIO = new TConfigInfo();
						// A reply that fails to parse as configuration is read as the unit's error
						// text, which ends SendConfigInfoRead's wait with a failure.
						if (KIO.FromByteArr(aData, aOffset))
						{
							ReceivedConfigInfo = KIO;
						}
						else
						{
							ReceivedConfigInfoErrString = GetErrorString(aData, aOffset);
							UP.DbgView(@"***** ConfigInfoRead-{0}: UPAT5-Fehler: {1}", aSensorSet, ReceivedConfigInfoErrString);
							GeneralError();
						}
						break;
					case ETyp.CalibrationPressure:
						CalibrationPressureNow = aData.ByteArrayToUInt16(aOffset);
						if (SetCalibrationPressure != null)
						{
							if (SynchronizingObject != null && !SynchronizingObject.CheckAccess())
								SynchronizingObject.BeginInvoke(SetCalibrationPressure, aSensorSet, CalibrationPressureNow);
							else
								SetCalibrationPressure(aSensorSet, CalibrationPressureNow);
						}
						break;

					case ETyp.CalibrationError:
						string s = string.Format(ResU5.UPAT5_x_Kalibrierungs_Fehler_x, aSensorSet.ToTranslatedString(), GetErrorString(aData, aOffset));
						if (CalibrationError != null)
						{
							if (SynchronizingObject != null && !SynchronizingObject.CheckAccess())
								SynchronizingObject.BeginInvoke(CalibrationError, aSensorSet, s);
							else
								CalibrationError(aSensorSet, s);
						}
						else
							StdHinweis(s);
						break;
					case ETyp.MeasurementData_0B:
						#region AddPacket(aSensorSet, RemoteEndPoint.Address, aPacketHead, PacketData);
						// Bit 0x4000 marks a frame of the recording mode and 0x2000 a playback
						// frame. Online frames count only while measuring and only for slots whose
						// configuration has been read; playback frames count only while not
						// measuring and playback is armed.
						Boolean bRecording = (aPacketHead.Type & 0x4000) != 0;
						Boolean bPlayBack = (aPacketHead.Type & 0x2000) != 0;
						if (IsInMeasurement)
						{
							if (!bPlayBack)
							{
								if (ConfigInfo[(Int32)aSensorSet] != null)
									AddMeasurementData(aSensorSet, aData, aOffset, aLength, aDSNewDataEvent, bRecording ? TMeasurementDataMode.OnlineAndRecording : TMeasurementDataMode.Online);
							}
						}
						else if (InPlayBack & bPlayBack)
							AddMeasurementData(aSensorSet, aData, aOffset, aLength, aDSNewDataEvent, TMeasurementDataMode.PlayBack);
						#endregion
						break;
					case ETyp.FileRead:
						// The first reply is kept until the field is reset to null; later replies
						// are dropped meanwhile.
						if (ReceivedFileRead == null)
						{
							byte[] Data = new byte[aLength];
							Array.Copy(aData, aOffset, Data, 0, aLength);
							ReceivedFileRead = Data;
							UP.Dummy();
						}
						break;
					default:
						GeneralError();
						return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Joins the parts of a multi-part message per slot and ID, and processes the message once
		/// every part up to the last has arrived. Parts may arrive in any order: with parts 2
		/// (last), 0 and 1, the message is complete when part 1 arrives.
		/// </summary>
		private bool AddPacket(SensorSet aSensorSet, IPEndPoint aRemoteEndPoint, TPacketHead aPacketHead, byte[] aPacket, Boolean aDSNewDataEvent)
		{
			bool b = true;
			// The low 31 bits give the part index; indexes above 65535 are rejected.
			int np = (int)(aPacketHead.PartNo & 0x7FFFFFFF);
			if (np > UInt16.MaxValue)
				return false;
			lock (DataSet)
			{
				List<CDataSet> dsl = DataSet[(int)aSensorSet];
				CDataSet ds = null;
				for (Int32 I = 0; I < dsl.Count; I++)
				{
					ds = dsl[I];
					// A set with the same ID but a different type, or a set already closed by its
					// last part that this index does not fit, is discarded, and the part starts a
					// new set.
					if (ds.ID == aPacketHead.ID)
					{
						if (ds.Typ == aPacketHead.Type)
						{
							if (!ds.LastPartInData || np + 1 <= ds.Data.Length)
								break;
						}
						ds = null;
						dsl.RemoveAt(I);
						break;
					}
					else
						ds = null;
				}
				if (ds == null)
				{
					ds = new CDataSet();
					ds.ID = aPacketHead.ID;
					ds.Typ = aPacketHead.Type;
					ds.LastPartInData = false;
					dsl.Add(ds);
				}
				// The array grows to the highest index seen, so gaps stay null until their parts
				// arrive.
				if (ds.Data == null)
					ds.Data = new Byte[np + 1][];
				else
					Array.Resize(ref ds.Data, Math.Max(np + 1, ds.Data.Length));
				ds.TimePacketAdded = DateTime.Now;
				// Stores only the payload: the header and the 4 CRC bytes are cut off.
				ds.Data[np] = new Byte[aPacket.Length - PacketFrameSize];
				Array.Copy(aPacket, PacketHeadSize, ds.Data[np], 0, aPacket.Length - PacketFrameSize);
				// The last part fixes the number of parts; an earlier part with a higher index
				// would still keep the array longer.
				if ((aPacketHead.PartNo & PartNoZeroAndOnly) != 0)
					ds.LastPartInData = true;
				// Complete only when no slot is null; the payloads are then joined in index order.
				if (ds.LastPartInData)
				{
					Boolean bComplete = true;
					int iLength = 0;
					for (Int32 i = 0; i < ds.Data.Length; i++)
					{
						if (ds.Data[i] == null)
						{
							bComplete = false;
							break;
						}
						iLength += ds.Data[i].Length;
					}
					if (bComplete)
					{
						Byte[] Data = new Byte[iLength];
						iLength = 0;
						for (Int32 i = 0; i < ds.Data.Length; i++)
						{
							Array.Copy(ds.Data[i], 0, Data, iLength, ds.Data[i].Length);
							iLength += ds.Data[i].Length;
						}
						// Processed with the header of the part that completed the message, while
						// the DataSet lock is still held.
						b = DataSetProcessing(aSensorSet, aRemoteEndPoint, aPacketHead, Data, 0, Data.Length, aDSNewDataEvent);
						dsl.Remove(ds);
					}
				}
			}
			return b;
		}

		/// <summary>
		/// Checks source port, source address, header length and CRC, in that order, and counts
		/// each failure. Valid packets count as a sign of life and are either processed directly or
		/// joined by AddPacket; some types are then acknowledged.
		/// </summary>
		private void PacketProcessing(IPEndPoint aRemoteEndPoint, Byte[] aPacket, Boolean aDSNewDataEvent)
		{
			if (aRemoteEndPoint.Port != RemotePortNum)
				return;
			SensorSet sNo = IPAddressToSensorSet(aRemoteEndPoint.Address);
			if (sNo == SensorSet.None)
				return;
			if (aPacket.Length >= PacketFrameSize)
			{
				TPacketHead PH;
				PH = new TPacketHead();
				PH = (TPacketHead)aPacket.ByteArrayToStruct(0, typeof(TPacketHead));
				// The length field must equal the datagram length exactly; trailing or missing
				// bytes count as a length error.
				if (PH.Length == aPacket.Length)
				{
					if (IsCRCOK(aPacket))
					{
						// Any valid packet other than a sign of life also keeps the unit's slot
						// alive.
						if ((UInt16)(PH.Type & 0x0fff) != (UInt16)ETyp.SignOfLife)
							SignOfLifeHandler(sNo, (ETyp)(UInt16)(PH.Type & 0x0fff), false, 0);
						Boolean bQuit = (PH.Type & 0x8000) != 0;
						Boolean bOK = false;

						// A message with ID 0 and part 0 drops every pending partial message of
						// that slot.
						if (PH.ID == 0 && (PH.PartNo & 0x7FFFFFFF) == 0)
							lock (DataSet)
								DataSet[(int)sNo].Clear();
						// Single-part messages and acknowledgements skip reassembly and are
						// processed from the packet buffer directly.
						if (PH.PartNo == PartNoZeroAndOnly | bQuit)
							bOK = DataSetProcessing(sNo, aRemoteEndPoint, PH, aPacket, PacketHeadSize, aPacket.Length - PacketFrameSize, aDSNewDataEvent);
						else
							bOK = AddPacket(sNo, aRemoteEndPoint, PH, aPacket, aDSNewDataEvent);
						if (bOK)
						{
							Statistics.PacketOK++;
							if (bQuit)
								return;
							// The first group is not acknowledged. The second group is
							// acknowledged when processing succeeds; for multi-part messages this
							// also happens for each part that arrives before the message is
							// complete.
							switch ((ETyp)(UInt16)(PH.Type & 0x0fff))
							{
								case ETyp.SignOfLife:
								case ETyp.ConfigInfoRead:
								case ETyp.ConfigInfoWrite:
								case ETyp.Measurement_Old:
								case ETyp.TimeSynchronization:
								case ETyp.Calibration:
								case ETyp.MeasurementData_0B:
								case ETyp.Measurement:
								case ETyp.MeasurementData_1B_SendOnly:
								case ETyp.FileWrite:
								case ETyp.FileDelete:
									return;
								case ETyp.ErrorsAndWarnungs:
								case ETyp.OffCountDown:
								case ETyp.CalibrationPressure:
								case ETyp.CalibrationError:
								case ETyp.FileRead:
									QuitPacket(aRemoteEndPoint, aPacket);
									return;
								default:
									GeneralError();
									return;
							}
						}
						// Reached when processing or joining returned false.
						Statistics.PacketSyntaxError++;
						UP.DbgView(@"***** PacketProcessing-{0}: SyntaxError", sNo);
					}
					else
					{
						Statistics.PacketCRCError++;
						UP.DbgView(@"***** PacketProcessing-{0}: CRCError", sNo);
					}
				}
				else
				{
					Statistics.PacketLengthError++;
					UP.DbgView(@"***** PacketProcessing-{0}: LengthError", sNo);
				}
			}
		}

		/// <summary>
		/// A synchronous send succeeds only when every byte went out; an asynchronous send counts
		/// as success once started. Without a socket the result is false, and an exception is
		/// logged and shown in a message box.
		/// </summary>
		private bool SendDatagram(IPEndPoint aRemoteEndPoint, Byte[] aDataGram, Boolean aSynchron)
		{
			if (aDataGram.Length > UdpDatagramSize)
				throw new ProgrammersException(@"SendDatagram: aData ist zu lang {0}>{1}", aDataGram.Length, UdpDatagramDataSize);
			try
			{
				if (IsUdpClientOK)
				{
					if (aSynchron)
					{
						int k = UdpClient.Send(aDataGram, aDataGram.Length, aRemoteEndPoint);
						Statistics.SendDatagramSync++;
						if (k == aDataGram.Length)
							return true;
						Statistics.SendDatagramSyncSendError++;
						return false;
					}
					else
					{
						// The send completes in OnSend on a pool thread.
						UdpClient.BeginSend(aDataGram, aDataGram.Length, aRemoteEndPoint, OnSend, UdpClientReceiveState);
						Statistics.SendDatagramAsync++;
						return true;
					}
				}
			}
			catch (Exception e)
			{
				UP.LogError(Common.LogMode.StdLogFile, @"SendDatagram: " + e.Message + e.StackTrace);
				MessageBox.Show(e.Message + e.StackTrace, @"SendDatagram", MessageBoxButton.OK, MessageBoxImage.Error);
			}
			return false;
		}
		private bool SendDatagram(System.Net.IPAddress aAddress, Int32 aPort, Byte[] aDataGram, Boolean aSynchron)
		{
			return SendDatagram(new System.Net.IPEndPoint(aAddress, aPort), aDataGram, aSynchron);
		}
		/// <summary>
		/// Builds an empty acknowledgement from the received header: the length becomes the 16-byte
		/// frame size, and the acknowledgement bit is set in the type.
		/// </summary>
		private bool QuitPacket(IPEndPoint aRemoteEndpoint, Byte[] aPacket)
		{
			Byte[] QuitD = new Byte[PacketFrameSize];
			UP.DbgView(@"QuitPacket");
			Array.Copy(aPacket, QuitD, PacketHeadSize);
			// The length is stored least significant byte first; the frame size fits in the low
			// byte.
			QuitD[0] = (Byte)PacketFrameSize; //Länge LSB
			QuitD[1] = 0; //Länge MSB
			// The last header byte is the high byte of Type, so 0x80 here sets 0x8000: type 0x0002
			// becomes 0x8002.
			QuitD[PacketHeadSize - 1] |= 0x80;
			AppendCRC(QuitD);
			return SendDatagram(aRemoteEndpoint, QuitD, true);
		}

		/// <summary>
		/// Splits the payload into parts of at most 1254 bytes under one ID. A 3000-byte payload
		/// goes out as 1254, 1254 and 492 bytes with part numbers 0, 1 and 2 plus the last-part
		/// bit. With aWaitForQuit each part waits up to aTimeOutMS for its acknowledgement and is
		/// sent at most 6 times before the call fails.
		/// </summary>
		private bool SendData(SensorSet aSensorSet, ETyp aTyp, byte[] aData, Boolean aSynchron, Boolean aWaitForQuit, string aComment, Int32 aTimeOutMS = 1500)
		{
			if (aSensorSet == SensorSet.None || SensorSetToIPAddress(aSensorSet) == null)
				return false;
			TPacketHead PH;
			// Each message takes a new ID; all its parts share it, so the receiver can join them.
			PH.ID = OwnID++;
			PH.PartNo = 0;
			PH.Type = (ushort)aTyp;
			int ol = 0;
			if (aData != null)
				ol = aData.Length;
			Int32 i = 0;
			do
			{
				// Null or empty data still sends one empty part, so commands without payload go
				// out as a single 16-byte frame.
				Int32 l = Math.Min(ol, UdpDatagramDataSize);
				Byte[] d = new Byte[PacketFrameSize + l];
				if (aData != null)
				{
					Array.Copy(aData, i, d, PacketHeadSize, l);
					ol -= l;
					i += l;
				}
				// After the last chunk is copied ol is 0, so that part carries the last-part bit.
				if (ol == 0)
					PH.PartNo |= PartNoZeroAndOnly;
				PH.Length = (UInt16)d.Length;
				UP.StructToByteArray(PH, d, 0);
				AppendCRC(d);

				int iRetry = 0;
				do
				{
					// The wait is armed before sending, so an acknowledgement arriving on the
					// receive thread before the wait loop starts is still recorded.
					if (aWaitForQuit)
						lock (WaitForQuit_Lock)
						{
							WaitForQuit_Lock.SensorSet = aSensorSet;
							WaitForQuit_Lock.ID = PH.ID;
							WaitForQuit_Lock.PartNo = PH.PartNo;
							WaitForQuit_Lock.Typ = (ETyp)PH.Type;
							WaitForQuit_Lock.Enabled = true;
						}
					// Address and port are looked up on every attempt, so a retry uses a unit
					// address learned in the meantime.
					if (!SendDatagram(SensorSetToIPAddress(aSensorSet), SensorSetToPort(aSensorSet), d, aSynchron))
					{
						if (aWaitForQuit)
							lock (WaitForQuit_Lock)
								WaitForQuit_Lock.Enabled = false;
						return false;
					}
					if (!aWaitForQuit)
						break;
					if (aComment != null)
						UP.DbgView(string.Format(@"{0} - SendData: {1} ID={2} PartNo={3} Typ={4} Len={5}: WaitForQuit",
							aSensorSet.ToTranslatedString(),
							aComment, PH.ID.ToString(@"X"), PH.PartNo.ToString(@"X"), PH.Type.ToString(@"X"), PH.Length));
					// Polls the handshake, yielding with Sleep(0), until the receive thread
					// disables it or the timeout passes.
					long startTicks = UP.TicksNow;
					do
					{
						Thread.Sleep(0);
						lock (WaitForQuit_Lock)
						{
							if (!WaitForQuit_Lock.Enabled)
							{
								if (aComment != null)
									UP.DbgView(string.Format(@"{0} - SendData: {1} PartNo={2} Len={3}: Quittung kam nach {4} ms",
										aSensorSet, aComment, PH.PartNo.ToString(@"X"), PH.Length, (UP.TicksNow - startTicks) / UP.TicksPerMs));
								StdHinweisRemove(@"***** {0} - SendData: {1} ID={2} PartNo={3} Typ={4} Len={5}: WaitForQuit: TimeOut: {6} ms!!!!!!", aSensorSet.ToTranslatedString(),
									aComment, PH.ID.ToString(@"X"), PH.PartNo.ToString(@"X"), PH.Type.ToString(@"X"), PH.Length, aTimeOutMS);
								break;
							}
						}
					} while (!startTicks.TicksAreMsOver(aTimeOutMS));
					// Still enabled means no acknowledgement came in time: a notice is shown, the
					// wait is disarmed and the part is sent again.
					lock (WaitForQuit_Lock)
					{
						if (WaitForQuit_Lock.Enabled)
						{
							StdHinweis(string.Format(@"***** {0} - SendData: {1} ID={2} PartNo={3} Typ={4} Len={5}: WaitForQuit: TimeOut: {6} ms!!!!!!", aSensorSet.ToTranslatedString(),
								aComment, PH.ID.ToString(@"X"), PH.PartNo.ToString(@"X"), PH.Type.ToString(@"X"), PH.Length, aTimeOutMS));
							UP.DbgView(string.Format(@"***** {0} - SendData: {1} ID={2} PartNo={3} Typ={4} Len={5}: WaitForQuit: TimeOut nach {6} ms!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!", aSensorSet.ToTranslatedString(),
								aComment, PH.ID.ToString(@"X"), PH.PartNo.ToString(@"X"), PH.Type.ToString(@"X"), PH.Length, aTimeOutMS));
							WaitForQuit_Lock.Enabled = false;
							iRetry++;
							// The check follows the increment, so failure comes on the sixth
							// timeout, after six sends.
							if (iRetry > 5)
								return false;
						}
						else
							break;
					}
				} while (true);
				PH.PartNo++;
			} while (ol != 0);
			return true;
		}

		/// <summary>
		/// Sends a message of type Unknown with no payload, without waiting for an acknowledgement.
		/// </summary>
		public bool SendUnknown(SensorSet aSensorSet)
		{
			return SendData(aSensorSet, ETyp.Unknown, null, true, false, @"SendUnknown");
		}

		/// <summary>
		/// Binds a new socket to the PC address and local port and starts the receive thread.
		/// Without a PC address, or when binding fails, for example because no adapter holds that
		/// address, it returns false and leaves no socket and no thread.
		/// </summary>
		private bool CreateUdpClient()
		{
			if (Subnet.IpPC != null)
			{
				LocalIPEP = new IPEndPoint(Subnet.IpPC, LocalPortNum);
				try
				{
					DestroyUdpClient();
					// The old socket and thread are removed first, so the port is free for the new
					// bind.
					UdpClient = new UdpClient(LocalIPEP);
					UP.BenutzerHinweisRemove(ResU5.Kein_WLAN_Interface_gefunden_);
					UP.BenutzerHinweisRemove(ResU5.Kein_symelia_Sender_gefunden_);
				}
				catch(SocketException ex)
				{
					UP.DbgView(@"***** CreateUdpClient11.Exception: {0}; ErrorCode={1}", ex.Message, ex.ErrorCode.ToString());
					if (WlanMode == TWlanMode.InfraViaMicrosoftWiFiDirectVirtualAdapter)
						UP.DbgView(@"TWlanMode.InfraViaMicrosoftWiFiDirectVirtualAdapter needs firewall incomming roule: UDP");
					return false;
				}
				// The receive state object is bound to the new socket before the receive thread
				// starts.
				UdpClientReceiveState = new TUdpClientReceiveState();
				UdpClientReceiveState.UdpClient = UdpClient;
				UdpClientReceiveState.RemoteIPEP = new IPEndPoint(IPAddress.Any, 0);
				ThreadReceive = new Thread(ReceiveThreadMethod);
				ThreadReceive.Name = @"WLAN-ReceiveThread";
				ThreadReceive.Priority = ThreadPriority.AboveNormal;
				ReceiveThreadMethodEnd = false;
				ThreadReceive.Start();
				return true;
			}
			return false;
		}
		/// <summary>
		/// Replaces the address plan and rebinds. In the virtual-adapter mode the PC address
		/// reported by the helper is used instead of the computed one.
		/// </summary>
		public bool CreateUdpClient(ENetClass aNetClass, Int32 aSubnetNumber)
		{
			if (aNetClass == ENetClass.None)
				return false;
			Subnet = FillSubnet8(aNetClass, aSubnetNumber);
			if (WlanMode == TWlanMode.InfraViaMicrosoftWiFiDirectVirtualAdapter)
			{
				// A copy from its bytes, so the plan does not share the stored address object.
				if (WirelessHostedNetworkUWPPC != null)
					Subnet.IpPC = new IPAddress(WirelessHostedNetworkUWPPC.GetAddressBytes());
			}
			UP.DbgView(@"CreateUpdClient");
			return CreateUdpClient();
		}
		/// <summary>
		/// Stops the receive thread, closes the socket and marks every unit unregistered, so units
		/// that keep talking are registered again on the new socket.
		/// </summary>
		public void DestroyUdpClient()
		{
			if (ThreadReceive != null)
			{
				UP.StartStopUhr(@"ReceiveThreadMethodEnd");
				DateTime dtbeg = DateTime.Now.AddMilliseconds(500);
				// The thread gets 500 ms to see the end flag; after that it is aborted again every
				// 100 ms until it has ended.
				while (ThreadReceive.IsAlive)
				{
					UP.DbgView(@"DestroyUdpClient1");
					ReceiveThreadMethodEnd = true;
					Thread.Sleep(0);
					UP.DbgView(@"DestroyUdpClient2");
					if (DateTime.Now > dtbeg)
					{
						ThreadReceive.Abort();
						Thread.Sleep(0);
						dtbeg = DateTime.Now.AddMilliseconds(100);
					}
				}
				UP.StopStopUhr(@"ReceiveThreadMethodEnd");
				UP.DbgView(@"DestroyUdpClient3");
				ThreadReceive = null;
			}
			if (UdpClient != null)
			{
				UP.DbgView(@"DestroyUdpClient4");
				if (UdpClientReceiveState != null)
					UdpClientReceiveState.UdpClient = null;
				UdpClient.Close();

				UdpClient = null;
				UP.DbgView(@"DestroyUdpClient5");
			}
			// Cleared so that every unit goes through registration again.
			ResetLivingUpats();
		}
		/// <summary>
		/// Drains all waiting datagrams, then sleeps 10 ms, except during playback, so frames come
		/// in without delay.
		/// </summary>
		private void ReceiveThreadMethod()
		{
			UP.DbgView(@"ReceiveThreadMethod.Enter");
			try
			{
				while (!ReceiveThreadMethodEnd)
				{
					try
					{
						bool LastOfMany = false;
						// LastOfMany becomes true when the datagram just read was the last one
						// waiting. It is passed on as aDSNewDataEvent, so new frames are handed on
						// once per burst and not once per datagram.
						while (UdpClient != null && UdpClient.Available > 0 && !LastOfMany)
						{
							IPEndPoint ipep = new IPEndPoint(IPAddress.Any, 0);
							Byte[] d = UdpClient.Receive(ref ipep);
							if (this.WlanMode == TWlanMode.InfraViaMicrosoftWiFiDirectVirtualAdapter)
							{
								// In the virtual-adapter mode units send from fixed DHCP ports per
								// slot: the address and port are stored as the slot's target, and
								// the port is then mapped to RemotePortNum so PacketProcessing
								// accepts the datagram.
								if (ipep.Port == RemotePortNumDHCPLinks)
								{
									this.Subnet.IpLinks = ipep.Address;
									this.Subnet.PortLinks = ipep.Port;
									ipep.Port = RemotePortNum;
								}
								else if (ipep.Port == RemotePortNumDHCPRechts)
								{
									this.Subnet.IpRechts = ipep.Address;
									this.Subnet.PortRechts = ipep.Port;
									ipep.Port = RemotePortNum;
								}
								else if (ipep.Port == RemotePortNumDHCPZusatz)
								{
									this.Subnet.IpZusatz = ipep.Address;
									this.Subnet.PortZusatz = ipep.Port;
									ipep.Port = RemotePortNum;
								}
								else if (ipep.Port == RemotePortNumDHCPZusatz2)
								{
									this.Subnet.IpZusatz2 = ipep.Address;
									this.Subnet.PortZusatz2 = ipep.Port;
									ipep.Port = RemotePortNum;
								}
								else if (ipep.Port == RemotePortNumSync)
								{
									// Sync datagrams are relayed unchanged to the living left and
									// right units on the sync port and are not processed here.
									bool[] LivingUpats1 = LivingUpats;
									for (Int32 i = 0; i < LivingUpats1.Length; i++)
									{
										if (LivingUpats1[i])
										{
											if (i == (Int32)SensorSet.Links)
												SendDatagram(Subnet.IpLinks, RemotePortNumSync, d, false);
											if (i == (Int32)SensorSet.Rechts)
												SendDatagram(Subnet.IpRechts, RemotePortNumSync, d, false);
										}
									}
								}
							}
							// Read before processing, because processing can take long enough for
							// new datagrams to arrive.
							LastOfMany = UdpClient.Available == 0;
							if (ipep.Port != RemotePortNumSync)
								PacketProcessing(ipep, d, LastOfMany);
							if (ReceiveThreadMethodEnd)
							{
								UP.DbgView(@"ReceiveThreadMethod.ReceiveThreadMethodEnd == true");
								return;
							}
						}
					}
					catch (Exception e)
					{
						UP.ExceptionHandler(e);
					}
					// The pause also runs after an exception, so a datagram that keeps failing
					// does not make the loop spin.
					if (!ReceiveThreadMethodEnd && !InPlayBack)
						Thread.Sleep(10);
				}
			}
			finally
			{
				UP.DbgView(@"ReceiveThreadMethod.Leave");
			}
		}

		#endregion
		/// <summary>
		/// Sends an errors-and-warnings query to each of the four slots.
		/// </summary>
		public void WakeUp()
		{
			for (Int32 i = 0 ; i < 4 ; i++)
				WakeUp((SensorSet)i);
		}

		public void WakeUp(SensorSet aSensorSet)
		{
			SendQueryErrorsAndWarnings(aSensorSet);
		}

		/// <summary>
		/// A 3-byte zero payload sent asynchronously without waiting for an acknowledgement;
		/// nothing is sent during calibration or when no network is chosen.
		/// </summary>
		public void SendSignOfLife(SensorSet aSensorSet)
		{
			if (InCalibration)
				return; 
			if (Subnet.NetClass != ENetClass.None)
			{
				Byte[] d = new Byte[3];
				SendData(aSensorSet, ETyp.SignOfLife, d, false, false, @"SignOfLife");
			}
		}

		/// <summary>
		/// Pings every slot that has not been heard from for 5 s, except the Zusatz slot.
		/// </summary>
		public void SignOfLifeToAllNoLivingUpats()
		{
			bool[] LivingUpats1 = LivingUpats;
			for (Int32 i = 0 ; i < LivingUpats1.Length ; i++)
				if (!LivingUpats1[i])
					if (i != (Int32)SensorSet.Zusatz)
						SendSignOfLife((SensorSet)i);
		}

		public bool SendQueryErrorsAndWarnings(SensorSet aSensorSet)
		{
			if (SendData(aSensorSet, ETyp.ErrorsAndWarnungs, null, true, false, @"QueryErrorsAndWarnings"))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// The minutes go out as a 2-byte value, and the call waits for the unit's acknowledgement.
		/// </summary>
		public bool SendSetOffCountDownSynchron(SensorSet aSensorSet, UInt16 aMinutes)
		{
			Byte[] b = new Byte[2];
			UP.UInt16ToByteArray(aMinutes, b, 0);
			return SendData(aSensorSet, ETyp.OffCountDown, b, true, true, @"SetOffCountDownSynchron");
		}

		public void SendSetOffCountDownAsynchron(SensorSet aSensorSet, UInt16 aMinutes)
		{
			Byte[] b = new Byte[2];
			UP.UInt16ToByteArray(aMinutes, b, 0);
			SendData(aSensorSet, ETyp.OffCountDown, b, false, false, @"SetOffCountDownAsynchron");
		}

		/// <summary>
		/// The same message type as the countdown but with no payload; the unit must acknowledge
		/// it.
		/// </summary>
		public bool SendReset(SensorSet aSensorSet)
		{
			return SendData(aSensorSet, ETyp.OffCountDown, null, true, true, @"Reset");
		}

		/// <summary>
		/// Sends the request without an acknowledgement wait, because the reply carries the
		/// configuration. The receive thread sets one of the two reply fields, and this loop polls
		/// them for up to 2500 ms.
		/// </summary>
		public bool SendConfigInfoRead(SensorSet aSensorSet)
		{
			if (InCalibration)
				return false;
			// Both reply fields are cleared first, so a reply left from an earlier request is not
			// taken. They are not tied to a slot, so the first configuration reply from any unit
			// ends the wait.
			ReceivedConfigInfo = null;
			ReceivedConfigInfoErrString = string.Empty;
			if (SendData(aSensorSet, ETyp.ConfigInfoRead, null, true, false, @"ConfigInfoRead", 2500))
			{
				long startTicks = UP.TicksNow;
				UP.StartStopUhr(@"SendConfigInfoRead");
				do
				{
					Thread.Sleep(0);
					if (ReceivedConfigInfo != null)
					{
						// The parsed reply becomes the slot's configuration; the timeout notice
						// from an earlier attempt is removed.
						ConfigInfo[(int)aSensorSet] = ReceivedConfigInfo;
						ReceivedConfigInfo = null;
						UP.StopStopUhr(@"SendConfigInfoRead");
						StdHinweisRemove(string.Format(ResU5.Das_UPAT5_x_hat_auf_die_Konfigurationsabfrage_nicht_geantwortet_TimeOut_, aSensorSet.ToTranslatedString()));
						return true;
					}
					if (ReceivedConfigInfoErrString != string.Empty)
					{
						StdHinweis(ResU5.Das_UPAT5_x_hat_auf_die_Konfigurationsabfrage_mit_Fehler_geantwortet_x, aSensorSet.ToTranslatedString(), ReceivedConfigInfoErrString);
						UP.StopStopUhr(@"SendConfigInfoRead");
						return false;
					}
				} while (!startTicks.TicksAreMsOver(2500));
				UP.StopStopUhr(@"SendConfigInfoRead");
				StdHinweis(ResU5.Das_UPAT5_x_hat_auf_die_Konfigurationsabfrage_nicht_geantwortet_TimeOut_, aSensorSet.ToTranslatedString());
			}
			return false;
		}

		/// <summary>
		/// Sends the slot's configuration in wire form and raises UpatRegistration after the unit
		/// has acknowledged it.
		/// </summary>
		public bool SendConfigInfoWrite(SensorSet aSensorSet)
		{
			if (SendData(aSensorSet, ETyp.ConfigInfoWrite, ConfigInfo[(int)aSensorSet].ToByteArray(), true, true, @"ConfigInfoWrite"))
			{
				if (UpatRegistration != null)
					UpatRegistration(aSensorSet);
				return true;
			}
			return false;
		}

		public event UpatRegistrationEventHandler UpatRegistration;
		public event SetCalibrationPressureEventHandler SetCalibrationPressure;
		public event CalibrationErrorEventHandler CalibrationError;
		public delegate void UpatRegistrationEventHandler(SensorSet aSensorSet);
		public delegate void SetCalibrationPressureEventHandler(SensorSet aSensorSet, UInt16 aPressure);
		public delegate void CalibrationErrorEventHandler(SensorSet aSensorSet, string aErrorString);
		private delegate void UpatRegistrationInternDelegate(SensorSet aSensorSet, ETyp aETyp);
		private delegate void SendTimeSynchronizationDelegate();
		/// <summary>
		/// Broadcasts the PC's local time as 8 bytes of ticks in machine byte order, three times
		/// and without acknowledgement. Nothing is sent during calibration.
		/// </summary>
		public void SendTimeSynchronization()
		{
			if (InCalibration)
				return;
			Byte[] d = new Byte[8];
			long nowTicks = DateTime.Now.Ticks;
			Array.Copy(BitConverter.GetBytes(nowTicks), 0, d, 0, 8);
			for (int i = 0 ; i < 3 ; i++)
				SendData(SensorSet.Broadcast, ETyp.TimeSynchronization, d, false, false, string.Format(@"TimeSynchronization (asynchron) - {0}", SensorSet.Broadcast), 1500);
			UP.DbgView(@"@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@ TimeSynchronization: {0} Ticks, Time={1}", nowTicks, new DateTime(nowTicks).TimeOfDay);
		}

		/// <summary>
		/// Payload: mode in bytes 0–1 and maximum pressure in bytes 2–3.
		/// </summary>
		public bool SendCalibration(SensorSet aSensorSet, UInt16 aMode, UInt16 aMaxPressureCNCM2)
		{
			Byte[] d = new Byte[4];
			UP.UInt16ToByteArray(aMode, d, 0);
			UP.UInt16ToByteArray(aMaxPressureCNCM2, d, 2);
			return SendData(aSensorSet, ETyp.Calibration, d, true, true, @"Calibration");
		}

		public bool SendCalibrationPressure(SensorSet aSensorSet, UInt16 aPressureCNCM2)
		{
			Byte[] d = new Byte[2];
			UP.UInt16ToByteArray(aPressureCNCM2, d, 0);
			return SendData(aSensorSet, ETyp.CalibrationPressure, d, true, true, @"CalibrationPressure");
		}

		#region Measurements
		/// <summary>
		/// Payload: mode in bytes 0–1, frame ratio in bytes 2–3, cycle ticks in bytes 4–11.
		/// </summary>
		private bool SendMeasurement(SensorSet aSensorSet, TMeasurementMode aMode, TimeSpan aTimeSpan)
		{
			if (InCalibration)
				return false;
			Byte[] d = new Byte[12];
			UInt16 MeasurementOnlineMessVerhältnis = 1;
			// Number of cycles between two online frames, at least 1. A 2 ms cycle with 50 frames
			// per second allowed gives 1000.1 / 2 / 50 = 10.001, stored as 10; a 10 ms cycle with
			// 100 allowed gives 1.
			if (aMode == TMeasurementMode.Online || aMode == TMeasurementMode.OnlineAndRecording)
				MeasurementOnlineMessVerhältnis = Math.Max((ushort)1, (ushort)(1000.1 / aTimeSpan.TotalMilliseconds / Upat5OnlineMaxMessJeSec));
			UP.UInt16ToByteArray((UInt16)aMode, d, 0);
			UP.UInt16ToByteArray(MeasurementOnlineMessVerhältnis, d, 2);
			Array.Copy(BitConverter.GetBytes(aTimeSpan.Ticks), 0, d, 4, 8);
			return SendData(aSensorSet, ETyp.Measurement, d, true, true, string.Format(@"Measurement Mode={0} Verhältnis={1} TimeSpan={2}", aMode, MeasurementOnlineMessVerhältnis, aTimeSpan.ToString(@"s\.fffffff")), 1500);
		}
		/// <summary>
		/// Sets the mode for all units: checks the cycle, stores mode and cycle, stops any playback
		/// and sends the command to each living slot whose configuration has been read. It returns
		/// false when any unit failed and true when none was living.
		/// </summary>
		public bool SendMeasurement(TMeasurementMode aMode, TimeSpan aTimeSpan)
		{
			if (UP.IsIn(aMode, TMeasurementMode.Online, TMeasurementMode.OnlineAndRecording))
			{
				// Online cycles must be at least 2 ms.
				if (aTimeSpan < TS2ms)
					throw new ProgrammersException(@"aTimeSpan muß größer oder gleich 2ms sein.");
				// The ticks must be a multiple of 1000: 25000 ticks pass, 25500 throw.
				if (aTimeSpan.Ticks % 1000 != 0)
					throw new ProgrammersException(@"aTimeSpan muß ein ganzzahliges Vielfache von 100µs sein.");
			}
			switch (aMode)
			{
				case TMeasurementMode.Off:
					MeasurementMode = aMode;
					break;
				case TMeasurementMode.Online:
				case TMeasurementMode.OnlineAndRecording:
					MeasurementTimeSpan_µs = (Int32)(aTimeSpan.Ticks / UP.TimeSpan_TicksPerMicrosecond);
					MeasurementMode = aMode;
					RemoveAllDSData();
					break;
				default:
					throw new NotImplementedException(string.Format(@"aMode={0} nicht implementiert", aMode));
			}
			// The living set is taken once, so units that register during the loop are started by
			// UpatRegistrationIntern instead.
			bool[] LivingUpats1 = LivingUpats;
			Boolean bError = false;
			SetPlayBack(null, SensorSet.None);
			for (Int32 i = 0 ; i < LivingUpats1.Length ; i++)
				if (LivingUpats1[i])
					if (ConfigInfo[i] != null)
						if (!SendMeasurement((SensorSet)i, aMode, aTimeSpan))
							bError = true;
			return !bError;
		}
		#endregion 

		#region MeasurementData_0B
		/// <summary>
		/// Empties the frame buffer under the same string lock as AddMeasurementData.
		/// </summary>
		private void RemoveAllDSData()
		{
			lock (@"DSDataBuf")
				Array.Resize(ref DSDataBuf, 0);
		}

		/// <summary>
		/// Moves the rows after aDeleteUntilIdx to the front and shrinks the array: 5 rows with
		/// index 1 keep the old rows 2, 3 and 4 as rows 0, 1 and 2. The caller must hold the buffer
		/// lock.
		/// </summary>
		private void RemoveOldDSData(int aDeleteUntilIdx)
		{
			for (Int32 f = aDeleteUntilIdx + 1 ; f < DSDataBuf.Length ; f++)
				DSDataBuf[f - aDeleteUntilIdx - 1] = DSDataBuf[f];
			Array.Resize(ref DSDataBuf, DSDataBuf.Length - aDeleteUntilIdx - 1);
		}

		/// <summary>
		/// Removes leading rows older than aOlderAs; the scan stops at the first row that is not
		/// older, since rows are sorted by time.
		/// </summary>
		private void RemoveOldDSData(DateTime aOlderAs)
		{
			int iInd = -1;
			for (Int32 ii = 0 ; ii < DSDataBuf.Length ; ii++)
			{
				if (DSDataBuf[ii].TimeStamp >= aOlderAs)
					break;
				iInd = ii;
			}
			if (iInd >= 0)
				RemoveOldDSData(iInd);
		}

		// MeasurementData_1B_SendOnly
		public bool SendMeasurementData(CMWFF[] aMWFFArr, SensorSet aSensorSet, DateTime aTimeStampFirst, TimeSpan aTimeSpan, Byte[] aBitmap)
		{
			// Asks a unit to send stored frames again for the set bits of aBitmap, which must hold
			// 1 to 64 bytes. Trailing zero bytes are not sent: {0x0F, 0x00, 0x03, 0x00} sends 3
			// bytes. An all-zero bitmap sends a count of 0.
			if (aBitmap.Length == 0 || aBitmap.Length > MeasurementData_1B_BitmapBytes)
				throw new ArgumentOutOfRangeException(@"aBitmap.Length", aBitmap.Length, @"Erlaubt: 1..64");
			Int32 Idx = -1;
			// Idx ends at the last nonzero byte, or -1 when there is none.
			for (Int32 i = 0 ; i < aBitmap.Length ; i++)
				if (aBitmap[i] != 0)
					Idx = i;
			byte[] D = new byte[2 + 8 + 8 + Idx + 1];
			// Payload: 2-byte byte count, 8-byte first timestamp, 8-byte cycle ticks, then the
			// bitmap bytes; the count is the low two bytes of the Int32 in machine byte order.
			Array.Copy(BitConverter.GetBytes(Idx + 1), 0, D, 0, 2);
			Array.Copy(BitConverter.GetBytes(aTimeStampFirst.Ticks), 0, D, 2, 8);
			Array.Copy(BitConverter.GetBytes(aTimeSpan.Ticks), 0, D, 10, 8);
			Array.Copy(aBitmap, 0, D, 18, Idx + 1);
			// the frames sent back lie on this grid, by which AddMeasurementData checks and places them
			MeasurementTimeSpan_µs = (Int32)(aTimeSpan.Ticks / UP.TimeSpan_TicksPerMicrosecond);
			// Playback is armed before sending, so frames that come back quickly are already
			// captured; a failed send disarms it again.
			SetPlayBack(aMWFFArr, aSensorSet);
			if (SendData(aSensorSet, ETyp.MeasurementData_1B_SendOnly, D, true, true, @"MeasurementData_1B_SendOnly"))
			{
				return true;
			}
			SetPlayBack(null, SensorSet.None);
			return false;
		}

		/// <summary>
		/// Arms playback with a target array and the slot expected to answer, or disarms it with
		/// null.
		/// </summary>
		private void SetPlayBack(CMWFF[] aMWFFArr, SensorSet aSensorSet)
		{
			lock (@"MWFFArr")
			{
				PlayBackMWFFArr = aMWFFArr;
				PlayBackSensorSet = aSensorSet;
				InPlayBack = PlayBackMWFFArr != null;
			}
		}

		#endregion 
		#region ResetMessung
		/// <summary>
		/// Syncs time and empties the frame buffer, optionally marking all units unregistered, and
		/// records the time of the reset.
		/// </summary>
		public void Reset(bool aResetLivingUpats)
		{
			if (aResetLivingUpats)
				ResetLivingUpats();
			SendTimeSynchronization();
			RemoveAllDSData();
			Interlocked.Exchange(ref TimeLastReset_InterLocked, DateTime.Now.Ticks);
		}
		#endregion
		/// <summary>
		/// Wraps each adapter for display in the selection dialog; without a WlanClient the list is
		/// empty.
		/// </summary>
		List<CInterface> GetInterfaces()
		{
			List<CInterface> ret = new List<CInterface>();
			if (WlanClient != null)
				foreach (WlanInterface aIface in WlanClient.Interfaces)
				{
					ret.Add(new CInterface() { Interface = aIface });
				}
			return ret;
		}
		/// <summary>
		/// In ad-hoc mode lists the ad-hoc networks whose SSID has the unit prefix and which no
		/// profile covers yet; an adapter that fails to list networks shows a notice and is
		/// skipped. The other modes return an empty list.
		/// </summary>
		private List<CInterfaceNetwork> Scan_Adhoc_symelia_WLAN_()
		{
			string s = string.Empty;
			Owner.ReadSetting(@"ProgDescriptions", ref s);
			List<CInterfaceNetwork> lNetworks = new List<CInterfaceNetwork>();
			if (WlanClient != null)
			{
				switch (WlanMode)
				{
					case TWlanMode.Adhoc:
						foreach (WlanInterface aIface in WlanClient.Interfaces)
						{
							aIface.GetProfiles();
							WlanAvailableNetwork[] anl = null;
							try
							{
								anl = aIface.GetAvailableNetworkList(WlanGetAvailableNetworkFlags.IncludeAllAdhocProfiles);
							}
							catch (Exception ex)
							{
								UP.BenutzerHinweis(@"{0}: {1}", aIface.Name, ex.Message);
								continue;
							}
							if (anl != null)
								foreach (WlanAvailableNetwork an in anl)
								{
									// Only independent, that is ad-hoc, networks are considered.
									if (an.BssType == Dot11BssType.Independent)
									{
										Dot11Ssid ssid = an.Ssid;
										if (ssid.ToString().StartsWith(s_symelia_WLAN_Pre))
											if (string.IsNullOrEmpty(an.ProfileName))
											{
												lNetworks.Add(new CInterfaceNetwork() { Interface = aIface, Network = an });
											}
									}
								}
						}
						break;
					case TWlanMode.InfraViaHostedNetwork:
						break;
					case TWlanMode.InfraViaMicrosoftWiFiDirectVirtualAdapter:
						UP.NotImplementedMsgBox();
						break;
				}
			}
			return lNetworks;
		}

		/// <summary>
		/// Finds the adapter that already carries the PC address and mask for this subnet, or null.
		/// </summary>
		Common.WlanInterface GetXXXInterface(ENetClass aNetClass, Int32 aSubnetNumber)
		{
			CSubnet8 sn = FillSubnet8(aNetClass, aSubnetNumber);
			bool? ke = false;
			return UP.WlanGetInterfaceWithIPAddressesAndSubnetMasks(WlanClient, sn.IpPC, sn.SubnetMask, ref ke);
		}

		/// <summary>
		/// Makes sure the selected adapter has a matching profile and that no other adapter has one
		/// with the same name. Returns true once the selected adapter was found, false when no
		/// adapter has that name.
		/// </summary>
		bool SetWlanProfile(string aInterfaceName, ENetClass aNetClass, Int32 aSubnetNumber)
		{
			string SsidString = NetClassAndSubnetNumberToSsidString(aNetClass, aSubnetNumber);
			string pn = SsidString;
			switch (WlanMode)
			{
				case TWlanMode.Adhoc:
					pn += s_adhoc_post;
					break;
				case TWlanMode.InfraViaMicrosoftWiFiDirectVirtualAdapter:
					UP.NotImplementedMsgBox();
					break;
			}
			if (WlanClient != null)
				foreach (WlanInterface aIface in WlanClient.Interfaces)
				{
					// Other adapters lose any profile with this name.
					if (aInterfaceName != aIface.Name)
					{
						WlanProfileInfo[] pia = aIface.GetProfiles();
						for (int pn2 = pia.Length - 1; pn2 >= 0; pn2--)
						{
							if (pia[pn2].ProfileName == pn)
							{
								aIface.DeleteProfile(pn);
								UP.BenutzerHinweis(ResU5.Drahtlosnetzwerk_x_des_WLAN_Adapters_x_wurde_gelöscht_, SsidString, aIface.Name);
							}
						}
					}
					else	//(aInterfaceName == aIface.Name)
					{
						// An existing profile is kept only when every checked element matches and
						// its key equals the key stored in the application registry at the last
						// write. Any exception during the check leaves b true, so the profile is
						// written again.
						Boolean b = true;
						try
						{
							string oldXml = aIface.GetProfileXml(pn);
							UP.SilentLog(@"SetWlanProfile: oldXml={0}", oldXml);
							string oldKeyMaterial = oldXml.GetXmlElement(@"keyMaterial");
							string oldKeyMaterialReg = UP.GetApplReg(pn, @"keyMaterial", string.Empty);
							UP.SilentLog(@"SetWlanProfile: oldKeyMaterial={0}, oldKeyMaterialReg={1}", oldKeyMaterial, oldKeyMaterialReg);
							switch (WlanMode)
							{
								case TWlanMode.Adhoc:
									// The checks differ between the two modes only in
									// connectionType: IBSS for ad-hoc, ESS for the hosted network.
									if (oldKeyMaterialReg == oldKeyMaterial)
										if (oldXml.GetXmlElement(@"name") == pn)
											if (oldXml.GetXmlElement(@"SSID", @"name") == SsidString)
												if (oldXml.GetXmlElement(@"connectionType") == @"IBSS")
													if (oldXml.GetXmlElement(@"connectionMode") == @"manual")
														if (oldXml.GetXmlElement(@"authentication") == @"open")
															if (oldXml.GetXmlElement(@"encryption") == @"WEP")
																if (oldXml.GetXmlElement(@"useOneX") == @"false")
																	if (oldXml.GetXmlElement(@"keyType") == @"networkKey")
																		b = false;
									break;
								case TWlanMode.InfraViaHostedNetwork:
									if (oldKeyMaterialReg == oldKeyMaterial)
										if (oldXml.GetXmlElement(@"name") == pn)
											if (oldXml.GetXmlElement(@"SSID", @"name") == SsidString)
												if (oldXml.GetXmlElement(@"connectionType") == @"ESS")
													if (oldXml.GetXmlElement(@"connectionMode") == @"manual")
														if (oldXml.GetXmlElement(@"authentication") == @"open")
															if (oldXml.GetXmlElement(@"encryption") == @"WEP")
																if (oldXml.GetXmlElement(@"useOneX") == @"false")
																	if (oldXml.GetXmlElement(@"keyType") == @"networkKey")
																		b = false;
									break;
								case TWlanMode.InfraViaMicrosoftWiFiDirectVirtualAdapter:
									UP.NotImplementedMsgBox();
									break;
							}
						}
						catch { }
						// The profile is rewritten because it was missing, differed or could not
						// be read.
						if (b)
						{
							string Profile;
							switch (WlanMode)
							{
								case TWlanMode.Adhoc:
									Profile = string.Format(@"<?xml version=""1.0""?>" + @"<WLANProfile xmlns=""http://www.microsoft.com/networking/WLAN/profile/v1"">" +
									  @"<name>{0}</name>" + @"<SSIDConfig>" + @"<SSID>" + @"<name>{1}</name>" + @"</SSID>" + @"</SSIDConfig>" +
									  @"<connectionType>IBSS</connectionType>" + @"<connectionMode>manual</connectionMode>" + @"<MSM>" + @"<security>" +
									  @"<authEncryption>" + @"<authentication>open</authentication>" + @"<encryption>WEP</encryption>" +
									  @"<useOneX>false</useOneX>" + @"</authEncryption>" + @"<sharedKey>" + @"<keyType>networkKey</keyType>" +
									  @"<protected>false</protected>" + @"<keyMaterial>1234567890</keyMaterial>" + @"</sharedKey>" +
									  @"<keyIndex>0</keyIndex>" + @"</security>" + @"</MSM>" + @"</WLANProfile>", pn, SsidString);
									UP.SilentLog(@"SetWlanProfile: Adhoc: prof={0}", Profile);
									break;
								case TWlanMode.InfraViaHostedNetwork:
									Profile = string.Format(@"<?xml version=""1.0""?>" + @"<WLANProfile xmlns=""http://www.microsoft.com/networking/WLAN/profile/v1"">" +
									  @"<name>{0}</name>" + @"<SSIDConfig>" + @"<SSID>" + @"<name>{1}</name>" + @"</SSID>" + @"</SSIDConfig>" +
									  @"<connectionType>ESS</connectionType>" + @"<connectionMode>manual</connectionMode>" + @"<MSM>" + @"<security>" +
									  @"<authEncryption>" + @"<authentication>open</authentication>" + @"<encryption>WEP</encryption>" + @"<useOneX>false</useOneX>" +
									  @"</authEncryption>" + @"<sharedKey>" + @"<keyType>networkKey</keyType>" + @"<protected>false</protected>" +
									  @"<keyMaterial>1234567890</keyMaterial>" + @"</sharedKey>" + @"<keyIndex>0</keyIndex>" + @"</security>" + @"</MSM>" + @"</WLANProfile>", pn, SsidString);
									UP.SilentLog(@"SetWlanProfile: InfraViaHostedNetwork: prof={0}", Profile);
									break;
								case TWlanMode.InfraViaMicrosoftWiFiDirectVirtualAdapter:
									UP.NotImplementedMsgBox();
									Profile = string.Empty;
									break;
								default:
									Profile = string.Empty;
									break;
							}
							UP.SilentLog(@"SetWlanProfile: iface.SetProfileXml: prof={0}", Profile);
							aIface.SetProfileXml(WlanProfileFlags.None, Profile, true);
							UP.DbgView(@"SetWlanProfile(Interface={0}, NetClass={1}, SubnetNumber={2})={3}", aInterfaceName, aNetClass, aSubnetNumber, Profile);
							string newXml = aIface.GetProfileXml(pn);
							// The key is read back from the stored profile and saved, so the next
							// call can compare it.
							UP.SetApplReg(pn, @"keyMaterial", newXml.GetXmlElement(@"keyMaterial"));
						}
						return true;
					}
				}
			return false;
		}

		/// <summary>
		/// Gives the adapter the PC address and mask, asking the user first when the adapter does
		/// not carry them yet; the default answer is No. An unknown state from the check returns
		/// false.
		/// </summary>
		private bool SetIPAddressAndSubnetMask(ref Common.WlanInterface aInterface, IPAddress aIPAddress, IPAddress aSubnetMask, String aSymelia_WLAN)
		{
			bool? ke;
			ke = null;
			bool? b = UP.WlanContainsIPAddressesAndSubnetMasks(aInterface, aIPAddress, aSubnetMask, ref ke);
			if (!b.HasValue)
				return false;
			// When the adapter already has the address, the address is applied again unless the
			// check also set ke to false.
			if (b == true)
			{
				UP.DbgView(@"SetIPAddressAndSubnetMask(Interface={0}, IPAddress={1}, SubnetMask={2}) Pos1", aInterface.Name, aIPAddress, aSubnetMask);
				if (ke == false)
					return true;
				if (UP.NetshSetIPAddressAndSubnetMask(aInterface.Name, aIPAddress, aSubnetMask))
					return true;
			}
			else
			{
				// Changing the address needs an explicit Yes, because it reconfigures the user's
				// adapter.
				if (UP.MsgBox(string.Format(ResU5.Sind_Sie_ganz_sicher_dass_Sie_die_IP_Adresse_und_die_Subnetzmaske_des_WLAN_Adapters_x_an_das_symelia_Sender_Netz_x_anpassen_wollen_usw, aInterface.Name, aSymelia_WLAN),
					MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
				{
					UP.DbgView(@"SetIPAddressAndSubnetMask(Interface={0}, IPAddress={1}, SubnetMask={2}) Pos2", aInterface.Name, aIPAddress, aSubnetMask);
					bool wb = false;
					if (UP.NetshSetIPAddressAndSubnetMask(aInterface.Name, aIPAddress, aSubnetMask))
					{
						UP.BenutzerHinweis(ResU5.Interface_x_IP_Adresse_auf_x_geändert, aInterface.Name, aIPAddress);
						UP.BenutzerHinweis(ResU5.Interface_x_Subnetzmaske_auf_x_geändert, aInterface.Name, aSubnetMask);
						wb = true;
					}
					else
						UP.BenutzerHinweis(ResU5.Der_WLAN_Adapter_x_konnte_nicht_auf_IP_Adresse_x_und_Subnetzmaske_x_geändert_werden_, aInterface.Name, aIPAddress, aSubnetMask);
					UP.DbgView(@"SetIPAddressAndSubnetMask(Interface={0}, IPAddress={1}, SubnetMask={2})={3}", aInterface.Name, aIPAddress, aSubnetMask, wb);
					return wb;
				}
			}
			return false;
		}
		private bool SetIPAddressAndSubnetMask(ref Common.WlanInterface aInterface, ENetClass aNetClass, Int32 aSubnetNumber)
		{
			Upat5WLAN.CSubnet8 S8;
			S8 = FillSubnet8(aNetClass, aSubnetNumber);
			return SetIPAddressAndSubnetMask(ref aInterface, S8.IpPC, S8.SubnetMask, S8.SsidString);
		}

		/// <summary>
		/// Lets the user pick an adapter and gives it the address for the subnet. Cancelling the
		/// dialog, or a failed address change, returns null.
		/// </summary>
		private WlanInterface WlanInterface_SetIPAddressAndSubnetMask(ENetClass aNetClass, Int32 aSubnetNumber)
		{
			List<CInterface> l = GetInterfaces();
			var wndSelect = new Common.wndSelectComboBox(ResU5.Wählen_Sie_den_zu_verwendenden_WLAN_Adapter_aus_, null, l.ToList<object>());
			bool? b = wndSelect.ShowDialog(UP.WindowMain);
			if (b == true)
			{
				Common.WlanInterface iface1 = l[wndSelect.SelectedIndex].Interface;
				Upat5WLAN.CSubnet8 S8;
				S8 = FillSubnet8(aNetClass, aSubnetNumber);
				if (SetIPAddressAndSubnetMask(ref iface1, S8.IpPC, S8.SubnetMask, S8.SsidString))
				{
					UP.DbgView(@"WlanInterface_SetIPAddressAndSubnetMask(Interface={0}, NetClass={1}, SubnetNumber={2})=true", iface1.Name, aNetClass, aSubnetNumber);
					return iface1;
				}
			}
			UP.DbgView(@"WlanInterface_SetIPAddressAndSubnetMask(NetClass={0}, SubnetNumber={1})=false", aNetClass, aSubnetNumber);
			return null;
		}

		/// <summary>
		/// Ad-hoc setup. With no network yet, the user picks a unit network found by the scan and
		/// the net class and subnet are taken from its SSID. With a known network the adapter
		/// carrying its address is reused, or the user is asked. Then the profile is written and
		/// the adapter's PnP ID stored.
		/// </summary>
		private bool Symelia_WLAN_SelectAndConfig_Adhoc(ref ENetClass aNetClass, ref Int32 aSubnetNumber, ref string aWlanPnpInstanceID, ref string aWlanInterfaceName, Boolean aErrorHinweis)
		{
			// The loop repeats only when the user answers No about the missing adapter; every
			// other path returns.
			while (true)
			{
				try
				{
					ENetClass NetClass1 = aNetClass;
					Int32 SubnetNumber1 = aSubnetNumber;
					Common.WlanInterface iface1 = null;
					// A known network leaves NetClass1 and SubnetNumber1 at the input values, so
					// the final assignment keeps them.
					if (aNetClass == ENetClass.None)
					{
						UP.DbgView(@"Symelia_WLAN_SelectAndConfig_Adhoc(NetClass={0}, SubnetNumber={1}) Es wurde bisher kein Netz festgelegt -> eine Netz - UPAT - Kombination auswählen", aNetClass, aSubnetNumber);
						List<CInterfaceNetwork> ifl = Scan_Adhoc_symelia_WLAN_();
						if (ifl == null || ifl.Count == 0)
						{
							if (aErrorHinweis)
							{
								UP.BenutzerHinweis(ResU5.Kein_symelia_Sender_gefunden_);
								UP.DbgView(@"Symelia_WLAN_SelectAndConfig_Adhoc(NetClass={0}, SubnetNumber={1}) Es wurde bisher kein... 1", aNetClass, aSubnetNumber);
							}
							return false;
						}
						var wndSelect = new wndSelectComboBox(ResU5.Wählen_Sie_das_zu_verwendende_WLAN_Adapter_symelia_Paar_aus_, null, ifl.ToList<object>());
						bool? b = wndSelect.ShowDialog(UP.WindowMain);
						if (b == true)
						{
							CInterfaceNetwork ifn = ifl[wndSelect.SelectedIndex];
							UP.DbgView(@"Symelia_WLAN_SelectAndConfig_Adhoc(NetClass={0}, SubnetNumber={1}) Es wurde bisher kein... 2", aNetClass, aSubnetNumber);
							WlanAvailableNetwork wan = ifn.Network;
							// The chosen SSID must be a unit SSID; its net class and subnet become
							// the result.
							if (SsidStringToNetClassAndSubnetNumber(wan.Ssid.ToString(), out NetClass1, out SubnetNumber1))
							{
								UP.DbgView(@"Symelia_WLAN_SelectAndConfig_Adhoc(NetClass={0}, SubnetNumber={1}) Es wurde bisher kein... 3", aNetClass, aSubnetNumber);
								if (SetIPAddressAndSubnetMask(ref ifn.Interface, NetClass1, SubnetNumber1))
								{
									iface1 = ifn.Interface;
									aNetClass = NetClass1;
									aSubnetNumber = SubnetNumber1;
									UP.DbgView(@"Symelia_WLAN_SelectAndConfig_Adhoc(NetClass={0}, SubnetNumber={1}) Es wurde bisher kein... 4", aNetClass, aSubnetNumber);
								}
								else
								{
									UP.DbgView(@"Symelia_WLAN_SelectAndConfig_Adhoc(NetClass={0}, SubnetNumber={1}) Es wurde bisher kein... 5", aNetClass, aSubnetNumber);
									return false;
								}
							}
							else
							{
								UP.DbgView(@"Symelia_WLAN_SelectAndConfig_Adhoc(NetClass={0}, SubnetNumber={1}) Es wurde bisher kein... 6", aNetClass, aSubnetNumber);
								return false;
							}
						}
						else
						{
							UP.DbgView(@"Symelia_WLAN_SelectAndConfig_Adhoc(NetClass={0}, SubnetNumber={1}) 7", aNetClass, aSubnetNumber);
							return false;
						}
					}
					else
					{
						UP.DbgView(@"Symelia_WLAN_SelectAndConfig_Adhoc(NetClass={0}, SubnetNumber={1}) Es wurde bereits ein Netz festgelegt -> wenn möglich wieder verwenden", aNetClass, aSubnetNumber);
						// Looks for an adapter that already has the address of the known network.
						iface1 = GetXXXInterface(aNetClass, aSubnetNumber);
						if (iface1 == null)
						{
							switch (UP.MsgBox(string.Format(ResU5.Ihr_Rechner_verfügt_über_keinen_WLAN_Adapter_usw, NetClassAndSubnetNumberToString(aNetClass, aSubnetNumber)),
					MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.No))
							{
								case MessageBoxResult.Yes:
									UP.DbgView(@"Symelia_WLAN_SelectAndConfig_Adhoc(NetClass={0}, SubnetNumber={1}) Es wurde bereits... 2", aNetClass, aSubnetNumber);
									iface1 = WlanInterface_SetIPAddressAndSubnetMask(aNetClass, aSubnetNumber);
									if (iface1 == null)
									{
										UP.DbgView(@"Symelia_WLAN_SelectAndConfig_Adhoc(NetClass={0}, SubnetNumber={1}) Es wurde bereits... 3", aNetClass, aSubnetNumber);
										return false;
									}
									break;
								case MessageBoxResult.No:
									UP.DbgView(@"Symelia_WLAN_SelectAndConfig_Adhoc(NetClass={0}, SubnetNumber={1}) Es wurde bereits... 4", aNetClass, aSubnetNumber);
									// No starts the whole check again from the top.
									continue;
								case MessageBoxResult.Cancel:
									UP.DbgView(@"Symelia_WLAN_SelectAndConfig_Adhoc(NetClass={0}, SubnetNumber={1}) Es wurde bereits... 5", aNetClass, aSubnetNumber);
									return false;
							}
						}
					}
					// The profile is written for whichever adapter was found or chosen.
					if (!SetWlanProfile(iface1.Name, aNetClass, aSubnetNumber))
					{
						UP.DbgView(@"Symelia_WLAN_SelectAndConfig_Adhoc(NetClass={0}, SubnetNumber={1}) 8", aNetClass, aSubnetNumber);
						return false;
					}
					string WlanPnpInstanceID1 = UP.GetNetworkCardPnpInstanceID(iface1.Guid);
					aWlanInterfaceName = iface1.Name;
					// These hold the SSID-derived values in the scan branch and the input values
					// otherwise.
					aNetClass = NetClass1;
					aSubnetNumber = SubnetNumber1;
					aWlanPnpInstanceID = WlanPnpInstanceID1;
					UP.DbgView(@"Symelia_WLAN_SelectAndConfig_Adhoc(NetClass={0}, SubnetNumber={1})=true", aNetClass, aSubnetNumber);
					return true;
				}
				catch (Exception ex)
				{
					UP.ExceptionHandler(ex);
					return false;
				}
			}
		}

		/// <summary>
		/// Hosted-network setup. When no network is set or the saved adapter name no longer exists,
		/// the user chooses. If the hosted network is stopped, or its address, SSID or key differ
		/// from what the subnet needs, the wanted values go to an ini file and an application event
		/// log entry is written.
		/// </summary>
		private bool Symelia_WLAN_SelectAndConfig_InfraViaHostedNetwork(ref ENetClass aNetClass, ref Int32 aSubnetNumber, ref string aWlanPnpInstanceID, ref string aWlanInterfaceName, Boolean aErrorHinweis)
		{
			try
			{
				if (WlanClient.HostedNetwork == null)
				{
					UP.BenutzerHinweis(ResU5.Kein_WLAN_Adapter_mit_Hosted_Network_Fähigkeit_vorhanden_);
					return false;
				}
				Common.WlanHostedNetwork aHN = WlanClient.HostedNetwork;
				if (aHN.State == Common.WlanHostedNetworkState.Unavailable)
				{
					UP.BenutzerHinweis(ResU5.Das_Wireless_Hosted_Network_ist_nicht_verfügbar_);
					return false;
				}
				#region Prüfung ob sich die Konfiguration ändert und dadurch ein Hosted Network Neustart notwendig wäre
				Boolean bWlanInterfaceExists = false;
				foreach (WlanInterface iface in WlanClient.Interfaces)
				{
					if (iface.Name == aWlanInterfaceName)
					{
						bWlanInterfaceExists = true;
						break;
					}
				}
				// The dialog sets the properties directly, so the ref values are taken from them
				// afterwards.
				if (aNetClass == ENetClass.None || !bWlanInterfaceExists)
				{
					ConfigWlanInterfaceUpat5();
					aWlanInterfaceName = WlanInterfaceName;
					aNetClass = NetClass;
					aSubnetNumber = SubnetNumber;
				}
				IPAddress IPAddr, SubNetMask;
				NetClassAndSubnetNumberToIPAddressesAndSubnetMasks(aNetClass, aSubnetNumber, out IPAddr, out SubNetMask);
				// Each compare tells whether the running hosted network already matches; one
				// difference is enough to reconfigure.
				bool addrs_equ = UP.IpV4AndSubnetMaskOK(aHN.NetworkInterface.GetIPProperties().UnicastAddresses, IPAddr, SubNetMask);
				bool ssid2_equ = aHN.Ssid.Ssid == NetClassAndSubnetNumberToSsidString(aNetClass, aSubnetNumber);
				bool key2_equ = aHN.SecondaryKey.Equals(new Common.WlanHostedNetwork.Key(WlanKey, true));
				#endregion
				if (!aHN.Started || !addrs_equ || !ssid2_equ || !key2_equ)
				{
					// The values are written to an ini file in the common application data folder.
					using (IniFile ini = new IniFile(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"T&T_symelia", @"symelia.ini")))
					{
						ini.SectionName = @"WirelessHostedNetwork";
						ini.Write(@"WlanInterfaceName", WlanInterfaceName);
						ini.Write(@"IPAddr", IPAddr.ToString());
						ini.Write(@"SubNetMask", SubNetMask.ToString());
						ini.Write(@"SSID", NetClassAndSubnetNumberToSsidString(aNetClass, aSubnetNumber));
						ini.Write(@"WepKey", WlanKey);
					}
					// An event log failure is reported but the setup still returns true.
					try
					{
						EventLog.WriteEntry(@"symelia", @"Starts the program ""WirelessHostedNetwork.exe""", EventLogEntryType.Information, 4011);
						CreatedWirelessHostedNetwork = true;
					}
					catch (Exception ex)
					{
						UP.ExceptionHandler(ex);
					}

				}
				UP.DbgView(@"Symelia_WLAN_SelectAndConfig_InfraViaHostedNetwork(NetClass={0}, SubnetNumber={1})=true", aNetClass, aSubnetNumber);
				return true;
			}
			catch (Exception ex)
			{
				UP.ExceptionHandler(ex);
				return false;
			}
		}

		/// <summary>
		/// Virtual-adapter setup: lets the user choose when no network is set, closes any running
		/// helper, starts it with the SSID and key as quoted arguments, and sends it the owner's
		/// window handle.
		/// </summary>
		private bool Symelia_WLAN_SelectAndConfig_InfraViaMicrosoftWiFiDirectVirtualAdapter(ref ENetClass aNetClass, ref Int32 aSubnetNumber, ref string aWlanPnpInstanceID, ref string aWlanInterfaceName, Boolean aErrorHinweis)
		{
			try
			{
				if (aNetClass == ENetClass.None)
				{
					ConfigWlanInterfaceUpat5();
					aWlanInterfaceName = WlanInterfaceName;
					aNetClass = NetClass;
					aSubnetNumber = SubnetNumber;
				}
				// Waits 500 ms after closing, so the new helper does not find the closing window.
				CloseWirelessHostedNetworkUWP(500);
				string s1 = string.Format(@"""{0}"" ""{1}""", NetClassAndSubnetNumberToSsidString(aNetClass, aSubnetNumber), WlanKey);
				// The SSID and the key derived from it are passed to the helper as its two
				// arguments.
				UP.CommandStart(Path.Combine(UP.ApplicationStartupPath, @"WirelessHostedNetworkUWP", @"WirelessHostedNetworkUWP.exe"), false, s1, new TimeSpan(0, 0, 3));
				if (Owner.Handle != IntPtr.Zero)
					SendWirelessHostedNetworkUWPsymeliaHandle(Owner.Handle);
				CreatedWirelessHostedNetwork = true;
				UP.DbgView(@"Symelia_WLAN_SelectAndConfig_InfraViaMicrosoftWiFiDirectVirtualAdapter(NetClass={0}, SubnetNumber={1})=true", aNetClass, aSubnetNumber);
				return true;
			}
			catch (Exception ex)
			{
				UP.ExceptionHandler(ex);
				return false;

			}
		}
		/// <summary>
		/// Chooses the setup for the current mode; without any WLAN adapter it returns false before
		/// asking anything.
		/// </summary>
		private bool Symelia_WLAN_SelectAndConfig(ref ENetClass aNetClass, ref Int32 aSubnetNumber, ref string aWlanPnpInstanceID, ref string aWlanInterfaceName, Boolean aErrorHinweis)
		{
			if (WlanClient == null || WlanClient.Interfaces == null || WlanClient.Interfaces.Length == 0)
			{
				if (aErrorHinweis)
					UP.BenutzerHinweis(ResU5.Kein_WLAN_Interface_gefunden_);
				return false;
			}
			switch (WlanMode)
			{
				case TWlanMode.Adhoc:
					return Symelia_WLAN_SelectAndConfig_Adhoc(ref aNetClass, ref aSubnetNumber, ref aWlanPnpInstanceID, ref aWlanInterfaceName, aErrorHinweis);
				case TWlanMode.InfraViaHostedNetwork:
					return Symelia_WLAN_SelectAndConfig_InfraViaHostedNetwork(ref aNetClass, ref aSubnetNumber, ref aWlanPnpInstanceID, ref aWlanInterfaceName, aErrorHinweis);
				case TWlanMode.InfraViaMicrosoftWiFiDirectVirtualAdapter:
					return Symelia_WLAN_SelectAndConfig_InfraViaMicrosoftWiFiDirectVirtualAdapter(ref aNetClass, ref aSubnetNumber, ref aWlanPnpInstanceID, ref aWlanInterfaceName, aErrorHinweis);
				default:
					return false;
			}
		}

		/// <summary>
		/// Runs the network dialog and, on OK, stores the chosen adapter, the list of known unit
		/// networks and the selected network. The network stays as it was when the selection does
		/// not parse. Settings are written in both cases.
		/// </summary>
		public void ConfigWlanInterfaceUpat5()
		{
			if (WlanClient != null)
			{
				string s = ResU5.Wählen_Sie_einen_WLAN_Adapter_aus_und_legen_Sie_das_Sender_System_fest_usw;
				if (WlanMode == TWlanMode.InfraViaMicrosoftWiFiDirectVirtualAdapter)
					s = ResU5.Legen_Sie_das_Sender_System_fest_von_dem_Sie_Messdaten_erhalten_wollen_;
				wndWlan wlan = new wndWlan(s, ResU5.Sender_im_Infrastruktur_Modus,
					WlanClient, WlanInterfaceName, WlanUpat5NetClassesAndSubnetNumbers, NetClassAndSubnetNumberToNetzwerkString(NetClass, SubnetNumber), WlanMode);
				wlan.Topmost = true;
				if (wlan.ShowDialog(UP.WindowMain) == true)
				{
					WlanInterfaceName = wlan.SelectedWlanInterface;
					WlanUpat5NetClassesAndSubnetNumbers = wlan.Upats;
					Upat5WLAN.ENetClass netClass;
					Int32 subnetNumber;
					// The dialog returns the selection as a network string such as "A12".
					if (NetzwerkStringToNetClassAndSubnetNumber(wlan.SelectedUpat, out netClass, out subnetNumber))
					{
						NetClass = netClass;
						SubnetNumber = subnetNumber;
					}
					WriteProgWlanSettings();
				}
			}
		}

		/// <summary>
		/// Drops the current link for the mode and then runs the setup with no network, so the user
		/// chooses anew. In ad-hoc mode every adapter rescans, with a 4 s wait under the wait
		/// cursor. Only a changed choice is stored and rebinds the socket.
		/// </summary>
		public void SearchUpat5(bool aErrorHinweis)
		{
			if (WlanClient != null)
				switch (WlanMode)
				{
					case TWlanMode.Adhoc:
						DisconnectWlan();
						using (new ApplicationCursor(Cursors.Wait))
						{
							foreach (WlanInterface iface in WlanClient.Interfaces)
							{
								try
								{
									iface.Scan();
								}
								catch { }
							}
							Thread.Sleep(4000);
						}
						break;
					case TWlanMode.InfraViaHostedNetwork:
						if (WlanClient.HostedNetwork != null)
							WlanClient.HostedNetwork.Stop();
						break;
					case TWlanMode.InfraViaMicrosoftWiFiDirectVirtualAdapter:
						CloseWirelessHostedNetworkUWP(0);
						break;
				}
			ENetClass netClass = ENetClass.None;
			Int32 subnetNumber = 0;
			string wlanPnpInstanceID = null;
			string wlanInterfaceName = null;
			// With the hosted network the search already writes its choice into the properties, so
			// it is compared against the values held before it.
			ENetClass netClassBefore = this.NetClass;
			Int32 subnetNumberBefore = this.SubnetNumber;
			string wlanPnpInstanceIDBefore = this.WlanPnpInstanceId;
			string wlanInterfaceNameBefore = this.WlanInterfaceName;
			if (Symelia_WLAN_SelectAndConfig(ref netClass, ref subnetNumber, ref wlanPnpInstanceID, ref wlanInterfaceName, aErrorHinweis))
				if (netClassBefore != netClass || subnetNumberBefore != subnetNumber || wlanPnpInstanceIDBefore != wlanPnpInstanceID || wlanInterfaceNameBefore != wlanInterfaceName)
				{
					this.NetClass = netClass;
					this.SubnetNumber = subnetNumber;
					this.WlanPnpInstanceId = wlanPnpInstanceID;
					this.WlanInterfaceName = wlanInterfaceName;
					this.WriteProgWlanSettings();
					this.CreateUdpClient(netClass, subnetNumber);
				}
		}

		/// <summary>
		/// The socket is closed before the adapter is disabled; when disabling fails the socket is
		/// opened again.
		/// </summary>
		public void DisableWlanDevice()
		{
			DestroyUdpClient();
			if (UP.NetshOrDevConEnableAdapter(WlanInterfaceName, WlanPnpInstanceId, false))
				UP.BenutzerHinweis(Common.Res._x_deaktiviert, WlanInterfaceName);
			else
			{
				CreateUdpClient(NetClass, SubnetNumber);
				UP.BenutzerHinweis(Common.Res._x_Deaktivierung_fehlgeschlagen_, WlanInterfaceName);
			}
		}
		public void EnableWlanDevice()
		{
			if (UP.NetshOrDevConEnableAdapter(WlanInterfaceName, WlanPnpInstanceId, true))
				UP.BenutzerHinweis(Common.Res._x_aktiviert, WlanInterfaceName);
			else
				UP.BenutzerHinweis(Common.Res._x_Aktivierung_fehlgeschlagen_, WlanInterfaceName);
		}
		/// <summary>
		/// Connects using the ad-hoc profile name made of the SSID and the ad-hoc suffix; any
		/// exception gives false.
		/// </summary>
		public bool ConnectWlan(Common.WlanInterface aInterface)
		{
			try
			{
				aInterface.Connect(WlanConnectionMode.Profile, Common.Dot11BssType.Independent, Subnet.SsidString + s_adhoc_post);
				return true;
			}
			catch
			{
				return false;
			}
		}
		/// <summary>
		/// Disconnects the adapter that carries the PC address; a missing adapter or an exception
		/// gives false.
		/// </summary>
		public bool DisconnectWlan()
		{
			try
			{
				bool? aRoutesExist = false;
				Common.WlanInterface aInterface = UP.WlanGetInterfaceWithIPAddressesAndSubnetMasks(WlanClient, Subnet.IpPC, Subnet.SubnetMask, ref aRoutesExist);
				if (aInterface != null)
				{
					aInterface.Disconnect();
					return true;
				}
			}
			catch { }
			return false;
		}

		/// <summary>
		/// Alternates between connecting and disconnecting while units stay silent: one pass sets
		/// it and may connect, and the next eligible pass disconnects instead and clears it.
		/// </summary>
		private bool ConnectWlanUpat5IfPossible_MustDisconntect;
		private DateTime ConnectWlanUpat5IfPossible_LastConnectWlan = DateTime.Now;
		/// <summary>
		/// Called each second by the timer while a network is chosen; it tries to get the link back
		/// while a measurement is on but the units have been silent.
		/// </summary>
		private void ConnectWlanUpat5IfPossible()
		{
			// A unit heard within 3 s means the link works; the disconnect step is cancelled.
			if (GetSignOfLife().AddSeconds(3) > DateTime.Now)
			{
				ConnectWlanUpat5IfPossible_MustDisconntect = false;
				return;
			}
			// A connect started less than 8 s ago gets time to complete before the next step.
			if (ConnectWlanUpat5IfPossible_LastConnectWlan.AddSeconds(8) > DateTime.Now)
				return;
			// Nothing is done while no measurement is on.
			if (MeasurementMode == TMeasurementMode.Off)
				return;

			UP.DbgView(@"ConnectWlanUpat5IfPossible: Begin   <<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<");
			try
			{
				#region ConnectWlan
				bool? aRoutesExist = false;
				// In the virtual-adapter mode only the socket is restored; the helper program
				// handles the wireless link.
				if (WlanMode == TWlanMode.InfraViaMicrosoftWiFiDirectVirtualAdapter)
				{
					if (!IsUdpClientOK)
						CreateUdpClient(NetClass, SubnetNumber);
				}
				else
				{
					Common.WlanInterface aInterface = UP.WlanGetInterfaceWithIPAddressesAndSubnetMasks(WlanClient, Subnet.IpPC, Subnet.SubnetMask, ref aRoutesExist);
					if (aInterface != null)
					{
						NetworkInterface aNetworkInterface = aInterface.NetworkInterface;
						// On the alternate pass the adapter is disconnected and nothing else
						// happens.
						if (ConnectWlanUpat5IfPossible_MustDisconntect)
						{
							ConnectWlanUpat5IfPossible_MustDisconntect = false;
							UP.DbgView(@"ConnectWlanUpat5IfPossible: DisconnectWlan()");
							DisconnectWlan();
							return;
						}
						// Set before connecting, so the next eligible pass disconnects if the
						// units stay silent.
						ConnectWlanUpat5IfPossible_MustDisconntect = true;
						if (aInterface.State == Common.WlanInterfaceState.Connected)
						{
							var UAnIAArr = aNetworkInterface.GetIPProperties().UnicastAddresses;
							#region DHCP eingeschaltet?
							// Starts true and turns false only when the adapter holds exactly the
							// PC address with the subnet mask, so true means the expected static
							// address is missing.
							bool IsDHCPEnabled;
							IsDHCPEnabled = true;
							foreach (var UAnIA in UAnIAArr)
								if (UAnIA.Address.AddressFamily == AddressFamily.InterNetwork)
									if (UAnIA.Address.Equals(Subnet.IpPC))
										if (UAnIA.IPv4Mask.Equals(Subnet.SubnetMask))
										{
											IsDHCPEnabled = false;
											break;
										}
							#endregion
							// A connected adapter without the expected address is restarted.
							if (IsDHCPEnabled)
							{
								UP.DbgView(@"ConnectWlanUpat5IfPossible: vor UP.WlanRestart");
								UP.WlanRestart(WlanClient, ref aInterface, true);
								UP.DbgView(@"ConnectWlanUpat5IfPossible: nach UP.WlanRestart");
							}
						}
						// Connects only from the disconnected or ad-hoc-formed state and records
						// the time for the 8 s wait.
						if (aInterface.State == Common.WlanInterfaceState.Disconnected || aInterface.State == Common.WlanInterfaceState.AdHocNetworkFormed)
						{
							ConnectWlanUpat5IfPossible_LastConnectWlan = DateTime.Now;
							UP.DbgView(string.Format(@"ConnectWlanUpat5IfPossible: ConnectWlan '{0}' mit '{1}'", aNetworkInterface.Name, Subnet.SsidString));
							ConnectWlan(aInterface);
						}
						if (!IsUdpClientOK)
							CreateUdpClient(NetClass, SubnetNumber);
					}
					else
						UP.DbgView(@"ConnectWlanUpat5IfPossible: iface == null");
				}
				#endregion
			}
			catch
			{
				UP.Dummy();
			}
			finally
			{
				UP.DbgView(@"ConnectWlanUpat5IfPossible: End    <<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<");
			}
		}

		/// <summary>
		/// Stores the PC address reported by the helper when it differs, as a copy of its bytes;
		/// CreateUdpClient binds to it on the next rebuild. A unit address is added once, keyed by
		/// its bytes as UInt32. Strings that do not parse are ignored.
		/// </summary>
		public void WirelessHostedNetworkUWPConnected(string aIPPc, string aIPUpat5)
		{
			IPAddress ip;
			if (IPAddress.TryParse(aIPPc, out ip))
			{
				if (WirelessHostedNetworkUWPPC == null || !WirelessHostedNetworkUWPPC.GetAddressBytes().CompareArray(ip.GetAddressBytes()))
				{
					WirelessHostedNetworkUWPPC = new IPAddress(ip.GetAddressBytes());
				}
			}
			if (IPAddress.TryParse(aIPUpat5, out ip))
			{
				// The key is the four address bytes read in machine byte order, the same form
				// WirelessHostedNetworkUWPDisconnected uses to find it.
				long lAddress = BitConverter.ToUInt32(ip.GetAddressBytes(), 0);
				if (!WirelessHostedNetworkUWPUpat5.ContainsKey(lAddress))
				{
					WirelessHostedNetworkUWPUpat5.Add(lAddress, - 1);
				}
			}

		}

		/// <summary>
		/// Removes the reported unit address; an unknown or unparseable address changes nothing.
		/// </summary>
		public void WirelessHostedNetworkUWPDisconnected(string aIPUpat5)
		{
			IPAddress ip;
			if (IPAddress.TryParse(aIPUpat5, out ip))
			{
				long lAddress = BitConverter.ToUInt32(ip.GetAddressBytes(), 0);
				if (WirelessHostedNetworkUWPUpat5.ContainsKey(lAddress))
				{
					WirelessHostedNetworkUWPUpat5.Remove(lAddress);
				}
			}
		}
	}
}
