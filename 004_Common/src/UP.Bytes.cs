using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace Common
{
  public static partial class UP
  {
    #region Bytes
    /// <summary>
    /// Eight bytes from aOffset, little-endian (low byte first), as the UDP protocol sends them.
    /// </summary>
    public static long ByteArrayToInt64(byte[] aData, int aOffset)
    {
      ulong lResult = 0;
      for (int i = 7; i >= 0; i--)
      {
        lResult = (lResult << 8) | aData[aOffset + i];
      }
      return (long)lResult;
    }

    /// <summary>
    /// Two bytes from aOffset, little-endian: the byte at aOffset is the low one.
    /// </summary>
    public static ushort ByteArrayToUInt16(this byte[] aData, int aOffset)
    {
      return (ushort)(aData[aOffset] | (aData[aOffset + 1] << 8));
    }

    /// <summary>
    /// Writes aValue little-endian into aData[aOffset] (low byte) and aData[aOffset + 1].
    /// </summary>
    public static void UInt16ToByteArray(ushort aValue, byte[] aData, int aOffset)
    {
      aData[aOffset] = (byte)(aValue & 0xff);
      aData[aOffset + 1] = (byte)(aValue >> 8);
    }

    private static Encoding s_AnsiWesternEurope;

    /// <summary>
    /// The Windows-1252 text from aOffset up to the first NUL byte or the end of the array.
    /// </summary>
    public static string ByteArrayToStringAnsiWesternEurope(byte[] aData, int aOffset)
    {
      if (s_AnsiWesternEurope == null)
      {
        s_AnsiWesternEurope = Encoding.GetEncoding(1252);
      }
      int lEnd = Array.IndexOf(aData, (byte)0, aOffset);
      if (lEnd < 0)
      {
        lEnd = aData.Length;
      }
      return s_AnsiWesternEurope.GetString(aData, aOffset, lEnd - aOffset);
    }
    #endregion

    #region Structs
    /// <summary>
    /// Reads a struct of type aType from its marshalled size in bytes at aOffset.
    /// </summary>
    public static object ByteArrayToStruct(this byte[] aData, int aOffset, Type aType)
    {
      return ByteArrayToStruct(aData, aOffset, aType, Marshal.SizeOf(aType));
    }

    /// <summary>
    /// Copies aLength bytes from aOffset into a zeroed struct of type aType, so fields beyond
    /// aLength stay 0 (e.g. 4 bytes fill only the leading Length field of TConfigInfoFixed). An
    /// aLength larger than the struct throws.
    /// </summary>
    public static object ByteArrayToStruct(this byte[] aData, int aOffset, Type aType, int aLength)
    {
      byte[] lBuffer = new byte[Marshal.SizeOf(aType)];
      Array.Copy(aData, aOffset, lBuffer, 0, aLength);
      GCHandle lHandle = GCHandle.Alloc(lBuffer, GCHandleType.Pinned);
      try
      {
        return Marshal.PtrToStructure(lHandle.AddrOfPinnedObject(), aType);
      }
      finally
      {
        lHandle.Free();
      }
    }

    /// <summary>
    /// Writes the whole marshalled struct into aData from aOffset.
    /// </summary>
    public static void StructToByteArray(object aStruct, byte[] aData, int aOffset)
    {
      StructToByteArray(aStruct, Marshal.SizeOf(aStruct), aData, aOffset);
    }

    /// <summary>
    /// Writes the first aLength bytes of the marshalled struct into aData from aOffset.
    /// </summary>
    public static void StructToByteArray(object aStruct, int aLength, byte[] aData, int aOffset)
    {
      byte[] lBuffer = new byte[Marshal.SizeOf(aStruct)];
      GCHandle lHandle = GCHandle.Alloc(lBuffer, GCHandleType.Pinned);
      try
      {
        Marshal.StructureToPtr(aStruct, lHandle.AddrOfPinnedObject(), false);
      }
      finally
      {
        lHandle.Free();
      }
      Array.Copy(lBuffer, 0, aData, aOffset, aLength);
    }

    /// <summary>
    /// The memory of one double seen as two floats: aValue1 is the low four bytes, aValue2 the
    /// high four bytes.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    private struct TTwoSingle
    {
      [FieldOffset(0)] public double Double;
      [FieldOffset(0)] public float Single1;
      [FieldOffset(4)] public float Single2;
    }

    /// <summary>
    /// Packs two floats bit for bit into one double, so both fit into one double column.
    /// </summary>
    public static double TwoSingleToDouble(float aValue1, float aValue2)
    {
      TTwoSingle lTwoSingle = new TTwoSingle();
      lTwoSingle.Single1 = aValue1;
      lTwoSingle.Single2 = aValue2;
      return lTwoSingle.Double;
    }

    /// <summary>
    /// The reverse of TwoSingleToDouble.
    /// </summary>
    public static void DoubleToTwoSingle(double aValue, out float aValue1, out float aValue2)
    {
      TTwoSingle lTwoSingle = new TTwoSingle();
      lTwoSingle.Double = aValue;
      aValue1 = lTwoSingle.Single1;
      aValue2 = lTwoSingle.Single2;
    }
    #endregion

    #region Arrays
    /// <summary>
    /// True when both arrays are null, or both have the same length and equal elements.
    /// </summary>
    public static bool CompareArray<T>(this T[] aArray1, T[] aArray2)
    {
      if (aArray1 == aArray2)
      {
        return true;
      }
      if (aArray1 == null || aArray2 == null || aArray1.Length != aArray2.Length)
      {
        return false;
      }
      EqualityComparer<T> lComparer = EqualityComparer<T>.Default;
      for (int i = 0; i < aArray1.Length; i++)
      {
        if (!lComparer.Equals(aArray1[i], aArray2[i]))
        {
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// Grows the array by aAdd elements (default values), keeping its content; null counts as an
    /// empty array.
    /// </summary>
    public static void ResizeArray<T>(ref T[] aArray, int aAdd)
    {
      Array.Resize(ref aArray, (aArray == null ? 0 : aArray.Length) + aAdd);
    }
    #endregion

    #region Values
    /// <summary>
    /// True when aValue equals one of aValues.
    /// </summary>
    public static bool IsIn<T>(T aValue, params T[] aValues)
    {
      return aValues != null && Array.IndexOf(aValues, aValue) >= 0;
    }

    /// <summary>
    /// aValue limited to aMin..aMax.
    /// </summary>
    public static int MinMax(int aValue, int aMin, int aMax)
    {
      return Math.Max(aMin, Math.Min(aMax, aValue));
    }

    /// <summary>
    /// True when aValue1 and aValue2 differ by at most aMaxDifference.
    /// </summary>
    public static bool IsNearAbsolut(double aValue1, double aValue2, double aMaxDifference)
    {
      return Math.Abs(aValue1 - aValue2) <= aMaxDifference;
    }

    /// <summary>
    /// The value of a field of aObject, public or not, declared in its class or any base class
    /// (e.g. Window's private _disposed); null when aObject is null or has no such field.
    /// </summary>
    public static object GetFieldValue(object aObject, string aFieldName)
    {
      if (aObject == null)
      {
        return null;
      }
      for (Type lType = aObject.GetType(); lType != null; lType = lType.BaseType)
      {
        FieldInfo lField = lType.GetField(aFieldName, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
        if (lField != null)
        {
          return lField.GetValue(aObject);
        }
      }
      return null;
    }
    #endregion
  }
}
