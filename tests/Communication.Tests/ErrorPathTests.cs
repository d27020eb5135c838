/*
 * Checks how the phone client fails on bad arguments, on a phone that is absent or drops
 * mid-reply, on a phone that answers false, and on cancellation. Argument checks must fail with
 * 参数错误 without any request reaching PhoneServer, which the shared server log confirms. The network
 * cases use either a port nobody listens on or a hand-written TcpListener that breaks off its
 * reply.
 */
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Communication;
using Xunit;

namespace Communication.Tests
{
    /// <summary>
    /// 代码检查的错误情况
    /// </summary>
    public class ErrorPathTests : PhoneFixture
    {
        [Fact]
        public void EmptyNameOrPathIsRefused()
        {
            var work = new BackgroundWorker();
            var back = new BackWorker();
            string file = LocalFile("a.mp4", 10);
            string resultinfo;
            Image image;

            // The local file exists because LocalFile wrote 10 bytes, so only the empty name can
            // cause the refusal; the next call has a valid name and a null path.
            Assert.False(Phone.AddNewVideoToPhone("", file, out resultinfo, ref work, ref back));
            Assert.Equal("参数错误", resultinfo);
            Assert.False(Phone.AddNewBookToPhone("a.txt", null, out resultinfo, ref work, ref back));
            Assert.Equal("参数错误", resultinfo);
            Assert.False(Phone.AddNewPicture("", file, out resultinfo, ref work, ref back));
            Assert.Equal("参数错误", resultinfo);
            Assert.False(Phone.DelVideoFromPhone("", out resultinfo));
            Assert.Equal("参数错误", resultinfo);
            Assert.False(Phone.DelBookFromPhone("", out resultinfo));
            Assert.Equal("参数错误", resultinfo);
            Assert.False(Phone.DelPictureFromPhone("", out resultinfo));
            Assert.Equal("参数错误", resultinfo);
            Assert.False(Phone.GetAppIcon(out image, "", out resultinfo));
            Assert.Equal("参数错误", resultinfo);
            Assert.False(Phone.GetPicImageInfo(out image, "", 0, out resultinfo));
            Assert.Equal("参数错误", resultinfo);
            // PhoneServer writes a log line only after it parses a request and handles it, so an
            // empty log shows that none of the refused calls sent a command.
            Assert.Empty(Log.ToString());
        }

        [Fact]
        public void TypeOutOfRangeIsRefused()
        {
            List<pictureItemInfo> pictures;
            Image image;
            string resultinfo;

            // Type 2 is out of range here, while FeatureTests uses 0 and 1 for the picture list
            // and the picture image.
            Assert.False(Phone.GetPicNameList(out pictures, 2, out resultinfo));
            Assert.Equal("参数错误", resultinfo);
            Assert.False(Phone.GetPicImageInfo(out image, "picture/a.png", 2, out resultinfo));
            Assert.Equal("参数错误", resultinfo);
            Assert.False(Phone.ExportFile(4, "a.png", "picture/a.png", Folder, out resultinfo));
            Assert.Equal("参数错误", resultinfo);
        }

        [Fact]
        public void UnsupportedExportType()
        {
            PutFile("music/a.mp3", 100);
            string resultinfo;

            // Type 2 passes the range check but is refused with its own message. The file exists
            // in music/, so the failure does not come from a missing file.
            Assert.False(Phone.ExportFile(2, "a.mp3", "music/a.mp3", Folder, out resultinfo));
            Assert.Equal("不支持的导出类型", resultinfo);
        }

        [Fact]
        public void NoPhoneListening()
        {
            // FreePort releases its listener before returning, so every connection attempt below
            // is refused; each call must report failure with a message, or null for the details.
            int port = FreePort();
            var phone = new SortConnectPhone("127.0.0.1", port);
            string resultinfo;

            Assert.False(phone.DelVideoFromPhone("video/a.mp4", out resultinfo));
            Assert.NotEmpty(resultinfo);
            Assert.False(phone.AppOper(1, out resultinfo));
            Assert.NotEmpty(resultinfo);
            Assert.Null(phone.GetPhoneDetailInfo());
            Assert.False(phone.ExportMusic("music/a.mp3", p => { }, data => { }));
            Assert.False(new LongConnectPhone("127.0.0.1", port).ConnectPhone());
        }

        [Fact]
        public void PhoneGoingAwayHalfWayThroughAnExport()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var phone = new SortConnectPhone("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
            // A hand-written phone reads the request byte by byte up to the &?& terminator. It
            // then sends the 8-byte big-endian length header of SendFile announcing 100 bytes,
            // sends only 3 data bytes, and closes through the using block.
            Task.Run(() =>
            {
                using (var client = listener.AcceptTcpClient())
                {
                    var stream = client.GetStream();
                    string request = "";
                    while (!request.EndsWith("&?&"))
                    {
                        request += (char)stream.ReadByte();
                    }
                    stream.Write(new byte[] { 0, 0, 0, 0, 0, 0, 0, 100, 1, 2, 3 }, 0, 11);
                }
            });

            // ExportMusic has to return false when the stream ends before the announced length,
            // rather than succeed.
            Assert.False(phone.ExportMusic("music/a.mp3", p => { }, data => { }));
            listener.Stop();
        }

        /// <summary>
        /// None of these files exists in the storage folder, so the server's Delete and music scan
        /// reply false, and SendFile replies with a zero length; a false reply leaves resultinfo
        /// empty.
        /// </summary>
        [Fact]
        public void PhoneAnswersFalse()
        {
            string resultinfo;

            Assert.False(Phone.DelVideoFromPhone("video/none.mp4", out resultinfo));
            Assert.Equal("", resultinfo);
            Assert.False(Phone.DeleteMusic(new DeleteMusicInfo { id = 0, path = "music/none.mp3" }));
            Assert.False(Phone.AddMusic("music/none.mp3"));
            Assert.False(Phone.ExportMusic("music/none.mp3", p => { }, data => { }));
        }

        [Fact]
        public void MusicUploadNeedsReaderAndCancel()
        {
            // The first call gives no reader, and the second gives no cancel callback. Both must
            // fail before any upload reaches the server, as the empty log shows.
            Assert.False(Phone.AddMusic("a.mp3", 10, null, null, () => false, null));
            Assert.False(Phone.AddMusic("a.mp3", 10, null, data => 0, null, null));
            Assert.Empty(Log.ToString());
        }

        [Fact]
        public async Task TransferCancelledHalfWay()
        {
            string file = LocalFile("long.txt", 100000);
            BackWorker back = null;
            // Upload assigns back before it starts the worker, so this handler sees the instance
            // and cancels on the first progress event.
            Phone.UpFileEvent += (s, e) => back.Cancel();

            Assert.False(await Upload(Phone.AddNewBookToPhone, file, out back));
            Assert.True(back.IsCanceled);
            // When the connection closes before size bytes arrive, the server logs "nothing
            // stored" from its own thread, so the test polls; the assertion after it confirms that
            // no partial file was written.
            Assert.True(WaitFor(() => Log.ToString().Contains("nothing stored")), Log.ToString());
            Assert.False(File.Exists(OnPhone("book/long.txt")));
        }
    }
}
