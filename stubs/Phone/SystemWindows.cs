// Stands in for the Silverlight pieces of System.Windows the phone provides: Application with its
// resources (only the theme's "PhoneAccentColor"), System.Windows.Media.Color, and Deployment
// with its Dispatcher. The accent colour is a fixed blue; the dispatcher runs each action at once
// on the calling thread.
using System;
using System.Collections.Generic;

namespace System.Windows
{
    public class Application
    {
        private static Application m_current = new Application();

        private Application()
        {
            Resources = new ResourceDictionary();
            Resources["PhoneAccentColor"] = System.Windows.Media.Color.FromArgb(0xFF, 0x1B, 0xA1, 0xE2);
        }

        public static Application Current
        {
            get { return m_current; }
        }

        public ResourceDictionary Resources { get; private set; }
    }

    public class ResourceDictionary
    {
        private Dictionary<object, object> m_values = new Dictionary<object, object>();

        public object this[object key]
        {
            get { return m_values[key]; }
            set { m_values[key] = value; }
        }
    }

    public class Deployment
    {
        private static Deployment m_current = new Deployment();

        public static Deployment Current
        {
            get { return m_current; }
        }

        public System.Windows.Threading.Dispatcher Dispatcher { get; private set; } = new System.Windows.Threading.Dispatcher();
    }
}

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        public void BeginInvoke(Action a)
        {
            a();
        }
    }
}

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            Color color = new Color();
            color.A = a;
            color.R = r;
            color.G = g;
            color.B = b;
            return color;
        }
    }
}
