/*
 * Keeps a long-lived TCP connection to a fixed IPv4 address and port, and watches it on a
 * background thread. ConnectPhone opens the socket and starts LongSocket, which blocks on Receive
 * to detect the peer closing; the received bytes are not kept. When a read returns zero, the
 * DisconectEvent handlers are raised asynchronously. When a read throws, the ReConnEvent handler
 * is asked before each of up to five reconnect attempts. A successful attempt starts a new receive
 * thread and the old one exits. CloseConect clears the shared _isRun flag so the loop stops
 * without reporting a disconnect.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Communication
{
    public class LongConnectPhone
    {
        private Socket tcpclt;
        private EventHandler<LongConEventArg> disconnectHandler;
        private ReConnSucessHandler reConnHandler;
        private string ip;
        private int port;
        private Thread threadSocket;
        /// <summary>
        /// volatile because the receive thread reads it while ConnectPhone and CloseConect write it
        /// from other threads.
        /// </summary>
        private volatile bool _isRun;

        public event EventHandler<LongConEventArg> DisconectEvent
        {
            add
            {
                this.disconnectHandler += value;
            }
            remove
            {
                this.disconnectHandler -= value;
            }
        }


        public event ReConnSucessHandler ReConnEvent
        {
            add
            {
                this.reConnHandler += value;
            }
            remove
            {
                this.reConnHandler -= value;
            }
        }

        public LongConnectPhone(string strIP, int intport)
        {
            ip = strIP;
            port = intport;
        }

        /// <summary>
        /// 初始化Socket
        /// </summary>
        /// <returns></returns>
        private bool _ConnectPhone()
        {
            try
            {
                // Closes any earlier socket before replacing it.
                if (tcpclt != null)
                {
                    tcpclt.Close();
                }
                tcpclt = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                // -1 means no timeout, so Receive blocks until data arrives, the peer closes or an
                // error occurs.
                tcpclt.ReceiveTimeout = -1;
                // Parse throws on a malformed address; that, like a refused connection, is caught
                // and turned into false.
                tcpclt.Connect(IPAddress.Parse(ip), port);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 连接并启动接收线程
        /// </summary>
        /// <returns></returns>
        public bool ConnectPhone()
        {
            try
            {
                if (_ConnectPhone())
                {
                    threadSocket = new Thread(LongSocket);
                    // Set before the thread starts; otherwise the loop could see false and exit at
                    // once.
                    _isRun = true;
                    threadSocket.Start();
                    return true;
                }
                _isRun = false;
                return false;
            }
            catch
            {
                _isRun = false;
                return false;
            }
        }

        /// <summary>
        /// 接受数据线程
        /// </summary>
        private void LongSocket()
        {
            while (_isRun)
            {
                try
                {
                    int recv = 0;
                    if (tcpclt != null)
                    {
                        if (tcpclt.Connected)
                        {
                            // Only the byte count is examined below.
                            byte[] recvBuffer = new byte[1024];
                            recv = tcpclt.Receive(recvBuffer, recvBuffer.Length, SocketFlags.None);
                        }
                    }
                    
                    // CloseConect may have run while Receive was blocked; in that case stop
                    // without raising a disconnect.
                    if (!_isRun)    // synchronize thread
                    {
                        break;
                    }

                    // Zero means the peer closed gracefully; it is also zero when there is no
                    // socket or it is not connected, and that too counts as a disconnect.
                    if (recv <= 0)
                    {
                        if (disconnectHandler != null)
                            disconnectHandler.BeginInvoke(this, new LongConEventArg(), null, null);
                        break;
                    }
                }
                catch
                {
                    // Closing the socket makes a blocked Receive throw, so a cleared flag means a
                    // deliberate stop rather than a failure.
                    if (!_isRun)
                    {
                        break;
                    }

                    bool isConn = false;
                    if (reConnHandler != null)
                    {
                        // Clears _isRun and drops the broken socket before retrying.
                        CloseConect();

                        int i = 0;
                        // Up to five tries, 500 ms apart; if the handler answers true every time
                        // and every connect fails, about 2.5 s pass before the disconnect is
                        // raised.
                        while (!isConn && i < 5)
                        {
                            CloseConect();
                            Thread.Sleep(500);
                            i++;

                            // A false answer stops retrying at once, and the disconnect is then
                            // reported.
                            if (!reConnHandler.Invoke())
                                break;

                            isConn = ConnectPhone();
                            if(isConn)
                            {
                                _isRun = true;
                            }
                        }
                    }
                    if (!isConn)
                    {
                        if (disconnectHandler != null)
                            disconnectHandler.BeginInvoke(this, new LongConEventArg(), null, null);
                    }
                    break;      // 重连成功时由新线程接收
                }
            }
        }

        public void CloseConect()
        {
            try
            {
                _isRun = false;     // synchronize thread
                if (tcpclt != null)
                {
                    // If Shutdown or Close throws, the catch keeps _isRun false and tcpclt is left
                    // as it was.
                    tcpclt.Shutdown(SocketShutdown.Both);

                    tcpclt.Close();
                    tcpclt = null;
                }
            }
            catch
            {
                _isRun = false;         // synchronize thread
            }
        }
    }
}
