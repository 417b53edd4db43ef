/*
 * Keeps BoolValue flags in two 128-slot arrays indexed by Bit: BoolValueT for flags whose Default
 * is true, BoolValueF for the rest. Add files a flag, and Contains scans both arrays for it.
 */
using System;

namespace Common
{
    public class BoolValueArray
    {
        private int index;

        public BoolValue[] BoolValueF = new BoolValue[128];
        public BoolValue[] BoolValueT = new BoolValue[128];

        public BoolValueArray()
        {
            Index = int.MinValue;
        }

        public BoolValueArray(int aIndex)
        {
            Index = aIndex;
        }

        public int Index { get { return index; } private set { index = value; } }

        public bool Add(int aIndex, BoolValue aBoolValue)
        {
            // A bit may be used once per array, so one flag defaulting to false and one defaulting
            // to true can share it; a second flag on a taken slot throws ProgrammersException.
            BoolValue[] arr = aBoolValue.Default ? BoolValueT : BoolValueF;

            if (arr[aBoolValue.Bit] != null)
                throw new ProgrammersException("Platz [{0}] des Array ist schon belegt.", aBoolValue.Bit);

            arr[aBoolValue.Bit] = aBoolValue;

            return true;
        }

        public bool Add(BoolValue aBoolValue)
        {
            return Add(int.MinValue, aBoolValue);
        }

        /// <summary>
        /// Gibt zurück ob ein Wert im Array enthalten ist
        /// </summary>
        /// <param name="aBoolValue"></param>
        /// <returns></returns>
        public bool Contains(BoolValue aBoolValue)
        {
            // References are compared over all slots, empty ones included, so Contains(null) is
            // true while any slot is free.
            foreach (BoolValue bv in BoolValueF)
            {
                if (bv == aBoolValue)
                    return true;
            }
            foreach (BoolValue bv in BoolValueT)
            {
                if (bv == aBoolValue)
                    return true;
            }
            return false;
        }
    }
}
