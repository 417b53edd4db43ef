/*
 * Computes 16-bit CRC checksums over a byte range with a table-driven, low-bit-first algorithm.
 * Two 256-entry lookup tables are built once from different polynomials, and each public overload
 * picks a table and a start and length. AppendCCITT also writes the checksum directly after the
 * range.
 */
using System;
using System.Text;

namespace Common
{
    public static class CRC16
    {
        /// <summary>
        /// Each entry i holds i shifted right eight times, with the polynomial XORed in whenever a
        /// set bit drops out.
        /// </summary>
        private static ushort[] FillTable(ushort aPolynomial)
        {
            ushort[] l_Table = new ushort[256];

	        for (ushort i = 0; i < l_Table.Length; ++i)
	        {
		        ushort data = i;
		        for (byte k = 0; k < 8; ++k)
		        {
			        if ((data & 1) != 0)
			        {
				        data = (ushort) ((data >> 1) ^ aPolynomial);
			        }
			        else
			        {
				        data = (ushort) (data >> 1);
			        }
		        }
		        l_Table[i] = data;
	        }

	        return l_Table;
        }
        
        private static ushort CRC(ushort[] aTable, byte[] aBytes, int aStartIdx, int aAnzByte)
        {
            // The CRC starts at zero and gets no final inversion, so an empty range (aAnzByte 0)
            // returns 0.
            ushort l_Crc = 0;
	        for (int i = aStartIdx; i < aStartIdx + aAnzByte; ++i)
	        {
		        // The low CRC byte XOR the data byte picks the entry, and the high byte is shifted
		        // down into it.
		        l_Crc = (ushort)(aTable[(l_Crc ^ aBytes[i]) & 0xFF] ^ (l_Crc >> 8));
	        }
	        return l_Crc;
        }


        static readonly ushort[] tableCCITT = FillTable(0x8408);
        static readonly ushort[] tableIBM = FillTable(0xA001);

        public static ushort CCITT(byte[] aBytes, int aStartIdx, int aAnzByte)
        {
            return CRC(tableCCITT, aBytes, aStartIdx, aAnzByte);
        }
        public static ushort CCITT(byte[] aBytes, int aAnzByte)
        {
            return CRC(tableCCITT, aBytes, 0, aAnzByte);
        }
        public static ushort CCITT(byte[] aBytes)
        {
            return CRC(tableCCITT, aBytes, 0, aBytes.Length);
        }
        /// <summary>
        /// Bildet die CCITT und hängt den Wert and die bytes
        /// </summary>
        public static void AppendCCITT(byte[] aBytes, int aStartIdx, int aAnzByte)
        {
            // BitConverter uses the platform byte order, and two bytes are written at aStartIdx +
            // aAnzByte, so the array needs room for them or Array.Copy throws.
            Array.Copy(BitConverter.GetBytes(CCITT(aBytes, aStartIdx, aAnzByte)), 0, aBytes, aStartIdx + aAnzByte, 2);
        }
        /// <summary>
        /// Bildet die CCITT und hängt den Wert and die bytes
        /// </summary>
        public static void AppendCCITT(byte[] aBytes, int aAnzByte)
        { AppendCCITT(aBytes, 0, aAnzByte); }
    

        public static ushort IBM(byte[] aBytes, int aStartIdx, int aAnzByte)
        {
            return CRC(tableIBM, aBytes, aStartIdx, aAnzByte);
        }
        public static ushort IBM(byte[] aBytes, int aAnzByte)
        {
            return CRC(tableIBM, aBytes, 0, aAnzByte);
        }
        public static ushort IBM(byte[] aBytes)
        {
            return CRC(tableIBM, aBytes, 0, aBytes.Length);
        }
    }
}
