/*
 * Serializable record of four long telemetry values, OrdVolt, AISG1Volt, Current and Temp, plus a
 * ProtocolMode string, each a plain get/set over its own field.
 */
using System;

namespace Swap_Configuration
{
    [Serializable]
    public class TelemetryItems
    {
        private long _ordVolt;
        private long _aisg1Volt;
        private long _current;
        private long _temp;
        private string _protocolMode;

        public long OrdVolt { get { return _ordVolt; } set { _ordVolt = value; } }
        public long AISG1Volt { get { return _aisg1Volt; } set { _aisg1Volt = value; } }
        public long Current { get { return _current; } set { _current = value; } }
        public long Temp { get { return _temp; } set { _temp = value; } }
        public string ProtocolMode { get { return _protocolMode; } set { _protocolMode = value; } }

        /// <summary>
        /// Clear zeroes the four numbers and empties ProtocolMode. DeviceHeader, by contrast, uses
        /// -999 for its numeric values.
        /// </summary>
        public void Clear()
        {
            this.OrdVolt = 0;
            this.AISG1Volt = 0;
            this.Current = 0;
            this.Temp = 0;
            this.ProtocolMode = string.Empty;
        }
    }
}
