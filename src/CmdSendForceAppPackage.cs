/*
 * Command with the fixed code 0x90000 carrying a user id, a province id and a list of package
 * names.
 */
using System.Collections.Generic;

namespace Communication
{
    class CmdSendForceAppPackage
    {
        private int _id = 0x90000;
        private string _userid;
        private string _provinceid;
        /// <summary>
        /// Starts as null because the constructor creates no list, so a caller must assign one
        /// before adding names.
        /// </summary>
        private List<string> _packagename;
        public string userid{get { return _userid; }set { _userid = value; }}
        public string provinceid { get { return _provinceid; } set { _provinceid = value; } }
        public List<string> packagename { get { return _packagename; } set { _packagename = value; } }
        public int id { get { return _id; } }
        public CmdSendForceAppPackage()
        {
            
        }
    }
}
