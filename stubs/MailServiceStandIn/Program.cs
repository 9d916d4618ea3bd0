// Runs the stand-in mail service (Service.cs) until Ctrl+C:
//   dotnet run --project stubs/MailServiceStandIn -- FOLDER [INSTANCE ...]
using System;
using System.Threading;

namespace MailServiceStandIn
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: MailServiceStandIn FOLDER [INSTANCE ...]");
                return 2;
            }
            using (var service = new MailService(args[0], args[1..]))
            using (var done = new ManualResetEventSlim())
            {
                service.Log += Console.WriteLine;
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; done.Set(); };
                service.Start();
                Console.WriteLine("listening on pipe " + MailService.PipeName + ", keeping messages in " + service.Folder);
                done.Wait();
            }
            return 0;
        }
    }
}
