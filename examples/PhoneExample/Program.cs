/*
 * Connects to a phone at the given IP and port, prints its details and media totals, uploads FILE
 * as a video, then lists the phone's videos. The upload runs inside a BackWorker while the main
 * thread waits on a ManualResetEvent. The completion callback sets that event, so the main thread
 * reads the upload result only after the work ends.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using Communication;

namespace PhoneExample
{
    /// <summary>
    /// 示例：读取手机信息，后台上传一个视频，再列出视频
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: PhoneExample.exe IP PORT FILE");
                return 1;
            }
            string file = args[2];
            var phone = new SortConnectPhone(args[0], int.Parse(args[1]));

            PhoneInfo info = phone.GetPhoneDetailInfo();
            // A null result is the only sign here that no phone answered.
            if (info == null)
            {
                Console.Error.WriteLine("no phone at " + args[0] + ":" + args[1]);
                return 1;
            }
            Console.WriteLine("{0} {1}, Android {2}, rom {3}/{4}", info.Brand, info.manifacture, info.Version, info.use_rom, info.rom);
            Console.WriteLine("videos {0} ({1} bytes), books {2} ({3} bytes), pictures {4} ({5} bytes), music {6} bytes",
                info.total_video_num, info.video_size, info.total_txt_num, info.txt_size, info.total_photo_num, info.img_size, info.music_size);

            // Starting below zero lets a 0% report print. Only rising percentages print, so
            // reports of 10, 10, 20 print 10 and 20.
            int shown = -1;
            phone.UpFileEvent += (s, e) =>
            {
                lock (phone)
                {
                    if (e.Percent > shown)
                    {
                        shown = e.Percent;
                        Console.WriteLine("upload {0}: {1}%", e.FileName, e.Percent);
                    }
                }
            };
            bool uploaded = false;
            string resultinfo = "";
            var done = new ManualResetEvent(false);
            // Declared first so the lambda can capture it and pass it by ref.
            BackWorker back = null;
            back = new BackWorker(file, (s, e) =>
            {
                var work = (BackgroundWorker)s;
                uploaded = phone.AddNewVideoToPhone(Path.GetFileName(file), file, out resultinfo, ref work, ref back);
            }, null, (s, e) => done.Set());
            back.Start();
            // Blocks until the completion handler signals.
            done.WaitOne();
            Console.WriteLine("upload: " + (uploaded ? "done" : "failed " + resultinfo));

            List<videoinfodata> videos;
            if (!phone.GetVideoListInfo(out videos, out resultinfo))
            {
                Console.Error.WriteLine("video list: " + resultinfo);
                return 1;
            }
            foreach (var video in videos)
            {
                Console.WriteLine("{0}  {1} bytes  {2}  {3}", video.name, video.size, video.time, video.path);
            }
            // Reaching here means the list was read, so the exit code depends only on the upload.
            return uploaded ? 0 : 1;
        }
    }
}
