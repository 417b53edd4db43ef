using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows;
using System.Printing;
using System.Windows.Forms.VisualStyles;
using System.Data.OleDb;
using System.Windows.Interop;
using System.Windows.Media.Animation;

namespace Common
{
    /// <summary>
    /// Rounding direction is encoded as a sign: -1 rounds down, 0 rounds normally and 1 rounds up.
    /// The default value of the enum is therefore NormalRunden.
    /// </summary>
    public enum ERoundFormat
    {
        AbRunden = -1,
        NormalRunden,
        AufRunden,
    }

    /// <summary>
    /// Bits 1 to 8 match LogMode, so a cast between the two keeps these targets. Exception (0x80)
    /// has no LogMode counterpart.
    /// </summary>
    [Flags]
    public enum LogModeEx
    {
        None = 0,
        DbgView = 1,
        StdLogFile = 2,
        StdHinweis = 4,
        MsgBox = 8,
        /// <summary>
        /// Exception is deliberately left out, so it must always be added explicitly.
        /// </summary>
        AllWithoutException = DbgView | StdLogFile | StdHinweis | MsgBox,
        /// <summary>
        /// This is the same as AllWithoutException but without MsgBox, so logging with it never
        /// shows a dialog.
        /// </summary>
        AllLog = DbgView | StdLogFile | StdHinweis,
        Exception = 0x80,
    }

    /// <summary>
    /// Which side of the plot the axis will be rendered on.
    /// </summary>
    [Flags]
    public enum AchseMalenSide
    {
        /// <summary>left side of the plot</summary>
        Left = 1,
        /// <summary>right side of the plot</summary>
        Right = 2,
        /// <summary>bottom of the plot</summary>
        Bottom = 4,
        /// <summary>top of the plot</summary>
        Top = 8
    }

    /// <summary>
    /// These are flags, so they can be combined. For example, Log | Strich equals 0x0C.
    /// </summary>
    [Flags]
    public enum AchseMalenTyp
    {
        None = 0x00,
        NoSpace = 0x01,
        WindRicht = 0x02,
        Log = 0x04,
        Strich = 0x08,
        LongSkala = 0x10,
        LongSkalaDreieck = 0x20,
        NoTriangle = 0x40,
    }

    public delegate PrintTicket GetPrintTicketDelegate(PrintQueue aPrintQueue);

    /// <summary>
    /// An instance handed to native code must stay referenced for as long as it is registered, or
    /// the garbage collector may collect it.
    /// </summary>
    public delegate int HookDelegate(int code, IntPtr wParam, IntPtr lParam);

    public delegate void MsmNotificationEventHandler(object sender, MsmNotificationEventArgs e);
    public delegate void MsmEventHandler(object sender, MsmEventArgs e);

    public delegate void MsmRadioStateChangeEventHandler(object sender, MsmRadioStateChangeEventArgs e);

    public delegate void MsmDwordEventHandler(object sender, MsmDwordEventArgs e);

    public delegate void AcmAdhocNetworkStateChange(object sender, AcmAdhocNetworkStateChangeEventArgs e);

    public delegate void AcmBooleanEventHandler(object sender, AcmBooleanEventArgs e);

    public delegate void AcmBssTypeChangeEventHandler(object sender, AcmBssTypeChangeEventArgs e);

    public delegate void AcmConnectionEventHandler(object sender, AcmConnectionEventArgs e);

    public delegate void AcmEventHandler(object sender, AcmEventArgs e);

    public delegate void AcmPowerSettingChangeEventHandler(object sender, AcmPowerSettingChangeEventArgs e);

    public delegate void AcmProfileNameChangeEventHandler(object sender, AcmProfileNameChangeEventArgs e);

    public delegate void AcmReasonCodeEventHandler(object sender, AcmReasonCodeEventArgs e);

    public delegate void IhvEventHandler(object sender, IhvEventArgs e);
    public enum BleepMode { OK, Interrupt, Error }

    /// <summary>
    /// 3D point structure, used to communicate 3D co-ordinates to DirectX functions.
    /// </summary>
    public struct DXPoint3D
    {
        /// <summary>
        /// X coordinate of the vector or point.
        /// </summary>
        public float x;
        /// <summary>
        /// Y coordinate of the vector or point.
        /// </summary>
        public float y;
        /// <summary>
        /// Z coordinate of the vector or point.
        /// </summary>
        public float z;

    }
    public enum Dot11BssType
    {
        Infrastructure = 1,
        /// <summary>
        /// Independent is 2 and Any is 3, following Infrastructure = 1.
        /// </summary>
        Independent,
        Any
    }

    /// <summary>
    /// Specifies the dot11_auth_algorithm.
    /// </summary>
    public enum Dot11AuthAlgorithm : uint
    {
        Open = 1u,
        
        SharedKey,
        
        Wpa,
        
        WpaPsk,
        
        WpaNone,
        
        Rsna,
        
        RsnaPsk,
        
        /// <summary>
        /// A uint base type is needed because 0x80000000 exceeds int.MaxValue.
        /// </summary>
        IhvStart = 0x80000000,
        
        IhvEnd = uint.MaxValue
    }

    /// <summary>
    /// Specifies the dot11_cipher_algorithm.
    /// </summary>
    public enum Dot11CipherAlgorithm : uint
    {
        None = 0x00,
        Wep40 = 0x01,
        Tkip = 0x02,
        Ccmp = 0x04,
        /// <summary>
        /// 0x05 equals Wep40 | Ccmp as bits, so this enum must not be treated as flags.
        /// </summary>
        Wep104 = 0x05,
        /// <summary>
        /// WpaUseGroup and RsnUseGroup share 0x100. ToString may return either name, and a switch
        /// cannot list both.
        /// </summary>
        WpaUseGroup = 0x100,
        RsnUseGroup = 0x100,
        /// <summary>
        /// 0x101 is the UseGroup value with the Wep40 bit set.
        /// </summary>
        Wep = 0x101,
        IhvStart = 0x80000000,
        IhvEnd = 0xffffffff
    }

    /// <summary>
    /// Specifies the dot11_operation_mode.
    /// </summary>
    [Flags]
    public enum Dot11OperationMode : uint
    {
        Unknown = 0u,
        Station = 0x00000001u,
        Ap = 0x00000002u,
        ExtensibleStation = 0x00000004u,
        /// <summary>
        /// This is the high bit, so it only fits because the base type is uint.
        /// </summary>
        NetworkMonitor = 0x80000000u
    }

    /// <summary>
    /// Specifies the dot11_phy_type.
    /// </summary>
    public enum Dot11PhyType : uint
    {
        /// <summary>
        /// Specifies an unknown or uninitialized physical layer type.
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Specifies that any physical layer type may be used. This value is only allowed in input
        /// structures from the caller to the wireless LAN service.
        /// </summary>
        Any = 0,
        /// <summary>
        /// Frequency-hopping spread spectrum.
        /// </summary>
        Fhss = 1,
        /// <summary>
        /// Direct-sequence spread spectrum.
        /// </summary>
        Dsss,
        /// <summary>
        /// Infrared
        /// </summary>
        IrBaseBand,
        /// <summary>
        /// Orthogonal frequency-division multiplexing.
        /// </summary>
        Ofdm,
        /// <summary>
        /// High-rate DSSS.
        /// </summary>
        Hrdsss,
        /// <summary>
        /// Extended rate physical layer.
        /// </summary>
        Erp,
        /// <summary>
        /// 802.11n promte.
        /// </summary>
        Ht,
        /// <summary>
        /// Specifies the start of the range of values that are reserved for independent hardware vendor
        /// (IHV) usage.
        /// </summary>
        IhvStart = 0x80000000,
        /// <summary>
        /// Specifies the end of the independent hardware vendor (IHV) range.
        /// </summary>
        IhvEnd = 0xffffffff
    }


    /// <summary>
    /// Specifies the Dot11RadioState.
    /// </summary>
    public enum Dot11RadioState
    {
        Unknown = 0,
        On = 1,
        /// <summary>
        /// Off is 2. Zero is reserved for Unknown, so a zero-initialized value reads as Unknown.
        /// </summary>
        Off
    }

    /// <summary>
    /// Specifies the Dot11 ValueList Header.
    /// </summary>
    public struct Dot11BssidListHeader
    {
        /// <summary>
        /// Structs use sequential layout by default. The field order here fixes the marshaled
        /// layout and must not be changed.
        /// </summary>
        public uint NumOfEntries;

        public uint TotalNumOfEntries;
    }

    /// <summary>
    /// 802.11 authentication and cipher pair.
    /// </summary>
    public struct Dot11AuthCipherPair
    {
        /// <summary>
        /// 802.11 authentication algorithm.
        /// </summary>
        public Dot11AuthAlgorithm AuthAlgo;

        /// <summary>
        /// 802.11 cipher algorithm.
        /// </summary>
        public Dot11CipherAlgorithm CipherAlgo;
    }

    /// <summary>
    /// SSID structure.
    /// </summary>
    public struct Dot11Network
    {
        public Dot11Ssid Ssid;

        public Dot11BssType BssType;
    }

    /// <summary>
    /// List of SSIDs.
    /// </summary>
    public struct Dot11NetworkList
    {
        public uint NumberOfItems;

        public uint Index;

        /// <summary>
        /// NetworkList is an unmanaged pointer, not an array. NumberOfItems gives how many entries
        /// it addresses.
        /// </summary>
        public IntPtr NetworkList;
    }

    /// <summary>
    /// Specifies the type of EAPMethodType (EAP transport and EAP authentication id).
    /// </summary>
    public struct EapMethodType
    {
        /// <summary>
        /// Identifies the EAP method. This member's valid values include the EAPHost, PEAP, EAP-MD5, and EAP-TLS values.
        /// </summary>
        public EapType EapType;

        /// <summary>
        /// For standard (non-vendor specific) EAP methods, this member is set to zero. For vendor-specific EAP methods,
        /// this member is set to the Structure of Management Information (SMI) code of the enterprise that owns
        /// the vendor ID.
        /// </summary>
        public uint AuthorId;
    }
    /// <summary>
    /// A byte is followed by a uint, so default packing inserts 3 padding bytes after Type, and
    /// Marshal.SizeOf gives 12. Reordering the fields changes the size and the offsets.
    /// </summary>
    public struct EapType
    {
        public byte Type;

        public uint VendorId;

        public uint VendorType;
    }

    public delegate void HnwkEventHandler(object sender, HnwkEventArgs e);

    public delegate void HnwkPeerStateChangeEventHandler(object sender, HnwkPeerStateChangeEventArgs e);

    public delegate void HnwkRadioStateChangeEventHandler(object sender, HnwkRadioStateChangeEventArgs e);

    public delegate void HnwkStateChangeEventHandler(object sender, HnwkStateChangeEventArgs e);

    public delegate void JetRowUpdatedEventHandler(Jet sender, OleDbRowUpdatedEventArgs value);

    /// <summary>
    /// This has the same bits as LogModeEx but no Exception member.
    /// </summary>
    [Flags]
    public enum LogMode
    {
        None = 0,
        DbgView = 1,
        StdLogFile = 2,
        StdHinweis =4,
        MsgBox = 8,
        AllWithoutException = DbgView | StdLogFile | StdHinweis | MsgBox
    }

    public interface IArchiveDataWriter
    {
        int Write(byte[] buffer, int count);

        bool CanWrite { get; }
    }

    /// <summary>
    /// An Int32 and three UInt16 values hold 10 bytes of data. Default packing pads this to 12,
    /// which is what Marshal.SizeOf reports for Size.
    /// </summary>
    public struct HidD_Attributes
    {
        public Int32 Size;
        public UInt16 VendorID;
        public UInt16 ProductID;
        public UInt16 VersionNumber;
    }
    /// <summary>
    /// Values 1 to 6 equal those of System.IO.FileMode, so a cast is valid for them.
    /// CreateNewQuestion (99) has no FileMode counterpart and must be handled before any such cast.
    /// </summary>
    [Serializable, ComVisible(true)]
    public enum FileModeEx
    {
        Append = 6,
        Create = 2,
        CreateNew = 1,
        Open = 3,
        OpenOrCreate = 4,
        Truncate = 5,
        CreateNewQuestion = 99,
    }
}
