/*
 * Command carrying a path to scan for music, exposed with the fixed read-only code 0x70001.
 */
namespace Communication
{
    class CmdScannerMusic
    {
        private int _id = 0x70001;
        private string _path;
        public string path { get { return _path; } set { _path = value; } }
        public int id { get { return _id; } }
        public CmdScannerMusic()
        {

        }
    }
}
