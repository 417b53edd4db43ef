namespace Upat5
{
    public static class P
    {
        /// <summary>
        /// Number of sensor sets, one per sole.
        /// </summary>
        public const int IIC = 2;               // Anzahl IICs.
        public const int SensorAnz = 240;       // Anzahl einzelner Sensoren.
        public const int SensorAnzX = 12;       // Anzahl Sensoren Breite.
        public const int SensorAnzY = 20;       // Anzahl Sensoren Höhe.

        //  die UPAT5-EEPROM-Informationen liefern IIcLRZ==(0,1, 8). 2 ist "links" und "rechts"; 8 bedeutet 8 bit (1 byte)
        public static bool IsIIcCorrect(int aLRZ, int aIIC) { return (aLRZ == 0 || aLRZ == 1) && aIIC == 8; }
    }
}
