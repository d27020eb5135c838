/*
 * Command with the fixed read-only code 0x60001 and an integer type that the caller sets.
 */
namespace Communication
{
    class CmdFtp
    {
        private int _id = 0x60001;
        private int _type;
        public int id { get { return _id; } }
        public int type { get { return _type; } set { _type = value; } }
        public CmdFtp()
        {
            
        }
    }
}
