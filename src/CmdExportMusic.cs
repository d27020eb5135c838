/*
 * Command carrying the path for a music export, tagged with the fixed, read-only code 0x70003.
 */
namespace Communication
{
    class CmdExportMusic
    {
        private int _id = 0x70003;
        private string _path;
        public string path { get { return _path; } set { _path = value; } }
        public int id { get { return _id; } }
        public CmdExportMusic()
        {

        }
    }
}
