/*
 * Builds a tilt test plan from the antenna devices found by an AISG bus scan, then drives their
 * tilt-movement tests. createNewTestPlan stops the shared poller and runs a scan script on the
 * shared AISG thread pool. It then turns each non-TMA device into a DUT with sub-units, groups the
 * DUTs into RETSystem objects by product model and device kind, reads device information, and
 * restarts the poller. RunTest, RunTestOneByOne and CompleteMoving enqueue one movement script per
 * eligible sub-unit and block until that DUT's own completion flag is set. One-by-one mode keeps
 * its state in AllSubunitIDList, a queue whose head is the sub-unit under test, and in
 * ActivatedSubunitID, which SetOneSubunitUnderTest, ActiveOneSubunit and ActivatedDUT all share.
 * Every wait pumps Application.DoEvents on the calling thread, so the window keeps processing
 * messages while a call is blocked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Swap_Configuration
{
    [Serializable]
    public class TiltTestPlanDocument : GenericTestPlanDocument
    {
        /// <summary>
        /// Set from AssemblyInfo.Version in the constructor; the other descriptive strings start
        /// empty, except the test computer, which is the machine name.
        /// </summary>
        private String _TSWVer;
        private String _location;
        private String _test_Phase;
        private String _test_Item;
        private String _test_Group;
        private String _test_Level;
        private String _test_Type;
        private String _test_Computer;
        /// <summary>
        /// Both times are set to the construction time in the constructor and are not changed
        /// elsewhere in this class.
        /// </summary>
        private DateTime _testStartTime;
        private DateTime _testEndTime;

        public String StartSubunitID;
        /// <summary>
        /// Stays null until the RETSystemList getter or createNewTestPlan creates it.
        /// CreateRETSystemList uses the field directly, so that list must already exist when it
        /// runs.
        /// </summary>
        private IList<RETSystem> _retSystemList;
        /// <summary>
        /// Flat list of the DUTs from the latest scan. CreateRETSystemList removes every DUT whose
        /// model it processes, so the table is empty once the systems are built. DUTs whose Type is
        /// neither SRET nor MRET are removed but placed in no system.
        /// </summary>
        private IList<DUT> _dutTable;

        /// <summary>
        /// One completion flag shared by every document-level script task. Each wait loop resets it
        /// before enqueueing, and ScriptTask_Completed sets it. With a single flag, only one of
        /// these tasks can be awaited at a time.
        /// </summary>
        public Boolean taskCompleted;
        /// <summary>
        /// ID of the sub-unit at the head of the one-by-one queue, or empty once the queue has run
        /// dry.
        /// </summary>
        public String ActivatedSubunitID;
        /// <summary>
        /// Queue of sub-unit IDs for one-by-one mode, filled by GetAllSubunitIDList. It can hold
        /// the same ID more than once, because all sub-units of an SRET DUT share their DeviceID as
        /// SubunitID.
        /// </summary>
        public List<String> AllSubunitIDList;
        #region Public methods
        public String TSWVer
        {
            set { _TSWVer = value; }
            get { return _TSWVer; }
        }

        public String Location
        {
            set { _location = value; }
            get { return _location; }
        }

        public String Test_Phase
        {
            set { _test_Phase = value; }
            get { return _test_Phase; }
        }

        public String Test_Item
        {
            set { _test_Item = value; }
            get { return _test_Item; }
        }

        public String Test_Group
        {
            set { _test_Group = value; }
            get { return _test_Group; }
        }

        public String Test_Level
        {
            set { _test_Level = value; }
            get { return _test_Level; }
        }

        public String Test_Type
        {
            set { _test_Type = value; }
            get { return _test_Type; }
        }

        public String Test_Computer
        {
            set { _test_Computer = value; }
            get { return _test_Computer; }
        }

        public DateTime TestStartTime
        {
            set { _testStartTime = value; }
            get { return _testStartTime; }
        }

        public DateTime TestEndTime
        {
            set { _testEndTime = value; }
            get { return _testEndTime; }
        }

        /// <summary>
        /// Creates an empty list on first access, so callers can iterate and count before any plan
        /// has been built.
        /// </summary>
        public IList<RETSystem> RETSystemList
        {
            get
            {
                if (_retSystemList == null)
                    _retSystemList = new List<RETSystem>();
                return _retSystemList;
            }
        }

        /// <summary>
        /// Handler attached to OnTaskComplete of document-level tasks. It ignores sender and args
        /// and only sets the flag that the DoEvents wait loops poll.
        /// </summary>
        public void ScriptTask_Completed(Swap_Configuration.AISG.AISGTask sender, Swap_Configuration.AISG.AISGTask.ScriptTaskEventArgs e)
        {
            taskCompleted = true;
        }

        /// <summary>
        /// True as soon as any system reports OnMoving; false when there are no systems.
        /// </summary>
        public Boolean OnMoving
        {
            get
            {
                foreach (var item in RETSystemList)
                {
                    if (item.OnMoving)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Reads true if any system reports Selected, as RETSystem computes it.
        /// </summary>
        public Boolean Selected
        {
            get
            {
                foreach (var item in RETSystemList)
                {
                    if (item.Selected)
                    {
                        return true;
                    }
                }
                return false;
            }
            // Does not set the systems directly. It writes the value to every sub-unit of every
            // DUT in every system, and the getter then sees whatever RETSystem derives from them.
            set
            {
                foreach (var system in RETSystemList)
                {
                    foreach (var item in system.DUTs)
                    {
                        foreach (var subunit in item.Subunits)
                        {
                            subunit.Selected = value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies the identity fields of a scanned device into a new, activated DUT with an empty
        /// COM port. The Type string set here decides the grouping in CreateRETSystemList and the
        /// script choices in the read and test methods.
        /// </summary>
        private DUT InitDUT(Swap_Configuration.AISG.Device dev)
        {
            DUT dut = new DUT();
            dut.Information.DeviceID = dev.UniqueID;
            dut.Information.Address = dev.Address;
            dut.Information.COMPort = "";
            // Vendor is the first two characters of UniqueID; Substring throws if UniqueID is
            // shorter than two characters.
            dut.Information.Vendor = dev.UniqueID.Substring(0,2);
            dut.Information.SerialNumber = dev.SerialNr;
            // The plan compares Type with "SRET" and "MRET".
            dut.Information.Type = dev.ConvertDeviceTypeToString().Replace("This is a ", "");
            dut.Information.ProductType = dev.ProdNr;
            dut.Information.HW = dev.HwVer;
            dut.Information.SW = dev.SwVer;
            dut.Information.ThreeGPPRelease = dev.ThreeGPPRelease;
            dut.Information.AISGMode = dev.ConvertAISG_VersionToString();
            // Every DUT starts activated; in one-by-one mode DeactiveAllSubunits and
            // ActiveOneSubunit later turn this on and off.
            dut.Activated = true;
            return dut;
        }

        /// <summary>
        /// Rebuilds the sub-unit list of an SRET DUT from the device's sub-units. How TiltID and
        /// MotoNum are found depends on the model's IsMultiSingle flag and on whether the product
        /// type contains PXX or DBXXX. The result is always 0 and the caller ignores it; exceptions
        /// go up to the caller.
        /// </summary>
        private int AddSubunits(ref DUT dut, Swap_Configuration.AISG.SRETDevice dev)
        {
            dut.Subunits.Clear();
            // Looked up with ProductType as the device reported it, while CreateRETSystemList
            // looks up the upper-cased form of the same value.
            Global.GlobalSettings.TestParameters parameter = Global.GetTestParameter(dut.Information.ProductType);
            for (int i = 0; i < dev.Subunits.Count; i++)
            {
                Subunit subunit = new Subunit();
                // Every SRET sub-unit takes the DUT's DeviceID as its SubunitID, so sub-units of
                // one SRET are not told apart by ID.
                subunit.Information.SubunitID = dut.Information.DeviceID;
                subunit.Information.SubunitNr = dev.Subunits[i].SubunitNr;
                subunit.Information.Calibrated = false;
                subunit.Activated = true;
                subunit.Selected = true;
                // Multi-single models take the tilt identity from the tail of the device ID, and
                // how MotoNum is found depends on the product type.
                if (parameter.IsMultiSingle)
                {
                    if (dut.Information.ProductType.ToUpper().Contains("PXX"))
                    {
                        // TiltID is the last SuffixDigits characters of the ID, upper-cased. For
                        // example, with SuffixDigits 2 and an ID ending in "x1", TiltID is "X1";
                        // Substring throws if the ID is shorter than SuffixDigits.
                        subunit.Information.TiltID = subunit.Information.SubunitID.Substring(subunit.Information.SubunitID.Length - parameter.SuffixDigits, parameter.SuffixDigits).ToUpper();
                        // MotoNum comes from the first drive config whose upper-cased Array_ID
                        // equals TiltID. If none matches, MotoNum keeps the value the Subunit
                        // constructor gave it.
                        foreach (var item in dev.AntDriveConfigs)
                        {
                            if (subunit.Information.TiltID == item.Array_ID.ToUpper())
                            {
                                subunit.Information.MotoNum = item.Band_Num;
                                break;
                            }
                        }
                    }
                    else if (dut.Information.ProductType.ToUpper().Contains("DBXXX"))
                    {
                        // Unlike the PXX branch, this TiltID is taken from DeviceID and is not
                        // upper-cased.
                        subunit.Information.TiltID = dut.Information.DeviceID.Substring(dut.Information.DeviceID.Length - parameter.SuffixDigits, parameter.SuffixDigits);
                        // Synchronously reads the antenna model field from the device, with the
                        // device's standard timeout, so the next line can build the config file
                        // name from sub-unit 0. This runs once for each sub-unit of the loop.
                        dev.invokeProcedure(dev.InvokeGetDeviceData, Swap_Configuration.AISG.Device.TIMEOUT_MSEC, new List<object>() { new Swap_Configuration.AISG.SRETDevice.GetDeviceDataArgs(AISG.Fields.enumFieldNo.enumAntennaModel) });
                        // Config path is the executable's folder plus the antenna model text plus
                        // ".ini".
                        String dbxConfigPath = System.IO.Path.Combine(Global.ExecutablePath, dev.Subunits[0].getField(AISG.Fields.enumFieldNo.enumAntennaModel).ConvertRawValueTostring() + ".ini");
                        // Default MotoNum is the last character of DeviceID read as a number, so
                        // an ID ending in "3" gives 3. Convert.ToInt32 throws a FormatException if
                        // that character is not a digit.
                        subunit.Information.MotoNum = Convert.ToInt32(dut.Information.DeviceID.Substring(dut.Information.DeviceID.Length-1,1));
                        // When the model's .ini file exists, the default MotoNum can be replaced
                        // by the number of the matching TiltList section.
                        if (System.IO.File.Exists(dbxConfigPath))
                        {
                            String tilt_id = dut.Information.DeviceID.Substring(dut.Information.DeviceID.Length - parameter.SuffixDigits, parameter.SuffixDigits);
                            List<String> list = new List<String>();
                            list.Clear();
                            // Checks sections TiltList_1 to TiltList_6. If section 4 has Tilt_Id
                            // equal to the tail of the device ID, MotoNum becomes 4; with no match
                            // the last-digit default stays.
                            for (int i_tilt_id = 1; i_tilt_id < 7; i_tilt_id++)
                            {
                                String tmp = Global.ContentValue("TiltList_" + i_tilt_id.ToString(), "Tilt_Id", dbxConfigPath);
                                // An empty value means the section or key gave nothing and is
                                // skipped, not compared.
                                if (tmp != String.Empty)
                                {
                                    if (tilt_id == tmp)
                                    {
                                        subunit.Information.MotoNum = i_tilt_id;
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A missing file is only logged; the sub-unit keeps the last-digit
                            // MotoNum and is still added.
                            CSLog.Output.WriteLine("Cannot Found " + dbxConfigPath + " file.");
                        }
                    }
                    else
                    {
                        // Other multi-single models take TiltID the same way as PXX, but MotoNum
                        // comes from the sub-unit number.
                        subunit.Information.TiltID = subunit.Information.SubunitID.Substring(subunit.Information.SubunitID.Length - parameter.SuffixDigits, parameter.SuffixDigits).ToUpper();
                        // The motor number is the SubunitNr with "Sub" removed, so "Sub2" gives 2;
                        // any other non-numeric remainder throws a FormatException.
                        subunit.Information.MotoNum = Convert.ToInt32(dev.Subunits[i].SubunitNr.Replace("Sub", ""));
                    }
                }
                else
                {
                    // Non-multi-single SRETs use the SubunitNr itself, such as "Sub1", as their
                    // TiltID.
                    subunit.Information.TiltID = dev.Subunits[i].SubunitNr;
                    subunit.Information.MotoNum = Convert.ToInt32(dev.Subunits[i].SubunitNr.Replace("Sub", ""));
                }
                // Every sub-unit of an SRET gets the plain device address as SubAddress.
                subunit.Information.SubAddress = dut.Information.Address.ToString();
                dut.Subunits.Add(subunit);
            }
            return 0;
        }

        /// <summary>
        /// Rebuilds the sub-unit list of an MRET DUT; unlike SRETs, each sub-unit gets its own ID
        /// and sub-address. For example, DeviceID "D1", address 5 and SubunitNr "Sub2" give
        /// SubunitID "D1_Sub2", SubAddress "5_2" and MotoNum 2.
        /// </summary>
        private int AddSubunits(ref DUT dut, Swap_Configuration.AISG.MRETDevice dev)
        {
            dut.Subunits.Clear();
            for (int i = 0; i < dev.Subunits.Count; i++)
            {
                Subunit subunit = new Subunit();
                // The "_" plus SubunitNr suffix keeps MRET sub-unit IDs unique, so GetSubunit and
                // the one-by-one queue can tell them apart.
                subunit.Information.SubunitID = dut.Information.DeviceID + "_" + dev.Subunits[i].SubunitNr;
                subunit.Information.SubunitNr = dev.Subunits[i].SubunitNr;
                subunit.Information.TiltID = dev.Subunits[i].SubunitNr;
                subunit.Information.Calibrated = false;
                subunit.Activated = true;
                subunit.Selected = true;
                subunit.Information.SubAddress = dut.Information.Address.ToString() + "_" + dev.Subunits[i].SubunitNr.Replace("Sub", "");
                // A SubunitNr that is not "Sub" followed by digits makes Convert.ToInt32 throw,
                // which aborts the whole table build.
                subunit.Information.MotoNum = Convert.ToInt32(dev.Subunits[i].SubunitNr.Replace("Sub", ""));
                dut.Subunits.Add(subunit);
            }
            return 0;
        }

        
        /// <summary>
        /// Appends one DUT to _dutTable for each scanned device that is not a TMA; it does not
        /// clear the table first, which createNewTestPlan does. A device that is neither MRET nor
        /// SRET still gets a DUT, but AddSubunits is never called for it. The result is always 0.
        /// </summary>
        private int CreateDUTable()
        {
            foreach (var item in Swap_Configuration.AISG.DeviceTable.Devices)
            {
                // TMA devices get no DUT and are not tested.
                if (item.DeviceType == Swap_Configuration.AISG.enumDeviceType.enumTMADevice)
                {
                    /*
                     * nothing need to do..
                     * */
                }
                else
                {
                    DateTime dtStart = DateTime.Now;
                    // The device is cast by its DeviceType value below, so DeviceType must agree
                    // with the device's real class or the cast throws.
                    DUT dut = InitDUT(item);
                    if (item.DeviceType == Swap_Configuration.AISG.enumDeviceType.enumMRETDevice)
                    {
                        AddSubunits(ref dut, (Swap_Configuration.AISG.MRETDevice)item);
                    }
                    else if (item.DeviceType == Swap_Configuration.AISG.enumDeviceType.enumSRETDevice)
                    {
                        AddSubunits(ref dut, (Swap_Configuration.AISG.SRETDevice)item);
                    }
                    // There is no try block here, so an exception from InitDUT or AddSubunits
                    // leaves the table partly built and propagates out of createNewTestPlan.
                    _dutTable.Add(dut);
                }
            }
            return 0;
        }

        /// <summary>
        /// Removes the given DUTs from _dutTable by reference. The list must not be null; the count
        /// check only skips the loop for an empty list.
        /// </summary>
        private int RemoveDUTsFormDUTTable(IList<DUT> duts)
        {
            if (duts.Count > 0)
            {
                foreach (var item in duts)
                {
                    _dutTable.Remove(item);
                }
            }
            return 0;
        }

        /// <summary>
        /// Case-sensitive membership test on a list of IDs; an empty list gives false.
        /// </summary>
        private Boolean HasExsited(String id, List<String> IDList)
        {
            foreach (var item in IDList)
            {
                if (item == id)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Lists the distinct upper-cased product types in _dutTable, so "abc" and "ABC" give one
        /// entry "ABC". An empty table gives an empty list.
        /// </summary>
        private List<String> GetRetModelList()
        {
            List<String> retIDs = new List<string>();
            retIDs.Clear();
            foreach (var item in _dutTable)
            {
                retIDs.Add(item.Information.ProductType.ToUpper());
            }
            // Distinct removes repeats, so each model is processed once in CreateRETSystemList.
            return retIDs.Distinct().ToList<String>();

        }



        /// <summary>
        /// Rebuilds _retSystemList by model. For each model it moves the matching DUTs out of
        /// _dutTable, then sorts them into plain SRETs, multi-single SRETs and MRETs, and builds
        /// systems for each group. A failure while building one system is logged and only that
        /// system is left out.
        /// </summary>
        private int CreateRETSystemList()
        {
            _retSystemList.Clear();
            List<String> retModelList = GetRetModelList();
            // Returns 1 when no DUTs were made, leaving the system list empty; createNewTestPlan
            // ignores this result.
            if (retModelList.Count == 0)
                return 1;
            foreach (var ID in retModelList)
            {
                // One parameter set per model is shared by every system built in this pass of the
                // loop.
                Global.GlobalSettings.TestParameters parameter = Global.GetTestParameter(ID);
                IList<DUT> duts = new List<DUT>();
                duts.Clear();
                foreach (var dut in _dutTable)
                {
                    // Equality, so a model whose name is a substring of another does not take
                    // that model's DUTs. The removal below stops any DUT landing in two systems.
                    if (dut.Information.ProductType.ToUpper() == ID)
                    {
                        duts.Add(dut);
                    }
                }
                // The DUTs are taken out of the table before grouping, so they are removed even if
                // grouping or system setup then fails.
                RemoveDUTsFormDUTTable(duts);
                // This check is normally true, since each model in the list came from a DUT in the
                // table.
                if (duts.Count > 0)
                {
                    IList<DUT> singleSRETs = new List<DUT>();
                    IList<DUT> multiSingleSRETs = new List<DUT>();
                    IList<DUT> multiMulti_other = new List<DUT>();
                    foreach (var dut in duts)
                    {
                        // Multi-single SRETs go to the grouped branch, and the other SRETs each
                        // become their own system.
                        if (dut.Information.Type == "SRET")
                        {
                            if (parameter.IsMultiSingle)
                            {
                                multiSingleSRETs.Add(dut);
                            }
                            else
                            {
                                singleSRETs.Add(dut);
                            }
                        }
                        else if (dut.Information.Type == "MRET")
                        {
                            multiMulti_other.Add(dut);
                        }
                    }
                    // Each plain SRET becomes its own system, named after its DeviceID.
                    if (singleSRETs.Count > 0)
                    {
                        foreach (var item in singleSRETs)
                        {
                            try
                            {
                                RETSystem sys = new RETSystem();
                                sys.GroupName = item.Information.DeviceID;
                                sys.DUTs.Add(item);
                                sys.SetupParameter(parameter);
                                sys.InitTestSequence();                                
                                _retSystemList.Add(sys);
                            }
                            catch (Exception ex)
                            {
                                CSLog.Output.WriteLine(ex.Message);
                            }

                        }
                    }
                    // Multi-single SRETs are grouped by their DeviceID without the last
                    // SuffixDigits characters. For example, with SuffixDigits 2, IDs "ANT01A1",
                    // "ANT01A2" and "ANT02A1" give keys "ANT01" and "ANT02", so two systems with
                    // two DUTs and one DUT.
                    if (multiSingleSRETs.Count > 0)
                    {
                        List<String> tempSystemIDs = new List<string>();
                        tempSystemIDs.Clear();
                        foreach (var item in multiSingleSRETs)
                        {
                            // This Substring is outside any try block: a DeviceID shorter than
                            // SuffixDigits throws out of CreateRETSystemList.
                            String tmpID = item.Information.DeviceID.Substring(0, item.Information.DeviceID.Length - parameter.SuffixDigits);
                            if (!HasExsited(tmpID, tempSystemIDs))
                            {
                                tempSystemIDs.Add(tmpID);
                            }
                        }
                        // One system is built for each distinct key, in the order the keys were
                        // first seen.
                        foreach (var tempID in tempSystemIDs)
                        {
                            try
                            {
                                RETSystem sys = new RETSystem();
                                sys.GroupName = tempID;
                                foreach (var item in multiSingleSRETs)
                                {
                                    // Membership tests whether the key occurs anywhere in
                                    // DeviceID; a DUT's own key is its prefix, so it always
                                    // matches.
                                    if (item.Information.DeviceID.Contains(tempID))
                                    {
                                        sys.DUTs.Add(item);
                                    }
                                }
                                // SetupParameter comes after all DUTs are added and before
                                // InitTestSequence, the same order used in the other two branches.
                                sys.SetupParameter(parameter);
                                sys.InitTestSequence();
                                _retSystemList.Add(sys);
                            }
                            catch (Exception ex)
                            {
                                CSLog.Output.WriteLine(ex.Message);
                            }
                        }
                    }
                    // Each MRET becomes its own system, named after its DeviceID.
                    if (multiMulti_other.Count > 0)
                    {
                        foreach (var item in multiMulti_other)
                        {
                            try
                            {
                                RETSystem sys = new RETSystem();
                                sys.GroupName = item.Information.DeviceID;
                                sys.DUTs.Add(item);
                                sys.SetupParameter(parameter);
                                sys.InitTestSequence();
                                _retSystemList.Add(sys);
                            }
                            catch (Exception ex)
                            {
                                CSLog.Output.WriteLine(ex.Message);
                            }

                        }
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Builds a new plan from a fresh bus scan. It returns the test log's error count when no
        /// device is found, otherwise 0. On the no-device path the poller is not restarted and the
        /// test log is not closed with Done.
        /// </summary>
        public override int createNewTestPlan()
        {
            CSLog.Output.LogTest.Init();
            CSLog.Output.LogTest.Info("ScanDutsStart");
            // The poller stays stopped through the scan, the table build and all information
            // reads, and is restarted only at the end of the success path.
            Swap_Configuration.AISG.AISGPoller.getSharedInstance().stop();
            if (_retSystemList == null)
                _retSystemList = new List<RETSystem>();
            _retSystemList.Clear();
            if (_dutTable == null)
                _dutTable = new List<DUT>();
            _dutTable.Clear();
            // The one-by-one queue holds sub-units of the old plan.
            AllSubunitIDList.Clear();
            // The scan runs as a ShareScript method on the shared thread pool with no arguments.
            Swap_Configuration.AISG.AISGTask scanDuts = new Swap_Configuration.AISG.AISGTask();
            scanDuts.ClassName = typeof(Swap_Configuration.ScriptLibrary.ShareScript);
            scanDuts.MethodName = "ScanDUTs";
            scanDuts.Args = null;
            taskCompleted = false;
            scanDuts.OnTaskComplete += ScriptTask_Completed;
            Swap_Configuration.AISG.AISGThreadPool.getSharedAISGThreadPool().EnqueueTask(scanDuts);
            // Pumps window messages until ScriptTask_Completed sets the flag. There is no timeout:
            // if the task never completes, this call never returns.
            while (!taskCompleted)
            {
                System.Windows.Forms.Application.DoEvents();
            }
            String message = null;
            // The device table is checked only after the scan task has completed.
            if (Swap_Configuration.AISG.DeviceTable.Devices.Count == 0)
            {
                message = "NoDirected";
                System.Windows.Forms.MessageBox.Show(message);
                CSLog.Output.LogTest.Error(message);
                // The method returns here with the poller still stopped.
                return CSLog.Output.LogTest.GetErrorCount();
            }
            // Order matters: DUTs must exist before they can be grouped, and ReadAllInformation
            // iterates the systems that CreateRETSystemList builds.
            CreateDUTable();
            CreateRETSystemList();
            CSLog.Output.LogTest.Info("ReadingInfo");
            // Failures inside the reads are logged there and do not change this method's result.
            ReadAllInformation();
            CSLog.Output.LogTest.Info("FinishReading");
            CSLog.Output.LogTest.Done();
            // Restarts the poller that was stopped at the start of the build.
            Swap_Configuration.AISG.AISGPoller.getSharedInstance().run();

            return 0;
        }

        public int UpdateTestPlan()
        {
            return 0;
        }

        /// <summary>
        /// Searches all systems, DUTs and sub-units for the first exact, case-sensitive ID match
        /// and returns null if there is none. For an SRET DUT every sub-unit carries the DeviceID,
        /// so its first sub-unit is returned.
        /// </summary>
        public Subunit GetSubunit(String SubunitID)
        {
            if (RETSystemList.Count > 0)
            {
                foreach (var sys in RETSystemList)
                {
                    foreach (var dut in sys.DUTs)
                    {
                        foreach (var subunit in dut.Subunits)
                        {
                            if (subunit.Information.SubunitID == SubunitID)
                            {
                                return subunit;
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first system whose GroupName equals the given name exactly, or null.
        /// </summary>
        public RETSystem GetSystem(String SystemGroupName)
        {
            if (RETSystemList.Count > 0)
            {
                foreach (var item in RETSystemList)
                {
                    if (item.GroupName == SystemGroupName)
                    {
                        return item;
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// Returns the first DUT in system order whose DeviceID matches exactly, or null.
        /// </summary>
        public DUT GetDUT(String DeviceID)
        {
            if (RETSystemList.Count > 0)
            {
                foreach (var sys in RETSystemList)
                {
                    foreach (var dut in sys.DUTs)
                    {
                        if (dut.Information.DeviceID == DeviceID)
                        {
                            return dut;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Runs the UnlockFactoryMode script for one device through RunTask, passing a fresh Pass
        /// result inside the ShareScriptArgs.
        /// </summary>
        private void UnlockFactoryMode(RETSystem sys, String deviceID)
        {
            Global.TestResult testResult = new Global.TestResult(Global.TestResult.enumTestStatus.Pass);
            Swap_Configuration.AISG.AISGTask unlockFactoryMode = new Swap_Configuration.AISG.AISGTask();
            unlockFactoryMode.ClassName = typeof(Swap_Configuration.ScriptLibrary.ShareScript);
            unlockFactoryMode.MethodName = "UnlockFactoryMode";
            unlockFactoryMode.Args = new List<object>();
            // The empty string is the sub-unit argument of ShareScriptArgs, which this device-wide
            // step does not need.
            unlockFactoryMode.Args.Add(new Swap_Configuration.TestTilt.SharedScript.ShareScriptArgs(sys, deviceID, "", testResult));
            unlockFactoryMode.OnTaskComplete += ScriptTask_Completed;
            RunTask(unlockFactoryMode);
        }

        /// <summary>
        /// Runs a task and blocks until the shared flag is set, then checks the Result in its first
        /// argument. A status other than Pass, a wrong argument type or any other exception is only
        /// logged, so callers get no failure signal. The test log is opened before the task and
        /// closed in finally.
        /// </summary>
        private void RunTask(Swap_Configuration.AISG.AISGTask task)
        {
            try
            {
                Global.TestResult testResult = new Global.TestResult(Global.TestResult.enumTestStatus.Pass);
                CSLog.Output.LogTest.Init();
                taskCompleted = false;
                // The caller must have subscribed ScriptTask_Completed to the task beforehand,
                // otherwise the wait below never ends.
                Swap_Configuration.AISG.AISGThreadPool.getSharedAISGThreadPool().EnqueueTask(task);
                while (!taskCompleted)
                {
                    System.Windows.Forms.Application.DoEvents();
                }
                // Args[0] must be a ShareScriptArgs; any other type throws an
                // InvalidCastException, which the catch below logs.
                Swap_Configuration.TestTilt.SharedScript.ShareScriptArgs taskArg = (Swap_Configuration.TestTilt.SharedScript.ShareScriptArgs)task.Args[0];
                // The status comes from the TestResult object passed in ShareScriptArgs, not from
                // the task.
                if (taskArg.Result.status != Global.TestResult.enumTestStatus.Pass)
                {
                    throw new Exception("task run fail");
                }
            }
            catch (Exception ex)
            {
                CSLog.Output.WriteLine(ex.Message);
            }
            finally
            {
                CSLog.Output.LogTest.Done();
            }
        }

        /// <summary>
        /// Reads device data for every DUT in every system. PXX products are first unlocked, read
        /// and locked again. Then each sub-unit gets one target-field read, followed by three reads
        /// for the antenna model and the minimum and maximum supported tilt. One try block covers
        /// all of it, so the first exception stops every remaining read and is logged once.
        /// </summary>
        private void ReadAllInformation()
        {
            try
            {


                // Systems and their DUTs are handled strictly one after another, with one task in
                // flight at a time.
                foreach (var sys in RETSystemList)
                {
                    Global.TestResult testResult = new Global.TestResult(Global.TestResult.enumTestStatus.Pass);

                    foreach (var dut in sys.DUTs)
                    {
                        //step1.) Unlock Factory Mode for PXX
                        if (dut.Information.ProductType.ToUpper().Contains("PXX"))
                        {
                            // The unlock goes through RunTask, which logs a failed status; the
                            // read and lock steps below wait directly and do not check their
                            // results.
                            UnlockFactoryMode(sys, dut.Information.DeviceID);

                            //step2.) Get RET Informations.
                            testResult = new Global.TestResult(Global.TestResult.enumTestStatus.Pass);
                            Swap_Configuration.AISG.AISGTask readRetBasicInforamtion = new Swap_Configuration.AISG.AISGTask();
                            readRetBasicInforamtion.ClassName = typeof(Swap_Configuration.ScriptLibrary.ShareScript);
                            readRetBasicInforamtion.MethodName = "ReadRetBasicInformation";
                            readRetBasicInforamtion.Args = new List<object>();
                            readRetBasicInforamtion.Args.Add(new Swap_Configuration.TestTilt.SharedScript.ShareScriptArgs(sys, dut.Information.DeviceID, String.Empty, testResult));
                            taskCompleted = false;
                            readRetBasicInforamtion.OnTaskComplete += ScriptTask_Completed;
                            Swap_Configuration.AISG.AISGThreadPool.getSharedAISGThreadPool().EnqueueTask(readRetBasicInforamtion);
                            // Same wait pattern as RunTask, but without its status check or
                            // test-log calls.
                            while (!taskCompleted)
                            {
                                System.Windows.Forms.Application.DoEvents();
                            }
                            //step3.) Lock Factory Mode for PXX
                            testResult = new Global.TestResult(Global.TestResult.enumTestStatus.Pass);
                            Swap_Configuration.AISG.AISGTask lockFactoryMode = new Swap_Configuration.AISG.AISGTask();
                            lockFactoryMode.ClassName = typeof(Swap_Configuration.ScriptLibrary.ShareScript);
                            lockFactoryMode.MethodName = "LockFactoryMode";
                            lockFactoryMode.Args = new List<object>();
                            lockFactoryMode.Args.Add(new Swap_Configuration.TestTilt.SharedScript.ShareScriptArgs(sys, dut.Information.DeviceID, String.Empty, testResult));
                            taskCompleted = false;
                            lockFactoryMode.OnTaskComplete += ScriptTask_Completed;
                            Swap_Configuration.AISG.AISGThreadPool.getSharedAISGThreadPool().EnqueueTask(lockFactoryMode);
                            while (!taskCompleted)
                            {
                                System.Windows.Forms.Application.DoEvents();
                            }
                        }
                        // This pass reads with whatever TargetFieldNo each sub-unit already holds
                        // from earlier reads or construction.
                        foreach (var subunit in dut.Subunits)
                        {
                            testResult = new Global.TestResult(Global.TestResult.enumTestStatus.Pass);
                            Swap_Configuration.AISG.AISGTask task = new Swap_Configuration.AISG.AISGTask();
                            // Only Type "SRET" uses the SRET read script; every other type, MRET
                            // included, uses the MRET one.
                            if (dut.Information.Type == "SRET")
                            {
                                task.ClassName = typeof(Swap_Configuration.ScriptLibrary.ShareScript);
                                task.MethodName = "ReadRetTargetFieldData";
                            }
                            else
                            {
                                task.ClassName = typeof(Swap_Configuration.ScriptLibrary.ShareScript);
                                task.MethodName = "ReadMretTargetFieldData";
                            }
                            task.Args = new List<object>();
                            task.Args.Add(new Swap_Configuration.TestTilt.SharedScript.ShareScriptArgs(sys, dut.Information.DeviceID, subunit.Information.SubunitNr, testResult));
                            taskCompleted = false;
                            task.OnTaskComplete += ScriptTask_Completed;
                            Swap_Configuration.AISG.AISGThreadPool.getSharedAISGThreadPool().EnqueueTask(task);
                            while (!taskCompleted)
                            {
                                System.Windows.Forms.Application.DoEvents();
                            }
                        }
                        // The second pass sets a specific field on each sub-unit and reads it.
                        foreach (var subunit in dut.Subunits)
                        {
                            testResult = new Global.TestResult(Global.TestResult.enumTestStatus.Pass);
                            // Three separate tasks per sub-unit, so a DUT with 4 sub-units gets 4
                            // reads in the first pass and 12 here.
                            AISG.Fields.enumFieldNo[] eF = new AISG.Fields.enumFieldNo[] { AISG.Fields.enumFieldNo.enumAntennaModel, AISG.Fields.enumFieldNo.enumMinSupportedTilt, AISG.Fields.enumFieldNo.enumMaxSupportedTilt };
                            foreach (var item in eF)
                            {
                                testResult = new Global.TestResult(Global.TestResult.enumTestStatus.Pass);
                                // The arguments are the same for all three reads; only
                                // subunit.TargetFieldNo changes, and it is set before each
                                // enqueue.
                                subunit.TargetFieldNo = item;
                                Swap_Configuration.AISG.AISGTask readFieldTask = new Swap_Configuration.AISG.AISGTask();
                                if (dut.Information.Type == "SRET")
                                {
                                    readFieldTask.ClassName = typeof(Swap_Configuration.ScriptLibrary.ShareScript);
                                    readFieldTask.MethodName = "ReadRetTargetFieldData";
                                }
                                else
                                {
                                    readFieldTask.ClassName = typeof(Swap_Configuration.ScriptLibrary.ShareScript);
                                    readFieldTask.MethodName = "ReadMretTargetFieldData";
                                }
                                readFieldTask.Args = new List<object>();
                                readFieldTask.Args.Add(new Swap_Configuration.TestTilt.SharedScript.ShareScriptArgs(sys, dut.Information.DeviceID, subunit.Information.SubunitNr, testResult));
                                taskCompleted = false;
                                readFieldTask.OnTaskComplete += ScriptTask_Completed;
                                Swap_Configuration.AISG.AISGThreadPool.getSharedAISGThreadPool().EnqueueTask(readFieldTask);
                                while (!taskCompleted)
                                {
                                    System.Windows.Forms.Application.DoEvents();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // One catch covers every system, so later DUTs are not read after a failure.
                CSLog.Output.WriteLine(ex.Message);
            }

        }

        /// <summary>
        /// Runs one movement step for each activated sub-unit whose DUT is ready or moving, waiting
        /// for each in turn. A sub-unit with an unknown MethodName is skipped.
        /// </summary>
        public void RunTest()
        {
            foreach (var sys in RETSystemList)
            {
                // Called for each system before its DUTs are checked, and may change the DUT
                // statuses and sub-unit flags tested below.
                sys.SetupDUTsUnderTest();
                foreach (var dut in sys.DUTs)
                {
                    foreach (var subunit in dut.Subunits)
                    {
                        // Requires an activated sub-unit, a DUT that is ReadyForTesting or Moving,
                        // and a non-empty MethodName; other sub-units get only a DoEvents call.
                        if ((subunit.Activated) && ((dut.ProcessingStatus == enumProcessingStatus.ReadyForTesting) || (dut.ProcessingStatus == enumProcessingStatus.Moving)) && (subunit.TestParam.MethodName != String.Empty))
                        {
                            Global.TestResult testResult = new Global.TestResult(Global.TestResult.enumTestStatus.Pass);
                            dut.MoveTiltTask = new Swap_Configuration.AISG.AISGTask();
                            // Matching ignores case. WAIVE and TILTTEST pass the configured name
                            // through unchanged. MULTIMULTITILTTEST chooses the multi or single
                            // loop script by the DUT's Type, and MULTISINGLETILTTEST always uses
                            // the single one; for example "MultiMultiTiltTest" on an SRET runs
                            // "SingleMultiTiltLoopTest".
                            switch (subunit.TestParam.MethodName.ToUpper())
                            {
                                case "WAIVE": dut.MoveTiltTask.ClassName = typeof(Swap_Configuration.ScriptLibrary.ShareScript);
                                    dut.MoveTiltTask.MethodName = subunit.TestParam.MethodName;
                                    dut.MoveTiltTask.Args = new List<object>();
                                    dut.MoveTiltTask.Args.Add(new Swap_Configuration.TestTilt.SharedScript.ShareScriptArgs(sys, dut.Information.DeviceID, subunit.Information.SubunitNr, testResult));
                                    break;
                                case "TILTTEST": dut.MoveTiltTask.ClassName = typeof(Swap_Configuration.ScriptLibrary.ShareScript);
                                    dut.MoveTiltTask.MethodName = subunit.TestParam.MethodName;
                                    dut.MoveTiltTask.Args = new List<object>();
                                    dut.MoveTiltTask.Args.Add(new Swap_Configuration.TestTilt.SharedScript.ShareScriptArgs(sys, dut.Information.DeviceID, subunit.Information.SubunitNr, testResult));
                                    break;
                                // Only a DUT whose Type is exactly "MRET" gets the multi loop
                                // script here.
                                case "MULTIMULTITILTTEST":
                                    if (dut.Information.Type == "MRET")
                                    {
                                        dut.MoveTiltTask.ClassName = typeof(Swap_Configuration.ScriptLibrary.ShareScript);
                                        dut.MoveTiltTask.MethodName = "MultiMultiTiltLoopTest";
                                        dut.MoveTiltTask.Args = new List<object>();
                                        dut.MoveTiltTask.Args.Add(new Swap_Configuration.TestTilt.SharedScript.ShareScriptArgs(sys, dut.Information.DeviceID, subunit.Information.SubunitNr, testResult));
                                    }
                                    else
                                    {
                                        dut.MoveTiltTask.ClassName = typeof(Swap_Configuration.ScriptLibrary.ShareScript);
                                        dut.MoveTiltTask.MethodName = "SingleMultiTiltLoopTest";
                                        dut.MoveTiltTask.Args = new List<object>();
                                        dut.MoveTiltTask.Args.Add(new Swap_Configuration.TestTilt.SharedScript.ShareScriptArgs(sys, dut.Information.DeviceID, subunit.Information.SubunitNr, testResult));
                                    }
                                    break;
                                // MULTISINGLETILTTEST uses the same script for SRETs and MRETs.
                                case "MULTISINGLETILTTEST":
                                    dut.MoveTiltTask.ClassName = typeof(Swap_Configuration.ScriptLibrary.ShareScript);
                                    dut.MoveTiltTask.MethodName = "SingleMultiTiltLoopTest";
                                    dut.MoveTiltTask.Args = new List<object>();
                                    dut.MoveTiltTask.Args.Add(new Swap_Configuration.TestTilt.SharedScript.ShareScriptArgs(sys, dut.Information.DeviceID, subunit.Information.SubunitNr, testResult));
                                    break;
                                default:
                                    // Method not Assigned; the other sub-units go on.
                                    continue;
                            }
                            // Movement tasks use the DUT's own flag and handler, not the
                            // document's, so they do not touch the document-level taskCompleted.
                            dut.taskCompleted = false;
                            dut.MoveTiltTask.OnTaskComplete += dut.ScriptTask_Completed;
                            Swap_Configuration.AISG.AISGThreadPool.getSharedAISGThreadPool().EnqueueTask(dut.MoveTiltTask);
                            // Blocks until this DUT's task completes; sub-units are moved one
                            // after another, never in parallel.
                            while (!dut.taskCompleted)
                            {
                                System.Windows.Forms.Application.DoEvents();
                            }
                        }
                        System.Windows.Forms.Application.DoEvents();
                    }
                }
            }

        }

        /// <summary>
        /// Refills the one-by-one queue in system, DUT and sub-unit order with every selected
        /// sub-unit whose TestedMovements is below TotalMovements. An SRET with three such
        /// sub-units adds its DeviceID three times.
        /// </summary>
        private void GetAllSubunitIDList()
        {
            // Clearing first keeps IDs from an earlier fill from staying at the head of the queue.
            AllSubunitIDList.Clear();
            foreach (var sys in RETSystemList)
            {
                foreach (var dut in sys.DUTs)
                {
                    foreach (var subunit in dut.Subunits)
                    {
                        // Finished or deselected sub-units are left out, so an empty result means
                        // there is nothing left to test.
                        if (subunit.Selected && (subunit.TestedMovements < subunit.TestParam.TotalMovements))
                        {
                            AllSubunitIDList.Add(subunit.Information.SubunitID);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Puts every DUT into Stop and clears the Activated flag on all DUTs and sub-units, so
        /// that ActiveOneSubunit can then activate exactly one.
        /// </summary>
        private void DeactiveAllSubunits()
        {
            foreach (var sys in RETSystemList)
            {
                foreach (var dut in sys.DUTs)
                {
                    dut.Activated = false;
                    dut.ProcessingStatus = enumProcessingStatus.Stop;
                    foreach (var subunit in dut.Subunits)
                    {
                        subunit.Activated = false;
                    }
                }
            }
        }

        /// <summary>
        /// Activates the first selected, unfinished sub-unit whose ID equals ActivatedSubunitID,
        /// together with its DUT. It puts that DUT into ColdDown and stamps MoveStartTime. If no
        /// sub-unit matches, nothing changes.
        /// </summary>
        private void ActiveOneSubunit()
        {
            // An empty ID means the queue is exhausted, so there is nothing to activate.
            if (String.IsNullOrEmpty(ActivatedSubunitID))
                return;
            Boolean found = false;
            foreach (var sys in RETSystemList)
            {
                foreach (var dut in sys.DUTs)
                {
                    foreach (var subunit in dut.Subunits)
                    {
                        // For an SRET, whose sub-units share one ID, the first of its sub-units
                        // that is still selected and unfinished is the one activated.
                        if (subunit.Selected && subunit.Information.SubunitID == ActivatedSubunitID && subunit.TestedMovements < subunit.TestParam.TotalMovements)
                        {
                            subunit.Activated = true;
                            dut.Activated = true;
                            dut.ProcessingStatus = enumProcessingStatus.ColdDown;
                            dut.MoveStartTime = DateTime.Now;
                            found = true;
                            break;
                        }
                    }
                    if (found)
                    {
                        break;
                    }
                }
                if (found)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Finds the DUT owning a sub-unit with ActivatedSubunitID, ignoring selection and
        /// progress, so it still finds the DUT when ActiveOneSubunit skipped the ID. Returns null
        /// if no sub-unit carries that ID.
        /// </summary>
        private DUT ActivatedDUT
        {
            get
            {
                foreach (var sys in RETSystemList)
                {
                    foreach (var dut in sys.DUTs)
                    {
                        foreach (var subunit in dut.Subunits)
                        {
                            if (subunit.Information.SubunitID == ActivatedSubunitID)
                            {
                                return dut;
                            }
                        }
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Advances the one-by-one state machine. ColdDown becomes ReadyForTesting once cool-down
        /// ends. Stop at the end position moves on to the next queued sub-unit; Stop elsewhere goes
        /// back to ColdDown. The first call activates the first queued sub-unit.
        /// </summary>
        private void SetOneSubunitUnderTest()
        {
            // The queue is refilled only when it is empty, so sub-units that become eligible
            // during a run are picked up only after the current queue drains.
            if (AllSubunitIDList.Count == 0)
                GetAllSubunitIDList();
            if (AllSubunitIDList.Count == 0)
            {
                ActivatedSubunitID = String.Empty;
                return;
            }
            else
            {
                // The head of the queue is always the sub-unit being worked on; it leaves the
                // queue only when it finishes or is dropped.
                ActivatedSubunitID = AllSubunitIDList[0];
                // The ID came from RETSystemList, so a DUT is expected here; if the systems change
                // between calls this can be null.
                DUT dut = ActivatedDUT;
                // The first sub-unit of a run is activated here; the next ones are activated below
                // once the previous one has reached its end position.
                if (!dut.GetSubunitbySubunitID(ActivatedSubunitID).Activated)
                    ActiveOneSubunit();
                // A queued sub-unit deselected or finished since the queue was filled is dropped;
                // the next call takes the next one.
                if (dut.ActivatedSubunitID != ActivatedSubunitID)
                {
                    AllSubunitIDList.Remove(ActivatedSubunitID);
                    return;
                }
                // ReadyForTesting and Moving fall to the default case unchanged; RunTestOneByOne
                // acts on those.
                switch (dut.ProcessingStatus)
                {
                    case enumProcessingStatus.ColdDown:
                        // The DUT stays in ColdDown across calls until its own CoolDownCompleted
                        // reports true.
                        if (dut.CoolDownCompleted)
                        {
                            dut.ProcessingStatus = enumProcessingStatus.ReadyForTesting;
                        }
                        break;
                    case enumProcessingStatus.Stop:
                        // Reaching the end position finishes this sub-unit's turn; otherwise the
                        // same sub-unit cools down and moves again.
                        if (dut.MovedToEndPosition)
                        {
                            // For example, queue [A, B] with A at its end position becomes [B]; B
                            // is activated and its DUT goes into ColdDown with MoveEndTime set to
                            // now.
                            AllSubunitIDList.Remove(ActivatedSubunitID);
                            // If A was the last entry, the queue is refilled with the sub-units
                            // that are still unfinished. A can come back if its TestedMovements is
                            // still below TotalMovements.
                            if (AllSubunitIDList.Count == 0)
                                GetAllSubunitIDList();
                            DeactiveAllSubunits();
                            // When nothing is left, every DUT stays in Stop. ActivatedSubunitID
                            // keeps the old ID until the next call finds the queue empty and
                            // clears it.
                            if (AllSubunitIDList.Count != 0)
                            {
                                ActivatedSubunitID = AllSubunitIDList[0];
                                ActiveOneSubunit();
                                DUT tmpDUT = ActivatedDUT;
                                // If ActiveOneSubunit skipped the ID because it is no longer
                                // selected or is finished, ActivatedDUT still finds the DUT and
                                // puts it in cool-down without an activated sub-unit; the next
                                // call drops that ID.
                                tmpDUT.ProcessingStatus = enumProcessingStatus.ColdDown;
                                tmpDUT.MoveEndTime = DateTime.Now;
                            }
                        }
                        else
                        {
                            // Not at the end yet, so the same sub-unit cools down again;
                            // MoveEndTime marks when this movement stopped.
                            dut.ProcessingStatus = enumProcessingStatus.ColdDown;
                            dut.MoveEndTime = DateTime.Now;
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Advances the one-by-one state once, then runs movement tasks for each activated sub-unit
        /// until its TestedMovements rises or its DUT leaves ReadyForTesting or Moving. A DUT in
        /// ColdDown therefore gets no task in this call.
        /// </summary>
        public void RunTestOneByOne()
        {
            // The state machine runs before any movement, so a cool-down that has ended becomes
            // ReadyForTesting in time for this call.
            SetOneSubunitUnderTest();
            foreach (var sys in RETSystemList)
            {
                foreach (var dut in sys.DUTs)
                {
                    foreach (var subunit in dut.Subunits)
                    {
                        if (subunit.Activated)
                        {
                            Int32 before = subunit.TestedMovements;
                            // Repeats until at least one more movement is counted; for example,
                            // starting at 5, the loop ends once TestedMovements reaches 6.
                            while ((subunit.TestedMovements - before) <= 0)
                            {
                                // Status and MethodName are checked again before each task,
                                // because the previous task may have moved the DUT to Stop or
                                // ColdDown.
                                if (((dut.ProcessingStatus == enumProcessingStatus.ReadyForTesting) || (dut.ProcessingStatus == enumProcessingStatus.Moving)) && (subunit.TestParam.MethodName != String.Empty))
                                {
                                    Global.TestResult testResult = new Global.TestResult(Global.TestResult.enumTestStatus.Pass);
                                    dut.MoveTiltTask = new Swap_Configuration.AISG.AISGTask();
                                    switch (subunit.TestParam.MethodName.ToUpper())
                                    {
                                        case "WAIVE": dut.MoveTiltTask.ClassName = typeof(Swap_Configuration.ScriptLibrary.ShareScript);
                                            dut.MoveTiltTask.MethodName = subunit.TestParam.MethodName;
                                            dut.MoveTiltTask.Args = new List<object>();
                                            dut.MoveTiltTask.Args.Add(new Swap_Configuration.TestTilt.SharedScript.ShareScriptArgs(sys, dut.Information.DeviceID, subunit.Information.SubunitNr, testResult));
                                            break;
                                        case "TILTTEST": dut.MoveTiltTask.ClassName = typeof(Swap_Configuration.ScriptLibrary.ShareScript);
                                            dut.MoveTiltTask.MethodName = subunit.TestParam.MethodName;
                                            dut.MoveTiltTask.Args = new List<object>();
                                            dut.MoveTiltTask.Args.Add(new Swap_Configuration.TestTilt.SharedScript.ShareScriptArgs(sys, dut.Information.DeviceID, subunit.Information.SubunitNr, testResult));
                                            break;
                                        case "MULTIMULTITILTTEST":
                                            if (dut.Information.Type == "MRET")
                                            {
                                                dut.MoveTiltTask.ClassName = typeof(Swap_Configuration.ScriptLibrary.ShareScript);
                                                dut.MoveTiltTask.MethodName = "MultiMultiTiltLoopTest";
                                                dut.MoveTiltTask.Args = new List<object>();
                                                dut.MoveTiltTask.Args.Add(new Swap_Configuration.TestTilt.SharedScript.ShareScriptArgs(sys, dut.Information.DeviceID, subunit.Information.SubunitNr, testResult));
                                            }
                                            else
                                            {
                                                dut.MoveTiltTask.ClassName = typeof(Swap_Configuration.ScriptLibrary.ShareScript);
                                                dut.MoveTiltTask.MethodName = "SingleMultiTiltLoopTest";
                                                dut.MoveTiltTask.Args = new List<object>();
                                                dut.MoveTiltTask.Args.Add(new Swap_Configuration.TestTilt.SharedScript.ShareScriptArgs(sys, dut.Information.DeviceID, subunit.Information.SubunitNr, testResult));
                                            }
                                            break;
                                        case "MULTISINGLETILTTEST":
                                            dut.MoveTiltTask.ClassName = typeof(Swap_Configuration.ScriptLibrary.ShareScript);
                                            dut.MoveTiltTask.MethodName = "SingleMultiTiltLoopTest";
                                            dut.MoveTiltTask.Args = new List<object>();
                                            dut.MoveTiltTask.Args.Add(new Swap_Configuration.TestTilt.SharedScript.ShareScriptArgs(sys, dut.Information.DeviceID, subunit.Information.SubunitNr, testResult));
                                            break;
                                        // Unlike RunTest and CompleteMoving, an unknown method
                                        // name returns from the whole method, so later activated
                                        // sub-units get no movement in this call.
                                        default:
                                            // Method not Assigned;
                                            return;
                                    }
                                    dut.taskCompleted = false;
                                    dut.MoveTiltTask.OnTaskComplete += dut.ScriptTask_Completed;
                                    Swap_Configuration.AISG.AISGThreadPool.getSharedAISGThreadPool().EnqueueTask(dut.MoveTiltTask);
                                    while (!dut.taskCompleted)
                                    {
                                        System.Windows.Forms.Application.DoEvents();
                                    }
                                }
                                else
                                {
                                    // A DUT that is not ready or moving ends the retry loop for
                                    // this sub-unit without counting a movement.
                                    break;
                                }
                                System.Windows.Forms.Application.DoEvents();
                                // Pauses 20 ms between attempts while the UI keeps pumping
                                // messages.
                                Utils.sleep(20);
                            }
                        }
                        System.Windows.Forms.Application.DoEvents();
                    }
                }
            }
        }
        /// <summary>
        /// Sends one more movement task to each activated sub-unit whose DUT is still Moving; DUTs
        /// in ReadyForTesting are not started. Each task is awaited in turn, with a 20 ms pause
        /// after it.
        /// </summary>
        public void CompleteMoving()
        {
            foreach (var sys in RETSystemList)
            {
                foreach (var dut in sys.DUTs)
                {
                    foreach (var subunit in dut.Subunits)
                    {
                        // Same checks as RunTest, except that only Moving counts.
                        if (subunit.Activated && (dut.ProcessingStatus == enumProcessingStatus.Moving) && (subunit.TestParam.MethodName != String.Empty))
                        {
                            Global.TestResult testResult = new Global.TestResult(Global.TestResult.enumTestStatus.Pass);
                            dut.MoveTiltTask = new Swap_Configuration.AISG.AISGTask();
                            switch (subunit.TestParam.MethodName.ToUpper())
                            {
                                case "WAIVE": dut.MoveTiltTask.ClassName = typeof(Swap_Configuration.ScriptLibrary.ShareScript);
                                    dut.MoveTiltTask.MethodName = subunit.TestParam.MethodName;
                                    dut.MoveTiltTask.Args = new List<object>();
                                    dut.MoveTiltTask.Args.Add(new Swap_Configuration.TestTilt.SharedScript.ShareScriptArgs(sys, dut.Information.DeviceID, subunit.Information.SubunitNr, testResult));
                                    break;
                                case "TILTTEST": dut.MoveTiltTask.ClassName = typeof(Swap_Configuration.ScriptLibrary.ShareScript);
                                    dut.MoveTiltTask.MethodName = subunit.TestParam.MethodName;
                                    dut.MoveTiltTask.Args = new List<object>();
                                    dut.MoveTiltTask.Args.Add(new Swap_Configuration.TestTilt.SharedScript.ShareScriptArgs(sys, dut.Information.DeviceID, subunit.Information.SubunitNr, testResult));
                                    break;
                                case "MULTIMULTITILTTEST":
                                    if (dut.Information.Type == "MRET")
                                    {
                                        dut.MoveTiltTask.ClassName = typeof(Swap_Configuration.ScriptLibrary.ShareScript);
                                        dut.MoveTiltTask.MethodName = "MultiMultiTiltLoopTest";
                                        dut.MoveTiltTask.Args = new List<object>();
                                        dut.MoveTiltTask.Args.Add(new Swap_Configuration.TestTilt.SharedScript.ShareScriptArgs(sys, dut.Information.DeviceID, subunit.Information.SubunitNr, testResult));
                                    }
                                    else
                                    {
                                        dut.MoveTiltTask.ClassName = typeof(Swap_Configuration.ScriptLibrary.ShareScript);
                                        dut.MoveTiltTask.MethodName = "SingleMultiTiltLoopTest";
                                        dut.MoveTiltTask.Args = new List<object>();
                                        dut.MoveTiltTask.Args.Add(new Swap_Configuration.TestTilt.SharedScript.ShareScriptArgs(sys, dut.Information.DeviceID, subunit.Information.SubunitNr, testResult));
                                    }
                                    break;
                                case "MULTISINGLETILTTEST":
                                    dut.MoveTiltTask.ClassName = typeof(Swap_Configuration.ScriptLibrary.ShareScript);
                                    dut.MoveTiltTask.MethodName = "SingleMultiTiltLoopTest";
                                    dut.MoveTiltTask.Args = new List<object>();
                                    dut.MoveTiltTask.Args.Add(new Swap_Configuration.TestTilt.SharedScript.ShareScriptArgs(sys, dut.Information.DeviceID, subunit.Information.SubunitNr, testResult));
                                    break;
                                default:
                                    // Method not Assigned; the other sub-units go on.
                                    continue;
                            }
                            dut.taskCompleted = false;
                            dut.MoveTiltTask.OnTaskComplete += dut.ScriptTask_Completed;
                            Swap_Configuration.AISG.AISGThreadPool.getSharedAISGThreadPool().EnqueueTask(dut.MoveTiltTask);
                            while (!dut.taskCompleted)
                            {
                                System.Windows.Forms.Application.DoEvents();
                            }
                            // Short pause after each completed task before the next sub-unit is
                            // checked.
                            Utils.sleep(20);
                        }
                        System.Windows.Forms.Application.DoEvents();
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Sets every field to a defined value and creates _dutTable and AllSubunitIDList. The
        /// system list stays null until first used, and the getter or createNewTestPlan creates it.
        /// </summary>
        public TiltTestPlanDocument()
        {
            _TSWVer = AssemblyInfo.Version;
            _location = String.Empty;
            _test_Phase = String.Empty;
            _test_Item = String.Empty;
            _test_Group = String.Empty;
            _test_Level = String.Empty;
            _test_Type = String.Empty;
            // The test computer is the name of the machine that creates the document.
            _test_Computer = Environment.MachineName;
            _testStartTime = DateTime.Now;
            _testEndTime = DateTime.Now;
            StartSubunitID = String.Empty;
            _dutTable = new List<DUT>();
            taskCompleted = false;
            ActivatedSubunitID = String.Empty;
            AllSubunitIDList = new List<String>();
        }
    }
}
