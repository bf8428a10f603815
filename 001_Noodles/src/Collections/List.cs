namespace Noodles.Collections
{
    /// <summary>
    /// The engine's list: System's, with Count() as a method.
    /// </summary>
    public class List<T> : System.Collections.Generic.List<T>
    {
        public new int Count()
        {
            return base.Count;
        }
    }
}
