// Console entry point of the stand-in SMTP server (see Server.cs), for the README and the example:
//   dotnet run --project stubs/SmtpStandIn -- [--port N] [--folder DIR] [--starttls|--tls] [--user U --password P]
// Listens on 127.0.0.1 only; the port comes from --port, else the setting SMTP_STANDIN_PORT, else a
// free port. Messages are written to DIR (default ./received-mail). Prints one line per message;
// stops on Ctrl+C (or SIGTERM) or when standard input closes.
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace SmtpStandIn
{
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            var server = new Server
            {
                Port = int.TryParse(Environment.GetEnvironmentVariable("SMTP_STANDIN_PORT"), out int p) ? p : 0,
                MessageFolder = "received-mail"
            };
            for (int i = 0; i < args.Length; i++)
            {
                string value = i + 1 < args.Length ? args[i + 1] : null;
                switch (args[i])
                {
                    case "--port": server.Port = int.Parse(value); i++; break;
                    case "--folder": server.MessageFolder = value; i++; break;
                    case "--starttls": server.Security = Security.StartTls; break;
                    case "--tls": server.Security = Security.DirectTls; break;
                    case "--user": server.User = value; i++; break;
                    case "--password": server.Password = value; i++; break;
                    case "--auth-without-tls": server.AllowAuthWithoutTls = true; break;
                    default: Console.Error.WriteLine("unknown argument " + args[i]); return 2;
                }
            }

            server.MessageReceived += m =>
                Console.WriteLine($"received {m.Data.Length} bytes from <{m.From}> to <{string.Join(">, <", m.To)}> -> {m.FileName}");
            await server.StartAsync();
            Console.WriteLine($"SMTP stand-in listening on 127.0.0.1:{server.BoundPort} ({server.Security}), messages in {server.MessageFolder}");
            if (server.CertificateFile != null)
                Console.WriteLine("certificate (PEM): " + server.CertificateFile);

            var done = new TaskCompletionSource();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; done.TrySetResult(); };
            using var term = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; done.TrySetResult(); });
            new Thread(() => { while (Console.In.ReadLine() != null) { } done.TrySetResult(); }) { IsBackground = true }.Start();
            await done.Task;
            server.Stop();
            return 0;
        }
    }
}
