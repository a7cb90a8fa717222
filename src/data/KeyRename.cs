/*
 * Holds a key's old and new names as two public fields filled by the constructor.
 */
namespace MidaLia.data
{
    /// <summary>
    /// 键的新旧名称
    /// </summary>
    public class KeyRename<TOld, TKey>
    {
        public TOld old;
        public TKey key;

        public KeyRename(TOld old, TKey key)
        {
            this.old = old;
            this.key = key;
        }
    }
}
