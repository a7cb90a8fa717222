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
        /// Value 为 null 时返回 true
        /// </summary>
        public bool IsNull()
        {
            if (Value == null) return true;
            return false;
        }
    }
}
