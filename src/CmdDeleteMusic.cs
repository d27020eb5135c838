/*
 * Command for deleting one music item, identified by both a numeric music id and a path, with the
 * fixed read-only code 0x70002.
 */
namespace Communication
{
    class CmdDeleteMusic
    {
        private int _id = 0x70002;
        private long _musicid;
        private string _path;
        public string path { get { return _path; } set { _path = value; } }
        public long musicid { get { return _musicid; } set { _musicid = value; } }
        public int id { get { return _id; } }
        public CmdDeleteMusic()
        {

        }
    };
}
