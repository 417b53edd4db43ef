/*
 * Holds a typed value with its default, a column name and an index, plus an optional delegate that
 * decides whether the value is available. Constructors without an index store DefaultIndex, and
 * Value starts equal to Default; only Value can be changed from outside. ToString shows the value
 * or "Not Available" depending on that delegate.
 */
using System;
using System.Runtime.InteropServices;

namespace Common
{
    [ComVisible(false)]
    public class AvailableValue<T>
    {
        public const int DefaultIndex = int.MinValue;

        int index;

        T value;
        T @default;

        string columnName;

        UP.PropertyGetBool isAvailableProperty;


        public AvailableValue(string aColumnName, int aIndex, T aDefault, UP.PropertyGetBool aIsAvailableProperty)
        {
            ColumnName = aColumnName;
            Index = aIndex;
            Default = aDefault;
            Value = aDefault;
            IsAvailableProperty = aIsAvailableProperty;
        }

        public AvailableValue(string aColumnName, int aIndex, T aDefault)
            : this(aColumnName, aIndex, aDefault, null) { }

        public AvailableValue(string aColumnName, T aDefault, UP.PropertyGetBool aIsAvailableProperty)
            : this(aColumnName, DefaultIndex, aDefault, aIsAvailableProperty) { }

        public AvailableValue(string aColumnName, T aDefault)
            : this(aColumnName, DefaultIndex, aDefault, null) { }

        public int Index { get { return index; } private set { index = value; } }

        public T Value { get { return value; } set { this.value = value; } }
        public T Default { get { return @default; } private set { @default = value; } }

        public string ColumnName { get { return columnName; } private set { columnName = value; } }

        private UP.PropertyGetBool IsAvailableProperty
        {
            get { return isAvailableProperty; }
            set { isAvailableProperty = value; }
        }


        /// <summary>
        /// Without a delegate the value counts as available; otherwise the delegate is called on
        /// each read and its result is not cached.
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
