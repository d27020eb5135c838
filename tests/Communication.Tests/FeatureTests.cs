/*
 * Runs one test for each client feature against a PhoneServer whose storage is a temporary folder.
 * Each test seeds that folder with files or JSON through PhoneFixture, calls a SortConnectPhone or
 * LongConnectPhone method, and checks both the returned objects and the folder afterwards. Uploads
 * run inside a BackWorker through PhoneFixture.Upload. Progress and export events arrive on other
 * threads, so their effects, and server log lines, are polled with WaitFor.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Communication;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Communication.Tests
{
    /// <summary>
    /// 每项功能一个测试
    /// </summary>
    public class FeatureTests : PhoneFixture
    {
        [Fact]
        public void PhoneDetailsCountTheStorage()
        {
            // PhoneDetail starts from info.json and overwrites the counts and sizes with what it
            // finds in the folders.
            File.WriteAllText(OnPhone("info.json"), "{\"Brand\":\"Acme\",\"Version\":\"9\",\"rom\":64000}");
            PutFile("video/a.mp4", 3000);
            PutFile("video/b.mp4", 2000);
            PutFile("book/c.txt", 700);
            PutFile("music/d.mp3", 900);

            PhoneInfo info = Phone.GetPhoneDetailInfo();

            Assert.Equal("Acme", info.Brand);
            Assert.Equal(64000, info.rom);
            // Two videos of 3000 and 2000 bytes give a count of 2 and 5000 bytes. There is no
            // picture/ folder, so Files yields nothing and the photo count is 0.
            Assert.Equal(2, info.total_video_num);
            Assert.Equal(5000, info.video_size);
            Assert.Equal(1, info.total_txt_num);
            Assert.Equal(0, info.total_photo_num);
            Assert.Equal(900, info.music_size);
        }

        [Fact]
        public void AppListIsRead()
        {
            // The second app has no appVersion, so only the first entry's version is checked.
            File.WriteAllText(OnPhone("apps.json"), "[{\"name\":\"Mail\",\"packageName\":\"com.mail\",\"appVersion\":3},{\"name\":\"Maps\",\"packageName\":\"com.maps\"}]");

            List<appinfoNamedata> apps = Phone.GetAppListInfo(0);

            Assert.Equal(new[] { "com.mail", "com.maps" }, apps.Select(a => a.packageName));
            Assert.Equal(3, apps[0].appVersion);
        }

        [Fact]
        public void AppIconIsAnImage()
        {
            // The server sends icon/<package>.png as a file reply, and the client has to decode it
            // into an image of the saved 48x40 size.
            Directory.CreateDirectory(OnPhone("icon"));
            using (var bitmap = new Bitmap(48, 40))
            {
                bitmap.Save(OnPhone("icon/com.mail.png"), ImageFormat.Png);
            }
            Image icon;
            string resultinfo;

            Assert.True(Phone.GetAppIcon(out icon, "com.mail", out resultinfo), resultinfo);
            Assert.Equal(new Size(48, 40), icon.Size);
        }

        [Fact]
        public void AppOperReachesThePhone()
        {
            string resultinfo;

            // The server logs CmdFtp but never replies, so AppOper returns true without an answer,
            // and the test confirms delivery by polling the log.
            Assert.True(Phone.AppOper(2, out resultinfo));
            Assert.True(WaitFor(() => Log.ToString().Contains("CmdFtp: operation type 2")), Log.ToString());
        }

        [Fact]
        public async Task VideoUploadListAndDelete()
        {
            string file = LocalFile("clip.mp4", 200000);
            int percent = 0;
            Phone.UpFileEvent += (s, e) =>
            {
                // Only the 100 percent event for the video type is recorded, so other progress
                // events do not satisfy the wait.
                if (e.FileType == (int)eUPFileType.视频 && e.Percent == 100)
                {
                    percent = 100;
                }
            };
            BackWorker back;

            Assert.True(await Upload(Phone.AddNewVideoToPhone, file, out back));
            Assert.True(WaitFor(() => percent == 100));
            Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(OnPhone("video/clip.mp4")));

            List<videoinfodata> videos;
            string resultinfo;
            Assert.True(Phone.GetVideoListInfo(out videos, out resultinfo), resultinfo);
            Assert.Equal(200000, videos.Single(v => v.name == "clip.mp4").size);

            // The path in the listing comes from Relative as folder/name, here video/clip.mp4, and
            // the same path is used to delete the file.
            Assert.True(Phone.DelVideoFromPhone(videos[0].path, out resultinfo), resultinfo);
            Assert.False(File.Exists(OnPhone("video/clip.mp4")));
        }

        [Fact]
        public async Task BookUploadListAndDelete()
        {
            string file = LocalFile("novel.txt", 5000);
            var percents = new List<int>();
            Phone.UpFileEvent += (s, e) => percents.Add(e.Percent);
            BackWorker back;

            Assert.True(await Upload(Phone.AddNewBookToPhone, file, out back));
            Assert.Equal(100, percents.Last());
            Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(OnPhone("book/novel.txt")));

            List<bookinfodata> books;
            string resultinfo;
            Assert.True(Phone.GetBookList(out books, out resultinfo), resultinfo);
            Assert.Equal("book/novel.txt", books.Single().path);

            Assert.True(Phone.DelBookFromPhone("book/novel.txt", out resultinfo), resultinfo);
            Assert.False(File.Exists(OnPhone("book/novel.txt")));
        }

        [Fact]
        public async Task WallpaperUploadViewExportAndDelete()
        {
            // The PNG sits in the storage root, not in picture/, so it is absent from the picture
            // list until the upload copies it there.
            string file = OnPhone("wide.png");
            using (var bitmap = new Bitmap(400, 300))
            {
                bitmap.Save(file, ImageFormat.Png);
            }
            BackWorker back;
            string resultinfo;

            Assert.True(await Upload(Phone.AddNewPicture, file, out back));
            Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(OnPhone("picture/wide.png")));

            List<pictureItemInfo> pictures;
            Assert.True(Phone.GetPicNameList(out pictures, 1, out resultinfo), resultinfo);
            string path = pictures.Single().path;

            Image whole, thumbnail;
            Assert.True(Phone.GetPicImageInfo(out whole, path, 0, out resultinfo), resultinfo);
            Assert.Equal(new Size(400, 300), whole.Size);
            // The server ignores the type and sends the same file for both requests, so the
            // 208x169 size of type 1 comes from the client's handling of that type.
            Assert.True(Phone.GetPicImageInfo(out thumbnail, path, 1, out resultinfo), resultinfo);
            Assert.Equal(new Size(208, 169), thumbnail.Size);

            string saveFolder = OnPhone("export");
            Directory.CreateDirectory(saveFolder);
            int exported = 0;
            Phone.ExportEvent += (s, e) => exported = e.Percent;
            // Export type 0 writes the picture under the given name into saveFolder, and
            // ExportEvent must reach 100 percent.
            Assert.True(Phone.ExportFile(0, "copy.png", path, saveFolder, out resultinfo), resultinfo);
            Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine(saveFolder, "copy.png")));
            Assert.True(WaitFor(() => exported == 100));

            Assert.True(Phone.DelPictureFromPhone(path, out resultinfo), resultinfo);
            Assert.False(File.Exists(OnPhone("picture/wide.png")));
        }

        [Fact]
        public void ContactsAndBlacklist()
        {
            File.WriteAllText(OnPhone("contacts.json"), "[{\"contactid\":1,\"name\":\"Li\",\"phone\":\"123\"},{\"contactid\":2,\"name\":\"Wang\"}]");
            File.WriteAllText(OnPhone("blacklist.json"), "[{\"contactid\":7,\"name\":\"Spam\",\"phone\":\"999\"}]");

            // The server reads blacklist.json only when type is 1, and contacts.json for any other
            // type.
            Assert.Equal(new[] { "Li", "Wang" }, Phone.GetContactList(0).Select(c => c.name));
            Assert.Equal("999", Phone.GetContactList(1).Single().phone);
        }

        [Fact]
        public void MusicUploadScanExportAndDelete()
        {
            string file = LocalFile("song.mp3", 5000);
            var progress = new ProgressInfo();
            using (var read = File.OpenRead(file))
            {
                // The reader callback pulls from the open file into the client's buffer. The
                // server answers true before it receives music, and the final progress numerator
                // must equal the 5000 bytes sent.
                Assert.True(Phone.AddMusic("song.mp3", read.Length, p => progress = p, data => read.Read(data, 0, data.Length), () => false, () => { }));
            }
            Assert.Equal(5000, progress.numerator);
            Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(OnPhone("music/song.mp3")));

            Music song = Phone.GetMusicList().Single();
            // The title is the file name without its extension.
            Assert.Equal("song", song.title);
            PutFile("music/other.mp3", 10);
            // A file placed directly in music/ is accepted through the path-only overload, because
            // the server's scan only checks that the file exists.
            Assert.True(Phone.AddMusic("music/other.mp3"));

            var exported = new MemoryStream();
            Assert.True(Phone.ExportMusic(song.path, p => { }, data => exported.Write(data, 0, data.Length)));
            Assert.Equal(File.ReadAllBytes(file), exported.ToArray());

            // The server deletes by path alone; the id is sent but not used there.
            Assert.True(Phone.DeleteMusic(new DeleteMusicInfo { id = song.id, path = song.path }));
            Assert.False(File.Exists(OnPhone("music/song.mp3")));
        }

        [Fact]
        public void PackageNameListReachesThePhone()
        {
            Assert.True(Phone.SendPackageNameList("u1", "p2", new List<string> { "com.mail", "com.maps" }));

            // The server stores the whole request JSON in forceapps.json, so the test reads the
            // fields the client put into its request.
            var sent = JObject.Parse(File.ReadAllText(OnPhone("forceapps.json")));
            Assert.Equal("u1", (string)sent["userid"]);
            Assert.Equal(new[] { "com.mail", "com.maps" }, sent["packagename"].Select(p => (string)p));
        }

        [Fact]
        public void LongConnectionReportsThePhoneGoingAwayAndReconnects()
        {
            // The port is kept because the server is stopped and restarted on the same port, which
            // ReuseAddress allows.
            int port = Server.Port;
            var connection = new LongConnectPhone("127.0.0.1", port);
            var gone = new ManualResetEvent(false);
            var asked = new ManualResetEvent(false);
            bool allow = true;
            connection.DisconectEvent += (s, e) => gone.Set();
            connection.ReConnEvent += () =>
            {
                asked.Set();
                return allow;
            };
            Assert.True(connection.ConnectPhone());

            // Stop resets every open connection, so the long connection notices at once; because
            // ReConnEvent answers true, the client reconnects and raises no DisconectEvent.
            Server.Stop();
            Server = StartServer(port);
            Assert.True(asked.WaitOne(5000));
            Assert.False(gone.WaitOne(1500), "reconnected to the phone");

            // With reconnection refused, losing the phone must raise DisconectEvent.
            allow = false;
            Server.Stop();
            Assert.True(gone.WaitOne(5000));

            Server = StartServer(port);
            var closed = new LongConnectPhone("127.0.0.1", port);
            var closedGone = new ManualResetEvent(false);
            closed.DisconectEvent += (s, e) => closedGone.Set();
            Assert.True(closed.ConnectPhone());
            // A close started by the client itself must not raise DisconectEvent.
            closed.CloseConect();
            Assert.False(closedGone.WaitOne(1000));

            // 重连后手机正常关闭连接：只报告一次
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var again = new LongConnectPhone("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
            int reports = 0;
            again.DisconectEvent += (s, e) => Interlocked.Increment(ref reports);
            again.ReConnEvent += () => true;
            Assert.True(again.ConnectPhone());
            var first = listener.AcceptTcpClient();
            // Linger 0 makes Close send a reset, so the client sees an abrupt loss and reconnects
            // to the second accept.
            first.Client.LingerState = new LingerOption(true, 0);
            first.Client.Close();
            var second = listener.AcceptTcpClientAsync();
            Assert.True(second.Wait(5000));
            second.Result.Close();
            Assert.True(WaitFor(() => reports > 0));
            // The extra second lets any duplicate report arrive before the count is checked.
            Thread.Sleep(1000);
            Assert.Equal(1, reports);
            listener.Stop();
        }

        [Fact]
        public async Task BackWorkerPausesResumesAndReportsProgress()
        {
            string file = LocalFile("long.txt", 100000);
            var paused = new ManualResetEvent(false);
            int events = 0;
            int reported = 0;
            BackWorker back = null;
            Phone.UpFileEvent += (s, e) =>
            {
                // Only the first progress event pauses the worker; every event is forwarded
                // through ReportProgress to the handler passed to Upload.
                if (Interlocked.Increment(ref events) == 1)
                {
                    back.Pause();
                    paused.Set();
                }
                back.ReportProgress(e.Percent, null);
            };

            var result = Upload(Phone.AddNewBookToPhone, file, out back, (s, e) => { if (e.ProgressPercentage == 100) reported = 100; });
            Assert.True(paused.WaitOne(5000));
            // While paused the upload must not go on, so no second event may arrive within 500 ms.
            Thread.Sleep(500);
            Assert.Equal(1, events);
            Assert.True(back.IsPaused);

            // A second call to Pause resumes the worker, and the upload then has to finish with
            // the whole file stored.
            back.Pause();
            Assert.True(await result);
            Assert.True(events > 1);
            Assert.True(WaitFor(() => reported == 100));
            Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(OnPhone("book/long.txt")));
        }
    }
}
