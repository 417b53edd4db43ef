using System;
using System.Text;

namespace Common
{
    public static class CRC32
    {
        private static uint[] FillTable(uint aPolynomial)
        {
            uint[] l_Table = new uint[256];
            for (uint i = 0; i < l_Table.Length; ++i)
            {
                uint data = i;

                for (int k = 0; k < 8; ++k)
                {
                    if ((data & 1) != 0)
                    {
                        // 0xEDB88320 is the bit-reversed form of the standard CRC-32 polynomial
                        // 0x04C11DB7, so bits are fed LSB first.
                        data = (data >> 1) ^ aPolynomial; // blabla Intel-Byteformat (LSB Strategie) hin oder her.. funzxt halt so.. vielleicht zu spät (1s) draufgekommen.
                    }
                    else
                    {
                        data >>= 1;
                    }
                }
                l_Table[i] = data;
            }
            return l_Table;
        }
        
        static readonly uint[] table = FillTable(0xEDB88320);

        
        private static uint CRC(uint[] aTable, byte[] aBytes, int aStartIdx, int aAnzByte)
        {
            // http://de.wikibooks.org/wiki/Algorithmen_in_C/_Pr%C3%BCfsummenberechnung_(CRC)_/_Implementierung
            uint l_Result = 0xFFFFFFFF;

            // The range must lie inside aBytes; there is no bounds check beyond the array indexer.
            for (int i = aStartIdx; i < aStartIdx + aAnzByte; ++i)
            {
                // The low byte of the running CRC, XORed with the input byte, selects the table
                // entry, and the rest shifts down 8 bits.
                l_Result = aTable[(l_Result ^ aBytes[i]) & 0xFF] ^ (l_Result >> 8);// Intel/Lsb Byteorder, wie gesagt, keine Ahnung warum das funktioniert bzw. irgendwie sinn macht.
            }

            return ~l_Result;
        }

        /// <summary>
        /// Berechnet die CRC32 Länge
        /// </summary>
        public static uint CRC(byte[] aBytes, int aStartIdx, int aAnzByte)
        { return CRC(table, aBytes, aStartIdx, aAnzByte); }
        /// <summary>
        /// Berechnet die CRC32 
        /// aBytes Länge
        /// </summary>
        public static uint CRC(byte[] aBytes, int aAnzByte)
        { return CRC(table, aBytes, 0, aAnzByte); }
        /// <summary>
        /// Berechnet die CRC32 
        /// aBytes Länge
        /// </summary>
        public static uint CRC(byte[] aBytes)
        { return CRC(table, aBytes, 0, aBytes.Length); }
        /// <summary>
        /// Bildet die CRC und hängt den Wert and die bytes
        /// </summary>
        public static void Append(byte[] aBytes, int aStartIdx, int aAnzByte)
        {
            // Overwrites the 4 bytes following the range, so the buffer must hold aStartIdx +
            // aAnzByte + 4 bytes. Byte order follows BitConverter, which is low byte first on
            // little-endian machines.
            Array.Copy(BitConverter.GetBytes(CRC(table, aBytes, aStartIdx, aAnzByte)),0, aBytes, aStartIdx + aAnzByte, 4);
        }
        /// <summary>
        /// Bildet die CRC und hängt den Wert and die bytes
        /// </summary>
        public static void Append(byte[] aBytes, int aAnzByte)
        { Append(aBytes, 0, aAnzByte); }
    }

}
