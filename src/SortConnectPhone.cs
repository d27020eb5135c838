/*
 * Drives a remote TCP endpoint, given by an IPv4 address and port, and uses one short-lived socket
 * for each network operation. Each request object is serialized to compact JSON, followed by the
 * "&?&" delimiter and sent as UTF-8. Replies come in two shapes: text records that end in the same
 * delimiter and are read as a boolean or a JSON list, or a binary payload that starts with an
 * 8-byte size header (decoded by byte2Long) and is buffered into an Image or written to disk.
 * Uploads first send a command with name and size, then stream the file in 1024-byte chunks while
 * reporting progress and checking for pause or cancel, then wait for a delimited boolean verdict.
 * The methods with an out string open their own sockets and report errors as text; the later
 * methods share GetSocket and the GetPhoneData, GetPhoneBigData and AddBigDataToPhone helpers and
 * signal failure by false or a default value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Drawing;
using Newtonsoft.Json;
using System.ComponentModel;
using System.Threading;
namespace Communication
{
    /// <summary>
    /// 与手机端交互类
    /// </summary>
    public class SortConnectPhone
    {
        #region 属性
        /// <summary>
        /// 键值接收值
        /// </summary>
        private const string key = "&?&";

        /// <summary>
        /// ip地址
        /// </summary>
        private string ip = null;

        /// <summary>
        /// 端口
        /// </summary>
        private int port;

        /// <summary>
        /// 上传文件进度
        /// </summary>
        public event EventHandler<UpFileEventArgs> UpFileEvent;

        /// <summary>
        /// 导出文件进度
        /// </summary>
        public event EventHandler<ExportFileEventArgs> ExportEvent;

        #endregion

        /// <summary>
        /// 克隆
        /// </summary>
        /// <returns></returns>
        public SortConnectPhone Clone()
        {
            // Copies only ip and port into a new instance. Subscribers of UpFileEvent and
            // ExportEvent are not copied, so a clone raises no progress events until handlers are
            // attached again. Each operation opens its own socket, so the clone shares no
            // connection with the original.
            return new SortConnectPhone(ip, port);
        }

        /// <summary>
        /// 构造函数--支持的类型:0壁纸（JPE；mav；png；jpeg；jpg），1铃声（aac；awb；ac3；adts；ec-3；dts；dtshd；mp3；mp4；m4a；m4a；ogg；raw；amr）
        /// 2歌曲（aac；awb；ac3；adts；ec-3；dts；dtshd；mp3；mp4；m4a；m4a；ogg；raw；amr）
        /// 3图书（pdf、txt）
        /// </summary>
        /// <param name="strIP">服务端IP</param>
        /// <param name="intport">服务端通信端口</param>
        public SortConnectPhone(string strIP, int intport)
        {
            // Kept as text until an operation runs. IPAddress.Parse then throws FormatException
            // for malformed input; the inner catch blocks only take SocketException, so that error
            // reaches each method's outer catch. In GetSocket it is swallowed and yields a null
            // socket.
            ip = strIP;
            // The inline connection blocks reject only negative values, while GetSocket also
            // rejects zero. A value above 65535 makes the IPEndPoint constructor throw
            // ArgumentOutOfRangeException, which the outer catch blocks report.
            port = intport;
        }

        /// <summary>
        /// 连接手机
        /// </summary>
        public bool ConnectPhone()
        {
            return true;
        }

        /// <summary>
        /// 断开与手机连接
        /// </summary>
        public bool CloseConnect()
        {
            return true;
        }

        /// <summary>
        /// App应用操作
        /// </summary>
        /// <param name="opertype">1关机2未指定（默认关机）</param>
        /// <param name="resultinfo">成功:"",失败:为错误原因</param>
        /// <returns>成功，失败</returns>
        private bool AppFtpOper(int opertype, out string resultinfo)
        {
            // The out parameter is set first so every return path leaves it defined. The early
            // return for a missing ip or negative port below leaves it empty while still returning
            // false.
            resultinfo = "";
            Socket sockctrl = null;
            try
            {
                try
                {
                    if (sockctrl != null)
                    {
                        sockctrl.Shutdown(SocketShutdown.Both);
                        sockctrl.Close();
                    }
                    // Stops before any socket exists when no address is configured, so no
                    // connection attempt is made.
                    if (string.IsNullOrEmpty(ip) || port < 0)
                        return false;
                    var endPoint = new IPEndPoint(IPAddress.Parse(ip), port);
                    // Creates an IPv4 TCP stream socket. Connect blocks until the handshake
                    // succeeds or fails. A refused or unreachable endpoint raises SocketException,
                    // whose message becomes resultinfo through the catch just below.
                    sockctrl = new System.Net.Sockets.Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    sockctrl.Connect(endPoint);
                }
                catch (SocketException sockEx)
                {
                    resultinfo = sockEx.Message;
                    return false;
                }

                //需要发送的数据
                Communication.CmdFtp ftp = new CmdFtp();
                // opertype is placed in the command unchanged; this class does no mapping or range
                // check of the value.
                ftp.type = opertype;
                // Formatting.None keeps the command on one compact line of text. The receiver
                // recognises the end of the command only by the delimiter added next.
                var jsonstr = JsonConvert.SerializeObject(ftp, Newtonsoft.Json.Formatting.None);
                if (string.IsNullOrEmpty(jsonstr))
                {
                    resultinfo = "json序列化错误";
                    return false;
                }
                // TCP keeps no message boundaries, so the trailing delimiter is what tells the
                // receiver where this request ends.
                jsonstr += key;
                var jsonByte = Encoding.UTF8.GetBytes(jsonstr);
                int sent = 0;
                // Each Send may block for at most 1500 ms. If it cannot finish in that time it
                // throws SocketException, and the outer catch turns that into false with the
                // exception text.
                sockctrl.SendTimeout = 1500;
                sent = sockctrl.Send(jsonByte, jsonByte.Length, SocketFlags.None);
                while (sent < jsonByte.Length)//确保信息发送
                {
                    sent = sockctrl.Send(jsonByte, jsonByte.Length, SocketFlags.None);
                }
                // Success means only that the bytes were handed to the socket. No reply is read,
                // so true does not show that the peer acted on the command.
                return true;
            }
            catch (Exception ex)
            {
                resultinfo = ex.Message;
                return false;
            }
            finally
            {
                // Runs on every exit, including the early returns inside the try, so the socket
                // opened for this one command is shut down and closed before the method returns.
                if (sockctrl != null && sockctrl.Connected)
                {
                    sockctrl.Shutdown(SocketShutdown.Both);
                    sockctrl.Close();
                }
            }
        }

        /// <summary>
        /// App操作
        /// </summary>
        /// <param name="opertype">1打开App 2删除App</param>
        /// <param name="resultinfo">成功:"",失败:为错误原因</param>
        /// <returns>成功，失败</returns>
        public bool AppOper(int opertype, out string resultinfo)
        {
            resultinfo = "";
            // AppFtpOper assigns resultinfo on all its paths, so whatever it reports replaces the
            // empty string set just above.
            return AppFtpOper(opertype, out resultinfo);
        }

        /// <summary>
        /// 获取App图标
        /// </summary>
        /// <param name="iconimag">出参，App图片</param>
        /// <param name="AppPack">应用packagename</param>
        /// <param name="resultinfo">错误信息</param>
        /// <returns></returns>
        public bool GetAppIcon(out Image iconimag, string AppPack, out string resultinfo)
        {
            // Both out parameters are set before any work so that early returns leave iconimag
            // null and resultinfo defined.
            iconimag = null;
            resultinfo = "";

            Socket sockctrl = null;
            try
            {
                #region 入参校验

                // The package name is checked before connecting, so an empty name costs no network
                // round trip.
                if (string.IsNullOrEmpty(AppPack))
                {
                    resultinfo = "参数错误";
                    return false;
                }

                #endregion 入参校验

                #region 建立socket连接

                try
                {
                    if (sockctrl != null)
                    {
                        sockctrl.Shutdown(SocketShutdown.Both);
                        sockctrl.Close();
                    }

                    if (string.IsNullOrEmpty(ip) || port < 0)
                        return false;

                    var endPoint = new IPEndPoint(IPAddress.Parse(ip), port);
                    sockctrl = new System.Net.Sockets.Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    sockctrl.Connect(endPoint);
                }
                catch (SocketException sockEx)
                {
                    resultinfo = sockEx.Message;
                    return false;
                }

                #endregion 建立socket连接

                // Collects the image bytes as they arrive. It is not disposed here because GDI+
                // needs the source stream to stay open for as long as an Image created by
                // Image.FromStream is in use.
                MemoryStream tempmem = new MemoryStream();

                //需要发送的数据
                CmdGetAppInfoICon sendInfo = new CmdGetAppInfoICon();
                // The package name is the only field sent; the peer picks the icon from it.
                sendInfo.appPackegeName = AppPack;
                var jsonstr = JsonConvert.SerializeObject(sendInfo, Newtonsoft.Json.Formatting.None);
                if (string.IsNullOrEmpty(jsonstr))
                {
                    resultinfo = "json序列化错误";
                    return false;
                }
                jsonstr += key;
                var jsonByte = Encoding.UTF8.GetBytes(jsonstr);
                int sent = 0;
                // Sets a 15 s limit for sends. No ReceiveTimeout is set, so each Receive below
                // waits until data arrives or the peer closes the connection.
                sockctrl.SendTimeout = 15000;
                sent = sockctrl.Send(jsonByte, jsonByte.Length, SocketFlags.None);
                while (sent < jsonByte.Length)//确保信息发送
                {
                    sent = sockctrl.Send(jsonByte, jsonByte.Length, SocketFlags.None);
                }

                //接受返回的数据

                byte[] Recdata = new byte[1024];
                // The first read must carry the 8-byte size header: bytes 0 to 7 give the payload
                // length and the rest of that read is already payload.
                int rec = sockctrl.Receive(Recdata, Recdata.Length, SocketFlags.None);
                bool firstRe = false;
                long filesize = 0;
                long totalsize = 0;
                // A zero-byte first read means the peer closed without sending anything. The
                // method then returns false and resultinfo stays empty.
                if (rec > 0)
                {
                    while (rec > 0)
                    {
                        if (firstRe == false)
                        {
                            // Example: the first read returns 1024 bytes, so filesize comes from
                            // the header, 1016 payload bytes go into tempmem and totalsize becomes
                            // 1016. A second read of 500 bytes raises totalsize to 1516.
                            filesize = byte2Long(Recdata);
                            tempmem.Write(Recdata, 8, rec - 8);
                            totalsize = rec - 8;
                            firstRe = true;
                        }
                        else
                        {
                            tempmem.Write(Recdata, 0, rec);
                            totalsize += rec;
                        }
                        // Reading stops once the declared size has been reached. Bytes that
                        // arrived in the same read have already been written to tempmem.
                        if (totalsize >= filesize)
                            break;
                        rec = sockctrl.Receive(Recdata, Recdata.Length, SocketFlags.None);
                        // The peer closed before the declared size arrived. The exact-size check
                        // below then rejects the data.
                        if (rec <= 0)
                            break;
                    }

                    // An image is decoded only when the byte count matches the header exactly. A
                    // short or longer transfer returns false with an empty resultinfo and no
                    // decode attempt.
                    if (tempmem.Length > 0 && totalsize == filesize)
                    {
                        try
                        {
                            // Writing left the position at the end, so the stream is rewound
                            // before GDI+ reads it.
                            tempmem.Position = 0;
                            // Data that is not a recognisable image makes FromStream throw
                            // ArgumentException. The inner catch reports it without the prefix
                            // used by the outer handler.
                            iconimag = Image.FromStream(tempmem);
                            resultinfo = "";
                            return true;
                        }
                        catch (Exception ex)
                        {
                            resultinfo = ex.Message;
                            return false;
                        }
                    }
                    else
                    {
                        resultinfo = "";
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Any other failure, such as a send timeout or a bad address, is reported with
                // this prefix and the exception text.
                resultinfo = "操作异常:" + ex.Message;
                return false;
            }
            finally
            {
                if (sockctrl != null && sockctrl.Connected)
                {
                    sockctrl.Shutdown(SocketShutdown.Both);
                    sockctrl.Close();
                }
            }
        }

        /// <summary>
        /// 获取视频列表
        /// </summary>
        /// <param name="listvidoinfo">视频列表</param>
        /// <param name="resultinfo">错误信息</param>
        /// <returns></returns>
        public bool GetVideoListInfo(out List<videoinfodata> listvidoinfo, out string resultinfo)
        {
            // listvidoinfo stays null on every path that fails before a reply arrives.
            listvidoinfo = null;
            resultinfo = "";
            Socket sockctrl = null;

            try
            {
                #region 建立socket连接

                try
                {
                    if (sockctrl != null)
                    {
                        sockctrl.Shutdown(SocketShutdown.Both);
                        sockctrl.Close();
                    }

                    if (string.IsNullOrEmpty(ip) || port < 0)
                        return false;

                    var endPoint = new IPEndPoint(IPAddress.Parse(ip), port);
                    sockctrl = new System.Net.Sockets.Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    sockctrl.Connect(endPoint);
                }
                catch (SocketException sockEx)
                {
                    resultinfo = sockEx.Message;
                    return false;
                }

                #endregion 建立socket连接

                // Collects decoded text across reads, so a delimiter split between two reads is
                // still found once both parts have arrived.
                var builder = new StringBuilder();

                //需要发送的数据
                CmdGetVideoListInfo sendInfo = new CmdGetVideoListInfo();
                // The command has no fields set by this method; the peer returns its whole video
                // list.
                var jsonstr = JsonConvert.SerializeObject(sendInfo, Newtonsoft.Json.Formatting.None);
                if (string.IsNullOrEmpty(jsonstr))
                {
                    resultinfo = "json序列化错误";
                    return false;
                }
                jsonstr += key;
                var jsonByte = Encoding.UTF8.GetBytes(jsonstr);
                int sent = 0;
                // Sets a 15 s limit for sends. No receive limit is set, so the reads below wait
                // for data or for the peer to close.
                sockctrl.SendTimeout = 15000;
                sent = sockctrl.Send(jsonByte, jsonByte.Length, SocketFlags.None);
                while (sent < jsonByte.Length)//确保信息发送
                {
                    sent = sockctrl.Send(jsonByte, jsonByte.Length, SocketFlags.None);
                }

                //接受返回的数据

                byte[] Recdata = new byte[1024];
                // Example reply: a JSON array followed by "&?&", which may arrive across several
                // reads.
                int rec = sockctrl.Receive(Recdata, Recdata.Length, SocketFlags.None);

                // A zero-byte first read means the peer closed without answering; resultinfo then
                // carries the no-response message.
                if (rec > 0)
                {
                    // An empty list is prepared before parsing. A successful parse replaces it
                    // with the deserialized list.
                    listvidoinfo = new List<videoinfodata>();
                    while (rec > 0)
                    {
                        //将字节数据转换为字符串
                        builder.Append(Encoding.UTF8.GetString(Recdata, 0, rec));
                        var getrec = builder.ToString();
                        // The first complete record ends the call. For buffered text "[...]&?&",
                        // end is the index of the delimiter, strResult is the array text, and any
                        // text after the delimiter is ignored.
                        while (getrec.IndexOf(key) > -1)
                        {
                            //得到返回的字符串记录
                            int end = getrec.IndexOf(key);
                            //重builder中移除掉已得到的记录
                            builder.Remove(0, end + key.Length);
                            //取得完整的结果信息
                            string strResult = getrec.Substring(0, end);
                            try
                            {
                                // Text that is not a JSON array of videoinfodata throws inside
                                // Json.NET and becomes false with that message. A literal "null"
                                // reply deserializes to null and still returns true.
                                listvidoinfo = JsonConvert.DeserializeObject<List<videoinfodata>>(strResult);
                                return true;
                            }
                            catch (Exception ex)
                            {
                                resultinfo = ex.Message;
                                return false;
                            }
                        }
                        //继续接收下去
                        rec = sockctrl.Receive(Recdata, Recdata.Length, SocketFlags.None);
                        // The peer closed before a full record arrived, so the connection-error
                        // text is set.
                        if (rec <= 0)
                        {
                            resultinfo = "socket服务端连接错误";
                            if (listvidoinfo.Count > 0)
                                return true;
                            return false;
                        }
                    }
                    resultinfo = "socket未接收到返回信息";
                    return false;
                }
                else
                {
                    // The peer sent nothing at all in reply to the request.
                    resultinfo = "服务器端未响应";
                    return false;
                }
            }
            catch (Exception ex)
            {
                resultinfo = "操作异常:" + ex.Message;
                return false;
            }
            finally
            {
                if (sockctrl != null && sockctrl.Connected)
                {
                    sockctrl.Shutdown(SocketShutdown.Both);
                    sockctrl.Close();
                }
            }
        }

        /// <summary>
        /// 添加视频
        /// </summary>
        /// <param name="VideoName">视频文件名称</param>
        /// <param name="VideoPath">视频文件全路径</param>
        /// <param name="resultinfo">错误信息</param>
        /// <returns>成功true 失败false</returns>
        public bool AddNewVideoToPhone(string VideoName, string VideoPath, out string resultinfo, ref BackgroundWorker work, ref BackWorker back_work)
        {
            // resultinfo stays empty on every cancellation path, so a caller that sees false with
            // no message can check the worker's cancellation state.
            resultinfo = "";
            Socket sockctrl = null;

            try
            {
                // work is read throughout but never changed. CancellationPending is checked before
                // any validation or I/O, so an already-cancelled job returns at once.
                if (work.CancellationPending)
                    return false;

                #region 入参校验

                // Both the name given to the peer and the local path are required before any
                // connection is made.
                if (string.IsNullOrEmpty(VideoName) || string.IsNullOrEmpty(VideoPath))
                {
                    resultinfo = "参数错误";
                    return false;
                }

                #endregion 入参校验

                #region 建立socket连接

                try
                {
                    if (sockctrl != null)
                    {
                        sockctrl.Shutdown(SocketShutdown.Both);
                        sockctrl.Close();
                    }

                    if (string.IsNullOrEmpty(ip) || port < 0)
                        return false;

                    var endPoint = new IPEndPoint(IPAddress.Parse(ip), port);
                    sockctrl = new System.Net.Sockets.Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    // Last cancellation check before the blocking Connect call.
                    if (work.CancellationPending)
                        return false;
                    sockctrl.Connect(endPoint);
                }
                catch (SocketException sockEx)
                {
                    resultinfo = sockEx.Message;
                    return false;
                }

                #endregion 建立socket连接

                // From here on, each cancellation check shuts down and closes the socket itself
                // before returning false.
                if (work.CancellationPending)
                {
                    if (sockctrl != null)
                    {
                        sockctrl.Shutdown(SocketShutdown.Both);
                        sockctrl.Close();
                    }
                    return false;
                }

                // FileInfo.Length throws FileNotFoundException for a missing file; the outer catch
                // reports it with its prefix. The size is taken now and announced in the command,
                // so it is the length the peer expects.
                FileInfo finfo = new FileInfo(VideoPath);
                var builder = new StringBuilder();
                long totalsize = finfo.Length;
                //需要发送的数据
                CmdAddVideo sendInfo = new CmdAddVideo();
                sendInfo.name = VideoName;//要创建的文件名
                // The length is sent as decimal text: a 1048576-byte file sends "1048576".
                sendInfo.size = finfo.Length.ToString();//文件大小

                if (work.CancellationPending)
                {
                    if (sockctrl != null)
                    {
                        sockctrl.Shutdown(SocketShutdown.Both);
                        sockctrl.Close();
                    }
                    return false;
                }
                var jsonstr = JsonConvert.SerializeObject(sendInfo, Newtonsoft.Json.Formatting.None);
                if (string.IsNullOrEmpty(jsonstr))
                {
                    resultinfo = "json序列化错误";
                    return false;
                }
                jsonstr += key;
                var jsonByte = Encoding.UTF8.GetBytes(jsonstr);
                int sent = 0;
                // Sets a 30 s limit for every send, covering both the command and each file chunk.
                sockctrl.SendTimeout = 30000;

                if (work.CancellationPending)
                {
                    if (sockctrl != null)
                    {
                        sockctrl.Shutdown(SocketShutdown.Both);
                        sockctrl.Close();
                    }
                    return false;
                }
                sent = sockctrl.Send(jsonByte, jsonByte.Length, SocketFlags.None);
                while (sent < jsonByte.Length)//确保信息发送
                {
                    sent = sockctrl.Send(jsonByte, jsonByte.Length, SocketFlags.None);//重新发送需要注意的是接受端也需要处理
                    if (work.CancellationPending)
                    {
                        if (sockctrl != null)
                        {
                            sockctrl.Shutdown(SocketShutdown.Both);
                            sockctrl.Close();
                        }
                        return false;
                    }
                }

                if (work.CancellationPending)
                {
                    if (sockctrl != null)
                    {
                        sockctrl.Shutdown(SocketShutdown.Both);
                        sockctrl.Close();
                    }
                    return false;
                }

                //发送的数据
                Thread.Sleep(500);
                FileStream fs = null;
                try
                {
                    // The one-argument-mode FileStream constructor opens with read/write access. A
                    // read-only file, or one another process holds for writing, therefore throws
                    // here and is reported through er.Message.
                    fs = new FileStream(VideoPath, FileMode.Open);
                    // The on-disk file name is what progress events report here. The book and
                    // picture uploads report the caller-supplied name instead.
                    string upfilename = Path.GetFileName(VideoPath);

                    byte[] databyte = new byte[1024];
                    // The file is read in 1024-byte chunks, so a 10 MB file needs 10240 reads and
                    // sends.
                    int readLen = fs.Read(databyte, 0, databyte.Length);
                    long currlen = 0;
                    while (readLen > 0)
                    {
                        // Pausing takes effect between chunks: while IsPaused is set, the loop
                        // blocks on back_work.ManualReset until it is signalled, then checks for
                        // cancellation before sending.
                        if (back_work.IsPaused)
                            back_work.ManualReset.WaitOne();

                        // A cancel during the transfer closes both the socket and the file before
                        // returning false. The peer then sees the stream end early.
                        if (work.CancellationPending)
                        {
                            if (sockctrl != null)
                            {
                                sockctrl.Shutdown(SocketShutdown.Both);
                                sockctrl.Close();
                            }
                            if (fs != null)
                                fs.Close();
                            return false;
                        }

                        // Sends readLen bytes, not the buffer size, so the last partial chunk
                        // carries only real file data. A 2500-byte file goes out as 1024, 1024 and
                        // 452 bytes.
                        int sendLen = sockctrl.Send(databyte, readLen, SocketFlags.None);
                        int conttimes = 0;
                        while (sendLen < readLen && conttimes < 3)
                        {
                            if (work.CancellationPending)
                            {
                                if (sockctrl != null)
                                {
                                    sockctrl.Shutdown(SocketShutdown.Both);
                                    sockctrl.Close();
                                }
                                if (fs != null)
                                    fs.Close();
                                return false;
                            }
                            sendLen = sockctrl.Send(databyte, readLen, SocketFlags.None);
                            conttimes++;
                        }
                        // currlen counts the bytes read from the file so far and is the figure
                        // reported to listeners.
                        currlen += readLen;
                        if (conttimes > 3)
                        {
                            resultinfo = "发送数据失败";
                            return false;
                        }

                        // Events are raised only when there are subscribers and the size is
                        // positive. The size check keeps the percentage below from dividing by
                        // zero.
                        if (UpFileEvent != null && totalsize > 0)
                        {
                            UpFileEventArgs tempup = new UpFileEventArgs();
                            tempup.FileType = (int)eUPFileType.视频;
                            tempup.FileName = upfilename;
                            tempup.UpTotal = currlen;
                            // currlen is long, so currlen * 100 cannot overflow as int arithmetic
                            // would above about 21 MB. Example: 512000 of 1024000 bytes gives 50.
                            tempup.Percent = (int)(currlen * 100 / totalsize);
                            // BeginInvoke hands the event to a thread-pool thread, so this loop
                            // does not wait for handlers. Handlers therefore run concurrently with
                            // the upload and must marshal any UI work themselves.
                            UpFileEvent.BeginInvoke(this, tempup, null, null);
                        }

                        readLen = fs.Read(databyte, 0, databyte.Length);
                    }
                    // The file is closed before waiting for the verdict, so it is released even if
                    // the peer is slow to answer.
                    if (fs != null)
                        fs.Close();
                }
                catch (Exception er)
                {
                    if (fs != null)
                        fs.Close();
                    resultinfo = er.Message;
                    return false;
                }

                // After the whole file, exactly one delimited text reply is expected, holding the
                // peer's verdict.
                byte[] Recdata = new byte[1024];

                if (work.CancellationPending)
                {
                    if (sockctrl != null)
                    {
                        sockctrl.Shutdown(SocketShutdown.Both);
                        sockctrl.Close();
                    }
                    return false;
                }
                // No receive timeout is set, so this waits until the peer answers or closes the
                // connection.
                int rec = sockctrl.Receive(Recdata, Recdata.Length, SocketFlags.None);

                if (rec > 0)
                {
                    while (rec > 0)
                    {
                        if (work.CancellationPending)
                        {
                            if (sockctrl != null)
                            {
                                sockctrl.Shutdown(SocketShutdown.Both);
                                sockctrl.Close();
                            }
                            return false;
                        }
                        //将字节数据转换为字符串
                        builder.Append(Encoding.UTF8.GetString(Recdata, 0, rec));
                        var getrec = builder.ToString();
                        while (getrec.IndexOf(key) > -1)
                        {
                            //得到返回的字符串记录
                            int end = getrec.IndexOf(key);
                            //重builder中移除掉已得到的记录
                            builder.Remove(0, end + key.Length);
                            //取得完整的结果信息
                            string strResult = getrec.Substring(0, end);
                            try
                            {
                                // Convert.ToBoolean accepts "True" or "False" in any letter case,
                                // with surrounding whitespace. Other text throws FormatException,
                                // which is returned as false with the message.
                                return Convert.ToBoolean(strResult);
                            }
                            catch (Exception ex)
                            {
                                resultinfo = ex.Message;
                                return false;
                            }
                        }
                        //继续接收下去
                        rec = sockctrl.Receive(Recdata, Recdata.Length, SocketFlags.None);
                        if (rec <= 0)
                        {
                            resultinfo = "socket服务端连接错误";
                            // The connection closed before a delimiter arrived, so no verdict
                            // exists.
                            return false;
                        }
                    }
                    resultinfo = "socket未接收到返回信息";
                    return false;
                }
                else
                {
                    resultinfo = "服务器端未响应";
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Failures outside the inner handlers, such as a send timeout, are reported with
                // this prefix.
                resultinfo = "操作异常:" + ex.Message;
                return false;
            }
            finally
            {
                if (sockctrl != null && sockctrl.Connected)
                {
                    sockctrl.Shutdown(SocketShutdown.Both);
                    sockctrl.Close();
                }
            }
        }

        /// <summary>
        /// 删除电视端上的视频
        /// </summary>
        /// <param name="Filepath">视频文件全路径</param>
        /// <param name="resultinfo">错误信息</param>
        /// <returns>成功true 失败false</returns>
        public bool DelVideoFromPhone(string Filepath, out string resultinfo)
        {
            // resultinfo is defined before any return. A missing ip or negative port returns false
            // with it left empty.
            resultinfo = "";
            Socket sockctrl = null;
            try
            {
                #region 入参校验

                // An empty path is rejected before connecting.
                if (string.IsNullOrEmpty(Filepath))
                {
                    resultinfo = "参数错误";
                    return false;
                }

                #endregion 入参校验

                #region 建立socket连接

                try
                {
                    if (sockctrl != null)
                    {
                        sockctrl.Shutdown(SocketShutdown.Both);
                        sockctrl.Close();
                    }

                    if (string.IsNullOrEmpty(ip) || port < 0)
                        return false;

                    var endPoint = new IPEndPoint(IPAddress.Parse(ip), port);
                    sockctrl = new System.Net.Sockets.Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    sockctrl.Connect(endPoint);
                }
                catch (SocketException sockEx)
                {
                    resultinfo = sockEx.Message;
                    return false;
                }

                #endregion 建立socket连接

                var builder = new StringBuilder();

                //需要发送的数据
                CmdDelVideo sendInfo = new CmdDelVideo();
                // The path is sent as given; which item the peer deletes depends only on this
                // text.
                sendInfo.path = Filepath;
                var jsonstr = JsonConvert.SerializeObject(sendInfo, Newtonsoft.Json.Formatting.None);
                if (string.IsNullOrEmpty(jsonstr))
                {
                    resultinfo = "json序列化错误";
                    return false;
                }
                jsonstr += key;
                var jsonByte = Encoding.UTF8.GetBytes(jsonstr);
                int sent = 0;
                // Sets a 30 s limit for sends. Reads have no limit and wait for the peer.
                sockctrl.SendTimeout = 30000;
                sent = sockctrl.Send(jsonByte, jsonByte.Length, SocketFlags.None);
                while (sent < jsonByte.Length)//确保信息发送
                {
                    sent = sockctrl.Send(jsonByte, jsonByte.Length, SocketFlags.None);
                }

                //接受返回的数据

                byte[] Recdata = new byte[1024];
                // The reply is a single delimited boolean, for example "True&?&".
                int rec = sockctrl.Receive(Recdata, Recdata.Length, SocketFlags.None);

                if (rec > 0)
                {
                    while (rec > 0)
                    {
                        //将字节数据转换为字符串
                        builder.Append(Encoding.UTF8.GetString(Recdata, 0, rec));
                        var getrec = builder.ToString();
                        // Only the first complete record counts: for "True&?&", end is 4 and
                        // strResult is "True".
                        while (getrec.IndexOf(key) > -1)
                        {
                            //得到返回的字符串记录
                            int end = getrec.IndexOf(key);
                            //重builder中移除掉已得到的记录
                            builder.Remove(0, end + key.Length);
                            //取得完整的结果信息
                            string strResult = getrec.Substring(0, end);
                            try
                            {
                                // "True" means the peer reports the deletion done. "False" or
                                // unparseable text yields false, and the parse error text is
                                // stored in the latter case.
                                return Convert.ToBoolean(strResult);
                            }
                            catch (Exception ex)
                            {
                                resultinfo = ex.Message;
                                return false;
                            }
                        }
                        //继续接收下去
                        rec = sockctrl.Receive(Recdata, Recdata.Length, SocketFlags.None);
                        if (rec <= 0)
                        {
                            resultinfo = "socket服务端连接错误";
                            // The peer closed before sending a full reply.
                            return false;
                        }
                    }
                    resultinfo = "socket未接收到返回信息";
                    return false;
                }
                else
                {
                    resultinfo = "服务器端未响应";
                    return false;
                }
            }
            catch (Exception ex)
            {
                resultinfo = "操作异常:" + ex.Message;
                return false;
            }
            finally
            {
                if (sockctrl != null && sockctrl.Connected)
                {
                    sockctrl.Shutdown(SocketShutdown.Both);
                    sockctrl.Close();
                }
            }
        }

        /// <summary>
        /// 获取图书列表
        /// </summary>
        /// <param name="listbookinfo">图书列表</param>
        /// <param name="resultinfo">错误信息</param>
        /// <returns></returns>
        public bool GetBookList(out List<bookinfodata> listbookinfo, out string resultinfo)
        {
            // listbookinfo stays null on failures that happen before a reply is parsed.
            listbookinfo = null;
            resultinfo = "";
            Socket sockctrl = null;

            try
            {
                #region 建立socket连接

                try
                {
                    if (sockctrl != null)
                    {
                        sockctrl.Shutdown(SocketShutdown.Both);
                        sockctrl.Close();
                    }

                    if (string.IsNullOrEmpty(ip) || port < 0)
                        return false;

                    var endPoint = new IPEndPoint(IPAddress.Parse(ip), port);
                    sockctrl = new System.Net.Sockets.Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    sockctrl.Connect(endPoint);
                }
                catch (SocketException sockEx)
                {
                    resultinfo = sockEx.Message;
                    return false;
                }

                #endregion 建立socket连接

                // Accumulates decoded reply text until the delimiter appears.
                var builder = new StringBuilder();

                //需要发送的数据
                CmdGetbookList sendInfo = new CmdGetbookList();
                // The book-list command has no fields set by this method.
                var jsonstr = JsonConvert.SerializeObject(sendInfo, Newtonsoft.Json.Formatting.None);
                if (string.IsNullOrEmpty(jsonstr))
                {
                    resultinfo = "json序列化错误";
                    return false;
                }
                jsonstr += key;
                var jsonByte = Encoding.UTF8.GetBytes(jsonstr);
                int sent = 0;
                // Sets a 30 s limit for sends. Receives have no limit.
                sockctrl.SendTimeout = 30000;
                sent = sockctrl.Send(jsonByte, jsonByte.Length, SocketFlags.None);
                while (sent < jsonByte.Length)//确保信息发送
                {
                    sent = sockctrl.Send(jsonByte, jsonByte.Length, SocketFlags.None);
                }

                //接受返回的数据

                byte[] Recdata = new byte[1024];
                // The first read decides between the parsing loop and the no-response branch.
                int rec = sockctrl.Receive(Recdata, Recdata.Length, SocketFlags.None);

                if (rec > 0)
                {
                    // The empty list is replaced by the parsed result on success.
                    listbookinfo = new List<bookinfodata>();
                    while (rec > 0)
                    {
                        //将字节数据转换为字符串
                        builder.Append(Encoding.UTF8.GetString(Recdata, 0, rec));
                        var getrec = builder.ToString();
                        // The first delimited record is the whole answer; later text is ignored.
                        while (getrec.IndexOf(key) > -1)
                        {
                            //得到返回的字符串记录
                            int end = getrec.IndexOf(key);
                            //重builder中移除掉已得到的记录
                            builder.Remove(0, end + key.Length);
                            //取得完整的结果信息
                            string strResult = getrec.Substring(0, end);
                            try
                            {
                                // The record must be a JSON array of bookinfodata. A literal
                                // "null" reply gives a null list with true.
                                listbookinfo = JsonConvert.DeserializeObject<List<bookinfodata>>(strResult);
                                return true;
                            }
                            catch (Exception ex)
                            {
                                // A parse failure sets the list back to null, so callers see null
                                // rather than the empty list made above.
                                listbookinfo = null;
                                resultinfo = ex.Message;
                                return false;
                            }
                        }
                        //继续接收下去
                        rec = sockctrl.Receive(Recdata, Recdata.Length, SocketFlags.None);
                        if (rec <= 0)
                        {
                            // The stream ended before a complete record arrived.
                            resultinfo = "socket服务端连接错误";
                            if (listbookinfo.Count > 0)
                                return true;
                            return false;
                        }
                    }
                    resultinfo = "socket未接收到返回信息";
                    return false;
                }
                else
                {
                    // Nothing came back for the request.
                    resultinfo = "服务器端未响应";
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Other exceptions are reported with the prefix and message.
                resultinfo = "操作异常:" + ex.Message;
                return false;
            }
            finally
            {
                if (sockctrl != null && sockctrl.Connected)
                {
                    sockctrl.Shutdown(SocketShutdown.Both);
                    sockctrl.Close();
                }
            }
        }

        /// <summary>
        /// 添加图书
        /// </summary>
        /// <param name="bookName">图书名称</param>
        /// <param name="bookpath">图书文件全路径</param>
        /// <param name="resultinfo">错误信息</param>
        /// <returns>成功true 失败false</returns>
        public bool AddNewBookToPhone(string bookName, string bookpath, out string resultinfo, ref BackgroundWorker work, ref BackWorker back_work)
        {
            // resultinfo stays empty on cancellation, which separates cancel from a reported
            // error.
            resultinfo = "";
            Socket sockctrl = null;

            try
            {
                // A cancelled job returns before validation or any I/O.
                if (work.CancellationPending)
                    return false;

                #region 入参校验

                // Both the target name and the local path are required.
                if (string.IsNullOrEmpty(bookName) || string.IsNullOrEmpty(bookpath))
                {
                    resultinfo = "参数错误";
                    return false;
                }

                #endregion 入参校验

                #region 建立socket连接

                try
                {
                    if (sockctrl != null)
                    {
                        sockctrl.Shutdown(SocketShutdown.Both);
                        sockctrl.Close();
                    }

                    if (string.IsNullOrEmpty(ip) || port < 0)
                        return false;

                    var endPoint = new IPEndPoint(IPAddress.Parse(ip), port);
                    sockctrl = new System.Net.Sockets.Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    // Last chance to stop before the blocking Connect.
                    if (work.CancellationPending)
                        return false;
                    sockctrl.Connect(endPoint);
                }
                catch (SocketException sockEx)
                {
                    resultinfo = sockEx.Message;
                    return false;
                }

                #endregion 建立socket连接

                // A missing file throws here, after the connection is open; the outer catch
                // reports the exception text without a prefix.
                FileInfo finfo = new FileInfo(bookpath);
                var builder = new StringBuilder();
                //需要发送的数据
                Communication.CmdAddNewBook sendInfo = new CmdAddNewBook();
                // Captured once; used both in the command and as the denominator for progress
                // percentages.
                long totalsize = finfo.Length;
                sendInfo.name = bookName;//要创建的文件名
                // The size is announced as decimal text so the peer knows how many raw bytes
                // follow the command.
                sendInfo.size = finfo.Length.ToString();//文件大小

                if (work.CancellationPending)
                {
                    if (sockctrl != null)
                    {
                        sockctrl.Shutdown(SocketShutdown.Both);
                        sockctrl.Close();
                    }
                    return false;
                }

                var jsonstr = JsonConvert.SerializeObject(sendInfo, Newtonsoft.Json.Formatting.None);
                if (string.IsNullOrEmpty(jsonstr))
                {
                    resultinfo = "json序列化错误";
                    return false;
                }
                jsonstr += key;
                var jsonByte = Encoding.UTF8.GetBytes(jsonstr);
                int sent = 0;

                //每次从文件读取1024个字节发送

                sockctrl.SendTimeout = 30000;
                // Cancelling after connect closes the socket here before anything is sent.
                if (work.CancellationPending)
                {
                    if (sockctrl != null)
                    {
                        sockctrl.Shutdown(SocketShutdown.Both);
                        sockctrl.Close();
                    }
                    return false;
                }
                // The command goes first on the stream; raw file bytes follow it after the pause
                // below.
                sent = sockctrl.Send(jsonByte, jsonByte.Length, SocketFlags.None);
                while (sent < jsonByte.Length)//确保信息发送
                {
                    if (work.CancellationPending)
                    {
                        if (sockctrl != null)
                        {
                            sockctrl.Shutdown(SocketShutdown.Both);
                            sockctrl.Close();
                        }
                        return false;
                    }
                    sent = sockctrl.Send(jsonByte, jsonByte.Length, SocketFlags.None);//重新发送需要注意的是接受端也需要处理
                }

                Thread.Sleep(1000);//休眠1秒等待接收端的连接与重置------------文件传输

                FileStream fs = null;
                try
                {
                    // Opened with read/write access by default, so read-only or locked files fail
                    // here; the exception message is returned.
                    fs = new FileStream(bookpath, FileMode.Open);
                    byte[] databyte = new byte[1024];
                    // Chunks are 1024 bytes, and the last one carries only the bytes actually
                    // read.
                    int readLen = fs.Read(databyte, 0, databyte.Length);
                    long currlen = 0;
                    while (readLen > 0)
                    {
                        // Pause is honoured only at chunk boundaries, by blocking on
                        // back_work.ManualReset.
                        if (back_work.IsPaused)
                            back_work.ManualReset.WaitOne();

                        // Cancel closes the socket and the file before returning false with an
                        // empty message.
                        if (work.CancellationPending)
                        {
                            if (sockctrl != null)
                            {
                                sockctrl.Shutdown(SocketShutdown.Both);
                                sockctrl.Close();
                            }
                            if (fs != null)
                                fs.Close();
                            return false;
                        }
                        // Sends exactly readLen bytes from the start of the buffer.
                        int sendLen = sockctrl.Send(databyte, readLen, SocketFlags.None);
                        int conttimes = 0;
                        while (sendLen < readLen && conttimes < 3)
                        {
                            if (work.CancellationPending)
                            {
                                if (sockctrl != null)
                                {
                                    sockctrl.Shutdown(SocketShutdown.Both);
                                    sockctrl.Close();
                                }
                                if (fs != null)
                                    fs.Close();
                                return false;
                            }
                            sendLen = sockctrl.Send(databyte, readLen, SocketFlags.None);
                            conttimes++;
                        }
                        // Adds the chunk size to the running count used for progress.
                        currlen += readLen;
                        if (conttimes > 3)
                        {
                            resultinfo = "发送数据失败";
                            return false;
                        }

                        // Subscribers are required, and a zero-length file reports no progress,
                        // which also avoids a division by zero.
                        if (UpFileEvent != null && totalsize > 0)
                        {
                            UpFileEventArgs tempup = new UpFileEventArgs();
                            // Tags the event as a book upload and reports the caller-supplied
                            // bookName rather than the disk file name.
                            tempup.FileType = (int)eUPFileType.图书;
                            tempup.FileName = bookName;
                            tempup.UpTotal = currlen;
                            // Example: 300 KB (307200 bytes) sent of a 1 MB (1048576-byte) book
                            // gives 307200 * 100 / 1048576 = 29, since integer division truncates.
                            tempup.Percent = (int)(currlen * 100 / totalsize);
                            // Raised synchronously, so handlers run on this method's thread and
                            // the next chunk waits until they return.
                            UpFileEvent(this, tempup);
                        }

                        readLen = fs.Read(databyte, 0, databyte.Length);
                    }
                    // The file is released before waiting for the peer's verdict.
                    if (fs != null)
                        fs.Close();
                }
                catch (Exception er)
                {
                    if (fs != null)
                        fs.Close();
                    resultinfo = er.Message;
                    return false;
                }

                #region SOCKET接收结果

                // The verdict arrives as delimited text after the last byte of the file.
                byte[] Recdata = new byte[1024];
                if (work.CancellationPending)
                {
                    if (sockctrl != null) { sockctrl.Shutdown(SocketShutdown.Both); sockctrl.Close(); }
                    return false;
                }
                // Blocks until the peer replies or closes the connection.
                int rec = sockctrl.Receive(Recdata, Recdata.Length, SocketFlags.None);
                if (rec > 0)
                {
                    while (rec > 0)
                    {
                        if (work.CancellationPending)
                        {
                            if (sockctrl != null) { sockctrl.Shutdown(SocketShutdown.Both); sockctrl.Close(); }
                            return false;
                        }
                        //将字节数据转换为字符串
                        builder.Append(Encoding.UTF8.GetString(Recdata, 0, rec));
                        var getrec = builder.ToString();
                        // Only the first complete record is used; its text is the verdict.
                        while (getrec.IndexOf(key) > -1)
                        {
                            //得到返回的字符串记录
                            int end = getrec.IndexOf(key);
                            //重builder中移除掉已得到的记录
                            builder.Remove(0, end + key.Length);
                            //取得完整的结果信息
                            string strResult = getrec.Substring(0, end);
                            try
                            {
                                // "True" or "False" in any letter case is accepted; other text
                                // throws and is reported.
                                return Convert.ToBoolean(strResult);
                            }
                            catch (Exception ex)
                            {
                                resultinfo = ex.Message;
                                return false;
                            }
                        }
                        //继续接收下去
                        rec = sockctrl.Receive(Recdata, Recdata.Length, SocketFlags.None);
                        if (rec <= 0)
                        {
                            // Connection closed before a verdict arrived.
                            resultinfo = "socket服务端连接错误";
                            return false;
                        }
                    }
                    resultinfo = "socket未接收到返回信息";
                    return false;
                }
                else
                {
                    resultinfo = "服务器端未响应";
                    return false;
                }

                #endregion SOCKET接收结果
            }
            catch (Exception er)
            {
                // Unlike several sibling methods, this handler reports the bare exception message
                // without a prefix.
                resultinfo = er.Message;
                return false;
            }
            finally
            {
                if (sockctrl != null && sockctrl.Connected)
                {
                    sockctrl.Shutdown(SocketShutdown.Both);
                    sockctrl.Close();
                }
            }
        }

        /// <summary>
        /// 删除电视端上的图书
        /// </summary>
        /// <param name="Filepath">图书文件全路径</param>
        /// <param name="resultinfo">错误信息</param>
        /// <returns>成功true 失败false</returns>
        public bool DelBookFromPhone(string Filepath, out string resultinfo)
        {
            // resultinfo is defined up front. A missing ip or negative port returns false with it
            // left empty.
            resultinfo = "";
            Socket sockctrl = null;
            try
            {
                #region 入参校验

                // An empty path is rejected without connecting.
                if (string.IsNullOrEmpty(Filepath))
                {
                    resultinfo = "参数错误";
                    return false;
                }

                #endregion 入参校验

                #region 建立socket连接

                try
                {
                    if (sockctrl != null)
                    {
                        sockctrl.Shutdown(SocketShutdown.Both);
                        sockctrl.Close();
                    }

                    if (string.IsNullOrEmpty(ip) || port < 0)
                        return false;

                    var endPoint = new IPEndPoint(IPAddress.Parse(ip), port);
                    sockctrl = new System.Net.Sockets.Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    sockctrl.Connect(endPoint);
                }
                catch (SocketException sockEx)
                {
                    resultinfo = sockEx.Message;
                    return false;
                }

                #endregion 建立socket连接

                var builder = new StringBuilder();
                //需要发送的数据
                CmdDelBook sendInfo = new CmdDelBook();
                // The remote path is sent as given to identify the book to delete.
                sendInfo.path = Filepath;
                var jsonstr = JsonConvert.SerializeObject(sendInfo, Newtonsoft.Json.Formatting.None);
                if (string.IsNullOrEmpty(jsonstr))
                {
                    resultinfo = "json序列化错误";
                    return false;
                }
                jsonstr += key;
                var jsonByte = Encoding.UTF8.GetBytes(jsonstr);
                int sent = 0;
                // Sets a 30 s limit for sends. Receives wait without a limit.
                sockctrl.SendTimeout = 30000;
                sent = sockctrl.Send(jsonByte, jsonByte.Length, SocketFlags.None);
                while (sent < jsonByte.Length)//确保信息发送
                {
                    sent = sockctrl.Send(jsonByte, jsonByte.Length, SocketFlags.None);
                }

                //接受返回的数据

                byte[] Recdata = new byte[1024];
                // The reply is one delimited boolean.
                int rec = sockctrl.Receive(Recdata, Recdata.Length, SocketFlags.None);

                if (rec > 0)
                {
                    while (rec > 0)
                    {
                        //将字节数据转换为字符串
                        builder.Append(Encoding.UTF8.GetString(Recdata, 0, rec));
                        var getrec = builder.ToString();
                        // The first delimited record decides the result.
                        while (getrec.IndexOf(key) > -1)
                        {
                            //得到返回的字符串记录
                            int end = getrec.IndexOf(key);
                            //重builder中移除掉已得到的记录
                            builder.Remove(0, end + key.Length);
                            //取得完整的结果信息
                            string strResult = getrec.Substring(0, end);
                            try
                            {
                                // Accepts "True"/"False" in any letter case; other text throws
                                // FormatException and is reported.
                                return Convert.ToBoolean(strResult);
                            }
                            catch (Exception ex)
                            {
                                resultinfo = ex.Message;
                                return false;
                            }
                        }
                        //继续接收下去
                        rec = sockctrl.Receive(Recdata, Recdata.Length, SocketFlags.None);
                        if (rec <= 0)
                        {
                            // The peer ended the connection before its verdict was complete.
                            resultinfo = "socket服务端连接错误";
                            return false;
                        }
                    }
                    resultinfo = "socket未接收到返回信息";
                    return false;
                }
                else
                {
                    resultinfo = "服务器端未响应";
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Other failures are reported with the prefix and the exception message.
                resultinfo = "操作异常:" + ex.Message;
                return false;
            }
            finally
            {
                if (sockctrl != null && sockctrl.Connected)
                {
                    sockctrl.Shutdown(SocketShutdown.Both);
                    sockctrl.Close();
                }
            }
        }

        /// <summary>
        /// 获取壁纸列表
        /// </summary>
        /// <param name="picNamelist">壁纸列表</param>
        /// <param name="resultinfo">错误信息</param>
        /// <returns>成功true 失败false</returns>
        public bool GetPicNameList(out List<pictureItemInfo> picNamelist, int PicType, out string resultinfo)
        {
            // picNamelist stays null on any failure before a parsed reply.
            picNamelist = null;
            resultinfo = "";
            Socket sockctrl = null;

            try
            {
                #region 入参校验

                // Only type 0 or 1 is accepted; other values return false before connecting.
                if (PicType < 0 || PicType > 1)
                {
                    resultinfo = "参数错误";
                    return false;
                }

                #endregion 入参校验

                #region 建立socket连接

                try
                {
                    if (sockctrl != null)
                    {
                        sockctrl.Shutdown(SocketShutdown.Both);
                        sockctrl.Close();
                    }

                    if (string.IsNullOrEmpty(ip) || port < 0)
                        return false;

                    var endPoint = new IPEndPoint(IPAddress.Parse(ip), port);
                    sockctrl = new System.Net.Sockets.Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    sockctrl.Connect(endPoint);
                }
                catch (SocketException sockEx)
                {
                    resultinfo = sockEx.Message;
                    return false;
                }

                #endregion 建立socket连接

                var builder = new StringBuilder();

                //需要发送的数据
                CmdGetPicNameList sendInfo = new CmdGetPicNameList();
                // The picture type is forwarded unchanged; the peer uses it to choose which list
                // to return.
                sendInfo.type = PicType;
                var jsonstr = JsonConvert.SerializeObject(sendInfo, Newtonsoft.Json.Formatting.None);
                if (string.IsNullOrEmpty(jsonstr))
                {
                    resultinfo = "json序列化错误";
                    return false;
                }
                jsonstr += key;
                var jsonByte = Encoding.UTF8.GetBytes(jsonstr);
                int sent = 0;
                // Sets a 30 s limit for sends. Receives have none.
                sockctrl.SendTimeout = 30000;
                sent = sockctrl.Send(jsonByte, jsonByte.Length, SocketFlags.None);
                while (sent < jsonByte.Length)//确保信息发送
                {
                    sent = sockctrl.Send(jsonByte, jsonByte.Length, SocketFlags.None);
                }

                //接受返回的数据

                byte[] Recdata = new byte[1024];
                // The first read decides between parsing and the no-response result.
                int rec = sockctrl.Receive(Recdata, Recdata.Length, SocketFlags.None);

                if (rec > 0)
                {
                    // Placeholder list, replaced by the deserialized result on success.
                    picNamelist = new List<pictureItemInfo>();
                    while (rec > 0)
                    {
                        //将字节数据转换为字符串
                        builder.Append(Encoding.UTF8.GetString(Recdata, 0, rec));
                        var getrec = builder.ToString();
                        // The first complete record ends the call and any later text is ignored.
                        while (getrec.IndexOf(key) > -1)
                        {
                            //得到返回的字符串记录
                            int end = getrec.IndexOf(key);
                            //重builder中移除掉已得到的记录
                            builder.Remove(0, end + key.Length);
                            //取得完整的结果信息
                            string strResult = getrec.Substring(0, end);
                            try
                            {
                                // The record must be a JSON array of pictureItemInfo. A literal
                                // "null" yields null with true.
                                picNamelist = JsonConvert.DeserializeObject<List<pictureItemInfo>>(strResult);
                                return true;
                            }
                            catch (Exception ex)
                            {
                                // A failed parse resets the list to null and reports the error
                                // text.
                                picNamelist = null;
                                resultinfo = ex.Message;
                                return false;
                            }
                        }
                        //继续接收下去
                        rec = sockctrl.Receive(Recdata, Recdata.Length, SocketFlags.None);
                        if (rec <= 0)
                        {
                            // The peer closed before a complete record arrived.
                            resultinfo = "socket服务端连接错误";
                            if (picNamelist.Count > 0)
                                return true;
                            return false;
                        }
                    }
                    resultinfo = "socket未接收到返回信息";
                    return false;
                }
                else
                {
                    resultinfo = "服务器端未响应";
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Exception text is reported here without a prefix.
                resultinfo = ex.Message;
                return false;
            }
            finally
            {
                if (sockctrl != null && sockctrl.Connected)
                {
                    sockctrl.Shutdown(SocketShutdown.Both);
                    sockctrl.Close();
                }
            }
        }

        /// <summary>
        /// 添加壁纸
        /// </summary>
        /// <param name="PicName">壁纸名称</param>
        /// <param name="Picpath">壁纸文件全路径</param>
        /// <param name="resultinfo">错误信息</param>
        /// <returns>成功true 失败false</returns>
        public bool AddNewPicture(string PicName, string Picpath, out string resultinfo, ref BackgroundWorker work, ref BackWorker back_work)
        {
            // Cancel paths leave resultinfo empty, so callers can tell cancellation from reported
            // errors.
            resultinfo = "";
            Socket sockctrl = null;

            try
            {
                // Returns at once if cancellation was requested before the call.
                if (work.CancellationPending)
                    return false;

                #region 入参校验

                // The name given to the peer and the local path must both be present.
                if (string.IsNullOrEmpty(PicName) || string.IsNullOrEmpty(Picpath))
                {
                    resultinfo = "参数错误";
                    return false;
                }

                #endregion 入参校验

                #region 建立socket连接

                try
                {
                    if (sockctrl != null)
                    {
                        sockctrl.Shutdown(SocketShutdown.Both);
                        sockctrl.Close();
                    }

                    if (string.IsNullOrEmpty(ip) || port < 0)
                        return false;

                    var endPoint = new IPEndPoint(IPAddress.Parse(ip), port);
                    sockctrl = new System.Net.Sockets.Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    // Last cancellation check before the blocking Connect.
                    if (work.CancellationPending)
                        return false;
                    sockctrl.Connect(endPoint);
                }
                catch (SocketException sockEx)
                {
                    resultinfo = sockEx.Message;
                    return false;
                }

                #endregion 建立socket连接

                // A missing file throws here and is reported by the outer catch.
                FileInfo finfo = new FileInfo(Picpath);
                var builder = new StringBuilder();
                //需要发送的数据
                Communication.CmdAddNewPic sendInfo = new CmdAddNewPic();
                // The length at this moment is both announced to the peer and used as the progress
                // denominator.
                long totalsize = finfo.Length;
                sendInfo.name = PicName;//要创建的文件名
                sendInfo.size = finfo.Length.ToString();//文件大小
                var jsonstr = JsonConvert.SerializeObject(sendInfo, Newtonsoft.Json.Formatting.None);
                if (string.IsNullOrEmpty(jsonstr))
                {
                    resultinfo = "json序列化错误";
                    return false;
                }
                jsonstr += key;
                var jsonByte = Encoding.UTF8.GetBytes(jsonstr);
                int sent = 0;

                //每次从文件读取1024个字节发送

                sockctrl.SendTimeout = 30000;
                // Cancelling now closes the socket before the command is sent.
                if (work.CancellationPending)
                {
                    if (sockctrl != null) { sockctrl.Shutdown(SocketShutdown.Both); sockctrl.Close(); }
                    return false;
                }
                // The command precedes the raw image bytes on the same stream.
                sent = sockctrl.Send(jsonByte, jsonByte.Length, SocketFlags.None);
                while (sent < jsonByte.Length)//确保信息发送
                {
                    if (work.CancellationPending)
                    {
                        if (sockctrl != null) { sockctrl.Shutdown(SocketShutdown.Both); sockctrl.Close(); }
                        return false;
                    }
                    sent = sockctrl.Send(jsonByte, jsonByte.Length, SocketFlags.None);//重新发送需要注意的是接受端也需要处理
                }

                #region 发送文件数据

                // Waits one second between the command and the file data.
                Thread.Sleep(1000);//休眠1秒等待接收端的连接与重置------------文件传输

                FileStream fs = null;
                try
                {
                    // Opened with the default read/write access, so a read-only image file throws
                    // here and its message is returned.
                    fs = new FileStream(Picpath, FileMode.Open);
                    byte[] databyte = new byte[1024];
                    int readLen = fs.Read(databyte, 0, databyte.Length);
                    long currlen = 0;
                    while (readLen > 0)
                    {
                        // Pause is honoured between chunks by blocking on back_work.ManualReset.
                        if (back_work.IsPaused)
                            back_work.ManualReset.WaitOne();

                        // Cancel during the transfer closes the socket and the file and returns
                        // false.
                        if (work.CancellationPending)
                        {
                            if (sockctrl != null)
                            {
                                sockctrl.Shutdown(SocketShutdown.Both);
                                sockctrl.Close();
                            }
                            if (fs != null)
                                fs.Close();
                            return false;
                        }
                        // Sends only the bytes read, so the final short chunk carries no stale
                        // buffer data.
                        int sendLen = sockctrl.Send(databyte, readLen, SocketFlags.None);
                        int conttimes = 0;
                        while (sendLen < readLen && conttimes < 3)
                        {
                            if (work.CancellationPending)
                            {
                                if (sockctrl != null) { sockctrl.Shutdown(SocketShutdown.Both); sockctrl.Close(); }
                                if (fs != null) fs.Close();
                                return false;
                            }
                            sendLen = sockctrl.Send(databyte, readLen, SocketFlags.None);
                            conttimes++;
                        }
                        // Running byte count for progress reporting.
                        currlen += readLen;
                        if (conttimes > 3)
                        {
                            resultinfo = "发送数据失败";
                            return false;
                        }

                        // Progress is reported only with subscribers and a positive size, which
                        // keeps the division below valid.
                        if (UpFileEvent != null && totalsize > 0)
                        {
                            UpFileEventArgs tempup = new UpFileEventArgs();
                            // Tags the event as a wallpaper upload and reports the caller-supplied
                            // PicName.
                            tempup.FileType = (int)eUPFileType.壁纸;
                            tempup.FileName = PicName;
                            tempup.UpTotal = currlen;
                            // Example: 2048 of 8192 bytes gives 25.
                            tempup.Percent = (int)(currlen * 100 / totalsize);
                            // Invoked synchronously; the next chunk is read only after every
                            // handler returns.
                            UpFileEvent(this, tempup);
                        }

                        readLen = fs.Read(databyte, 0, databyte.Length);
                    }
                    // The image file is released before the reply is awaited.
                    if (fs != null)
                        fs.Close();
                }
                catch (Exception er)
                {
                    if (fs != null)
                        fs.Close();
                    resultinfo = er.Message;
                    return false;
                }

                #endregion 发送文件数据

                #region 接受返回的信息

                // One delimited boolean reply is expected after the data.
                byte[] Recdata = new byte[1024];
                if (work.CancellationPending)
                {
                    if (sockctrl != null)
                    {
                        sockctrl.Shutdown(SocketShutdown.Both); sockctrl.Close();
                    }
                    return false;
                }
                // Blocks until the peer answers or closes the connection.
                int rec = sockctrl.Receive(Recdata, Recdata.Length, SocketFlags.None);
                if (rec > 0)
                {
                    while (rec > 0)
                    {
                        if (work.CancellationPending)
                        {
                            if (sockctrl != null) { sockctrl.Shutdown(SocketShutdown.Both); sockctrl.Close(); }
                            return false;
                        }
                        //将字节数据转换为字符串
                        builder.Append(Encoding.UTF8.GetString(Recdata, 0, rec));
                        var getrec = builder.ToString();
                        // The first complete record carries the verdict.
                        while (getrec.IndexOf(key) > -1)
                        {
                            //得到返回的字符串记录
                            int end = getrec.IndexOf(key);
                            //重builder中移除掉已得到的记录
                            builder.Remove(0, end + key.Length);
                            //取得完整的结果信息
                            string strResult = getrec.Substring(0, end);
                            try
                            {
                                // Case-insensitive "True"/"False" is accepted; other text throws
                                // and is reported.
                                return Convert.ToBoolean(strResult);
                            }
                            catch (Exception ex)
                            {
                                resultinfo = ex.Message;
                                return false;
                            }
                        }
                        //继续接收下去
                        rec = sockctrl.Receive(Recdata, Recdata.Length, SocketFlags.None);
                        if (rec <= 0)
                        {
                            // The stream ended before the verdict was complete.
                            resultinfo = "socket服务端连接错误";
                            return false;
                        }
                    }
                    resultinfo = "socket未接收到返回信息";
                    return false;
                }
                else
                {
                    resultinfo = "服务器端未响应";
                    return false;
                }

                #endregion 接受返回的信息
            }
            catch (Exception er)
            {
                // Exceptions here are reported without a prefix.
                resultinfo = er.Message;
                return false;
            }
            finally
            {
                if (sockctrl != null && sockctrl.Connected)
                {
                    sockctrl.Shutdown(SocketShutdown.Both);
                    sockctrl.Close();
                }
            }
        }

        /// <summary>
        /// 删除电视端上的壁纸
        /// </summary>
        /// <param name="Filepath">壁纸文件全路径</param>
        /// <param name="resultinfo">错误信息</param>
        /// <returns>成功true 失败false</returns>
        public bool DelPictureFromPhone(string Filepath, out string resultinfo)
        {
            // resultinfo is defined up front. A missing ip or negative port returns false with it
            // empty.
            resultinfo = "";
            Socket sockctrl = null;
            try
            {
                #region 入参校验

                // An empty path is rejected before connecting.
                if (string.IsNullOrEmpty(Filepath))
                {
                    resultinfo = "参数错误";
                    return false;
                }

                #endregion 入参校验

                #region 建立socket连接

                try
                {
                    if (sockctrl != null)
                    {
                        sockctrl.Shutdown(SocketShutdown.Both);
                        sockctrl.Close();
                    }

                    if (string.IsNullOrEmpty(ip) || port < 0)
                        return false;

                    var endPoint = new IPEndPoint(IPAddress.Parse(ip), port);
                    sockctrl = new System.Net.Sockets.Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    sockctrl.Connect(endPoint);
                }
                catch (SocketException sockEx)
                {
                    resultinfo = sockEx.Message;
                    return false;
                }

                #endregion 建立socket连接

                var builder = new StringBuilder();

                //需要发送的数据
                CmdDelPic sendInfo = new Communication.CmdDelPic();
                // The remote path of the wallpaper is sent as given.
                sendInfo.path = Filepath;
                var jsonstr = JsonConvert.SerializeObject(sendInfo, Newtonsoft.Json.Formatting.None);
                if (string.IsNullOrEmpty(jsonstr))
                {
                    resultinfo = "json序列化错误";
                    return false;
                }
                jsonstr += key;
                var jsonByte = Encoding.UTF8.GetBytes(jsonstr);
                int sent = 0;
                // Sets a 30 s limit for sends. Reads wait without a limit.
                sockctrl.SendTimeout = 30000;
                sent = sockctrl.Send(jsonByte, jsonByte.Length, SocketFlags.None);
                while (sent < jsonByte.Length)//确保信息发送
                {
                    sent = sockctrl.Send(jsonByte, jsonByte.Length, SocketFlags.None);
                }

                //接受返回的数据

                byte[] Recdata = new byte[1024];
                // A single delimited boolean is expected in reply.
                int rec = sockctrl.Receive(Recdata, Recdata.Length, SocketFlags.None);

                if (rec > 0)
                {
                    while (rec > 0)
                    {
                        //将字节数据转换为字符串
                        builder.Append(Encoding.UTF8.GetString(Recdata, 0, rec));
                        var getrec = builder.ToString();
                        // The first complete record decides the result.
                        while (getrec.IndexOf(key) > -1)
                        {
                            //得到返回的字符串记录
                            int end = getrec.IndexOf(key);
                            //重builder中移除掉已得到的记录
                            builder.Remove(0, end + key.Length);
                            //取得完整的结果信息
                            string strResult = getrec.Substring(0, end);
                            try
                            {
                                // "True" or "False" in any letter case is accepted; other text is
                                // reported as an error.
                                return Convert.ToBoolean(strResult);
                            }
                            catch (Exception ex)
                            {
                                resultinfo = ex.Message;
                                return false;
                            }
                        }
                        //继续接收下去
                        rec = sockctrl.Receive(Recdata, Recdata.Length, SocketFlags.None);
                        if (rec <= 0)
                        {
                            // The connection closed before a full reply arrived.
                            resultinfo = "socket服务端连接错误";
                            return false;
                        }
                    }
                    resultinfo = "socket未接收到返回信息";
                    return false;
                }
                else
                {
                    resultinfo = "服务器端未响应";
                    return false;
                }
            }
            catch (Exception er)
            {
                // Reported without a prefix.
                resultinfo = er.Message;
                return false;
            }
            finally
            {
                if (sockctrl != null && sockctrl.Connected)
                {
                    sockctrl.Shutdown(SocketShutdown.Both);
                    sockctrl.Close();
                }
            }
        }

        /// <summary>
        /// Decodes the size header used by the binary replies from the first eight bytes of b.
        /// Callers pass the buffer of the first receive, so the header must sit at its start, and b
        /// needs at least eight elements or indexing throws IndexOutOfRangeException.
        /// </summary>
        public long byte2Long(byte[] b)
        {
            return (b[0] & 0xFF) << 24 | (b[1] & 0xFF) << 16 | (b[2] & 0xFF) << 8 | b[3] & 0xFF |
                    (b[4] & 0xFF) << 24 | (b[5] & 0xFF) << 16 | (b[6] & 0xFF) << 8 | b[7] & 0xFF;
        }

        /// <summary>
        /// Fetches one image by remote path. itype 0 returns it as decoded, and itype 1 returns it
        /// redrawn into a small fixed-size bitmap.
        /// </summary>
        public bool GetPicImageInfo(out Image picData, string Filepath, int itype, out string resultinfo)
        {
            resultinfo = "";
            picData = null;
            Socket sockctrl = null;
            try
            {
                #region 入参校验

                // Needs a non-empty path and itype 0 or 1; anything else returns false before
                // connecting.
                if (string.IsNullOrEmpty(Filepath) || itype < 0 || itype > 1)
                {
                    resultinfo = "参数错误";
                    return false;
                }

                #endregion 入参校验

                #region 建立socket连接

                try
                {
                    if (sockctrl != null)
                    {
                        sockctrl.Shutdown(SocketShutdown.Both);
                        sockctrl.Close();
                    }

                    if (string.IsNullOrEmpty(ip) || port < 0)
                        return false;

                    var endPoint = new IPEndPoint(IPAddress.Parse(ip), port);
                    sockctrl = new System.Net.Sockets.Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    sockctrl.Connect(endPoint);
                }
                catch (SocketException sockEx)
                {
                    resultinfo = sockEx.Message;
                    return false;
                }

                #endregion 建立socket连接

                // Holds the payload for decoding. For itype 0 the returned Image depends on it, so
                // it is left open.
                MemoryStream tempmem = new MemoryStream();
                //需要发送的数据
                Communication.CmdGetPicImg sendInfo = new Communication.CmdGetPicImg();
                sendInfo.path = Filepath;
                // itype is both sent to the peer and used below to decide whether to scale.
                sendInfo.type = itype;
                var jsonstr = JsonConvert.SerializeObject(sendInfo, Newtonsoft.Json.Formatting.None);
                if (string.IsNullOrEmpty(jsonstr))
                {
                    resultinfo = "json序列化错误";
                    return false;
                }
                jsonstr += key;
                var jsonByte = Encoding.UTF8.GetBytes(jsonstr);
                int sent = 0;
                // Sets a 30 s limit for sends. Receives have no limit.
                sockctrl.SendTimeout = 30000;
                sent = sockctrl.Send(jsonByte, jsonByte.Length, SocketFlags.None);
                while (sent < jsonByte.Length)//确保信息发送
                {
                    sent = sockctrl.Send(jsonByte, jsonByte.Length, SocketFlags.None);
                }

                //接受返回的数据

                byte[] Recdata = new byte[1024];
                // The first read must begin with the 8-byte size header, followed by payload.
                int rec = sockctrl.Receive(Recdata, Recdata.Length, SocketFlags.None);

                bool firstRe = false;
                long filesize = 0;
                long totalsize = 0;
                if (rec > 0)
                {
                    while (rec > 0)
                    {
                        if (firstRe == false)
                        {
                            // Example: a first read of 600 bytes sets filesize from the header,
                            // writes 592 payload bytes and sets totalsize to 592.
                            filesize = byte2Long(Recdata);
                            tempmem.Write(Recdata, 8, rec - 8);
                            totalsize = rec - 8;
                            firstRe = true;
                        }
                        else
                        {
                            tempmem.Write(Recdata, 0, rec);
                            totalsize += rec;
                        }
                        // Stops once the declared size is reached or passed.
                        if (totalsize >= filesize)
                            break;
                        //继续接收下去
                        rec = sockctrl.Receive(Recdata, Recdata.Length, SocketFlags.None);
                        // The peer closed early; the exact-size check below then fails.
                        if (rec <= 0)
                            break;
                    }

                    // Decoding happens only on an exact byte match; any mismatch returns false
                    // with no message.
                    if (tempmem.Length > 0 && totalsize == filesize)
                    {
                        try
                        {
                            // Rewinds after writing so decoding starts at the first payload byte.
                            tempmem.Position = 0;
                            Image img = Image.FromStream(tempmem);
                            if (itype == 1)//缩放图片功能用
                            {
                                // Portrait target is 169 by 208; the dimensions swap below for
                                // wider-than-tall images, and a square image stays portrait.
                                int width = 169;
                                int height = 208;
                                if (img.Width > img.Height)
                                {
                                    // Example: a 1920 by 1080 source becomes a 208 by 169 bitmap.
                                    width = 208;
                                    height = 169;
                                }
                                Bitmap bitmap = new Bitmap(width, height);
                                Graphics graph = Graphics.FromImage(bitmap);
                                graph.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Bilinear;
                                graph.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                                // Draws the whole source into the whole target, so the picture is
                                // stretched to fit: 1000 by 800 scales by 0.208 horizontally and
                                // 0.21125 vertically.
                                graph.DrawImage(img, new Rectangle(0, 0, bitmap.Width, bitmap.Height), new Rectangle(0, 0, img.Width, img.Height), GraphicsUnit.Pixel);
                                graph.Save();
                                graph.Dispose();
                                // The source is disposed because only the new bitmap is returned,
                                // and the bitmap does not depend on tempmem.
                                img.Dispose();
                                picData = bitmap;
                            }
                            else
                            {
                                // The full-size image is returned as decoded and still reads from
                                // tempmem, which therefore stays open.
                                picData = img;
                            }

                            resultinfo = "";
                            return true;
                        }
                        catch (Exception ex)
                        {
                            // Decode or drawing failures return false with the exception message.
                            resultinfo = ex.Message;
                            return false;
                        }
                    }
                    else
                    {
                        resultinfo = "";
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Other exceptions are reported without a prefix.
                resultinfo = ex.Message;
                return false;
            }
            finally
            {
                if (sockctrl != null && sockctrl.Connected)
                {
                    sockctrl.Shutdown(SocketShutdown.Both);
                    sockctrl.Close();
                }
            }
        }

        /// <summary>
        /// Receives a remote file by path and streams it straight to SaveFilePath/FileName on disk,
        /// reporting progress through ExportEvent.
        /// </summary>
        public bool ExportFile(int ExportFileType, string FileName, string FilePath, string SaveFilePath, out string resultinfo)
        {
            resultinfo = "";
            Socket sockctrl = null;
            try
            {
                // Types 0 to 3 pass this check; the switch below decides which of them are
                // handled.
                if (ExportFileType < 0 || ExportFileType > 3)
                {
                    resultinfo = "参数错误";
                    return false;
                }

                #region 建立socket连接

                try
                {
                    if (sockctrl != null)
                    {
                        sockctrl.Shutdown(SocketShutdown.Both);
                        sockctrl.Close();
                    }

                    if (string.IsNullOrEmpty(ip) || port < 0)
                        return false;

                    var endPoint = new IPEndPoint(IPAddress.Parse(ip), port);
                    sockctrl = new System.Net.Sockets.Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    sockctrl.Connect(endPoint);
                }
                catch (SocketException sockEx)
                {
                    resultinfo = sockEx.Message;
                    return false;
                }

                #endregion 建立socket连接

                FileStream writefs;
                try
                {
                    // FileMode.Create truncates an existing file of the same name. The file is
                    // opened before the type switch, so it exists on disk whichever branch runs.
                    writefs = new FileStream(Path.Combine(SaveFilePath, FileName), FileMode.Create, FileAccess.Write);
                }
                catch (Exception ex)
                {
                    resultinfo = ex.Message;
                    return false;
                }
                if (writefs == null)
                {
                    resultinfo = "创建文件失败";
                    return false;
                }

                // Type 0 is handled below; any other value falls to the default branch, which
                // closes the output file and reports an unsupported type.
                switch (ExportFileType)
                {
                    case 0://壁纸
                        //需要发送的数据
                        Communication.CmdGetPicImg sendInfo = new Communication.CmdGetPicImg();
                        sendInfo.path = FilePath;
                        // Type 0 asks for the full-size image bytes, the same request
                        // GetPicImageInfo sends for itype 0.
                        sendInfo.type = 0;
                        var jsonstr = JsonConvert.SerializeObject(sendInfo, Newtonsoft.Json.Formatting.None);
                        if (string.IsNullOrEmpty(jsonstr))
                        {
                            resultinfo = "json序列化错误";
                            return false;
                        }
                        jsonstr += key;
                        var jsonByte = Encoding.UTF8.GetBytes(jsonstr);
                        int sent = 0;
                        // Sets a 30 s limit for sends. Reads wait without a limit.
                        sockctrl.SendTimeout = 30000;
                        sent = sockctrl.Send(jsonByte, jsonByte.Length, SocketFlags.None);
                        while (sent < jsonByte.Length)//确保信息发送
                        {
                            sent = sockctrl.Send(jsonByte, jsonByte.Length, SocketFlags.None);
                        }

                        //接受返回的数据

                        byte[] Recdata = new byte[1024];
                        // The first read carries the 8-byte size header ahead of the data.
                        int rec = sockctrl.Receive(Recdata, Recdata.Length, SocketFlags.None);
                        bool firstRe = false;
                        long filesize = 0;
                        long totalsize = 0;

                        if (rec > 0)
                        {
                            while (rec > 0)
                            {
                                if (firstRe == false)
                                {
                                    // The header bytes are skipped; only the payload after offset
                                    // 8 is written to the file.
                                    filesize = byte2Long(Recdata);
                                    writefs.Write(Recdata, 8, rec - 8);
                                    // Flushing after every chunk pushes received data to disk as
                                    // it arrives instead of holding it in the FileStream buffer.
                                    writefs.Flush();
                                    totalsize = rec - 8;
                                    firstRe = true;
                                }
                                else
                                {
                                    writefs.Write(Recdata, 0, rec);
                                    writefs.Flush();
                                    totalsize += rec;
                                }

                                // Reported synchronously after every chunk, with the running byte
                                // count. The filesize check prevents a division by zero; a
                                // 4096-byte file after a first chunk of 1016 bytes reports 24.
                                if (ExportEvent != null && filesize != 0)
                                {
                                    ExportFileEventArgs export = new ExportFileEventArgs();
                                    export.FileName = FileName;
                                    export.FileType = ExportFileType;
                                    export.Percent = (int)(totalsize * 100 / filesize);
                                    export.ExportTotal = totalsize;
                                    ExportEvent.Invoke(this, export);
                                }

                                // Stops as soon as the declared size is reached.
                                if (totalsize >= filesize)
                                    break;
                                //继续接收下去
                                rec = sockctrl.Receive(Recdata, Recdata.Length, SocketFlags.None);
                                // The peer closed early, leaving totalsize short of filesize.
                                if (rec <= 0)
                                    break;
                            }
                        }

                        // The output file is closed on both outcomes before the result is decided.
                        writefs.Flush();
                        writefs.Close();

                        // Success requires the byte count to match the header exactly.
                        if (totalsize == filesize)
                        {
                            if (ExportEvent != null && filesize != 0)
                            {
                                ExportFileEventArgs export = new ExportFileEventArgs();
                                export.FileName = FileName;
                                export.FileType = ExportFileType;
                                export.Percent = (int)(totalsize * 100 / filesize);
                                // A final completion event runs asynchronously through BeginInvoke
                                // and carries FileName, FileType and Percent, but not ExportTotal.
                                ExportEvent.BeginInvoke(this, export, null, null);
                            }
                            try
                            {
                                resultinfo = "";
                                return true;
                            }
                            catch (Exception ex)
                            {
                                resultinfo = ex.Message;
                                return false;
                            }
                        }
                        else
                        {
                            // A size mismatch returns false with an empty message.
                            resultinfo = "";
                            return false;
                        }

                    default:
                        // Releases the output file before reporting the unsupported type.
                        writefs.Close();
                        resultinfo = "不支持的导出类型";
                        return false;
                }
            }
            catch (Exception ex)
            {
                // Other exceptions are reported without a prefix.
                resultinfo = ex.Message;
                return false;
            }
            finally
            {
                if (sockctrl != null && sockctrl.Connected)
                {
                    sockctrl.Shutdown(SocketShutdown.Both);
                    sockctrl.Close();
                }
            }
        }

        /// <summary>
        /// 获取手机详细信息
        /// </summary>
        /// <returns></returns>
        public PhoneInfo GetPhoneDetailInfo()
        {
            // Sends a parameterless info request; any failure yields default(PhoneInfo) instead of
            // an exception.
            var msg = new CmdGetPhoneInfo();
            return GetPhoneData<PhoneInfo, CmdGetPhoneInfo>(msg);
        }

        /// <summary>
        /// 获取应用列表
        /// </summary>
        /// <returns></returns>
        public List<appinfoNamedata> GetAppListInfo(int type)
        {
            // type is forwarded unchanged. A failed request returns null, since the default of a
            // List is null.
            var msg = new CmdGetAppInfo
            {
                type = type,
            };
            return GetPhoneData<List<appinfoNamedata>, CmdGetAppInfo>(msg);
        }

        /// <summary>
        /// 获取联系人列表
        /// </summary>
        /// <param name="type">查询类型（0全部；1黑名单）</param>
        /// <returns></returns>
        public List<Contact> GetContactList(int type)
        {
            // Returns null, not an empty list, when the request fails, so callers must tell null
            // apart from a genuinely empty contact list.
            var msg = new CmdGetContactList
            {
                type = type,
            };
            return GetPhoneData<List<Contact>, CmdGetContactList>(msg);
        }

        /// <summary>
        /// 获取手机音乐列表
        /// </summary>
        /// <returns></returns>
        public List<Music> GetMusicList()
        {
            // Returns null on any failure, including a reply that is not a JSON array of Music.
            var msg = new CmdGetMusicList();
            return GetPhoneData<List<Music>, CmdGetMusicList>(msg);
        }

        /// <summary>
        /// 导出歌曲
        /// </summary>
        /// <param name="path"></param>
        /// <param name="progress"></param>
        /// <param name="write"></param>
        /// <returns></returns>
        public bool ExportMusic(string path, SetProgress progress, WriteFile write)
        {
            // The remote path goes into the command, and each received chunk is handed to write.
            // progress is called without a null check inside GetPhoneBigData, so passing null ends
            // the call with false.
            var cmd = new CmdExportMusic { path = path };
            return GetPhoneBigData(cmd, progress, write);
        }

        /// <summary>
        /// 增加歌曲
        /// </summary>
        /// <param name="path">文件名</param>
        /// <returns></returns>
        public bool AddMusic(string path)
        {
            // A bool result cannot tell failure from refusal: a dropped connection, an unparseable
            // reply and a "False" reply all return false.
            var cmd = new CmdScannerMusic { path = path };
            return GetPhoneData<bool, CmdScannerMusic>(cmd);
        }

        /// <summary>
        /// 增加歌曲
        /// </summary>
        /// <param name="name"></param>
        /// <param name="size"></param>
        /// <param name="progress"></param>
        /// <param name="read"></param>
        /// <returns></returns>
        public bool AddMusic(string name, long size, SetProgress progress, ReadFile read, WorkCancel cancel, WorkPause pause)
        {
            // size is sent in the command and also serves as the byte count the upload must reach.
            // A file that reads shorter than this ends in false.
            var cmd = new CmdAddMusic { name = name, size = size };
            return AddBigDataToPhone(cmd, size, progress, read, cancel, pause);
        }

        /// <summary>
        /// 删除歌曲
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public bool DeleteMusic(DeleteMusicInfo info)
        {
            // info is dereferenced outside any try block, so a null argument throws
            // NullReferenceException to the caller.
            var cmd = new CmdDeleteMusic { musicid = info.id, path = info.path };
            return GetPhoneData<bool, CmdDeleteMusic>(cmd);
        }

        /// <summary>
        /// 发送设置强制推送应用包名列表
        /// </summary>
        /// <param name="userId">用户ID</param>
        /// <param name="provinceId">省ID</param>
        /// <param name="packageName">应用包名列表</param>
        /// <returns></returns>
        public bool SendPackageNameList(string userId, string provinceId, List<string> packageName)
        {
            // The three values are copied into the command as given, and the peer's reply is read
            // as a boolean.
            var cmd = new CmdSendForceAppPackage
            {
                userid = userId,
                provinceid = provinceId,
                packagename = packageName
            };
            return GetPhoneData<bool, CmdSendForceAppPackage>(cmd);
        }

        /// <summary>
        /// 建立socket连接通道
        /// </summary>
        /// <returns></returns>
        private Socket GetSocket()
        {
            // Returns a connected socket, or null on any failure. Callers treat null as "cannot
            // reach the endpoint".
            Socket sock = null;
            try
            {
                // Unlike the inline connection blocks, a port of zero is also rejected here,
                // before any socket is created.
                if (string.IsNullOrEmpty(ip) || port <= 0)
                {
                    return sock;
                }
                IPEndPoint endPoint = new IPEndPoint(IPAddress.Parse(ip), port);
                sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                sock.Connect(endPoint);
                // Both sends and receives on this socket give up after 60 s. A silent peer makes
                // Receive throw SocketException, which each helper's catch turns into false or a
                // default value.
                sock.SendTimeout = 60000;
                sock.ReceiveTimeout = 60000;
            }
            catch
            {
                // A socket that was created but failed to connect is closed here so its handle is
                // released; the exception itself is discarded.
                if (sock != null)
                    sock.Close();
                sock = null;
            }
            return sock;
        }

        /// <summary>
        /// 公共请求手机数据的接口
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="D"></typeparam>
        /// <param name="send"></param>
        /// <returns></returns>
        private T GetPhoneData<T, D>(D send)
        {
            // Generic request-reply helper: sends one command object and turns the first delimited
            // reply into T. Every failure path returns default(T) and never throws.
            Socket socket = null;
            try
            {
                #region 连接socket

                // A null socket means the address was missing or the connection failed; no error
                // detail reaches the caller.
                socket = GetSocket();
                if (socket == null)
                {
                    return default(T);
                }

                #endregion 连接socket

                #region 发送指令

                // The command is serialized compactly and the delimiter appended, the same framing
                // the inline methods use.
                var json = JsonConvert.SerializeObject(send, Newtonsoft.Json.Formatting.None);
                if (string.IsNullOrEmpty(json))
                {
                    return default(T);
                }
                json += key;
                byte[] buffer = Encoding.UTF8.GetBytes(json);
                int sendLen = socket.Send(buffer, buffer.Length, SocketFlags.None);
                while (sendLen < buffer.Length)
                {
                    sendLen = socket.Send(buffer, buffer.Length - sendLen, SocketFlags.None);
                }

                #endregion 发送指令

                #region 接受返回结果

                // Decoded reply text is accumulated here until the delimiter has arrived.
                StringBuilder builder = new StringBuilder();

                //接受返回的数据
                byte[] Recdata = new byte[1024];
                int rec = 0;
                do
                {
                    // With the 60 s receive limit from GetSocket, a silent peer throws here, and
                    // the outer catch returns default(T).
                    rec = socket.Receive(Recdata, Recdata.Length, SocketFlags.None);
                    if (rec <= 0)
                    {
                        break;
                    }

                    // Example: reads of "Tr" and then "ue&?&" accumulate to "True&?&", the
                    // delimiter is found, and jsonStr becomes "True".
                    builder.Append(Encoding.UTF8.GetString(Recdata, 0, rec));
                    var getrec = builder.ToString();
                    //将字节数据转换为字符串
                    if (getrec.IndexOf(key) >= 0)
                    {
                        //得到返回的字符串记录
                        int end = getrec.IndexOf(key);
                        //重builder中移除掉已得到的记录
                        builder.Remove(0, end + key.Length);
                        //取得完整的结果信息
                        var jsonStr = getrec.Substring(0, end);
                        try
                        {
                            // Boolean replies are plain "True"/"False" text, which is not always
                            // valid JSON, so they go through Convert.ToBoolean. ChangeType then
                            // gives an object that casts back to T.
                            if (typeof(T) == typeof(bool))
                            {
                                return (T)Convert.ChangeType(Convert.ToBoolean(jsonStr), typeof(T));
                            }
                            // Other result types are read as JSON. A literal "null" reply gives
                            // default(T) just as a failure does.
                            return JsonConvert.DeserializeObject<T>(jsonStr);
                        }
                        catch
                        {
                            // Parse errors are swallowed and reported only as default(T).
                            return default(T);
                        }
                    }
                } while (rec > 0);

                // Reached when the peer closes before any delimiter arrives.
                return default(T);

                #endregion 接受返回结果
            }
            catch
            {
                // Any exception, including timeouts and address parse errors, becomes default(T).
                return default(T);
            }
            finally
            {
                if (socket != null && socket.Connected)
                {
                    socket.Shutdown(SocketShutdown.Both);
                    socket.Close();
                }
            }
        }

        /// <summary>
        /// 公共请求手机数据的接口
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="send">命令</param>
        /// <param name="progress">进度通知</param>
        /// <param name="writefile">写文件</param>
        /// <returns></returns>
        public bool GetPhoneBigData<T>(T send, SetProgress progress, WriteFile writefile)
        {
            // Downloads a binary reply of any length: sends the command, reads an 8-byte size
            // header, then passes each received chunk to writefile while reporting progress.
            // progress and writefile must both be non-null, because they are called without
            // checks.
            Socket socket = null;
            try
            {
                #region 连接socket

                socket = GetSocket();
                if (socket == null)
                {
                    return false;
                }

                #endregion 连接socket

                #region 发送指令

                // The same compact JSON and delimiter framing as the other requests.
                var json = JsonConvert.SerializeObject(send, Newtonsoft.Json.Formatting.None);
                if (string.IsNullOrEmpty(json))
                {
                    return false;
                }
                json += key;
                byte[] buffer = Encoding.UTF8.GetBytes(json);
                int sendLen = socket.Send(buffer, buffer.Length, SocketFlags.None);
                while (sendLen < buffer.Length)
                {
                    sendLen = socket.Send(buffer, buffer.Length - sendLen, SocketFlags.None);
                }

                #endregion 发送指令

                #region 接受返回结果

                /*
                 * 数据处理时延处理;
                 */
                byte[] filesize = new byte[8];
                int rec = 0;

                //确保接收信息完整
                do
                {
                    rec = socket.Receive(filesize, rec, filesize.Length - rec, SocketFlags.None);
                } while (rec < filesize.Length && rec > 0);
                // Decodes the expected payload length from the header bytes.
                long size = byte2Long(filesize);

                // A size of zero or less returns false, so an empty remote file counts as a
                // failure.
                if (size <= 0)
                {
                    return false;
                }
                // ProgressInfo is a value type whose fields are assigned before each report; index
                // and num stay 0 throughout.
                ProgressInfo info;
                info.numerator = 0;
                info.denominator = size;
                info.index = 0;
                info.num = 0;
                // Reports 0 of size before any payload, so listeners can set up their range first.
                progress(info);
                long currentsize = 0;
                //接受返回的数据
                byte[] Recdata = new byte[1024];

                rec = 0;
                do
                {
                    // Waits up to 60 s per read because of the timeout set in GetSocket.
                    rec = socket.Receive(Recdata, Recdata.Length, SocketFlags.None);
                    // Take(rec) copies only the bytes just received, so stale data from earlier
                    // reads never reaches writefile. When rec is 0, an empty array is passed once
                    // before the loop ends.
                    writefile(Recdata.Take(rec).ToArray());
                    currentsize += rec;
                    info.numerator = currentsize;
                    info.denominator = size;
                    info.index = 0;
                    info.num = 0;
                    progress(info);
                } while (currentsize < size && rec > 0);

                // Succeeds once at least size bytes have arrived: for size 3000, reads of 1024,
                // 1024 and 952 give 3000 and true. A stream that ends early returns false.
                return currentsize >= size;

                #endregion 接受返回结果
            }
            catch
            {
                return false;
            }
            finally
            {
                if (socket != null && socket.Connected)
                {
                    socket.Shutdown(SocketShutdown.Both);
                    socket.Close();
                }
            }
        }

        /// <summary>
        /// 公共请求手机数据的接口
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="send">命令</param>
        /// <param name="fileSize">文件大小</param>
        /// <param name="progress">进度通知</param>
        /// <param name="readFile">读文件</param>
        /// <param name="cancel">是否取消</param>
        /// <param name="pause">暂停</param>
        /// <returns></returns>
        public bool AddBigDataToPhone<T>(T send, long fileSize, SetProgress progress, ReadFile readFile, WorkCancel cancel, WorkPause pause)
        {
            // readFile and cancel are required; progress and pause may be null and are skipped
            // when absent.
            if (readFile == null || cancel == null)
            {
                return false;
            }
            Socket socket = null;
            try
            {
                #region 连接socket

                socket = GetSocket();
                if (socket == null)
                {
                    return false;
                }

                #endregion 连接socket

                #region 发送指令

                // The upload command is framed like every other request: compact JSON plus the
                // delimiter.
                var json = JsonConvert.SerializeObject(send, Newtonsoft.Json.Formatting.None);
                if (string.IsNullOrEmpty(json))
                {
                    return false;
                }
                json += key;
                byte[] buffer = Encoding.UTF8.GetBytes(json);
                int sendLen = socket.Send(buffer, buffer.Length, SocketFlags.None);
                while (sendLen < buffer.Length)
                {
                    sendLen = socket.Send(buffer, buffer.Length - sendLen, SocketFlags.None);
                }

                StringBuilder builder = new StringBuilder();

                //接受返回的数据
                byte[] Recdata = new byte[1024];
                int rec = 0;
                string str;
                // Before any file data is sent, the peer must accept the command with a delimited
                // boolean: "False" or unparseable text returns false, and "True" leaves this loop
                // to start the transfer.
                do
                {
                    rec = socket.Receive(Recdata, Recdata.Length, SocketFlags.None);
                    if (rec <= 0)
                    {
                        break;
                    }

                    builder.Append(Encoding.UTF8.GetString(Recdata, 0, rec));
                    var getrec = builder.ToString();
                    //将字节数据转换为字符串
                    if (getrec.IndexOf(key) >= 0)
                    {
                        //得到返回的字符串记录
                        int end = getrec.IndexOf(key);
                        //重builder中移除掉已得到的记录
                        builder.Remove(0, end + key.Length);
                        //取得完整的结果信息
                        str = getrec.Substring(0, end);
                        try
                        {
                            // Convert.ToBoolean accepts "True"/"False" in any letter case; other
                            // text throws and is caught as false.
                            if (!Convert.ToBoolean(str))
                                return false;
                            else
                                break;
                        }
                        catch
                        {
                            return false;
                        }
                    }
                } while (rec > 0);

                #endregion 发送指令
                #region 发送文件
                /*
                 * 数据处理时延处理;
                 */

                //准备发送
                Recdata = new byte[1024];
                // Prepares the counters for the chunked transfer; currentsize tracks bytes handed
                // to the socket.
                rec = 0;
                int currentsend = 0;
                long currentsize = 0;
                ProgressInfo info;
                //直到发送完成为止
                while (true)
                {
                    // pause runs before each chunk, so a blocking pause delegate holds the upload
                    // at a chunk boundary.
                    if (pause != null)
                    {
                        pause();
                    }
                    // cancel is polled once per chunk. Returning false here lets finally close the
                    // socket, and the peer sees the stream end mid-file.
                    if (cancel())
                    {
                        return false;
                    }
                    //读取数据
                    rec = readFile(Recdata);
                    if (rec <= 0)
                    {
                        // Running out of data before fileSize bytes is a failure: with fileSize
                        // 5000 and reads of 4096 then 0, currentsize is 4096 and false is
                        // returned. Otherwise the loop ends and the final reply is awaited.
                        if (fileSize > currentsize)
                        {
                            return false;
                        }
                        else
                            break;
                    }

                    //发送数据
                    currentsend = 0;
                    while (currentsend < rec)
                    {
                        currentsend = socket.Send(Recdata, currentsend, rec - currentsend, SocketFlags.None);
                        currentsize += currentsend;
                    }
                    // Progress is reported after each chunk as currentsize over fileSize, with
                    // index and num fixed at 0.
                    if (progress != null)
                    {
                        info.numerator = currentsize;
                        info.denominator = fileSize;
                        info.index = 0;
                        info.num = 0;
                        progress(info);
                    }
                }
                #endregion 发送文件
                #region 接收结束指令
                /*
                 * 数据处理时延处理;
                 */
                //读取是否结束
                builder = new StringBuilder();

                //接受返回的数据
                Recdata = new byte[1024];
                rec = 0;
                do
                {
                    // Waits up to 60 s for the peer's final verdict on the uploaded data.
                    rec = socket.Receive(Recdata, Recdata.Length, SocketFlags.None);
                    if (rec <= 0)
                    {
                        break;
                    }

                    builder.Append(Encoding.UTF8.GetString(Recdata, 0, rec));
                    var getrec = builder.ToString();
                    //将字节数据转换为字符串
                    if (getrec.IndexOf(key) >= 0)
                    {
                        //得到返回的字符串记录
                        int end = getrec.IndexOf(key);
                        //重builder中移除掉已得到的记录
                        builder.Remove(0, end + key.Length);
                        //取得完整的结果信息
                        str = getrec.Substring(0, end);
                        try
                        {
                            // "True" means the peer accepted the upload. "False" or unparseable
                            // text gives false.
                            return Convert.ToBoolean(str);
                        }
                        catch
                        {
                            return false;
                        }
                    }
                } while (rec > 0);

                #endregion 接收结束指令
                // The peer closed the connection without sending a delimited verdict.
                return false;
            }
            catch
            {
                // Any exception, including send or receive timeouts, ends the upload with false.
                return false;
            }
            finally
            {
                if (socket != null && socket.Connected)
                {
                    socket.Shutdown(SocketShutdown.Both);
                    socket.Close();
                }
            }
        }
    }
}
