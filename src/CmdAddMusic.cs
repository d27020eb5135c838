/*
 * Command describing a music file to add by name and size, tagged with the fixed code 0x70001,
 * which id exposes read-only.
 */
namespace Communication
{
    class CmdAddMusic
    {
        private int _id = 0x70001;
        private string _name;
        private long _size;
        public string name { get { return _name; } set { _name = value; } }
        public long size { get { return _size; } set { _size = value; } }
        public int id { get { return _id; } }
        public CmdAddMusic()
        {

        }
    }
}
