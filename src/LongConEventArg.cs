/*
 * Event data holding a connection flag, plus a delegate that is asked after a drop whether to
 * reconnect.
 */
using System;

namespace Communication
{
    public class LongConEventArg: EventArgs
    {
        /// <summary>
        /// LongConnectPhone raises this with the flag left at its default of false.
        /// </summary>
        private bool _isConnected;

        public bool isConnected
        {
            get { return _isConnected; }
            set { _isConnected = value; }
        }
    }

    /// <summary>
    /// 断线后询问是否重连
    /// </summary>
    public delegate bool ReConnSucessHandler();
}
