using System;

namespace Communication
{
    public class LongConEventArg: EventArgs
    {
        private bool _isConnected;

        public bool isConnected
        {
            get { return _isConnected; }
            set { _isConnected = value; }
        }
    }
}
