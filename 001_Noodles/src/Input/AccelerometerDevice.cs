/*
 * Wraps the phone accelerometer. Each reading event optionally rotates the raw vector into a frame
 * seen from a stored origin, smooths it against the previous result, and keeps it for the getters.
 * Update does nothing, so values change only when readings arrive after Start. SetOrigin takes the
 * latest raw reading as the reference and clears the history.
 */
using System;
using Microsoft.Devices.Sensors;
using Microsoft.Xna.Framework;

namespace Noodles.Input
{
    public class AccelerometerDevice : InputDevice
    {
        private Accelerometer m_accel;
        private AccelData m_currData;
        private AccelData m_prevData;
        /// <summary>
        /// Weight of the previous result, from 0 to 1: 0 uses only the new reading, and 1 keeps the
        /// old value.
        /// </summary>
        private float m_filteringFactor;
        private Vector3 m_rawData = Vector3.Zero;
        private Vector3 m_origin = Vector3.Zero;

        internal AccelerometerDevice()
        {
            m_accel = new Accelerometer();
            m_accel.ReadingChanged += new EventHandler<AccelerometerReadingEventArgs>(accel_ReadingChanged);
            m_currData = AccelData.Zero;
            m_prevData = AccelData.Zero;
        }

        public void SetFilteringAmount(float amt)
        {
            m_filteringFactor = amt;
        }

        private void accel_ReadingChanged(object sender, AccelerometerReadingEventArgs e)
        {
            m_rawData = new Vector3() { X = (float)e.X, Y = (float)e.Y, Z = (float)e.Z };
            Vector3 outval = m_rawData;

            // With no origin set, the raw axes pass through unrotated.
            if (m_origin != Vector3.Zero)
            {
                Matrix m = Matrix.CreateLookAt(m_origin, Vector3.Zero, Vector3.Up);
                outval = Vector3.TransformNormal(outval, m);

                // X is mirrored when the origin points along negative Z.
                if (m_origin.Z < 0)
                {
                    outval.X = -outval.X;
                }
            }

            // DX, DY and DZ are the previous filtered value minus this unfiltered one.
            m_currData = new AccelData() { X = outval.X, Y = outval.Y, Z = outval.Z, DX = m_prevData.X - outval.X, DY = m_prevData.Y - outval.Y, DZ = m_prevData.Z - outval.Z, IsValid = true };

            if (m_prevData.IsValid)
            {
                // Low-pass blend: with factor 0.8, a previous 1.0 and a new 0.0 give 0.8.
                m_currData.X = (m_currData.X * (1.0f - m_filteringFactor)) + (m_prevData.X * m_filteringFactor);
                m_currData.Y = (m_currData.Y * (1.0f - m_filteringFactor)) + (m_prevData.Y * m_filteringFactor);
                m_currData.Z = (m_currData.Z * (1.0f - m_filteringFactor)) + (m_prevData.Z * m_filteringFactor);
            }

            // Always true here, so each reading becomes the base for the next blend.
            if (m_currData.IsValid)
            {
                m_prevData = m_currData;
                m_prevData.IsValid = true;
            }
        }

        public override void Initialize()
        {
        }

        public override bool IsConnected()
        {
            return true;
        }

        public override void Update(Noodles.Game.GameTime gameTime)
        {
        }

        public void Start()
        {
            m_accel.Start();
        }

        public void Stop()
        {
            m_accel.Stop();
        }

        public void SetOrigin()
        {
            m_origin = new Vector3() { X = m_rawData.X, Y = m_rawData.Y, Z = m_rawData.Z };
            // Both are invalidated, so the first reading after a new origin is not blended with
            // values from the old frame.
            m_currData.IsValid = false;
            m_prevData.IsValid = false;
        }

        public float GetX()
        {
            return m_currData.X;
        }

        public float GetY()
        {
            return m_currData.Y;
        }

        public float GetZ()
        {
            return m_currData.Z;
        }

        public Vector3 Get()
        {
            return new Vector3(m_currData.X, m_currData.Y, m_currData.Z);
        }

        private struct AccelData
        {
            public bool IsValid;
            public float X, Y, Z, DX, DY, DZ;
            public static readonly AccelData Zero = new AccelData() { IsValid = false };
        }
    }
}
