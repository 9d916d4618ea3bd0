// Stand-in SMTP server for the tests and the example (not part of the library). The SMTP work
// (greeting, EHLO/HELO, STARTTLS, direct TLS, AUTH PLAIN/LOGIN, MAIL/RCPT/DATA, RSET, QUIT) is done
// by the NuGet package SmtpServer; this class only configures it, listens on 127.0.0.1 only, makes a
// self-signed certificate for "localhost" (its public PEM written to CertificateFile, for
// WINRT_TRUSTED_CERTS) and keeps every message it receives.
using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using SmtpServer;
using SmtpServer.Authentication;
using SmtpServer.ComponentModel;
using SmtpServer.Mail;
using SmtpServer.Net;
using SmtpServer.Protocol;
using SmtpServer.Storage;

namespace SmtpStandIn
{
    public enum Security
    {
        Plain,
        StartTls,   // STARTTLS offered on a plain connection
        DirectTls   // TLS from the first byte, before the greeting
    }

    public sealed class ReceivedMessage
    {
        public string From { get; init; }                 // envelope sender ("" for <>)
        public IReadOnlyList<string> To { get; init; }    // accepted recipients
        public byte[] Data { get; init; }                 // DATA as SmtpServer hands it on (dot-unstuffed)
        public string FileName { get; init; }             // where it was written, or null
    }

    public sealed class Server : IDisposable
    {
        public int Port { get; set; }                     // 0: a free port; see BoundPort after Start
        public Security Security { get; set; }
        public string User { get; set; }                  // AUTH PLAIN/LOGIN offered when set
        public string Password { get; set; }
        public bool AllowAuthWithoutTls { get; set; }
        public ISet<string> RefusedRecipients { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        public string MessageFolder { get; set; }         // each message also written here when set

        public int BoundPort { get; private set; }
        public string CertificateFile { get; private set; }   // public PEM of the certificate, or null
        public X509Certificate2 Certificate { get; private set; }
        public event Action<ReceivedMessage> MessageReceived;

        readonly List<ReceivedMessage> messages = new List<ReceivedMessage>();
        CancellationTokenSource stop;
        Task running;
        int count;

        public IReadOnlyList<ReceivedMessage> Messages
        {
            get { lock (messages) return messages.ToArray(); }
        }

        public async Task StartAsync()
        {
            var endpoint = new EndpointDefinitionBuilder()
                .Endpoint(new IPEndPoint(IPAddress.Loopback, Port))
                .IsSecure(Security == Security.DirectTls)
                .AllowUnsecureAuthentication(AllowAuthWithoutTls)
                .AuthenticationRequired(false);
            if (Security != Security.Plain)
            {
                Certificate = MakeCertificate();
                CertificateFile = Path.Combine(Path.GetTempPath(), "smtp-standin-" + Guid.NewGuid().ToString("N") + ".pem");
                File.WriteAllText(CertificateFile, Certificate.ExportCertificatePem() + "\n");
                endpoint.Certificate(Certificate);
            }
            var options = new SmtpServerOptionsBuilder().ServerName("localhost").Endpoint(endpoint.Build()).Build();

            var listeners = new EndpointListenerFactory();
            var started = new TaskCompletionSource<int>(TaskCreationOptions.RunContinuationsAsynchronously);
            listeners.EndpointStarted += (s, e) => started.TrySetResult(((IPEndPoint)e.LocalEndPoint).Port);
            var services = new ServiceProvider();
            services.Add(listeners);
            services.Add(new Store(this));
            services.Add(new DelegatingMailboxFilter((context, to, from) => !RefusedRecipients.Contains(to.AsAddress())));
            if (User != null)
                services.Add(new DelegatingUserAuthenticator((user, password) => user == User && password == Password));

            stop = new CancellationTokenSource();
            running = new SmtpServer.SmtpServer(options, services).StartAsync(stop.Token);
            var first = await Task.WhenAny(started.Task, running, Task.Delay(10000));
            if (first != started.Task)
            {
                Stop();
                await running;   // throws the listener's error, if any
                throw new InvalidOperationException("SMTP stand-in did not start");
            }
            BoundPort = started.Task.Result;
        }

        public void Stop()
        {
            if (stop == null) return;
            stop.Cancel();
            try { running.Wait(5000); } catch (AggregateException) { }
            stop = null;
            if (CertificateFile != null) File.Delete(CertificateFile);
            CertificateFile = null;
        }

        public void Dispose() => Stop();

        static X509Certificate2 MakeCertificate()
        {
            using var key = RSA.Create(2048);
            var request = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var names = new SubjectAlternativeNameBuilder();
            names.AddDnsName("localhost");
            names.AddIpAddress(IPAddress.Loopback);
            request.CertificateExtensions.Add(names.Build());
            request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, false));
            request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
            using var made = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(30));
            // re-imported so that the private key is usable by SslStream on every platform
            return X509CertificateLoader.LoadPkcs12(made.Export(X509ContentType.Pkcs12), null);
        }

        static string Address(IMailbox mailbox) =>
            mailbox == null || string.IsNullOrEmpty(mailbox.User) && string.IsNullOrEmpty(mailbox.Host) ? "" : mailbox.AsAddress();

        void Keep(IMessageTransaction transaction, byte[] data)
        {
            string file = null;
            int n = Interlocked.Increment(ref count);
            if (MessageFolder != null)
            {
                Directory.CreateDirectory(MessageFolder);
                file = Path.Combine(MessageFolder, $"{DateTime.UtcNow:yyyyMMdd-HHmmss}-{n}.eml");
                File.WriteAllBytes(file, data);
            }
            var message = new ReceivedMessage
            {
                From = Address(transaction.From),
                To = transaction.To.Select(Address).ToArray(),
                Data = data,
                FileName = file
            };
            lock (messages) messages.Add(message);
            MessageReceived?.Invoke(message);
        }

        sealed class Store : MessageStore
        {
            readonly Server owner;
            public Store(Server owner) { this.owner = owner; }

            public override Task<SmtpResponse> SaveAsync(ISessionContext context, IMessageTransaction transaction,
                ReadOnlySequence<byte> buffer, CancellationToken cancellationToken)
            {
                owner.Keep(transaction, buffer.ToArray());
                return Task.FromResult(SmtpResponse.Ok);
            }
        }
    }
}
