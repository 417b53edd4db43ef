/*
 * Stores CMWFF frames by measurement cycle index: non-negative indices go to a resizable array,
 * and indices -1 and -2 go to a fixed two-element array. The parameterless constructor builds only
 * the negative slots, so the positive array stays null until ReDim runs. The sized constructor
 * chains to it and then allocates. ReDim either rebuilds everything with fresh frames or resizes
 * and fills only the new tail. Clone copies every frame through CMWFF.Clone.
 */
using System;

namespace Upat5
{
    [Serializable]
    public class CMWFFArr
    {
        // Index-Ankle
        public CMWFF[] MWFFArrPos;      //ab 0
        private CMWFF[] MWFFArrNeg;      // 0..-2, also 2 Elemente

        public CMWFFArr()
        {  // wird von der Deserialisation aufgerufen
            MWFFArrNeg = new CMWFF[2];
            for (int i = 0; i < MWFFArrNeg.Length; i++)
            {
                MWFFArrNeg[i] = new CMWFF(P.IIC, P.SensorAnz);
            }
        }
        public CMWFFArr(int aNewMaxIdx) : this()
        {
            ReDim(aNewMaxIdx, false);
        }

        public void ReDim(int aNewMaxIdx, Boolean aPreserve)
        {
            // siehe CMessung.CalcTimeStamp
            if (!aPreserve || MWFFArrPos == null)
            {
                // aNewMaxIdx is the highest index, so 100 gives 101 frames, each slot with its own
                // new CMWFF.
                MWFFArrPos = new CMWFF[aNewMaxIdx + 1];
                for (int i = 0; i < MWFFArrPos.Length; i++)
                {
                    MWFFArrPos[i] = new CMWFF(P.IIC, P.SensorAnz);
                }
            }
            else
            {
                int alt = MWFFArrPos.Length;
                // Array.Resize keeps the existing frames; when shrinking, frames past the new end
                // are dropped and the loop below adds nothing.
                Array.Resize<CMWFF>(ref MWFFArrPos, aNewMaxIdx + 1);
                for (int i = alt; i < MWFFArrPos.Length; i++)
                {
                    MWFFArrPos[i] = new CMWFF(P.IIC, P.SensorAnz);
                }
            }
        }

        public CMWFF this[int aIndex]
        {
            get
            {
                if (aIndex >= 0)
                {
                    if (aIndex >= MWFFArrPos.Length)
                    {
                        // Reading past the end returns a new frame that is not stored, instead of
                        // throwing; the setter has no such check.
                        return new CMWFF(P.IIC, P.SensorAnz);
                    }
                    else
                    {
                        return MWFFArrPos[aIndex];
                    }
                }
                else
                {
                    // -1 maps to slot 0 and -2 to slot 1; any index below -2 falls outside the
                    // two-element array.
                    return MWFFArrNeg[(-aIndex) - 1];
                }
            }
            set
            {
                if (aIndex >= 0)
                {
                    MWFFArrPos[aIndex] = value;
                }
                else
                {
                    MWFFArrNeg[(-aIndex) - 1] = value;
                }
            }
        }

        public int LengthLRZ { get { return P.IIC; } } // [0,1] bzw. 0..1

        public CMWFFArr Clone()
        {
            CMWFFArr retVal = new CMWFFArr();
            for (int i = 0; i < MWFFArrNeg.Length; i++)
            {
                retVal.MWFFArrNeg[i] = MWFFArrNeg[i].Clone();
            }
            retVal.MWFFArrPos = new CMWFF[MWFFArrPos.Length];
            for (int i = 0; i < MWFFArrPos.Length; i++)
            {
                retVal.MWFFArrPos[i] = MWFFArrPos[i].Clone();
            }
            return retVal;
        }
    }
}
