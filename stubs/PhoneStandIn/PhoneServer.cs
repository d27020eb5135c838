// 手机端应用的替身（stand-in），不是真正的手机端程序：
// a stand-in for the phone-side app, a TCP server on 127.0.0.1 whose storage is a folder.
// It answers the library's commands from what the folder holds.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Communication;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PhoneStandIn
{
    /// <summary>
    /// 手机端替身服务：每个连接读一条以 &amp;?&amp; 结尾的JSON命令并回答
    /// </summary>
    public class PhoneServer
    {
        private const string key = "&?&";
        private readonly string root;
        private readonly TcpListener listener;
        private readonly List<TcpClient> clients = new List<TcpClient>();
        private volatile bool running;

        /// <summary>
        /// 每条请求写一行（命令与处理结果）
        /// </summary>
        public TextWriter Log { get; set; }

        /// <param name="folder">充当手机存储的文件夹</param>
        /// <param name="port">端口，0为任一空闲端口</param>
        public PhoneServer(string folder, int port)
        {
            root = Path.GetFullPath(folder);
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            Log = Console.Out;
        }

        public int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        public void Start()
        {
            listener.Start();
            running = true;
            new Thread(AcceptLoop) { IsBackground = true }.Start();
        }

        /// <summary>
        /// 停止服务，像手机离开一样中断所有连接
        /// </summary>
        public void Stop()
        {
            running = false;
            listener.Stop();
            lock (clients)
            {
                foreach (var client in clients)
                {
                    client.Client.LingerState = new LingerOption(true, 0);
                    client.Client.Close();
                }
                clients.Clear();
            }
        }

        private void AcceptLoop()
        {
            while (running)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                lock (clients)
                {
                    clients.Add(client);
                }
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                var stream = client.GetStream();
                var rest = new MemoryStream();
                string request = ReadRequest(stream, rest);
                if (request != null)
                {
                    Handle(JObject.Parse(request), stream, rest);
                }
            }
            catch (Exception ex)
            {
                if (running)
                {
                    Log.WriteLine("error: " + ex.Message);
                }
            }
            finally
            {
                lock (clients)
                {
                    clients.Remove(client);
                }
                client.Close();
            }
        }

        /// <summary>
        /// 读到 key 为止；与 key 同一次读到的字节放入 rest（已属于文件）
        /// </summary>
        private static string ReadRequest(NetworkStream stream, MemoryStream rest)
        {
            var received = new List<byte>();
            byte[] keyBytes = Encoding.UTF8.GetBytes(key);
            byte[] buffer = new byte[1024];
            while (true)
            {
                int n = stream.Read(buffer, 0, buffer.Length);
                if (n <= 0)
                {
                    return null;
                }
                received.AddRange(buffer.Take(n));
                for (int i = 0; i + keyBytes.Length <= received.Count; i++)
                {
                    if (received.Skip(i).Take(keyBytes.Length).SequenceEqual(keyBytes))
                    {
                        int after = i + keyBytes.Length;
                        rest.Write(received.ToArray(), after, received.Count - after);
                        return Encoding.UTF8.GetString(received.ToArray(), 0, i);
                    }
                }
            }
        }

        private void Handle(JObject request, NetworkStream stream, MemoryStream rest)
        {
            string path = (string)request["path"];
            int id = (int)request["id"];
            switch (id)
            {
                case 0x010000:
                    Reply(stream, "CmdGetPhoneInfo", PhoneDetail());
                    break;
                case 0x020000:
                    Reply(stream, "CmdGetAppInfo type " + request["type"], ReadJson<List<appinfoNamedata>>("apps.json"));
                    break;
                case 0x020001:
                    SendFile(stream, "CmdGetAppInfoICon", "icon/" + request["appPackegeName"] + ".png");
                    break;
                case 0x030000:
                    Reply(stream, "CmdGetVideoListInfo", Files("video").Select(f => new videoinfodata { name = f.Name, path = Relative(f), size = (int)f.Length, time = Time(f) }).ToList());
                    break;
                case 0x040000:
                    Reply(stream, "CmdGetbookList", Files("book").Select(f => new bookinfodata { name = f.Name, path = Relative(f), size = (int)f.Length, time = Time(f) }).ToList());
                    break;
                case 0x050000:
                    Reply(stream, "CmdGetPicNameList type " + request["type"], Files("picture").Select(f => new pictureItemInfo { name = f.Name, path = Relative(f), size = (int)f.Length, time = Time(f) }).ToList());
                    break;
                case 0x070000:
                    Reply(stream, "CmdGetMusicList", Files("music").Select((f, i) => new Music { id = i, title = Path.GetFileNameWithoutExtension(f.Name), size = f.Length, path = Relative(f) }).ToList());
                    break;
                case 0x030001:
                    Upload(stream, rest, "CmdAddVideo", "video", request, false);
                    break;
                case 0x040001:
                    Upload(stream, rest, "CmdAddNewBook", "book", request, false);
                    break;
                case 0x050002:
                    Upload(stream, rest, "CmdAddNewPic", "picture", request, false);
                    break;
                case 0x070001:
                    if (path != null)
                    {
                        string full = Resolve(path);
                        Reply(stream, "CmdScannerMusic " + path, full != null && File.Exists(full));
                    }
                    else
                    {
                        Upload(stream, rest, "CmdAddMusic", "music", request, true);
                    }
                    break;
                case 0x030002:
                    Delete(stream, "CmdDelVideo", path);
                    break;
                case 0x040002:
                    Delete(stream, "CmdDelBook", path);
                    break;
                case 0x050003:
                    Delete(stream, "CmdDelPic", path);
                    break;
                case 0x070002:
                    Delete(stream, "CmdDeleteMusic", path);
                    break;
                case 0x050001:
                    SendFile(stream, "CmdGetPicImg type " + request["type"], path);
                    break;
                case 0x070003:
                    SendFile(stream, "CmdExportMusic", path);
                    break;
                case 0x060001:
                    Log.WriteLine("CmdFtp: operation type " + request["type"] + " (no reply)");
                    break;
                case 0x080000:
                    Reply(stream, "CmdGetContactList type " + request["type"], ReadJson<List<Contact>>((int)request["type"] == 1 ? "blacklist.json" : "contacts.json"));
                    break;
                case 0x090000:
                    File.WriteAllText(Path.Combine(root, "forceapps.json"), request.ToString());
                    Reply(stream, "CmdSendForceAppPackage: wrote forceapps.json", true);
                    break;
                default:
                    Log.WriteLine("unknown command id " + id);
                    break;
            }
        }

        /// <summary>
        /// info.json 中手机自身的信息，加上各文件夹中统计出的数量和大小
        /// </summary>
        private PhoneInfo PhoneDetail()
        {
            var info = ReadJson<PhoneInfo>("info.json");
            info.total_video_num = Files("video").Count();
            info.total_txt_num = Files("book").Count();
            info.total_photo_num = Files("picture").Count();
            info.video_size = Files("video").Sum(f => f.Length);
            info.txt_size = Files("book").Sum(f => f.Length);
            info.img_size = Files("picture").Sum(f => f.Length);
            info.music_size = Files("music").Sum(f => f.Length);
            return info;
        }

        /// <summary>
        /// 收下 size 个字节后存为 kind 文件夹中的 name；歌曲先回答 true 再收
        /// </summary>
        private void Upload(NetworkStream stream, MemoryStream rest, string command, string kind, JObject request, bool askFirst)
        {
            string name = Path.GetFileName((string)request["name"]);
            long size = (long)request["size"];
            if (askFirst)
            {
                Send(stream, "true");
            }
            var data = new MemoryStream();
            rest.WriteTo(data);
            byte[] buffer = new byte[8192];
            while (data.Length < size)
            {
                int n = stream.Read(buffer, 0, (int)Math.Min(buffer.Length, size - data.Length));
                if (n <= 0)
                {
                    Log.WriteLine("{0}: {1} closed after {2} of {3} bytes, nothing stored", command, name, data.Length, size);
                    return;
                }
                data.Write(buffer, 0, n);
            }
            string folder = Path.Combine(root, kind);
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, name), data.ToArray());
            Reply(stream, command + ": stored " + kind + "/" + name + " (" + size + " bytes)", true);
        }

        private void Delete(NetworkStream stream, string command, string path)
        {
            string full = Resolve(path);
            bool found = full != null && File.Exists(full);
            if (found)
            {
                File.Delete(full);
            }
            Reply(stream, command + " " + path + (found ? ": deleted" : ": no such file"), found);
        }

        /// <summary>
        /// 文件回复：8字节大端长度，然后是文件内容（没有该文件时长度为0）
        /// </summary>
        private void SendFile(NetworkStream stream, string command, string path)
        {
            string full = Resolve(path);
            byte[] data = full != null && File.Exists(full) ? File.ReadAllBytes(full) : new byte[0];
            byte[] reply = new byte[8 + data.Length];
            for (int i = 0; i < 8; i++)
            {
                reply[i] = (byte)((long)data.Length >> (56 - 8 * i));
            }
            data.CopyTo(reply, 8);
            stream.Write(reply, 0, reply.Length);
            Log.WriteLine("{0} {1}: sent {2} bytes", command, path, data.Length);
        }

        private void Reply(NetworkStream stream, string what, object answer)
        {
            string json = JsonConvert.SerializeObject(answer, Formatting.None);
            Send(stream, json);
            Log.WriteLine("{0} -> {1}", what, json.Length > 120 ? json.Substring(0, 120) + "..." : json);
        }

        private static void Send(NetworkStream stream, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text + key);
            stream.Write(bytes, 0, bytes.Length);
        }

        private T ReadJson<T>(string name) where T : new()
        {
            string file = Path.Combine(root, name);
            return File.Exists(file) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(file)) : new T();
        }

        private IEnumerable<FileInfo> Files(string kind)
        {
            var folder = new DirectoryInfo(Path.Combine(root, kind));
            return folder.Exists ? folder.GetFiles().OrderBy(f => f.Name, StringComparer.Ordinal) : Enumerable.Empty<FileInfo>();
        }

        private static string Relative(FileInfo file)
        {
            return file.Directory.Name + "/" + file.Name;
        }

        private static string Time(FileInfo file)
        {
            return file.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>
        /// 相对于存储文件夹的路径；落在文件夹外时为 null
        /// </summary>
        private string Resolve(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            string full = Path.GetFullPath(Path.Combine(root, path));
            return full.StartsWith(root + Path.DirectorySeparatorChar) ? full : null;
        }
    }
}
