// Stand-in for Windows.Networking (HostName), Windows.Networking.Connectivity (NetworkInformation)
// and Windows.Networking.Sockets (StreamSocket): a TCP stream over System.Net.Sockets, upgraded in
// place to TLS with SslStream. The server certificate is checked as usual (chain and host name);
// as a stand-in for the machine's certificate store, the certificates in the PEM file named by the
// environment variable WINRT_TRUSTED_CERTS (read at each check) are trusted as roots too.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Net.Sockets;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Networking
{
    public sealed class HostName
    {
        public HostName(string hostName) { DisplayName = hostName; }

        public string DisplayName { get; }
    }
}

namespace Windows.Networking.Connectivity
{
    public static class NetworkInformation
    {
        /// <summary>This machine's host name, then the addresses of its network interfaces.</summary>
        public static IReadOnlyList<HostName> GetHostNames()
        {
            List<HostName> names = new List<HostName> { new HostName(Dns.GetHostName()) };
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
                foreach (UnicastIPAddressInformation address in adapter.GetIPProperties().UnicastAddresses)
                    names.Add(new HostName(address.Address.ToString()));
            return names;
        }
    }
}

namespace Windows.Networking.Sockets
{
    public enum SocketProtectionLevel { Ssl = 1, Tls12 = 8 }

    public sealed class StreamSocket : IDisposable
    {
        private Socket socket;
        private Stream stream;

        public StreamSocket()
        {
            InputStream = new StreamInput(Current);
            OutputStream = new StreamOutput(Current);
        }

        public IInputStream InputStream { get; }

        public IOutputStream OutputStream { get; }

        private Stream Current()
        {
            return stream ?? throw new InvalidOperationException("The socket is not connected.");
        }

        /// <summary>Connects to remoteServiceName, a port number, on remoteHostName.</summary>
        public IAsyncAction ConnectAsync(HostName remoteHostName, string remoteServiceName)
        {
            return AsyncInfo.Run(async token =>
            {
                Socket connecting = new Socket(SocketType.Stream, ProtocolType.Tcp);
                try
                {
                    await connecting.ConnectAsync(remoteHostName.DisplayName, int.Parse(remoteServiceName), token);
                }
                catch
                {
                    connecting.Dispose();
                    throw;
                }
                socket = connecting;
                stream = new NetworkStream(connecting, true);
            });
        }

        /// <summary>
        /// Runs the TLS handshake on the connected stream (direct SSL or after STARTTLS); everything
        /// read and written afterwards goes through TLS.
        /// </summary>
        public IAsyncAction UpgradeToSslAsync(SocketProtectionLevel protectionLevel, HostName validationHostName)
        {
            return AsyncInfo.Run(async token =>
            {
                SslStream tls = new SslStream(Current(), false, ValidateServerCertificate);
                SslClientAuthenticationOptions options = new SslClientAuthenticationOptions
                {
                    TargetHost = validationHostName.DisplayName,
                    EnabledSslProtocols = protectionLevel == SocketProtectionLevel.Tls12 ? SslProtocols.Tls12 : SslProtocols.None,
                };
                await tls.AuthenticateAsClientAsync(options, token);
                stream = tls;
            });
        }

        private static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            if (errors == SslPolicyErrors.None)
                return true;
            if (errors != SslPolicyErrors.RemoteCertificateChainErrors)
                return false;
            string trustedFile = Environment.GetEnvironmentVariable("WINRT_TRUSTED_CERTS");
            if (string.IsNullOrEmpty(trustedFile) || !File.Exists(trustedFile))
                return false;
            X509Certificate2Collection trusted = new X509Certificate2Collection();
            trusted.ImportFromPemFile(trustedFile);
            using (X509Chain custom = new X509Chain())
            {
                custom.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
                custom.ChainPolicy.CustomTrustStore.AddRange(trusted);
                custom.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                custom.ChainPolicy.ApplicationPolicy.Add(new Oid("1.3.6.1.5.5.7.3.1"));
                foreach (X509ChainElement element in chain.ChainElements)
                    custom.ChainPolicy.ExtraStore.Add(element.Certificate);
                return custom.Build((X509Certificate2)certificate);
            }
        }

        public void Dispose()
        {
            stream?.Dispose();
            socket?.Dispose();
            stream = null;
            socket = null;
        }
    }
}
