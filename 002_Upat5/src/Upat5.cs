namespace Upat5
{
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;
    using Common;
    using Microsoft.Win32;

    public delegate void DisableEnableMenuItemDelegate();

    /// <summary>
    /// The sensor values equal their bit positions in the measurement packets, taken from G. The
    /// second additional sender and Broadcast follow directly after Zusatz.
    /// </summary>
    public enum SensorSet
    {
        None = -1,
        Links = G.Links,
        Rechts = G.Rechts,
        Zusatz = G.Zusatz,
        Zusatz2 = G.Zusatz + 1,
        Broadcast = G.Zusatz + 2,
    }
    
    /// <summary>
    /// The values are fixed numbers rather than a sequence. Stop is 0, recording is 1, and 255
    /// means no mode.
    /// </summary>
    public enum TMode
    {
       [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "bool", Justification = "bool ist ok")]
       Aufnahme = 1,
       [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "bool", Justification = "bool ist ok")]
       None = 255,
       Stop = 0
    }

    /// <summary>
    /// Werte siehe Mess.Gerät in Strom.vb  
    /// </summary>    
    public enum TMeasurementMode : ushort
    {
        Off = 0,
        Online = 1,
        /// <summary>
        /// The low byte holds the online flag and the high byte the recording flag, which gives
        /// 0x0101 = 257.
        /// </summary>
        OnlineAndRecording = (1 << 8) | 1
    }


    /// <summary>
    /// steuert ACAspects
    /// ACView und Lakritze verwedenden die Properties um auf gewisse Ereignisse zu reagieren
    /// </summary>
    public enum TMeasurementDataMode
    {
        Online,
        OnlineAndRecording,
        
        /// <summary>
        /// gesendete Messdaten werden nicht von Upat sondern von der eigenen Anwendung angezeigt
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "bool", Justification = "bool ist ok")]
        PlayBack
    }

    public struct TPointFloat
    {
        public float x;
        public float y;
    }

    /// <summary>
    /// Only the WiFi Direct variant changes the wlan dialog, where it hides the adapter selection.
    /// </summary>
    public enum TWlanMode
    {
       Adhoc,
       InfraViaHostedNetwork,
       InfraViaMicrosoftWiFiDirectVirtualAdapter
    }
}


namespace Upat5
{
    using Common;

    public static class G
    {
        /// <summary>
        /// Links, Rechts and Zusatz are used as bit positions and as SensorSet values, so they must
        /// stay unique and in this order.
        /// </summary>
        public const int Links = 0;
        // für Zweisystembetrieb (betrifft nur WLAN - UPAT Streck- und Neigekorrektur)
        public const int Rechts = 1;
        // Reihenfolge der Sensoren im Bit-Feld der Messwerte-Paketen: 0 = Links; 1 = Rechts; 2 = 1. Sender Zusatzsohle
        public const int Zusatz = 2;
        public const int iic_240SS = 8;

        public const float X_SMax = 1000;
        // Max Wert der Quadratskalierung bei der einheit mmm
        public const float Y_MAX = 1000;
    }

    /// <summary>
    /// fest verdrahtet (ist einfacher und besser für die Zukunft da auf den 
    /// inneren Rand immer Rundborden gemalt wird)
    /// ein Rechteck bedeutet, dass die Fußkoordinaten nicht übertragen werden
    /// </summary>
    public struct TFussRand
    {
        public DXPoint[] FussRand;
    }

    public struct TFussKoord
    {
        /// <summary>
        /// hier wird auch die zulässige Toleranz verwaltet
        /// </summary>
        public TFussRand FussRand;
        public DXRect FussRandRect;

        /// <summary>
        /// Sensor, SensorMM, SensorX and SensorY appear to be parallel arrays per sensor.
        /// </summary>
        public DXPoint[] Sensor;
        public TPointFloat[] SensorMM;
        public DXPoint SohlenMitte;

        public float[] SensorX;
        public float[] SensorY;
    }
}
