/*
 * Models AISG subunits in memory and times polling. A Subunit keeps a subunit number, a list of
 * Fields records and a list of alarm bytes, and RETSubunit adds a tilt value and three sensor
 * positions. Fields are found by a linear search on their field number. PollStopwatchTimer wraps a
 * Stopwatch that is left out of serialization, so each of its members recreates the stopwatch
 * whenever it finds it null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Swap_Configuration.AISG
{
    [Serializable]
    public class Subunit
    {
        /// <summary>
        /// Every constructor creates this list, and the fields getter hands out this same instance,
        /// so callers add and remove entries directly on it.
        /// </summary>
        private IList<Fields> _fields;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string _subunitNr;
        private IList<byte> _alarms;

        public IList<Fields> fields
        {
            get
            {
                return _fields;
            }
        }

        /// <summary>
        /// Scans in list order and returns the first field whose FieldNo matches, so with duplicate
        /// numbers the earliest entry wins. Returns null when nothing matches, including on an
        /// empty list, so callers must check the result.
        /// </summary>
        public Fields getField(Fields.enumFieldNo fieldNo)
        {
            foreach (Fields field in _fields)
            {
                if (field.FieldNo == fieldNo)
                {
                    return field;
                }
            }
            return null;
        }

        public Subunit()
        {
            _fields = new List<Fields>();
            _alarms = new List<byte>();
        }

        public Subunit(string subunitNr)
        {
            _fields = new List<Fields>();
            _alarms = new List<byte>();
            SubunitNr = subunitNr;
        }

        /// <summary>
        /// Takes the subunit number from src and fills a fresh list, building each entry with new
        /// Fields(it) in the same order as src.
        /// </summary>
        public Subunit(Subunit src)
        {
            _fields = new List<Fields>();
            _alarms = new List<byte>();
            SubunitNr = src.SubunitNr;
            fields.Clear();
            foreach (Fields it in src.fields)
            {
                fields.Add(new Fields(it));
            }
        }

        public string SubunitNr
        {
            get
            {
                return _subunitNr;
            }
            set
            {
                _subunitNr = value;
            }
        }

        public IList<byte> alarms
        {
            get
            {
                return _alarms;
            }
        }
    }
    /// <summary>
    /// Adds the tilt value and the sensor positions, stored as given with no range checks. Both
    /// constructors only delegate to Subunit, so a RETSubunit built from a Subunit starts with all
    /// four values at zero.
    /// </summary>
    [Serializable]
    public class RETSubunit : Subunit
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private int _tiltValue;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private long _maxRetractedSensorPosition;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private long _maxExtendedSensorPosition;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private long _currentSensorPosition;

        public RETSubunit(string subunitNr)
            : base(subunitNr)
        {
        }

        public RETSubunit(Subunit src)
            : base(src)
        {
        }

        public int TiltValue
        {
            get
            {
                return _tiltValue;
            }
            set
            {
                _tiltValue = value;
            }
        }

        public long MaxRetractedSensorPosition
        {
            get
            {
                return _maxRetractedSensorPosition;
            }
            set
            {
                _maxRetractedSensorPosition = value;
            }
        }

        public long MaxExtendedSensorPosition
        {
            get
            {
                return _maxExtendedSensorPosition;
            }
            set
            {
                _maxExtendedSensorPosition = value;
            }
        }

        public long CurrentSensorPosition
        {
            get
            {
                return _currentSensorPosition;
            }
            set
            {
                _currentSensorPosition = value;
            }
        }

    }
    [Serializable]
    public class PollStopwatchTimer
    {
        /// <summary>
        /// Binary deserialization runs no constructor, so this field is null afterwards, which is
        /// why every member checks for null before use.
        /// </summary>
        [NonSerialized]
        private Stopwatch stopwatch;

        /// <summary>
        /// On a stopwatch that has just been recreated this reads 0, so time measured before
        /// serialization is lost.
        /// </summary>
        public long ElapsedMilliseconds
        {
            get
            {
                if (stopwatch == null)
                    stopwatch = new Stopwatch();
                // Convert.ToInt64 rounds the fractional milliseconds to the nearest whole number
                // (midpoint to even), so 2.5 ms reads as 2 and 3.5 ms as 4.
                return Convert.ToInt64(stopwatch.Elapsed.TotalMilliseconds);
            }
        }

        public PollStopwatchTimer()
        {
            if (stopwatch == null)
            {
                stopwatch = new Stopwatch();
            }
        }

        public void Start()
        {
            if (stopwatch == null)
            {
                stopwatch = new Stopwatch();
            }
            stopwatch.Start();
        }

        /// <summary>
        /// Stopping keeps the elapsed time, and a later Start continues adding to that total.
        /// </summary>
        public void Stop()
        {
            if (stopwatch == null)
            {
                stopwatch = new Stopwatch();
            }
            stopwatch.Stop();
        }

        /// <summary>
        /// Unlike Stop followed by Start, this clears the elapsed time to zero and then starts
        /// counting again.
        /// </summary>
        public void Restart()
        {
            if (stopwatch == null)
            {
                stopwatch = new Stopwatch();
            }
            stopwatch.Restart();
        }
    }
}
