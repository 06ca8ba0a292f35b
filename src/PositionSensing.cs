/*
 * Serializable record of Tilt, Roll and Azimuth as floats and XSense, YSense and ZSense as ints,
 * each a plain get/set over its own field.
 */
using System;

namespace Swap_Configuration
{
    [Serializable]
    public class PositionSensing
    {
        private float _tilt;
        private float _roll;
        private float _azimuth;
        private int _xsense;
        private int _ysense;
        private int _zsense;

        public float Tilt { get { return _tilt; } set { _tilt = value; } }
        public float Roll { get { return _roll; } set { _roll = value; } }
        public float Azimuth { get { return _azimuth; } set { _azimuth = value; } }
        public int XSense { get { return _xsense; } set { _xsense = value; } }
        public int YSense { get { return _ysense; } set { _ysense = value; } }
        public int ZSense { get { return _zsense; } set { _zsense = value; } }

        /// <summary>
        /// Clear sets all six values to zero and keeps no separate unset marker, so a cleared
        /// record cannot be told apart from one holding all zeros.
        /// </summary>
        public void Clear()
        {
            this.Tilt = 0;
            this.Roll = 0;
            this.Azimuth = 0;
            this.XSense = 0;
            this.YSense = 0;
            this.ZSense = 0;
        }
    }
}
