namespace Noodles.Input
{
    /// <summary>
    /// The touch points of this frame, in the order they were first seen.
    /// </summary>
    public class TouchCollection
    {
        private System.Collections.Generic.List<TouchLocation> m_touches = new System.Collections.Generic.List<TouchLocation>();

        public TouchCollection()
        {
        }

        public int Count()
        {
            return m_touches.Count;
        }

        public TouchLocation Get(int index)
        {
            return m_touches[index];
        }

        public void Add(TouchLocation touch)
        {
            m_touches.Add(touch);
        }

        /// <summary>
        /// Replaces the point with the same Id.
        /// </summary>
        public void Set(TouchLocation touch)
        {
            int index = IndexOf(touch.Id);
            if (index >= 0)
            {
                m_touches[index] = touch;
            }
        }

        public void Remove(int id)
        {
            int index = IndexOf(id);
            if (index >= 0)
            {
                m_touches.RemoveAt(index);
            }
        }

        /// <summary>
        /// An id that is not tracked gives a location whose State is Invalid.
        /// </summary>
        public TouchLocation FindById(int id)
        {
            int index = IndexOf(id);
            if (index >= 0)
            {
                return m_touches[index];
            }
            return new TouchLocation() { State = TouchState.Invalid };
        }

        private int IndexOf(int id)
        {
            for (int i = 0; i < m_touches.Count; i++)
            {
                if (m_touches[i].Id == id)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
