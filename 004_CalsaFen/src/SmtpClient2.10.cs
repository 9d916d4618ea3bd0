/*
 * Reads an SMTP server's reply from the socket in chunks until the collected text ends with a
 * given terminator. ReadStreamSocket loops over ReadAllAsync, which loads up to 8192 bytes under a
 * timeout and optional caller cancellation, adds the decoded text to smtpConversation and the log,
 * and returns the raw bytes. Timeouts, cancellation and a closed connection all surface as
 * exceptions.
 */
using System;
using Windows.Networking.Sockets;
using Windows.Security.Cryptography.Certificates;
using Windows.Storage.Streams;
using System.Threading.Tasks;
using System.Threading;
using System.Text;

namespace CalsaFen
{
    internal sealed partial class SmtpClient2 : ISmtpClientClass
    {
        /// <summary>
        /// Returns everything read, terminator included; e.g. with sCode "\r\n", chunks "250 OK"
        /// then "\r\n" give "250 OK\r\n" after two reads. Reads are unlimited, so only an exception
        /// from ReadAllAsync ends a reply that never matches.
        /// </summary>
        public async Task<string> ReadStreamSocket(string sCode)
        {
            StringBuilder sb = new StringBuilder();
            do
            {
                byte[] data = await ReadAllAsync();

                string sText = Encoding.UTF8.GetString(data, 0, data.Length);
                sb.Append(sText);

                string sAll = sb.ToString();
                if (sAll.Length < sCode.Length)
                {
                    continue;
                }

                // Checking the end of the whole buffer finds a terminator even when it is split
                // across chunks.
                if (string.Compare(sAll.Substring(sAll.Length - sCode.Length), sCode) == 0)
                {
                    break;
                }
            }
            while (true);

            return sb.ToString();
        }

        async Task<byte[]> ReadAllAsync()
        {
            var reader = new DataReader(socket.InputStream);
            reader.InputStreamOptions = InputStreamOptions.Partial;
            uint bytesRead = 0;
            byte[] resultData = null;

            CancellationTokenSource cts = new CancellationTokenSource();

            try
            {
                // CancelAfter takes milliseconds, so timeout is counted in seconds.
                cts.CancelAfter(timeout * 1000);

                if (this.cancellationToken == CancellationToken.None)
                {
                    bytesRead = await reader.LoadAsync( /* bufferSize = */ 8192).AsTask(cts.Token);
                }
                else
                {
                    // Linking lets either the caller's token or the timer cancel the load.
                    var cts2 = CancellationTokenSource.CreateLinkedTokenSource(this.cancellationToken, cts.Token);
                    bytesRead = await reader.LoadAsync( /* bufferSize = */ 8192).AsTask(cts2.Token);
                }
            }
            catch (TaskCanceledException)
            {
                // Only the timer's own token tells a timeout apart from caller cancellation.
                if (cts.Token.IsCancellationRequested)
                {
                    throw new Exception("A connection attempt failed because the connected party did not properly respond after a period of time, or established connection failed because connected host has failed to respond. (Exception from HRESULT: 0x8007274c)");
                }
                else
                {
                    throw new Exception("Operation was cancelled!");
                }
            }

            if (bytesRead == 0)
            {
                // A load of zero bytes means the stream has ended.
                throw new Exception("An existing connection was forcibly closed by the remote host. (Exception from HRESULT: 0x80072746)");
            }

            resultData = new byte[bytesRead];
            reader.ReadBytes(resultData);
            // Detaching keeps the socket's input stream usable, since each call makes a new
            // reader.
            reader.DetachStream();

            string sText = Encoding.UTF8.GetString(resultData, 0, resultData.Length);
            smtpConversation.Append(sText);

            await WriteLogAsync(sText);

            return resultData;
        }
    }
}
