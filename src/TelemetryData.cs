/*
 * Holds one telemetry record for a tilt unit as a flat set of settable properties. It stores idle
 * and active readings of temperature, two voltages and current. It also stores five encoder
 * values, each kept once with a Before suffix and once with an After suffix. The constructor gives
 * every property a starting value, so a record that is never filled in still has defined fields.
 */
using System;

namespace Swap_Configuration
{
    [Serializable]
    public class TelemetryData
    {
        public string Tilt_ID { get; set; }
        public int Num { get; set; }
        public uint Retracted { get; set; }
        public uint Extended { get; set; }
        public float Idle_Temp { get; set; }
        public float Idle_OrdVoltage { get; set; }
        public float Idle_AISG1Voltage { get; set; }
        public float Idle_Current { get; set; }
        public float Active_Temp { get; set; }
        public float Active_OrdVoltage { get; set; }
        public float Active_AISG1Voltage { get; set; }
        public float Active_Current { get; set; }
        public uint Encoder_AbsolutePosition_Before { get; set; }
        public uint Encoder_RelativePosition_Before { get; set; }
        public uint Encoder_ZeroPositionReading_Before { get; set; }
        public uint Encoder_DirectionSetting_Before { get; set; }
        public uint Encoder_Status_Before { get; set; }
        public uint Encoder_AbsolutePosition_After { get; set; }
        public uint Encoder_RelativePosition_After { get; set; }
        public uint Encoder_ZeroPositionReading_After { get; set; }
        public uint Encoder_DirectionSetting_After { get; set; }
        public uint Encoder_Status_After { get; set; }
        public string Result { get; set; }

        public TelemetryData()
        {
            Tilt_ID = string.Empty;
            Num = 0;
            Retracted = 0;
            Extended = 0;
            // Float readings start at -999 rather than zero, so a reading that is never assigned
            // can still be told apart from a measured 0.0.
            Idle_Temp = -999;
            Idle_OrdVoltage = -999;
            Idle_AISG1Voltage = -999;
            Idle_Current = -999;
            Active_Temp = -999;
            Active_OrdVoltage = -999;
            Active_AISG1Voltage = -999;
            Active_Current = -999;
            // Encoder values are unsigned and start at 0, so an unset encoder value looks the same
            // as a real zero reading.
            Encoder_AbsolutePosition_Before = 0;
            Encoder_RelativePosition_Before = 0;
            Encoder_ZeroPositionReading_Before = 0;
            Encoder_DirectionSetting_Before = 0;
            Encoder_Status_Before = 0;
            Encoder_AbsolutePosition_After = 0;
            Encoder_RelativePosition_After = 0;
            Encoder_ZeroPositionReading_After = 0;
            Encoder_DirectionSetting_After = 0;
            Encoder_Status_After = 0;
            // Result starts as the text N/A, the same placeholder TestData uses, until a caller
            // assigns an outcome.
            Result = "N/A";
        }
    }
}
