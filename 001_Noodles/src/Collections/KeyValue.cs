namespace Noodles.Collections
{
    /// <summary>
    /// One XML-serialisable key/value pair of a saved game.
    /// </summary>
    public class KeyValue
    {
        public string Key;
        public string Value;
    }
}
