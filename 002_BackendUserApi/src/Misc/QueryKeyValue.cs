/*
 * Holds one mutable key and an untyped value.
 */
namespace Backend.UserApi.Misc
{
    internal class QueryKeyValue
    {
        internal QueryKeyValue(string key, object value)
        {
            Key = key;
            Value = value;
        }

        internal string Key { get; set; }

        internal object Value { get; set; }
    }
}
