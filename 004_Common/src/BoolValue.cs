/*
 * Describes one boolean flag: a bit position from 0 to 127, an optional index, a default that also
 * seeds Value, and an optional delegate deciding availability, as in AvailableValue<T>.
 * BoolValueArray files instances by Bit and Default.
 */
using System;

namespace Common
{
    public class BoolValue
    {
        public const int DefaultIndex = int.MinValue;

        private int index;
        private int bit;

        private bool value;
        private bool @default;

        private UP.PropertyGetBool isAvailableProperty;

        public BoolValue(int aIndex, int aBit, bool aDefault, UP.PropertyGetBool aIsAvailableProperty)
        {
            // The range matches the 128 slots per array in BoolValueArray; e.g. aBit 128 throws
            // ArgumentException before any field is set.
            if (aBit < 0 || aBit > 127)
                throw new ArgumentException(string.Format("Erlaubte Werte sind 0 bis 127. Wert={0}", aBit), "aBit");
                
            Index = aIndex;
            Bit = aBit;
            Default = aDefault;
            Value = aDefault;
            IsAvailableProperty = aIsAvailableProperty;
        }
        
        public BoolValue(int aIndex, int aBit, bool aDefault)
            : this(aIndex, aBit, aDefault, null) { }
        
        public BoolValue(int aBit, bool aDefault)
            : this(DefaultIndex, aBit, aDefault, null) {}

        public BoolValue(int aBit, bool aDefault, UP.PropertyGetBool aIsAvailableProperty)
            : this(DefaultIndex, aBit, aDefault, aIsAvailableProperty) { }

        public int Index { get { return index; } private set { index = value; } }
        public int Bit { get { return bit; } private set { bit = value; } }

        public bool Value { get { return value; } set { this.value = value; } }
        public bool Default { get { return @default; } private set { @default = value; } }

        private UP.PropertyGetBool IsAvailableProperty
        {
          get { return isAvailableProperty; }
          set { isAvailableProperty = value; }
        }
 

        /// <summary>
        /// A null delegate means always available; otherwise it is called on every read.
        /// </summary>
        public bool IsAvailable
        {
            get
            {
              if (IsAvailableProperty == null)
                return true;
              else
                return IsAvailableProperty();
            }
        }

        public override string ToString()
        {
            if (IsAvailable)
                return Value.ToString();
            else
                return "Not Available";
        }
    }
}
