/*
 * Holds one test step record for a tilt unit. It records when the step happened, chamber and
 * internal temperatures as text, the move method, target and actual positions, jam retry counts,
 * and text fields for result, failure code, AISG trace and movement counters.
 */
using System;

namespace Swap_Configuration
{
    [Serializable]
    public class TestData
    {
        public string Tilt_ID { get; set; }
        public int Num { get; set; }
        public DateTime RecordTime { get; set; }
        public string ChamberTemp { get; set; }
        public string RETInternalTemp { get; set; }
        public string Method { get; set; }
        public uint TargetPosition { get; set; }
        public uint ActualPosition { get; set; }
        public int JamRetries_Before { get; set; }
        public int JamRetries_After { get; set; }
        public string Result { get; set; }
        public string FailureCode { get; set; }
        public string AISGTrace { get; set; }
        public string TemporaryMovementCounters { get; set; }

        public TestData()
        {
            Tilt_ID = string.Empty;
            Num = 0;
            // RecordTime takes the local clock at construction, so it marks when the record was
            // created unless a caller overwrites it.
            RecordTime = DateTime.Now;
            ChamberTemp = "N/A";
            RETInternalTemp = "N/A";
            Method = string.Empty;
            TargetPosition = 0;
            ActualPosition = 0;
            JamRetries_Before = 0;
            JamRetries_After = 0;
            Result = "N/A";
            FailureCode = string.Empty;
            AISGTrace = string.Empty;
            TemporaryMovementCounters = string.Empty;
        }
    }
}
