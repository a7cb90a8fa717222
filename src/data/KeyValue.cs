namespace MidaLia.data
{
    /// <summary>
    /// 泛型类型的键值对
    /// </summary>
    public class KeyValue<K, V>
    {
        /// <summary>
        ///  key
        /// </summary>
        public K Key;

        /// <summary>
        ///     Value
        /// </summary>
        public V Value;

        /// <summary>
        /// Returns true when Value is not null and false when it is null, so the result is the
        /// opposite of the method name.
        /// </summary>
        public bool IsNull()
        {
            if (Value == null) return false;
            return true;
        }
    }
}
