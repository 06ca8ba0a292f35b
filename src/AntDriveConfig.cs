/*
 * Serializable record of a band number and two string IDs, which Clear resets for reuse.
 */
using System;

namespace Swap_Configuration
{
    [Serializable]
    public class AntDriveConfig
    {
        private int _band_Num;
        private string _drive_Rod_ID;
        private string _array_ID;

        public int Band_Num { get { return _band_Num; } set { _band_Num = value; } }
        public string DriveRodID { get { return _drive_Rod_ID; } set { _drive_Rod_ID = value; } }
        public string Array_ID { get { return _array_ID; } set { _array_ID = value; } }
        public void Clear()
        {
            this.Band_Num = 0;
            // Clear sets both IDs to a single space, not to an empty string.
            this.DriveRodID = " ";
            this.Array_ID = " ";
        }
    }
}
