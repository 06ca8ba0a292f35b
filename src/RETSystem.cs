/*
 * Models one test station as a list of DUTs, each holding subunits, and rolls their movement
 * counts, failures and selection up into system totals, a status and report rows. SetupParameter
 * spreads the configured total movements over the DUTs, then over each DUT's subunits, and copies
 * the shared settings into every subunit. InitTestSequence resets counters, records and activation
 * before a run. After that, each call to SetupDUTsUnderTest moves activated DUTs from cool-down to
 * ready and picks the next DUT when one reaches its end position. In multi-single mode only one
 * DUT is active at a time, chosen in list order, in an alternating order or at random from a
 * cached index list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace Swap_Configuration

{
    /// <summary>
    /// Marked serializable; every field below, including the record lists and the random-sequence
    /// cache, is part of the serialized state.
    /// </summary>
    [Serializable]
    public class RETSystem
    {
        /// <summary>
        /// Positions in this list are the indexes that the sequence helpers and SetupDUTsUnderTest
        /// use to address DUTs, so reordering it changes the test order.
        /// </summary>
        public IList<DUT> _duts;


        /// <summary>
        /// The four record lists are only created and cleared in this class; the setters can
        /// replace them, and ClearAllRecord clears whichever list each property holds at that time.
        /// </summary>
        List<TelemetryData> _TelemetryRecords;

        List<TelemetryData> _tempTelemetryRecords;

        List<TestData> _TestRecords;

        List<TestData> _TempTestRecords;

        List<ForceSensor> _forceSensors;

        /// <summary>
        /// Cached DUT indexes for random selection. RandomSequence fills it when it is empty, and
        /// GetRandomDUTIndex removes indexes from it.
        /// </summary>
        List<int> _randomSequence;

        #region Default GroupName

        string _groupName;

        #endregion

        #region default TestParameter
        /// <summary>
        /// Holds the parameter set last given to SetupParameter or the setter. Its StopOnFailure,
        /// IsMultiSingle and MethodName values drive the status, the failure limit, the scheduling
        /// mode and the report text.
        /// </summary>
        Global.GlobalSettings.TestParameters _testParameters;
        #endregion

        #region format constructor 

        /// <summary>
        /// format constructor 
        /// </summary>
        public RETSystem()
        {
            _duts = new List<DUT>();

            _TelemetryRecords = new List<TelemetryData>();

            _tempTelemetryRecords = new List<TelemetryData>();

            _TestRecords = new List<TestData>();

            _TempTestRecords = new List<TestData>();

            _forceSensors = new List<ForceSensor>();

            _randomSequence = new List<int>();
            #region default TestParameter
            _testParameters = new Global.GlobalSettings.TestParameters();
            #endregion

            if (_duts == null)
            {
                _duts = new List<DUT>();
            }

            _duts.Clear();
        }

        #endregion

        #region property

        public IList<DUT> DUTs
        {
            get { return _duts; }
            set { _duts = value; }
        }

        public List<TelemetryData> TelemetryRecords
        {
            get { return _TelemetryRecords; }
            set { _TelemetryRecords = value; }
        }

        public List<TelemetryData> TempTelemetryRecords
        {
            get { return _tempTelemetryRecords; }
            set { _tempTelemetryRecords = value; }
        }

        public List<TestData> TestRecords
        {
            get { return _TestRecords; }
            set { _TestRecords = value; }
        }

        public List<TestData> TempTestRecords
        {
            get { return _TempTestRecords; }
            set { _TempTestRecords = value; }
        }

        public List<ForceSensor> ForceSensors
        {
            get { return _forceSensors; }
            set { _forceSensors = value; }
        }


        /// <summary>
        /// Reads only the first DUT, so a group of mixed models reports the first DUT's model; with
        /// no DUTs it returns "N/A".
        /// </summary>
        public string Ant_Model
        {
            get
            {
                if (DUTs.Count() > 0)
                {
                    return _duts[0].Ant_Model;
                }
                else
                {
                    return "N/A";
                }
            }
        }


        /// <summary>
        /// Like Ant_Model, this takes the product type of the first DUT only. SetupDUTsUnderTest
        /// tests this value for "A2B" to choose its sequencing.
        /// </summary>
        public string Ret_Model
        {
            get
            {
                if (DUTs.Count() > 0)
                {
                    return _duts[0].Information.ProductType;
                }
                else
                {
                    return "N/A";
                }
            }
        }

        /// <summary>
        /// Get DUT amounts
        /// </summary>
        public Int32 DUT_Amount
        {
            get
            {
                return DUTs.Count();
            }
        }

        /// <summary>
        /// Sums each subunit's TestParam.TotalMovements, the per-subunit targets that
        /// SetupParameter writes.
        /// </summary>
        public int TotalMovements
        {
            get
            {
                int total = 0;

                foreach (DUT dut in DUTs)
                {
                    foreach (Subunit subunit in dut.Subunits)
                    {
                        total += subunit.TestParam.TotalMovements;
                    }
                }

                return total;
            }
        }

        /// <summary>
        /// Unlike TotalMovements, this and the two effective totals below add up each DUT's own
        /// figures rather than walking the subunits.
        /// </summary>
        public int TestedMovements
        {
            get
            {
                int tested = 0;

                foreach (DUT dut in DUTs)
                {
                    tested += dut.TestedMovements;
                }

                return tested;
            }
        }

        public int EffectiveTotalMovements
        {
            get
            {
                int total = 0;

                foreach (DUT dut in DUTs)
                {
                    total += dut.EffectiveTotalMovements;
                }

                return total;
            }
        }

        public int EffectiveTestedMovements
        {
            get
            {
                int tested = 0;

                foreach (DUT dut in DUTs)
                {
                    tested += dut.EffectiveTestedMovements;
                }

                return tested;
            }
        }

        /// <summary>
        /// True while any DUT is moving. Otherwise it is true if any selected subunit has fewer
        /// tested movements than its target, or has not yet reached its end position. Unselected
        /// subunits never count.
        /// </summary>
        public bool HasDUTNeedToBeTested
        {
            get
            {

                if (OnMoving)
                    return true;
                else
                {
                    foreach (DUT dut in DUTs)
                    {
                        foreach (Subunit subunit in dut.Subunits)
                        {
                            if (subunit.Selected && subunit.TestedMovements < subunit.TestParam.TotalMovements)
                            {
                                return true;
                            }

                            if (subunit.Selected && !subunit.MovedToEndPosition)
                            {
                                return true;
                            }
                        }
                    }
                    return false;
                }
            }
        }
        /// <summary>
        /// Builds a permutation of 0..n-1 that takes turns between the first and second half of the
        /// DUT list. Example: with 5 DUTs, half = 3, and the loop adds 0,3, then 1,4, then 2; the
        /// Count check stops before a sixth entry, giving [0,3,1,4,2]. With 4 DUTs the result is
        /// [0,2,1,3]. The list is rebuilt on every access.
        /// </summary>
        public List<int> AlternatingSequence
        {
            get
            {
                List<int> seq = new List<int>();

                int half = DUTs.Count / 2 + DUTs.Count % 2;

                for (int i = 0; i < half; i++)
                {
                    seq.Add(i);
                    if (seq.Count < DUTs.Count)
                    {
                        seq.Add(i + half);
                    }
                }
                return seq;

            }
        }
        /// <summary>
        /// Refilled only when the cache is empty. It then holds the indexes of selected DUTs whose
        /// effective tested movements are still below their TotalMovements. Entries stay cached
        /// after their DUT finishes, until GetRandomDUTIndex removes them.
        /// </summary>
        public List<int> RandomSequence
        {
            get
            {
                if (_randomSequence.Count == 0)
                {
                    for (int dut = 0; dut < DUTs.Count; dut++)
                    {
                        if (DUTs[dut].Selected && DUTs[dut].EffectiveTestedMovements < DUTs[dut].TotalMovements)
                        {
                            _randomSequence.Add(dut);
                        }
                    }
                }
                return _randomSequence;
            }
            set
            {
                _randomSequence = value;
            }
        }

        #region property method
        public string GroupName
        {
            get { return _groupName; }
            set
            {
                _groupName = value;
            }
        }

        /// <summary>
        /// The checks run in priority order, and the first match wins. Failure beats everything,
        /// then a completed count, then Skip for unselected work, Not_Test before any movement, and
        /// finally Testing or Stop depending on Global.IsRunning and remaining work.
        /// </summary>
        public Global.TestResult.enumTestStatus TestingStatus
        {
            get
            {
                // With StopOnFailure, MaxFailureRecord is 0, so any failure gives Fail. Without
                // it, Fail needs strictly more failures than the limit.
                if ((testParameters.StopOnFailure && FailureCount > 0) ||
                    (FailureCount > MaxFailureRecord))
                    return Global.TestResult.enumTestStatus.Fail;

                // The failure clause repeats what the first check already guarantees. A completed
                // count reports Testing instead of Pass while Global.IsRunning is set.
                if (TestedMovements >= TotalMovements &&
                    !(FailureCount > MaxFailureRecord))
                {
                    if (Global.IsRunning)
                    {
                        return Global.TestResult.enumTestStatus.Testing;
                    }
                    else
                    {
                        return Global.TestResult.enumTestStatus.Pass;
                    }
                }

                // Selected is true if any DUT is selected, so Skip is reported only when no DUT is
                // selected.
                if (TestedMovements < TotalMovements &&
                    !Selected)
                    return Global.TestResult.enumTestStatus.Skip;

                if (TestedMovements == 0 && !Global.IsRunning)
                    return Global.TestResult.enumTestStatus.Not_Test;

                // Reached while running with the count incomplete, or when stopped after some
                // movements. When stopped, the result falls through to Stop.
                if (Global.IsRunning)
                {
                    if (!HasDUTNeedToBeTested)
                    {
                        return Global.TestResult.enumTestStatus.Stop;
                    }
                    else
                        return Global.TestResult.enumTestStatus.Testing;
                }

                return Global.TestResult.enumTestStatus.Stop;
            }
        }
        #endregion

        #region Test Parameters 
        public Global.GlobalSettings.TestParameters testParameters
        {
            get
            {
                return this._testParameters;
            }
            set
            {
                this._testParameters = value;
            }
        }

        /// <summary>
        /// Stores _param and pushes it into every DUT and subunit. DUTs and each DUT's Subunits
        /// must be non-empty, or the integer divisions throw DivideByZeroException.
        /// </summary>
        public void SetupParameter(Global.GlobalSettings.TestParameters _param)
        {
            this._testParameters = _param;

            // Splits the total evenly and hands the remainder out one movement each to the first
            // DUTs. Example: 10 movements over 3 DUTs gives 3 each with remainder 1, so the
            // targets become 4, 3, 3.
            int IndividualDUTMovement = _testParameters.TotalMovements / DUTs.Count;
            int movementCouter = _testParameters.TotalMovements % DUTs.Count;

            foreach (DUT dut in DUTs)
            {
                #region DUT Parameters Setting
                dut.TotalMovements = IndividualDUTMovement;
                dut.StopOnFailure = _testParameters.StopOnFailure;
                if (movementCouter > 0)
                {
                    dut.TotalMovements++;
                    movementCouter--;
                }

                dut.TimeoutSec = _testParameters.TimeoutSec;
                dut.CoolDownSec = _testParameters.CoolDownSec;

                // Each DUT's target is split over its subunits the same way. Example: a DUT target
                // of 4 over 3 subunits gives 2, 1, 1.
                int individualSubunitMovement = dut.TotalMovements / dut.Subunits.Count;
                int movementSubunitCounter = dut.TotalMovements % dut.Subunits.Count;
                #endregion

                foreach (Subunit subunit in dut.Subunits)
                {
                    // Settings are copied field by field into each subunit's TestParam, so a later
                    // change to _testParameters reaches subunits only through another
                    // SetupParameter call.
                    subunit.TestParam.IsMultiSingle = _testParameters.IsMultiSingle;
                    subunit.TestParam.JamRetryEnable = _testParameters.JamRetryEnable;
                    subunit.TestParam.SuffixDigits = _testParameters.SuffixDigits;
                    subunit.TestParam.CoolDownSec = _testParameters.CoolDownSec;
                    subunit.TestParam.CustomMax = _testParameters.CustomMax;
                    subunit.TestParam.CustomMin = _testParameters.CustomMin;
                    subunit.TestParam.DriveMotorSpeed = _testParameters.DriveMotorSpeed;
                    subunit.TestParam.EndOfPosition = _testParameters.EndOfPosition;
                    subunit.TestParam.FastSetTiltSupport = _testParameters.FastSetTiltSupport;
                    subunit.TestParam.FindRangeSupport = _testParameters.FindRangeSupport;
                    subunit.TestParam.IndexMotorSpeed = _testParameters.IndexMotorSpeed;
                    subunit.TestParam.MethodName = _testParameters.MethodName;
                    subunit.TestParam.ProdName = _testParameters.ProdName;
                    subunit.TestParam.SetPositionSupport = _testParameters.SetPositionSupport;
                    subunit.TestParam.StopOnFailure = _testParameters.StopOnFailure;
                    subunit.TestParam.TimeoutSec = _testParameters.TimeoutSec;
                    subunit.TestParam.MovingRange = _testParameters.MovingRange;
                    subunit.TestParam.EndValue = _testParameters.EndValue;

                    // The per-subunit total is assigned after the copied settings, so the shared
                    // TotalMovements is never written to a subunit directly.
                    subunit.TestParam.TotalMovements = individualSubunitMovement;

                    if (movementSubunitCounter > 0)
                    {
                        subunit.TestParam.TotalMovements++;
                        movementSubunitCounter--;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// The getter asks each DUT, while the setter writes every subunit of every DUT and never
        /// sets DUT.Selected itself.
        /// </summary>
        public bool Selected
        {
            get
            {
                foreach(DUT dut in DUTs)
                {
                    if (dut.Selected)
                    {
                        return true;
                    }
                }
                return false;
            }
            set
            {
                foreach (DUT dut in DUTs)
                {
                    foreach (Subunit subunit in dut.Subunits)
                    {
                        subunit.Selected = value;
                    }
                }

            }
        }
        /// <summary>
        /// The allowed number of failures before Fail. It is 0 under StopOnFailure. Otherwise it is
        /// 0.3% of the effective total above 1000 movements and 0.5% at or below 1000.
        /// Convert.ToInt32 rounds to the nearest integer, so 2000 gives 6 and 800 gives 4.
        /// </summary>
        public int MaxFailureRecord
        {
            get
            {
                if (testParameters.StopOnFailure)
                {
                    return 0;
                }
                else
                {
                    if (EffectiveTotalMovements > 1000)
                    {
                        return Convert.ToInt32(EffectiveTotalMovements * 0.003);
                    }
                    else
                    {
                        return Convert.ToInt32(EffectiveTotalMovements * 0.005);
                    }

                }
            }
        }

        /// <summary>
        /// Adds up the failures of all subunits, selected or not. ClearAllRecord resets these
        /// counts through ResetFailures.
        /// </summary>
        public int FailureCount
        {
            get
            {
                int _failureCount = 0;

                foreach (DUT dut in DUTs)
                {
                    foreach (Subunit subunit in dut.Subunits)
                    {
                        _failureCount += subunit.FailureCount;
                    }
                }
                return _failureCount;
            }
        }
        #endregion
        #region Method for report

        /// <summary>
        /// Fills a fixed 15-column row. Column positions matter to whatever displays it: 0 group, 1
        /// RET model, 2 antenna model, 3-6 blank, 7 total, 8 tested, 9 selected, 10 method text, 11
        /// failures, 12 limit, 13 blank, 14 status.
        /// </summary>
        public string[] GetSysReportRowData()
        {
            string[] _rowData = new string[15];
            int col = 0;


            _rowData[col] = GroupName;
            col++;
            _rowData[col] = Ret_Model;
            col++;
            _rowData[col] = Ant_Model;
            col++;
            _rowData[col] = string.Empty;
            col++;
            _rowData[col] = string.Empty;
            col++;
            _rowData[col] = string.Empty;
            col++;
            _rowData[col] = string.Empty;
            col++;
            _rowData[col] = TotalMovements.ToString();
            col++;
            _rowData[col] = TestedMovements.ToString();
            col++;
            _rowData[col] = Selected.ToString();
            col++;
            // The method text says "untill fail or Max failure" when StopOnFailure is off and
            // "untill fail" when it is on, matching the two Fail conditions in TestingStatus.
            _rowData[col] = $"{testParameters.MethodName}, {(testParameters.StopOnFailure == false ? "untill fail or Max failure" : "untill fail")}";
            col++;
            _rowData[col] = FailureCount.ToString();
            col++;
            _rowData[col] = MaxFailureRecord.ToString();
            col++;
            _rowData[col] = "";
            col++;
            _rowData[col] = TestingStatus.ToString();
            return _rowData;

        }

        /// <summary>
        /// Same content as GetSysReportRowData in a 16-column layout. Blanks sit at 9 and 11, so
        /// selected moves to 10, method to 12, failures to 13 and limit to 14, and status ends at
        /// 15 with no blank before it.
        /// </summary>
        public string[] GetSysRowData()
        {
            string[] _rowData = new string[16];
            int col = 0;

            _rowData[col] = GroupName;
            col++;
            _rowData[col] = Ret_Model;
            col++;
            _rowData[col] = Ant_Model;
            col++;
            _rowData[col] = string.Empty;
            col++;
            _rowData[col] = string.Empty;
            col++;
            _rowData[col] = string.Empty;
            col++;
            _rowData[col] = string.Empty;
            col++;
            _rowData[col] = TotalMovements.ToString();
            col++;
            _rowData[col] = TestedMovements.ToString();
            col++;
            _rowData[col] = string.Empty;
            col++;
            _rowData[col] = Selected.ToString();
            col++;
            _rowData[col] = string.Empty;
            col++;
            _rowData[col] = $"{testParameters.MethodName}, {(testParameters.StopOnFailure==false? "untill fail or Max failure":"untill fail") }";
            col++;
            _rowData[col] = FailureCount.ToString();
            col++;
            _rowData[col] = MaxFailureRecord.ToString();
            col++;
            _rowData[col] = TestingStatus.ToString();

            return _rowData;
        }
        #endregion

        public bool OnMoving
        {
            get
            {
                foreach (DUT dut in DUTs)
                {
                    if (dut.OnMoving)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Returns the first DUT that is activated, selected and stopped, or null if none matches.
        /// </summary>
        public DUT GetMoveEndDUT
        {
            get
            {
                foreach (DUT dut in DUTs)
                {
                    if ((dut.Activated) && (dut.Selected) &&
                        dut.ProcessingStatus == enumProcessingStatus.Stop)
                    {
                        return dut;
                    }
                }
                return null;
            }
        }
        /// <summary>
        /// Returns the first DUT whose DeviceID equals the argument, so with duplicate IDs later
        /// DUTs can't be reached; it returns null when nothing matches.
        /// </summary>
        public DUT GetDUTbyDeviceID(string DeviceID)
        {
            foreach (DUT dut in DUTs)
            {
                if (dut.Information.DeviceID == DeviceID)
                {
                    return dut;
                }
            }
            return null;
        }
        /// <summary>
        /// This getter changes state: any activated DUT that is no longer selected is deactivated
        /// here, and only activated, selected DUTs are returned, in list order.
        /// </summary>
        public List<string> ActivatedDUTIDList
        {
            get
            {
                List<string> selectedDut = new List<string>();
                selectedDut.Clear();
                foreach (DUT _dut in DUTs)
                {
                    if (_dut.Activated)
                    {
                        if (_dut.Selected)
                            selectedDut.Add(_dut.Information.DeviceID);
                        else
                        {
                            _dut.Activated = false;
                        }
                    }
                }
                return selectedDut;
            }
        }

        /// <summary>
        /// Empties the temporary and final test and telemetry lists, and resets failure counts on
        /// every subunit, including unselected ones.
        /// </summary>
        public void ClearAllRecord()
        {
            TempTestRecords.Clear();

            TestRecords.Clear();
            TempTelemetryRecords.Clear();
            TelemetryRecords.Clear();

            foreach (DUT _dut in DUTs)
            {
                foreach (Subunit subunit in _dut.Subunits)
                {
                    subunit.ResetFailures();
                }
            }
        }

        /// <summary>
        /// Resets the whole system for a fresh run: records and failures are cleared, every DUT
        /// goes inactive and Stop, and every subunit's activation, MoveToMax flag and tested count
        /// are reset. MovedToEndPosition is not reset here.
        /// </summary>
        public void InitTestSequence()
        {
            ClearAllRecord();

            foreach (DUT dut in DUTs)
            {
                dut.Activated = false;
                dut.MoveEndTime = DateTime.Now;
                dut.ProcessingStatus = enumProcessingStatus.Stop;

                foreach (Subunit subunit in dut.Subunits)
                {
                    subunit.MoveToMax = false;
                    subunit.Activated = false;
                    subunit.TestedMovements = 0;

                }
            }
        }

        /// <summary>
        /// Advances scheduling by one step. With no active DUT it starts one DUT, or all DUTs that
        /// need work. Otherwise it moves each active DUT on according to its ProcessingStatus.
        /// </summary>
        public void SetupDUTsUnderTest()
        {
            // Under StopOnFailure any failure deselects all subunits. The ActivatedDUTIDList call
            // right after can then deactivate DUTs that are no longer selected.
            if ((testParameters.StopOnFailure) && (FailureCount > 0))
                Selected = false;

            List<string> PreActivatedDUTs = ActivatedDUTIDList;
            if (PreActivatedDUTs.Count == 0)
            {
                // Multi-single mode with more than one DUT: everything is reset, and only the
                // first DUT in list order that still needs testing is started in cool-down.
                if (testParameters.IsMultiSingle && DUTs.Count > 1)
                {
                    foreach (DUT dut in DUTs)
                    {
                        dut.Activated = false;
                        dut.ProcessingStatus = enumProcessingStatus.Stop;
                    }
                    foreach (DUT dut in DUTs)
                    {
                        if ((dut.HasSubunitNeedToBeTested))
                        {
                            dut.Activated = true;
                            dut.ProcessingStatus = enumProcessingStatus.ColdDown;
                            dut.MoveEndTime = DateTime.Now;
                            dut.SetupSubunitsUnderTest();
                            break;
                        }
                    }
                }
                else
                {
                    // Otherwise every DUT with remaining work starts cool-down at the same time,
                    // and the rest are stopped.
                    foreach (DUT dut in DUTs)
                    {
                        if (dut.HasSubunitNeedToBeTested)
                        {
                            dut.Activated = true;
                            dut.ProcessingStatus = enumProcessingStatus.ColdDown;
                            dut.SetupSubunitsUnderTest();
                        }
                        else
                        {
                            dut.Activated = false;
                            dut.ProcessingStatus = enumProcessingStatus.Stop;
                        }
                    }
                }
            }
            else
            {
                // The IDs come from DUTs in this list, so each lookup finds a DUT. A status other
                // than ColdDown or Stop is left unchanged here.
                foreach (string PreActivatedDeviceID in PreActivatedDUTs)
                {
                    DUT PreActivatedDUT = GetDUTbyDeviceID(PreActivatedDeviceID);
                    switch (PreActivatedDUT.ProcessingStatus)
                    {
                        case enumProcessingStatus.ColdDown:
                            // Leaves cool-down only once CoolDownCompleted is true, so repeated
                            // calls keep the DUT in ColdDown until then.
                            if (PreActivatedDUT.CoolDownCompleted)
                            {
                                PreActivatedDUT.ProcessingStatus = enumProcessingStatus.ReadyForTesting;
                            }
                            break;
                        case enumProcessingStatus.Stop:
                            {
                                // A stopped DUT that has not reached its end position is put back
                                // into cool-down and set up again, via the else branch below.
                                if (PreActivatedDUT.MovedToEndPosition)
                                {
                                    if (testParameters.IsMultiSingle && DUTs.Count > 1)
                                    {
                                        int nextDUT;
                                        // For models containing "A2B", in any letter case, the
                                        // first half of the effective movements follows the
                                        // alternating order and the rest pick DUTs at random.
                                        // Other models go through the list in order.
                                        if ((Ret_Model.ToUpper()).Contains("A2B"))
                                        {
                                            if (EffectiveTestedMovements < EffectiveTotalMovements / 2)
                                            {
                                                nextDUT = GetAlternatingDUTIndex(PreActivatedDUT);
                                            }
                                            else
                                            {
                                                nextDUT = GetRandomDUTIndex(PreActivatedDUT);
                                            }
                                        }
                                        else
                                        {
                                            nextDUT = GetNextDUTIndex(PreActivatedDUT);
                                        }
                                        // The previous DUT is deactivated before the next one is
                                        // started. The helpers fall back to the previous index
                                        // when no other DUT needs work, in which case the same DUT
                                        // is restarted below if it still has work.
                                        PreActivatedDUT.Activated = false;
                                        PreActivatedDUT.ProcessingStatus = enumProcessingStatus.Stop;

                                        if (nextDUT >= 0)
                                        {
                                            if (DUTs[nextDUT].HasSubunitNeedToBeTested)
                                            {
                                                DUTs[nextDUT].Activated = true;
                                                DUTs[nextDUT].ProcessingStatus = enumProcessingStatus.ColdDown;
                                                DUTs[nextDUT].MoveEndTime = DateTime.Now;
                                                DUTs[nextDUT].SetupSubunitsUnderTest();
                                            }
                                            else
                                            {
                                                DUTs[nextDUT].Activated = false;
                                                DUTs[nextDUT].ProcessingStatus = enumProcessingStatus.Stop;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Outside multi-single mode the same DUT keeps running
                                        // while it has work and stops once it has none.
                                        if (PreActivatedDUT.HasSubunitNeedToBeTested)
                                        {
                                            PreActivatedDUT.Activated = true;
                                            PreActivatedDUT.MoveEndTime = DateTime.Now;
                                            PreActivatedDUT.ProcessingStatus = enumProcessingStatus.ColdDown;
                                            PreActivatedDUT.SetupSubunitsUnderTest();
                                        }
                                        else
                                        {
                                            PreActivatedDUT.Activated = false;
                                            PreActivatedDUT.ProcessingStatus = enumProcessingStatus.Stop;
                                        }
                                    }
                                }
                                else
                                {
                                    PreActivatedDUT.Activated = true;
                                    PreActivatedDUT.ProcessingStatus = enumProcessingStatus.ColdDown;
                                    PreActivatedDUT.MoveEndTime = DateTime.Now;
                                    PreActivatedDUT.SetupSubunitsUnderTest();
                                }
                            }
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Finds the previous DUT by reference, or keeps index 0 if it is not found. It then scans
        /// forward for a DUT needing work and wraps to the start, stopping before the previous
        /// index. Example: with 4 DUTs, previous 2 and only DUT 0 needing work, index 3 fails, the
        /// wrap finds 0, and 0 is returned. If none is found, the previous index is returned.
        /// </summary>
        private int GetNextDUTIndex(DUT PreViousActivatedDUT)
        {
            int PreIndex = 0;
            int NextDUT = -1;
            for (int index = 0; index < DUTs.Count; index++)
            {
                if (DUTs[index] == PreViousActivatedDUT)
                {
                    PreIndex = index;
                    break;
                }
            }
            for (int index = PreIndex + 1; index < DUTs.Count; index++)
            {
                if (DUTs[index].HasSubunitNeedToBeTested)
                {
                    NextDUT = index;
                    break;
                }
            }
            if (NextDUT < 0)
            {
                for (int index = 0; index < PreIndex; index++)
                {
                    if (DUTs[index].HasSubunitNeedToBeTested)
                    {
                        NextDUT = index;
                        break;
                    }
                }
            }
            if (NextDUT < 0)
            {
                NextDUT = PreIndex;
            }
            return NextDUT;
        }
        /// <summary>
        /// Picks uniformly from the cached RandomSequence after removing the previous DUT's index.
        /// Falls back to the previous index only if the sequence is still empty.
        /// </summary>
        private int GetRandomDUTIndex(DUT PreViousActivatedDUT)
        {
            int PreIndex = 0;
            int NextDUT = -1;
            for (int index = 0; index < DUTs.Count; index++)
            {
                if (DUTs[index] == PreViousActivatedDUT)
                {
                    PreIndex = index;
                    break;
                }
            }

            // Each RandomSequence access refills the cache when it is empty. If this Remove
            // empties it, the Count check below rebuilds it from DUTs still short of their totals,
            // which can include the previous index again.
            RandomSequence.Remove(PreIndex);

            if (RandomSequence.Count > 0)
            {
                int highest = RandomSequence.Count - 1;
                // A new Random is created on each call. rand.Next(0, highest + 1) returns an index
                // from 0 to Count - 1.
                System.Random rand = new System.Random();
                int randomNum = rand.Next(0, highest + 1);

                NextDUT = RandomSequence[randomNum];
            }

            if (NextDUT < 0)
            {
                NextDUT = PreIndex;
            }
            return NextDUT;
        }
        /// <summary>
        /// Same search as GetNextDUTIndex, but walks positions in AlternatingSequence instead of
        /// list order. Example: with 5 DUTs the order is [0,3,1,4,2]; after DUT 3, at position 1,
        /// the DUTs checked are 1, 4, 2 and then 0.
        /// </summary>
        private int GetAlternatingDUTIndex(DUT PreViousActivatedDUT)
        {
            int PreIndex = 0;
            int NextDUT = -1;
            for (int index = 0; index < DUTs.Count; index++)
            {
                if (DUTs[index] == PreViousActivatedDUT)
                {
                    PreIndex = index;
                    break;
                }
            }
            int alternattingIndex = -1;
            // AlternatingSequence is rebuilt on every access in these loops. It always holds each
            // index 0..n-1 once, so the previous index is always found.
            for (int i = 0; i < AlternatingSequence.Count; i++)
            {
                if (AlternatingSequence[i] == PreIndex)
                {
                    alternattingIndex = i;
                    break;
                }
            }

            for (int i = alternattingIndex + 1; i < AlternatingSequence.Count; i++)
            {
                if (DUTs[AlternatingSequence[i]].HasSubunitNeedToBeTested)
                {
                    NextDUT = AlternatingSequence[i];
                    break;
                }
            }
            if (NextDUT < 0)
            {
                for (int i = 0; i < alternattingIndex; i++)
                {
                    if (DUTs[AlternatingSequence[i]].HasSubunitNeedToBeTested)
                    {
                        NextDUT = AlternatingSequence[i];
                        break;
                    }
                }
            }
            if (NextDUT < 0)
            {
                NextDUT = PreIndex;
            }
            return NextDUT;
        }

        /// <summary>
        /// Steps the DUT's active-subunit label round-robin. An empty label, or a DUT with one
        /// subunit, gets "Subunit 1". Otherwise the number after "subunit " is parsed
        /// case-insensitively and incremented, wrapping past Subunits.Count back to 1. Example:
        /// with 3 subunits, "Subunit 3" becomes "subunit 1".
        /// </summary>
        public void UpdateSubunitTestSequence(DUT dut)
        {
            if (dut.ActiveSubunitNr == string.Empty)
            {
                dut.ActiveSubunitNr = "Subunit 1";
            }
            else
            {
                if (dut.Subunits.Count == 1)
                {
                    dut.ActiveSubunitNr = "Subunit 1";
                }
                else
                {
                    // Lowercasing before removing "subunit " lets both the capitalised first label
                    // and the lowercase later ones parse. Any other text left over makes
                    // Convert.ToInt32 throw FormatException.
                    int Index = Convert.ToInt32(dut.ActiveSubunitNr.ToLower().Replace("subunit ", ""));
                    Index++;
                    if (Index > dut.Subunits.Count)
                    {
                        Index = 1;
                    }
                    dut.ActiveSubunitNr = "subunit " + Index.ToString();
                }
            }
        }

    }
}
