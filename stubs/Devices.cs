// Stand-ins for the phone's devices (Microsoft.Devices): the vibration motor, which a desktop
// does not have, and the accelerometer, whose tilt is read from the keyboard's arrow keys.
using System;
using System.Threading;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Devices
{
    public class VibrateController
    {
        public static VibrateController Default { get; } = new VibrateController();

        /// <summary>There is no motor: nothing vibrates.</summary>
        public void Start(TimeSpan duration)
        {
        }
    }
}

namespace Microsoft.Devices.Sensors
{
    public class AccelerometerReadingEventArgs : EventArgs
    {
        public AccelerometerReadingEventArgs(double x, double y, double z)
        {
            X = x; Y = y; Z = z;
        }

        /// <summary>Acceleration in g along each axis of the phone.</summary>
        public double X { get; private set; }
        public double Y { get; private set; }
        public double Z { get; private set; }
    }

    public class Accelerometer
    {
        /// <summary>How far, in g, an arrow key tilts the phone.</summary>
        const double keyTilt = 1.0;
        Timer timer;

        public event EventHandler<AccelerometerReadingEventArgs> ReadingChanged;

        /// <summary>Readings are raised 50 times a second from the timer's own thread while started.</summary>
        public void Start()
        {
            if (timer == null)
                timer = new Timer(_ => ReadKeys(), null, 0, 20);
        }

        public void Stop()
        {
            if (timer != null)
                timer.Dispose();
            timer = null;
        }

        void ReadKeys()
        {
            KeyboardState keys;
            try
            {
                keys = Keyboard.GetState();
            }
            catch (InvalidOperationException)
            {
                return; // the game thread changed the key list while it was read; the next reading follows
            }
            // The phone lies flat (Z = -1). The desktop's TouchPanel reports the default orientation, for
            // which the game takes the sensor's Y as the table's X and its -X as the table's Y, so
            // each arrow tilts the way that rolls the dice where it points.
            double x = (keys.IsKeyDown(Keys.Down) ? keyTilt : 0) - (keys.IsKeyDown(Keys.Up) ? keyTilt : 0);
            double y = (keys.IsKeyDown(Keys.Right) ? keyTilt : 0) - (keys.IsKeyDown(Keys.Left) ? keyTilt : 0);
            Raise(x, y, -1);
        }

        /// <summary>A reading of the sensor; a stopped sensor gives none.</summary>
        internal void Raise(double x, double y, double z)
        {
            EventHandler<AccelerometerReadingEventArgs> handler = ReadingChanged;
            if (timer != null && handler != null)
                handler(this, new AccelerometerReadingEventArgs(x, y, z));
        }
    }
}
