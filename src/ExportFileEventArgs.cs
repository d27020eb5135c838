/*
 * Event data for file export progress: a numeric file type, the file name, a percentage and a
 * running total, each a plain get/set property with no validation.
 */
using System;

namespace Communication
{
    public class ExportFileEventArgs : EventArgs
    {
        private int _FileType;
        private string _FileName;
        /// <summary>
        /// No range check, so values outside 0 to 100 are stored as given.
        /// </summary>
        private int _Percent;
        private long _ExportTotal;

        public int FileType
        {
            get { return _FileType; }
            set { _FileType = value; }
        }

        public string FileName
        {
            get { return _FileName; }
            set { _FileName = value; }
        }

        public int Percent
        {
            get { return _Percent; }
            set { _Percent = value; }
        }

        public long ExportTotal 
        {
            get { return _ExportTotal; }
            set { _ExportTotal = value; }
        }
    }
}
