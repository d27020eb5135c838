/*
 * Gives every test its own PhoneServer on a free loopback port, a fresh temporary folder as phone
 * storage, and a SortConnectPhone aimed at that server. xUnit builds a new instance for each test
 * and calls Dispose afterwards, which stops the current server and deletes the folder. The helpers
 * seed files, wait on conditions, and run uploads inside a BackWorker as a caller would.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Communication;
using PhoneStandIn;

namespace Communication.Tests
{
    /// <summary>
    /// 每个测试一个手机替身：空闲端口，临时文件夹作为手机存储
    /// </summary>
    public abstract class PhoneFixture : IDisposable
    {
        /// <summary>
        /// Matches the signature shared by the AddNew upload methods, so any of them can be passed
        /// to Upload.
        /// </summary>
        protected delegate bool UploadCall(string name, string path, out string resultinfo, ref BackgroundWorker work, ref BackWorker back_work);

        /// <summary>
        /// A new Guid for each instance keeps tests that run in parallel from sharing storage.
        /// </summary>
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "phone-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Server threads write here while tests read it, which is why StartServer wraps it with
        /// TextWriter.Synchronized.
        /// </summary>
        protected readonly StringWriter Log = new StringWriter();
        protected PhoneServer Server;
        protected SortConnectPhone Phone;

        protected PhoneFixture()
        {
            Directory.CreateDirectory(Folder);
            Server = StartServer(0);
            // The server has already started, so Server.Port gives the port the system chose for
            // port 0.
            Phone = new SortConnectPhone("127.0.0.1", Server.Port);
        }

        protected PhoneServer StartServer(int port)
        {
            var server = new PhoneServer(Folder, port);
            server.Log = TextWriter.Synchronized(Log);
            server.Start();
            return server;
        }

        public void Dispose()
        {
            // Stops the latest server, since a test may replace Server with a restarted one.
            Server.Stop();
            Directory.Delete(Folder, true);
        }

        /// <summary>
        /// 在手机文件夹中写入文件，返回其内容
        /// </summary>
        protected byte[] PutFile(string relative, int size)
        {
            var data = new byte[size];
            // Seeding with the size makes equal sizes give equal bytes; two 10-byte files get
            // identical content.
            new Random(size).NextBytes(data);
            string file = Path.Combine(Folder, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, data);
            return data;
        }

        /// <summary>
        /// 电脑端待上传的文件（pc/ 不是手机的文件类别）
        /// </summary>
        protected string LocalFile(string name, int size)
        {
            // The upload sources live in pc/ inside the same folder, which no server listing or
            // count scans.
            PutFile("pc/" + name, size);
            return OnPhone("pc/" + name);
        }

        protected string OnPhone(string relative)
        {
            return Path.Combine(Folder, relative);
        }

        /// <summary>
        /// 像调用方一样在 BackWorker 中上传，DoWork 把 BackgroundWorker 与 BackWorker 传给上传方法
        /// </summary>
        protected Task<bool> Upload(UploadCall call, string file, out BackWorker back, ProgressChangedHandler progress = null)
        {
            var result = new TaskCompletionSource<bool>();
            BackWorker worker = null;
            // The worker is declared first so that DoWork can pass it by ref. back is assigned
            // before Start, so event handlers that capture it see the instance.
            worker = new BackWorker(null, (s, e) =>
            {
                var work = (BackgroundWorker)s;
                string resultinfo;
                e.Result = call(Path.GetFileName(file), file, out resultinfo, ref work, ref worker);
            }, progress, (s, e) => result.SetResult((bool)e.Result));
            back = worker;
            worker.Start();
            return result.Task;
        }

        protected static bool WaitFor(Func<bool> condition)
        {
            // Polls up to 100 times at 50 ms, about 5 seconds, and the final call gives the
            // result.
            for (int i = 0; i < 100 && !condition(); i++)
            {
                Thread.Sleep(50);
            }
            return condition();
        }

        protected static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // The listener is stopped at once, so the port is free but unlistened when it is
            // returned.
            listener.Stop();
            return port;
        }
    }
}
