/*
 * Tracks one subunit's state through a test counted in movements: whether it is selected, how many
 * movements it has done, its failure record, flags and a target for its next move, the outgoing
 * message, and the test parameters it is judged against. Callers advance TestedMovements and
 * record failures as movements run. NeedToBeTested, MaxFailureRecord and TestingStatus are worked
 * out on each read from those counts and TestParam, and TestingStatus also reads Global.IsRunning.
 * ResetFailures and UpdateFailure keep FailureCount and the latest failure text in step.
 */
using System;
using Swap_Configuration.AISG;
using static Swap_Configuration.AISG.AISGComm;
using static Swap_Configuration.AISG.Fields;
using static Swap_Configuration.Global;


namespace Swap_Configuration
{
    [Serializable]
    public class Subunit
    {
        private SubunitInfo _Information = new SubunitInfo();
        private bool _Selected;
        private int _TestedMovements;

        private int _failureCount = 0;
        private string _latestFailInfo = string.Empty;
        private int _motorJamRetries = 0;

        private string _failedAISGTrace;

        private bool _movedToEndPosition;

        private string _temporaryMovementCounter;

        private bool _activated;

        private bool _moveToMax;

        

        private enumFieldNo _targetFieldNo;

        private aisg_msg_struct _msg_Out = new aisg_msg_struct();

        /// <summary>
        /// Created here so that NeedToBeTested, MaxFailureRecord and TestingStatus have a TestParam
        /// to read even when no caller assigns one.
        /// </summary>
        private Global.GlobalSettings.TestParameters _TestParam = new Global.GlobalSettings.TestParameters();

        public Swap_Configuration.SubunitInfo Information
        {
            get { return _Information; }
            set { _Information = value; }
        }


        public uint TargetPosition { get; set; }

        public bool Selected
        {
            get { return _Selected; }
            set { _Selected = value; }
        }

        public int TestedMovements
        {
            get { return _TestedMovements; }
            set { _TestedMovements = value; }
        }


        public void ResetFailures()
        {
            _failureCount = 0;
            _latestFailInfo = string.Empty;
        }

        /// <summary>
        /// Each call adds one failure and replaces the stored text, so only the most recent
        /// failure's text is kept.
        /// </summary>
        public void UpdateFailure(string failInfo)
        {
            _failureCount++;
            _latestFailInfo = failInfo;
        }

        public int FailureCount
        {
            get { return _failureCount; }
            set { _failureCount = value; }
        }

        public string LatestFailInfo
        {
            get
            {
                // Returns empty whenever FailureCount is 0. This holds even if text was stored
                // through the setter, or was left behind after FailureCount was set back to 0
                // directly.
                if(this.FailureCount==0)
                {
                    return string.Empty;
                }
                else
                {
                    return _latestFailInfo;
                }
            }
            set { _latestFailInfo = value; }
        }

        public int MotorJamRetries
        {
            get { return _motorJamRetries; }
            set { _motorJamRetries = value; }
        }

        public string FailedAISGTrace
        {
            get { return _failedAISGTrace; }
            set { _failedAISGTrace = value; }
        }

        public bool MovedToEndPosition
        {
            get { return _movedToEndPosition; }
            set { _movedToEndPosition = value; }
        }

        public string TemporaryMovementCouters
        {
            get { return _temporaryMovementCounter; }
            set { _temporaryMovementCounter = value; }
        }

        public bool NeedToBeTested
        {
            get
            {
                // True only for a selected subunit with fewer movements done than
                // TestParam.TotalMovements. With 100 in total, it stays true through 99 tested and
                // turns false at 100.
                if (this.Selected && this.TestedMovements < this.TestParam.TotalMovements)
                {
                    return true;
                }
                else return false;
            }
        }

        public string SelectStatus
        {
            get
            {
                // Selected subunits show "T"; all others show an empty string.
                if (this.Selected)
                {
                    return "T";
                }
                else
                {
                    return "";
                }
            }
        }

        public bool Activated
        {
            get { return _activated; }
            set { _activated = value; }
        }

        public bool MoveToMax
        {
            get { return _moveToMax; }
            set { _moveToMax = value; }
        }

        public int MaxFailureRecord //On Each Subunit
        {
            get
            {
                // A stop-on-failure test allows no recorded failures. Otherwise the allowance is
                // 0.3% of TotalMovements above 1000 and 0.5% at or below it. Convert.ToInt32
                // rounds halves to even, so 2000 gives 6, 1000 gives 5, and 500 gives 2.5, which
                // becomes 2.
                if(TestParam.StopOnFailure) return 0;
                else
                {
                    if (TestParam.TotalMovements > 1000)
                    {
                        return Convert.ToInt32(TestParam.TotalMovements * 0.003);
                    }
                    else
                    {
                        return Convert.ToInt32(TestParam.TotalMovements * 0.005);
                    }
                }
            }
        }

        public TestResult.enumTestStatus TestingStatus
        {
            get
            {
                // The checks run in order and the first match wins. A failure under StopOnFailure
                // outranks everything, then an unselected subunit is Skip, then reaching
                // TotalMovements is Complete. Past those, a selected subunit with movements left
                // is Testing while Global.IsRunning; otherwise it is Not_Test if none were tested
                // yet and Stop if some were.
                if (TestParam.StopOnFailure && FailureCount > 0) return TestResult.enumTestStatus.Fail;
                else if (!Selected) return TestResult.enumTestStatus.Skip;
                else if (!(TestedMovements < TestParam.TotalMovements)) { return TestResult.enumTestStatus.Complete; }
                else if (TestedMovements == 0 && Selected)
                {
                    if (Global.IsRunning)
                    {
                        return TestResult.enumTestStatus.Testing;
                    }
                    else
                    {
                        return TestResult.enumTestStatus.Not_Test;
                    }
                }
                else if (Selected && TestedMovements < TestParam.TotalMovements && Global.IsRunning)
                {
                    return TestResult.enumTestStatus.Testing;
                }
                else
                {
                    return TestResult.enumTestStatus.Stop;
                }

            }
        }

        public enumFieldNo TargetFieldNo
        {
            get { return _targetFieldNo; }
            set { _targetFieldNo = value; }
        }

        public aisg_msg_struct Msg_Out
        {
            get { return _msg_Out; }
            set { _msg_Out = value; }
        }


        public Global.GlobalSettings.TestParameters TestParam
        {
            get { return _TestParam; }
            set { _TestParam = value; }
        }

    }
}
