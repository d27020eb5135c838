// 手机端应用的替身（stand-in），不是真正的手机端程序：
// a stand-in for the phone-side app, a TCP server on 127.0.0.1 whose storage is a folder.
using System;
using System.Threading;

namespace PhoneStandIn
{
    class Program
    {
        static int Main(string[] args)
        {
            Console.WriteLine("Phone stand-in: plays the phone-side app, it is not the real one.");
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: PhoneStandIn.exe PORT FOLDER");
                return 1;
            }
            var server = new PhoneServer(args[1], int.Parse(args[0]));
            server.Start();
            Console.WriteLine("listening on 127.0.0.1:{0}, storage {1} (Ctrl+C stops)", server.Port, args[1]);

            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            stop.WaitOne();
            server.Stop();
            return 0;
        }
    }
}
