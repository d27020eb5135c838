/*
 * Event data for file upload progress: a numeric file type, the file name, a percentage and a
 * running total, plus an enum of upload file types with fixed numeric values.
 */
using System;

namespace Communication
{
    public class UpFileEventArgs : EventArgs
    {
        private int _FileType;
        private string _fileName;
        private int _Percent;
        private long _uptotal;

        public int FileType
        {
            get { return _FileType; }
            set { _FileType = value; }
        }

        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }

        public int Percent
        {
            get { return _Percent; }
            set { _Percent = value; }
        }

        /// <summary>
        /// A long, like ExportTotal, so totals beyond the int range fit.
        /// </summary>
        public long UpTotal
        {
            get { return _uptotal; }
            set { _uptotal = value; }
        }
    }

    /// <summary>
    /// 上传文件类型
    /// </summary>
    public enum eUPFileType
    {
        /// <summary>
        /// The explicit values skip 1 and 2, so FileType values of 0, 3 and 4 map to these members
        /// after a cast.
        /// </summary>
        壁纸 = 0,
        图书 = 3,
        视频 = 4
    }
}
