/*
 * Request for the music list that carries no parameters, only code 0x70000.
 */
namespace Communication
{
    class CmdGetMusicList
    {
        private int _id = 0x70000;
        public int id { get { return _id; } }
        public CmdGetMusicList()
        {
            
        }
    }
}
