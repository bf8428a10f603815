/*
 * Static platform helpers. AlertBox does nothing, Vibrate runs the device vibration controller for
 * the given milliseconds, IsVibrationAvailable always reports true, and the Random overloads draw
 * from one shared System.Random.
 */
using Microsoft.Devices;
using System;

namespace Noodles
{
    public static class NoodlesSystem
    {
        #region AlertBox
        public static void AlertBox(string title, string message)
        {
        }
        #endregion

        #region Vibrate
        public static void Vibrate(int duration)
        {
            VibrateController.Default.Start(TimeSpan.FromMilliseconds(duration));
        }

        public static bool IsVibrationAvailable()
        {
            return true;
        }
        #endregion

        #region Random
        private static Random systemsRandomObject = new Random();

        public static int Random()
        {
            return systemsRandomObject.Next();
        }

        public static int Random(int maxValue)
        {
            return systemsRandomObject.Next(maxValue);
        }

        /// <summary>
        /// Bounds follow System.Random: min is inclusive and max exclusive, so Random(1, 7) gives 1
        /// to 6.
        /// </summary>
        public static int Random(int min, int max)
        {
            return systemsRandomObject.Next(min, max);
        }
        #endregion
    }
}
