/*
 * Holds process-wide static state for the tool: file paths derived from the executable's folder,
 * paired local and database lists of entry names, run-control flags and tilt-test settings. Values
 * are read from INI-style files through the kernel32 GetPrivateProfileString call, and NGCR2 files
 * in a folder are loaded into a shared list of Ngcr2sModel objects. TestResult offers two ways of
 * folding several results into one. GetTestParameter looks up per-product settings in
 * globalSettings and falls back to a default TestParameters object when none is found.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;

namespace Swap_Configuration
{
    public static class Global
    {
        #region Data members

        /// <summary>
        /// Convert.ToDateTime parses with the current thread culture, so which field is read as the
        /// month depends on the machine's regional settings.
        /// </summary>
        public static DateTime DB9BuildeDate = Convert.ToDateTime("05/06/2020");
        /// <summary>
        /// Public field that ReadAllNgcr2sModels replaces with a new list, so a reference taken
        /// before a reload keeps pointing at the old list.
        /// </summary>
        public static List<Ngcr2sModel> Ngcr2sFiles = new List<Ngcr2sModel>();
        private static string _ProgUpdateFolder = string.Empty;
        private static int _UploadSpanTIme = 1;
        private static List<string> _localTestPhases = new List<string>();
        private static List<string> _localTestItems = new List<string>();
        private static List<string> _localLocations = new List<string>();
        private static List<string> _localTestGroups = new List<string>();
        private static List<string> _localRetTestLevels = new List<string>();
        private static List<string> _localTestTypes = new List<string>();
        private static List<string> _dbLocations = new List<string>();
        private static List<string> _dbTestPhases = new List<string>();
        private static List<string> _dbTestItems = new List<string>();
        private static List<string> _DBTestGroups = new List<string>();
        private static List<string> _DBRetTestLevels = new List<string>();
        private static List<string> _DBTestTypes = new List<string>();

        /// <summary>
        /// Skeleton document with one empty element per category, used as the starting value of
        /// LocalDBxml until the setter replaces the whole text.
        /// </summary>
        private static string _localDBxml = @"<?xml version = ""1.0""?>
<Database_Entries version = ""2.0"" >
<TestLocations>
</TestLocations>
<TestItems>
</TestItems>
<TestPhases>
</TestPhases>
<TestSites>
</TestSites>
<TestGroup>
</TestGroup>
<DoubleBoxTestLevel>
</DoubleBoxTestLevel>
<TestFirmware>
</TestFirmware>
</Database_Entries>";

        private static bool _DataTransferEnable = false;
        private static bool _driveRodsOneByOne = false;
        private static string _funcDataTransFolder = string.Empty;
        private static string _forceDataTransFolder = string.Empty;
        private static string _serverName = string.Empty;
        private static bool _testAbort = false;
        private static string _chamberTemp = "RT";
        private static bool _isRunning = false;
        private static bool _parametersChanged = false;
        private static bool _testPause = false;
        public static GlobalSettings globalSettings;

        [DllImport("kernel32")]//返回0表示失败，非0为成功 
        private static extern long WritePrivateProfileString(string section, string key, string val, string filepath);

        [DllImport("kernel32")]//返回取得字符串缓冲区的长度 
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retval, int size, string filePath);

        #endregion Data members

        #region modified functions

        /// <summary>
        /// Returns the value of key in Section of an INI-style file; the empty default means a
        /// missing file, section or key all yield "". The 1024-character buffer limits a value to
        /// 1023 characters, and the API's return count is not checked.
        /// </summary>
        public static string ContentValue(string Section, string key, string filename)
        {
            var sb = new StringBuilder(1024);
            GetPrivateProfileString(Section, key, "", sb, 1024, filename);
            return sb.ToString();
        }

        /// <summary>
        /// Reassigns the list before scanning, so if folder does not exist, GetFiles throws and
        /// Ngcr2sFiles is left empty rather than holding the previous models. Only the top level of
        /// folder is searched, and the order of files is whatever GetFiles returns.
        /// </summary>
        public static void ReadAllNgcr2sModels(string folder)
        {
            Ngcr2sFiles = new List<Ngcr2sModel>();
            foreach (string file in Directory.GetFiles(folder, "*.NGCR2"))
            {
                // GetFiles returns paths built on folder as given, which may be relative; FullName
                // turns each into an absolute path before it reaches the model.
                FileInfo fi = new FileInfo(file);
                Ngcr2sFiles.Add(new Ngcr2sModel(fi.FullName));
            }
        }

        public static string ProgUpdateFolder
        {
            get { return Global._ProgUpdateFolder; }
            set { Global._ProgUpdateFolder = value; }
        }

        public static int UploadSpanTime
        {
            get { return Global._UploadSpanTIme; }
            set { Global._UploadSpanTIme = value; }
        }

        /// <summary>
        /// The Local* and Db* lists cover the same six categories and are kept separately; each
        /// setter swaps the whole list, so callers holding the old list no longer see later
        /// changes.
        /// </summary>
        public static List<string> LocalTestPhases
        {
            get { return Global._localTestPhases; }
            set { Global._localTestPhases = value; }
        }

        public static List<string> LocalTestItems
        {
            get { return Global._localTestItems; }
            set { Global._localTestItems = value; }
        }

        public static List<string> LocalLocations
        {
            get { return Global._localLocations; }
            set { Global._localLocations = value; }
        }

        public static List<string> LocalTestGroups
        {
            get { return Global._localTestGroups; }
            set { Global._localTestGroups = value; }
        }

        public static List<string> LocalRetTestLevels
        {
            get { return Global._localRetTestLevels; }
            set { Global._localRetTestLevels = value; }
        }

        public static List<string> LocalTestTypes
        {
            get { return Global._localTestTypes; }
            set { Global._localTestTypes = value; }
        }

        public static List<string> DBLocations
        {
            get { return Global._dbLocations; }
            set { Global._dbLocations = value; }
        }

        public static List<string> DBTestPhases
        {
            get { return Global._dbTestPhases; }
            set { Global._dbTestPhases = value; }
        }

        public static List<string> DBTestItems
        {
            get { return Global._dbTestItems; }
            set { Global._dbTestItems = value; }
        }

        public static List<string> DBTestGroups
        {
            get { return Global._DBTestGroups; }
            set { Global._DBTestGroups = value; }
        }

        public static List<string> DBRetTestLevels
        {
            get { return Global._DBRetTestLevels; }
            set { Global._DBRetTestLevels = value; }
        }

        public static List<string> DBTestTypes
        {
            get { return Global._DBTestTypes; }
            set { Global._DBTestTypes = value; }
        }

        /// <summary>
        /// Reads the skeleton XML until a caller stores a full replacement document.
        /// </summary>
        public static string LocalDBxml
        {
            get { return Global._localDBxml; }
            set { Global._localDBxml = value; }
        }

        public static bool DataTransferEnable
        {
            get { return _DataTransferEnable; }
            set { _DataTransferEnable = value; }
        }

        public static bool DriveRodsOneByone
        {
            get { return Global._driveRodsOneByOne; }
            set { Global._driveRodsOneByOne = value; }
        }

        public static string FuncDataTransFolder
        {
            get { return Global._funcDataTransFolder; }
            set { Global._funcDataTransFolder = value; }
        }

        public static string ForceDataTransFolder
        {
            get { return Global._forceDataTransFolder; }
            set { Global._forceDataTransFolder = value; }
        }

        public static string Servername
        {
            get { return Global._serverName; }
            set { Global._serverName = value; }
        }

        /// <summary>
        /// Plain static flags with no logic of their own; any caller can set them and the shown
        /// code only stores and returns them.
        /// </summary>
        public static bool TestAbort
        {
            get { return Global._testAbort; }
            set { Global._testAbort = value; }
        }

        /// <summary>
        /// Defaults to "RT" until set.
        /// </summary>
        public static string ChamberTemp
        {
            get { return Global._chamberTemp; }
            set { Global._chamberTemp = value; }
        }

        public static bool IsRunning
        {
            get { return Global._isRunning; }
            set { Global._isRunning = value; }
        }

        public static bool ParametersChanged
        {
            get { return Global._parametersChanged; }
            set { Global._parametersChanged = value; }
        }

        public static bool TestPause
        {
            get { return Global._testPause; }
            set { Global._testPause = value; }
        }

        public static int AsyncSerialBaudRate = 9600;

        /// <summary>
        /// Recomputed on every read from the folder containing the running executable, so it does
        /// not depend on the current working directory.
        /// </summary>
        public static string ServerConfigFile
        {
            get
            {
                return Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "ServerSetup.dat");
            }
        }

        public static string LocalConfigFile
        {
            get
            {
                return Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "LocalSetup.dat");
            }
        }

        public static string RetTestProfile
        {
            get
            {
                return Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "RetConfigurationProfile.xml");
            }
        }

        public static string RETConfigurationFolder
        {
            get
            {
                return Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "RETConfigurationFolder");
            }
        }

        /// <summary>
        /// Returns the folder of the executable, not the path of the executable file itself.
        /// </summary>
        public static string ExecutablePath
        {
            get
            {
                return Path.GetDirectoryName(Application.ExecutablePath);
            }
        }

        /// <summary>
        /// length reads data.Length directly, so it throws NullReferenceException while data is
        /// still null, which is its initial value.
        /// </summary>
        public class Parameter
        {
            public int length
            {
                get { return data.Length; }
            }

            private string _data = null;

            public string data
            {
                get { return this._data; }
                set { this._data = value; }
            }
        }

        #endregion modified functions

        #region common functions

        /// <summary>
        /// Add the new string to the list if this string doesn't exist the list.
        /// </summary>
        /// <param name="strings">string List</param>
        /// <param name="newString">the new string</param>
        public static void AddToListWithoutDuplicating(List<string> strings, string newString)
        {
            // List.Contains uses ordinal, case-sensitive string equality, so "Site" and "site"
            // both get added; a null newString is added once like any other value.
            if (strings.Contains(newString) == false)
            {
                strings.Add(newString);
            }
        }

        /// <summary>
        /// Selects one of the three separators that ArrayToString joins with.
        /// </summary>
        public enum Delimiter
        {
            Comma,
            CommaSpace,
            Crlf
        }

        /// <summary>
        /// Convert string array to a string.
        /// </summary>
        /// <param name="strings">string array</param>
        /// <param name="delimiter">The delimiter used to connect all the string items</param>
        /// <returns>The new string</returns>
        public static string ArrayToString(string[] strings, Delimiter delimiter)
        {
            string seperator;
            // Example: {"a","b"} with CommaSpace gives "a, b"; with Crlf it gives "a\r\nb".
            switch (delimiter)
            {
                case Delimiter.Comma:
                    seperator = ",";
                    break;

                case Delimiter.CommaSpace:
                    seperator = ", ";
                    break;

                case Delimiter.Crlf:
                    seperator = "\r\n";
                    break;

                // Reachable only when an integer outside the three named values is cast to
                // Delimiter.
                default:
                    throw new ApplicationException("Invalid Seperator");
            }
            // string.Join throws ArgumentNullException for a null array and treats null elements
            // as empty strings.
            return string.Join(seperator, strings);
        }

        public static string UserAppDataPath
        {
            // Takes the parent of Application.LocalUserAppDataPath, which in WinForms ends in a
            // version folder, so this path stays the same across application versions.
            get { return Path.GetDirectoryName(Application.LocalUserAppDataPath); }
        }

        public static string ApplicationName
        {
            // Built on each read from AssemblyInfo.Version, so the title always reflects the
            // running assembly.
            get { return "Swap Configuration Tool " + AssemblyInfo.Version + " (Beta Version)"; }
        }

        public static TiltTestPlanDocument TiltTestPlanDoc
        {
            get { return Global.tiltTestPlanDoc; }
            set { Global.tiltTestPlanDoc = value; }
        }

        /// <summary>
        /// Created during static initialisation, so TiltTestPlanDoc is never null unless a caller
        /// assigns null.
        /// </summary>
        private static TiltTestPlanDocument tiltTestPlanDoc = new TiltTestPlanDocument();

        #endregion common functions

        /// <summary>
        /// Pairs a status with text and offers two merge rules: UpdateResult only lets a failure
        /// change the status, while AddResult lets the first non-Pass result decide it.
        /// </summary>
        public class TestResult
        {
            public enumTestStatus status
            {
                get;
                set;
            }

            public string results
            {
                get;
                set;
            }

            public TestResult(enumTestStatus status)
            {
                this.status = status;
                this.results = string.Empty;
            }

            public TestResult(enumTestStatus status, string result)
            {
                this.status = status;
                this.results = result;
            }

            public TestResult()
            {
                this.status = enumTestStatus.Not_Test;
                this.results = string.Empty;
            }

            /// <summary>
            /// Status moves only to Fail; merging Error, Stop or Pass leaves it unchanged. Text is
            /// joined with CRLF. Example: Pass "A" merged with Fail "B" becomes Fail "A\r\nB";
            /// merging Error "C" then gives Fail "A\r\nB\r\nC".
            /// </summary>
            public void UpdateResult(TestResult result)
            {
                if (result.status == enumTestStatus.Fail)
                {
                    this.status = result.status;
                }
                if (this.results != string.Empty)
                {
                    this.results += "\r\n";
                }
                this.results += result.results;
            }

            /// <summary>
            /// Status changes only while it is Pass, then stays fixed, and a Fail replaces the text
            /// gathered so far. Example: Pass "ok1" plus Pass "ok2" gives Pass "ok1; ok2"; adding
            /// Fail "bad" gives Fail "bad"; adding Pass "ok3" gives Fail "bad; ok3". A result built
            /// with the default constructor starts at Not_Test, so AddResult never changes its
            /// status.
            /// </summary>
            public void AddResult(TestResult result)
            {
                if (this.status == enumTestStatus.Pass)
                {
                    this.status = result.status;
                    if (result.status == enumTestStatus.Fail)
                    {
                        this.results = string.Empty;
                    }
                }
                if (this.results != string.Empty)
                {
                    this.results += "; ";
                }
                this.results += result.results;
            }

            /// <summary>
            /// Testing is shown as "Running", and Not_Test as well as any undefined value,
            /// including 0, falls to "Not test".
            /// </summary>
            public string ConvertStatusToString()
            {
                switch (status)
                {
                    case enumTestStatus.Fail:
                        return "Fail";

                    case enumTestStatus.Pass:
                        return "Pass";

                    case enumTestStatus.Error:
                        return "Error";

                    case enumTestStatus.Testing:
                        return "Running";

                    case enumTestStatus.Stop:
                        return "Stop";

                    case enumTestStatus.Skip:
                        return "Skip";

                    case enumTestStatus.Complete:
                        return "Complete";

                    default:
                        return "Not test";
                }
            }

            /// <summary>
            /// Numbering starts at 1, so default(enumTestStatus) is 0, which has no name here and
            /// is reported as "Not test".
            /// </summary>
            public enum enumTestStatus
            {
                Pass = 1,
                Fail = 2,
                Stop = 3,
                Error = 4,
                Not_Test = 5,
                Testing = 6,
                Skip = 7,
                Complete = 8,
            }
        }

        /// <summary>
        /// A fresh default object is returned when globalSettings is null or no product matches, so
        /// changes made to that fallback are not stored anywhere, and its ProdName is the default
        /// rather than the name that was asked for.
        /// </summary>
        public static GlobalSettings.TestParameters GetTestParameter(string ProdName) {
            GlobalSettings.TestParameters tp = globalSettings == null ? null : globalSettings.GetParamByProdName(ProdName);
            return tp ?? new GlobalSettings.TestParameters();
        }

        /// <summary>
        /// Holds report saving, soak and tracing options, the list of per-product TestParameters
        /// and the instrument list for one settings object, reached through Global.globalSettings.
        /// </summary>
        public class GlobalSettings
        {
            #region Data members

            private string _reportSavePath = string.Empty;
            private int _autoSaveTime = 5;
            private bool _failureLogOnly = false;
            private bool _enableAISGTrace = false;
            private bool _enableTempSoak = false;
            private int _soakingMinutes = 0;

            private List<TestParameters> _testParameterList = new List<TestParameters>();
            /// <summary>
            /// Instruments exposes this list without a setter, but entries can still be added or
            /// removed through it; because Instrument is a struct, an entry read from the list is a
            /// copy and must be written back through the indexer for a change to stick.
            /// </summary>
            private IList<Instrument> _Instruments = new List<Instrument>();

            public string ReportSavePath { get { return _reportSavePath; } set { _reportSavePath = value; } }

            public struct Instrument
            {
                public string Name;
                public string Type;
                public string Address;
                public string SampleRate;
                public string SampleCount;
                public string LongSampleCount;
                public string ID;
                public string OffSet;
                public bool Enable;
            }

            public int AutoSaveTime { get { return _autoSaveTime; } set { _autoSaveTime = value; } }
            public bool FailureLogOnly { get { return _failureLogOnly; } set { _failureLogOnly = value; } }
            public bool EnableAISGTrace { get { return _enableAISGTrace; } set { _enableAISGTrace = value; } }
            public bool EnableTempSoak { get { return _enableTempSoak; } set { _enableTempSoak = value; } }
            public int SoakingMinutes { get { return _soakingMinutes; } set { _soakingMinutes = value; } }
            public List<TestParameters> TestParameterList { get { return _testParameterList; } set { _testParameterList = value; } }

            /// <summary>
            /// Linear scan with exact, case-sensitive comparison; returns the first match, or null
            /// for an empty list or an unknown name.
            /// </summary>
            public TestParameters GetParamByProdName(string ProdName)
            {
                foreach (var ParamItem in _testParameterList)
                {
                    if (ParamItem.ProdName == ProdName)
                    {
                        return ParamItem;
                    }
                }
                return null;
            }

            public IList<Instrument> Instruments
            {
                get { return _Instruments; }
            }

            #endregion Data members

            /// <summary>
            /// Public fields with defaults; these are the values GetTestParameter hands out when no
            /// stored entry matches the product name.
            /// </summary>
            public class TestParameters
            {
                public string ProdName = "RET08";
                public int TotalMovements = 10000;
                public int CoolDownSec = 35;
                public int TimeoutSec = 180;
                public bool StopOnFailure = false;
                public string EndOfPosition = "LowLimit";
                public uint EndValue = 20;
                public string MethodName = "Sequence";
                public string MovingRange = "RET08";
                public bool IsMultiSingle = true;
                public bool JamRetryEnable = false;
                public int SuffixDigits = 2;
                public uint CustomMin = 20;
                public uint CustomMax = 100;
                public int IndexMotorSpeed = 50;
                public int DriveMotorSpeed = 60;
                public bool FastSetTiltSupport = false;
                public bool SetPositionSupport = false;
                public bool FindRangeSupport = false;
            }
        }
    }
}
