namespace System.Collections.Generic
{
    /// <summary>
    /// Lets a key/value pair be deconstructed, as in foreach (var (key, value) in dictionary).
    /// </summary>
    public static class KeyValuePairExtensions
    {
        public static void Deconstruct<TKey, TValue>(this KeyValuePair<TKey, TValue> pair, out TKey key, out TValue value)
        {
            key = pair.Key;
            value = pair.Value;
        }
    }
}
