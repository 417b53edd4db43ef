/*
 * Pairs a column name with an untyped value, both public fields set together by the constructor.
 */
namespace Common
{
    public struct NameValueStruct
    {
        public string ColumnName;
        public object Value;
        public NameValueStruct(string Col, object val)
        {
            ColumnName = Col;
            Value = val;
        }
    }
}
