namespace Noodles.Collections
{
    /// <summary>
    /// The engine's dictionary: System's, with Keys() as a method giving a list.
    /// </summary>
    public class Dictionary<K, V> : System.Collections.Generic.Dictionary<K, V>
    {
        public new List<K> Keys()
        {
            List<K> keys = new List<K>();
            keys.AddRange(base.Keys);
            return keys;
        }
    }
}
