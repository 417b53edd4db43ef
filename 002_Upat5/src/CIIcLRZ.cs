/*
 * Fixed array of P.IIC * 2 (four) ints with indexed access and a value-copying Clone; CMessung
 * sets and clears its entries per sensor set.
 */
using System;

namespace Upat5
{
    public class CIIcLRZ
    {
        private int[] IIcLRZ = new int[P.IIC * 2];

        public int Length { get { return P.IIC * 2; } }
        public int this[int aIndex] { get { return IIcLRZ[aIndex]; } set { IIcLRZ[aIndex] = value; } }

        public CIIcLRZ Clone()
        {
            CIIcLRZ retVal = new CIIcLRZ();
            Array.Copy(IIcLRZ, retVal.IIcLRZ, Length);
            return retVal;
        }

    }
}
