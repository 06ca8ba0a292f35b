/*
 * Models one device under test made of several subunits. It sums their test progress, picks which
 * subunit is active next, and drives a tilt move to an end position. SetupSubunitsUnderTest reads
 * the active subunit through ActivatedSubunitID, then picks a successor in one of three ways:
 * plain round-robin, an alternating order, or a random pool in _randomSequence. The choice depends
 * on product type and progress. MoveSubunitsToEndPosition needs MoveTiltTask to be assigned; it
 * enqueues that task and pumps the UI message loop until ScriptTask_Completed sets the shared
 * taskCompleted flag.
 */
namespace Swap_Configuration
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows.Forms;
	using static Global;
    using Swap_Configuration.AISG;
	using static Swap_Configuration.TestTilt.SharedScript;

    [Serializable]
    public class DUT
    {
        /// <summary>
        /// Created in the constructor and never replaced; Subunits hands out this same list, so
        /// callers add or remove subunits on it directly.
        /// </summary>
        private IList<Subunit> _subunits;

        public IList<Subunit> Subunits => _subunits;

        /// <summary>
        /// Taken from the first subunit only; a device with no subunits reports an empty string.
        /// </summary>
        public string Ant_Model
        {
            get
            {
                if (this.Subunits.Count > 0)
                    return this.Subunits[0].Information.AntennaModel;
                else
                    return string.Empty;
            }
        }

        private DeviceInfo _Information;

        public DeviceInfo Information
        {
            get => _Information;
            set => _Information = value;
        }

        /// <summary>
        /// Any value not matched below falls back to "MULTI-RET", the same text as enumMultiRET.
        /// </summary>
        public string ConvertProtocolMode2String(enumProtocolMode mode)
        {
            switch(mode)
            {
                case enumProtocolMode.enumMultiRET:
                    return "MULTI-RET";
                case enumProtocolMode.enumSingleRET:
                    return "SINGLE-RET";
                case enumProtocolMode.enumMulti_Single:
                    return "MULTI-SINGLE-RET";
                default:
                    return "MULTI-RET";
            }
        }

        public bool Activated { get; set; }

        public int TotalMovements { get; set; }

        /// <summary>
        /// Sums every subunit whether selected or not, unlike EffectiveTestedMovements.
        /// </summary>
        public int TestedMovements
        {
            get
            {
                int value = 0;
                foreach (Subunit subunit in this.Subunits)
                    value += subunit.TestedMovements;
                return value;
            }
        }

        public bool StopOnFailure { get; set; }

        public bool MovedToEndPosition { get; set; }

        /// <summary>
        /// Searches the shared device table for the entry whose UniqueID equals
        /// Information.DeviceID and polls only the first match; nothing happens if no entry
        /// matches.
        /// </summary>
        public void Poll()
        {
            foreach (var device in Swap_Configuration.AISG.DeviceTable.Devices)
            {
                if(device.UniqueID == Information.DeviceID)
                {
                    Swap_Configuration.AISG.AISGPoller.getSharedInstance().pollDevice(device); 
                    break;
                }
            } 
        }

        /// <summary>
        /// Failure budget: 0 when StopOnFailure is set, else 0.3% above 1000 movements and 0.5% up
        /// to 1000. Convert.ToInt32 rounds halves to even: 2000 gives 6, 1000 gives 5, 500 gives
        /// 2.5 which becomes 2.
        /// </summary>
        public int MaxFailureRecord
        {
            get
            {
                if (this.StopOnFailure)
                    return 0;
                else
                    if (this.TotalMovements > 1000)
                    return Convert.ToInt32(this.TotalMovements * 0.003);
                else
                    return Convert.ToInt32(this.TotalMovements * 0.005);
            }
        }

        /// <summary>
        /// Interleaves the first half of the subunit indices with the second half, and is rebuilt
        /// on each read. For 5 subunits halfIndex is 3 and the result is 0,3,1,4,2; for 4 it is
        /// 0,2,1,3.
        /// </summary>
        public List<int> AlternatingSequence
        {
            get
            {
                List<int> alternatingSequence = new List<int>();
                // Half the count rounded up, so with an odd count the first half holds the extra
                // index.
                int halfIndex = this.Subunits.Count / 2 + this.Subunits.Count % 2;
                for (int i = 0; i < halfIndex; ++i)
                {
                    alternatingSequence.Add(i);
                    // Stops the last pairing for odd counts, so no index past the end is added.
                    if (alternatingSequence.Count < this.Subunits.Count)
                        alternatingSequence.Add(i + halfIndex);
                }
                return alternatingSequence;
            }
        }

        /// <summary>
        /// Pool of subunit indices not yet chosen in the random phase; GetRandomSubunitIndex
        /// consumes it.
        /// </summary>
        private List<int> _randomSequence;

        /// <summary>
        /// Refills lazily, and only when the pool is empty, with the selected subunits that still
        /// have movements left. While it holds entries it is not refreshed, so entries leave only
        /// through GetRandomSubunitIndex or the Clear in SetupSubunitsUnderTest.
        /// </summary>
        public List<int> RandomSequence
        {
            get
            {
                if (_randomSequence.Count == 0)
                    for (int i = 0; i < this.Subunits.Count; ++i)
                    {
                        if (Subunits[i].Selected && Subunits[i].TestedMovements < Subunits[i].TestParam.TotalMovements)
                            _randomSequence.Add(i);
                    }
                return _randomSequence;
            }
            set
            {
                _randomSequence = value;
            }
        }

        /// <summary>
        /// Builds one 15-column report row, where array position is the column. Columns 10 and 12
        /// are left as empty strings. A null subunit yields 15 null entries.
        /// </summary>
        public string[] GetSubunitReportTestData(Subunit subunit)
        {
            string[] values = new string[15];
            if (subunit != null)
            {
                int index = 0;
                values[index++] = subunit.Information.TiltID;
                values[index++] = Information.ProductType;
                values[index++] = this.Ant_Model;   //Antenna Model
                values[index++] = Information.HW;
                values[index++] = Information.SW;
                values[index++] = Information.AISGMode;
                values[index++] = subunit.TestParam.MethodName;
                values[index++] = subunit.TestParam.TotalMovements.ToString();
                values[index++] = subunit.TestedMovements.ToString();
                values[index++] = subunit.Selected.ToString();
                values[index++] = "";
                values[index++] = subunit.FailureCount.ToString();
                values[index++] = "";
                values[index++] = subunit.LatestFailInfo;
                values[index++] = subunit.TestingStatus.ToString();
            }
            return values;
        }

        /// <summary>
        /// Builds a 14-column result row keyed by SubunitID rather than TiltID; a null subunit
        /// yields 14 null entries.
        /// </summary>
        public string[] GetSubunitTestResultData(Subunit subunit)
        {
            string[] values = new string[14];
            if (subunit != null)
            {
                int index = 0;
                values[index++] = subunit.Information.SubunitID;
                values[index++] = Information.ProductType;
                values[index++] = this.Ant_Model;
                values[index++] = Information.HW;
                values[index++] = Information.SW;
                values[index++] = Information.AISGMode;
                values[index++] = subunit.TestParam.MethodName;
                values[index++] = subunit.TestParam.TotalMovements.ToString();
                values[index++] = subunit.TestedMovements.ToString();
                // Telemetry methods report the current tilt, and all others report the sensor
                // position. Both use the same "Tilt Degree = " prefix.
                if (subunit.TestParam.MethodName.ToUpper().Contains("TILT-TELEMETRY"))
                    values[index++] = "Tilt Degree = " + subunit.Information.CurrentTilt.ToString();
                else
                    values[index++] = "Tilt Degree = " + subunit.Information.CurrentSensorPosition.ToString();
                values[index++] = subunit.Selected.ToString();
                values[index++] = subunit.FailureCount.ToString();
                values[index++] = subunit.LatestFailInfo;
                values[index++] = subunit.TestingStatus.ToString();
            }
            return values;
        }

        /// <summary>
        /// Counts only selected subunits; EffectiveTestedMovements applies the same filter, so the
        /// two can be compared to find the halfway point.
        /// </summary>
        public int EffectiveTotalMovements
        {
            get
            {
                int value = 0;
                foreach (Subunit subunit in this.Subunits)
                {
                    if (subunit.Selected)
                        value += subunit.TestParam.TotalMovements;
                }
                return value;
            }
        }

        public int EffectiveTestedMovements
        {
            get
            {
                int value = 0;
                foreach (Subunit subunit in this.Subunits)
                {
                    if (subunit.Selected)
                        value += subunit.TestedMovements;
                }
                return value;
            }
        }

        /// <summary>
        /// Returns on the first selected subunit with movements left; this is the same test
        /// RandomSequence uses to fill its pool.
        /// </summary>
        public bool HasSubunitNeedToBeTested
        {
            get
            {
                foreach (Subunit subunit in this.Subunits)
                {
                    if (subunit.Selected && subunit.TestedMovements < subunit.TestParam.TotalMovements)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Linear search by exact string match; returns the first hit, or null when no subunit has
        /// that ID.
        /// </summary>
        public Subunit GetSubunitbySubunitID(string SubunitID)
        {
            foreach(Subunit SI in this.Subunits)
            {
                if(SI.Information.SubunitID == SubunitID)
                    return SI;
            }
            return null;
        }

        /// <summary>
        /// Reading this has a side effect: it clears Activated on every subunit that is not both
        /// activated and selected. If several qualify, the last one in list order wins; if none do,
        /// it returns an empty string.
        /// </summary>
        public string ActivatedSubunitID
        {
            get
            {
                string value = string.Empty;
                foreach(Subunit si in this.Subunits)
                {
                    if (si.Activated && si.Selected)
                        value = si.Information.SubunitID;
                    else
                        si.Activated = false;
                }
                return value;
            }
        }

        /// <summary>
        /// True if any subunit is selected; assigning sets every subunit to the same value.
        /// </summary>
        public bool Selected
        {
            get
            {
                foreach(Subunit si in this.Subunits)
                {
                    if (si.Selected)
                        return true;
                }
                return false;
            }
            set
            {
                foreach(Subunit si in this.Subunits)
                {
                    si.Selected = value;
                }
            }
        }

        /// <summary>
        /// Must be assigned before MoveSubunitsToEndPosition runs, since the constructor leaves it
        /// null. That method overwrites the task's ClassName, MethodName and Args on every call.
        /// </summary>
        public AISGTask MoveTiltTask { get; set; }

        /// <summary>
        /// Completion flag shared between the wait loop in MoveSubunitsToEndPosition and the
        /// handler below.
        /// </summary>
        public bool taskCompleted = false;

        /// <summary>
        /// Subscribed to MoveTiltTask's completion event; it only raises the flag that ends the
        /// wait loop.
        /// </summary>
        public void ScriptTask_Completed(AISGTask sender, AISGTask.ScriptTaskEventArgs e)
        {
            taskCompleted = true;
        }

        public int TimeoutSec { get; set; }

        public int CoolDownSec { get; set; }

        /// <summary>
        /// Compares local time with MoveEndTime. With CoolDownSec 30 it becomes true 30 seconds
        /// after MoveEndTime. An unset MoveEndTime is DateTime.MinValue, so a non-negative
        /// CoolDownSec reads as already done.
        /// </summary>
        public bool CoolDownCompleted
        {
            get
            {
                return (DateTime.Now - MoveEndTime).TotalSeconds >= CoolDownSec;
            }
        }

        public DateTime MoveStartTime { get; set; }

        public DateTime MoveEndTime { get; set; }

        private string _activeSubunitNr = string.Empty;

        public string ActiveSubunitNr
        {
            get
            {
                return _activeSubunitNr;
            }
            set
            {
                _activeSubunitNr = value;
            }
        }

        private bool _MeasActiveTelemetry;

        public bool MeasActiveTelemetry
        {
            get
            {
                return _MeasActiveTelemetry;
            }
            set
            {
                _MeasActiveTelemetry = value;
            }
        }

        public enumProcessingStatus ProcessingStatus { get; set; }

        private TelemetryItems _idleTelemetry;

        private TelemetryItems _activeTelemetry;

        private EncoderStatisticsItems _EncoderBefore;

        private EncoderStatisticsItems _EncoderAfter;

        public TelemetryItems IdleTelemetry
        {
            get
            {
                return _idleTelemetry;
            }
            set
            {
                _idleTelemetry = value;
            }
        }

        public TelemetryItems ActiveTelemetry
        {
            get
            {
                return _activeTelemetry;
            }
            set
            {
                _activeTelemetry = value;
            }
        }

        public EncoderStatisticsItems EncoderBefore
        {
            get
            {
                return _EncoderBefore;
            }
            set
            {
                _EncoderBefore = value;
            }
        }

        public EncoderStatisticsItems EncoderAfter
        {
            get
            {
                return _EncoderAfter;
            }
            set
            {
                _EncoderAfter = value;
            }
        }

        /// <summary>
        /// Target position packed as bytes by MoveSubunitsToEndPosition; it starts as a zero-length
        /// array.
        /// </summary>
        private byte[] _DeliveryParam;

        public byte[] DeliveryParam
        {
            get
            {
                return _DeliveryParam;
            }
            set
            {
                _DeliveryParam = value;
            }
        }

        /// <summary>
        /// Derived purely from ProcessingStatus; there is no separate moving flag to keep in sync.
        /// </summary>
        public bool OnMoving
        {
            get
            {
                if (ProcessingStatus == enumProcessingStatus.Moving)
                    return true;
                else return false;
            }
        }

        /// <summary>
        /// Gives every reference field a non-null, empty value. This lets Ant_Model, RandomSequence
        /// and the telemetry properties be read on a fresh instance without null checks.
        /// </summary>
        public DUT()
        {
            this._subunits = new List<Subunit>();
            this._Information = new DeviceInfo();
            this._randomSequence = new List<int>();
            _activeSubunitNr = string.Empty;
            _MeasActiveTelemetry = false;
            _idleTelemetry = new TelemetryItems();
            _activeTelemetry = new TelemetryItems();
            _EncoderBefore = new EncoderStatisticsItems();
            _EncoderAfter = new EncoderStatisticsItems();
            _DeliveryParam = new byte[0];
            if (this._subunits == null)
            {
                this._subunits = new List<Subunit>();
            }
            this._subunits.Clear();
        }

        /// <summary>
        /// Round-robin pick. It finds the previous subunit by reference (index 0 if absent), scans
        /// forward for one that needs testing, then wraps from 0 up to the current index. It falls
        /// back to the current index, so it never returns -1. Example: 4 subunits, previous at 2,
        /// only 0 and 2 pending; index 3 fails, the wrap finds 0.
        /// </summary>
        private int GetNextSubunitIndex(Subunit PreViousActivatedSubunit)
        {
            int currActivated = 0;
            int newActivated = -1;
            for (int i = 0; i < this.Subunits.Count; i++)
            {
                if (this.Subunits[i] == PreViousActivatedSubunit)
                {
                    currActivated = i;
                    break;
                }
            }
            for (int i = currActivated + 1; i < this.Subunits.Count; i++)
            {
                if (this.Subunits[i].NeedToBeTested)
                {
                    newActivated = i;
                    break;
                }
            }
            if (newActivated < 0)
            {
                for (int i = 0; i < currActivated; i++)
                {
                    if (this.Subunits[i].NeedToBeTested)
                    {
                        newActivated = i;
                        break;
                    }
                }
            }

            if (newActivated < 0)
            {
                newActivated = currActivated; //all tested
            }
            return newActivated;
        }

        /// <summary>
        /// Random pick: the previous index is dropped from the pool, then a uniformly random
        /// remaining entry is chosen. It falls back to the current index when nothing is left.
        /// </summary>
        private int GetRandomSubunitIndex(Subunit PreViousActivatedSubunit)
        {
            int currActivated = 0;
            int newActivated = -1;

            for (int i = 0; i < this.Subunits.Count; i++)
            {
                if (this.Subunits[i] == PreViousActivatedSubunit)
                {
                    currActivated = i;
                    break;
                }
            }

            // Every access to RandomSequence runs its refill check. If this removal empties the
            // pool, the Count read below refills it from all pending subunits, and that may
            // include the index just removed.
            RandomSequence.Remove(currActivated);

            if (RandomSequence.Count > 0)
            {
                Random randNum = new Random();
                int randomItem = randNum.Next(0, RandomSequence.Count);
                newActivated = RandomSequence[randomItem];
            }
            if (newActivated < 0)
            {
                newActivated = currActivated; //all tested
            }
            return newActivated;
        }

        /// <summary>
        /// Same wrap-around search as GetNextSubunitIndex, but it walks AlternatingSequence order
        /// instead of list order. Example with 5 subunits (0,3,1,4,2) and previous 3 at position 1:
        /// it checks 1, 4, 2, then wraps to 0.
        /// </summary>
        private int GetAlternatingSubunitIndex(Subunit PreViousActivatedSubunit)
        {
            int currActivated = 0;
            int newActivated = -1;
            for (int i = 0; i < this.Subunits.Count; i++)
            {
                if (this.Subunits[i] == PreViousActivatedSubunit)
                {
                    currActivated = i;
                    break;
                }
            }

            int alternatingIndex = -1;
            // Each access to AlternatingSequence in these loops builds a fresh list of the same
            // content.
            for (int i = 0; i < this.AlternatingSequence.Count; ++i)
            {
                if (this.AlternatingSequence[i] == currActivated)
                {
                    alternatingIndex = i;
                    break;
                }
            }


            for (int i = alternatingIndex + 1; i < this.AlternatingSequence.Count; i++)
            {
                if (this.Subunits[this.AlternatingSequence[i]].NeedToBeTested)
                {
                    newActivated = this.AlternatingSequence[i];
                    break;
                }
            }
            if (newActivated < 0)
            {
                for (int i = 0; i < alternatingIndex; i++)
                {
                    if (this.Subunits[this.AlternatingSequence[i]].NeedToBeTested)
                    {
                        newActivated = this.AlternatingSequence[i];
                        break;
                    }
                }
            }

            if (newActivated < 0)
            {
                newActivated = currActivated; //all tested
            }
            return newActivated;
        }

        /// <summary>
        /// Decides which subunit is active for the next movement. With none active, it activates
        /// the first subunit in list order that needs testing. If the active one has not reached
        /// its end position, it stays active. Otherwise a successor is chosen and the flag moves to
        /// it.
        /// </summary>
        public void SetupSubunitsUnderTest()
        {
            // Reading ActivatedSubunitID also clears stale Activated flags before the decision
            // below.
            string previousActivatedSubunit = this.ActivatedSubunitID;

            // Initialise 1st Subunit
            if (previousActivatedSubunit == string.Empty)
            {
                foreach (Subunit si in this.Subunits)
                {
                    if (si.NeedToBeTested)
                    {
                        si.Activated = true;
                        break;
                    }
                }
            }
            else
            {
                Subunit si = GetSubunitbySubunitID(previousActivatedSubunit);
                if (si.MovedToEndPosition)
                {
                    int newSubunitIndex = 0;

                    // Indoor devices with several subunits use alternating order for the first
                    // half of the effective movements, then random order. Other devices use plain
                    // round-robin.
                    if (Information.ProductType.ToUpper().Contains("INDOOR") && this.Subunits.Count > 1)
                    {
                        if(EffectiveTestedMovements < EffectiveTotalMovements / 2)
                        {
                            newSubunitIndex = GetAlternatingSubunitIndex(si);
                        }
                        else
                        {
                            // The pool is cleared only at the exact even midpoint, so the random
                            // phase starts from a full refill. With totals 100 and tested 50 this
                            // clears; with total 101 the midpoint is 50 and no clear happens.
                            if (this.EffectiveTestedMovements == this.EffectiveTotalMovements / 2 && this.EffectiveTotalMovements % 2 == 0)
                                this.RandomSequence.Clear();
                            newSubunitIndex = GetRandomSubunitIndex(si);
                        }
                    }
                    else
                    {
                        newSubunitIndex = GetNextSubunitIndex(si);
                    }
                    // The old subunit is deactivated before the new one is set, so picking the
                    // same index leaves it active. The helpers fall back to a valid index, so this
                    // check does not skip the activation.
                    si.Activated = false;
                    if (newSubunitIndex >= 0)
                        this.Subunits[newSubunitIndex].Activated = true;
                }
                else
                {
                    si.Activated = true;
                }
            }
        }

        /// <summary>
        /// Acts only for indoor devices whose active subunit runs "TILT-MOVEMENT". The active
        /// subunit must exist, because its result is used without a null check.
        /// </summary>
        public void MoveSubunitsToEndPosition(RETSystem sys)
        {
            Subunit si = this.GetSubunitbySubunitID(this.ActivatedSubunitID);
            if (this.Information.ProductType.ToUpper().Contains("INDOOR"))
            {
                if (si.TestParam.MethodName.ToUpper() == "TILT-MOVEMENT")
                {
                    // An end position containing "NONE" skips the motor move, but the subunit is
                    // still marked as moved below.
                    if (!si.TestParam.EndOfPosition.ToUpper().Contains("NONE"))
                    {
                        TestResult Result = new TestResult(TestResult.enumTestStatus.Pass);
                        // Retract goes to CustomMin, or to the maximum retracted sensor position;
                        // extend goes to CustomMax, or to the maximum extended position. Text
                        // matching neither leaves TargetPosition as it was.
                        if (si.TestParam.EndOfPosition.ToUpper().Contains("RETRACT"))
                        {
                            if (si.TestParam.MovingRange.ToUpper() == "CUSTOM")
                            {
                                si.TargetPosition = si.TestParam.CustomMin;
                            }
                            else
                            {
                                si.TargetPosition = si.Information.MaxRetractedSensorPosition;
                            }
                        }
                        else if (si.TestParam.EndOfPosition.ToUpper().Contains("EXTEND"))
                        {
                            if (si.TestParam.MovingRange.ToUpper() == "CUSTOM")
                            {
                                si.TargetPosition = si.TestParam.CustomMax;
                            }
                            else
                            {
                                si.TargetPosition = si.Information.MaxExtendedSensorPosition;
                            }
                        }
                        // Low byte first, keeping only the low 16 bits: a target of 291 (0x0123)
                        // becomes {0x23, 0x01}.
                        this.DeliveryParam = new byte[] { (byte)(si.TargetPosition & 0xFF), (byte)((si.TargetPosition >> 8) & 0xFF) };
                        MoveTiltTask.ClassName = typeof(Swap_Configuration.AISG.AISGRetTilt);
                        MoveTiltTask.MethodName = "AISGStartTiltMotor";
                        MoveTiltTask.Args = new List<object>();
                        // The result object is carried inside the argument, so the task's outcome
                        // is read back from the same instance after completion.
                        MoveTiltTask.Args.Add(new ShareScriptArgs(sys, this.Information.DeviceID, si.Information.SubunitNr, Result));
                        if (MoveTiltTask.MethodName != null && MoveTiltTask.MethodName != string.Empty)
                        {
                            // Reset before subscribing and enqueueing, so a flag left from an
                            // earlier move cannot end this wait at once.
                            this.taskCompleted = false;
                            // A handler is added on each call and not removed, so repeated moves
                            // with the same task collect several subscriptions. All of them set
                            // the same flag.
                            MoveTiltTask.OnTaskComplete += new AISGTask.OnTaskCompleteDelegate(ScriptTask_Completed);
                            AISGThreadPool.getSharedAISGThreadPool().EnqueueTask(MoveTiltTask);
                            // Pumps the Windows message queue while the pool thread runs the move;
                            // the loop ends only when the completion handler fires.
                            while (!this.taskCompleted)
                            {
                                Application.DoEvents();
                            }
                            Utils.sleep(20);
                            ShareScriptArgs taskArg = (ShareScriptArgs)MoveTiltTask.Args[0];
                            // A failed move is only logged; execution continues and the subunit is
                            // still marked as moved.
                            if (taskArg.Result.status != TestResult.enumTestStatus.Pass)
                            {
                                CSLog.Output.WriteLine("Motor Moving Failure: " + taskArg.Result.results);
                            }
                        }
                    }
                    // Setting both flags lets SetupSubunitsUnderTest advance to another subunit on
                    // its next call.
                    si.MovedToEndPosition = true;
                    this.MovedToEndPosition = true;
                }
            }
        }
    }
}
