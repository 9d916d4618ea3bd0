/*
 * Speaks SMTP over a Windows Runtime StreamSocket that must already be connected, and exposes each
 * operation to Windows Runtime callers as an IAsyncAction built with AsyncInfo.Run. There are four
 * delivery operations: sending a built message, sending raw bytes, probing recipients, and handing
 * a message to a remote queue. All four begin with the same handshake: an optional STARTTLS or
 * direct TLS upgrade, then EHLO or HELO, then LOGIN, XOAUTH2, CRAM-MD5 or APOP authentication,
 * chosen from the server settings and checked against the EHLO reply. Every SMTP command is
 * written with WriteAsync and answered by ConnectAsync2, which gathers the full reply into the
 * shared buffer field, appends it to the transcript and optional log, and throws unless the reply
 * starts with the expected code. Callers that pass no expected code parse the three-digit status
 * from buffer themselves, before the next command overwrites it.
 */
using System;
using System.Text;
using System.Threading;

using System.Threading.Tasks;
using System.Runtime.InteropServices.WindowsRuntime;

using System.Net;
using Windows.ApplicationModel;
using Windows.Networking;
using Windows.Networking.Sockets;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.Foundation.Diagnostics;
using Windows.Security.Cryptography.Core;
using Windows.Security.Cryptography;
using Windows.Security.Credentials;
using Windows.Foundation;
using Windows.UI.Core;

namespace CalsaFen
{
    internal sealed partial class SmtpClient2 : ISmtpClientClass
    {

        /// <summary>
        /// The code below only reads from, writes to and upgrades this socket, so it must be
        /// connected before any of the handshake methods runs.
        /// </summary>
        StreamSocket socket;
        public event EventHandler<StatusEventArgs> Connected;
        public event EventHandler<StatusEventArgs> Disconnecting;
        public event EventHandler<StatusEventArgs> Securing;
        public event EventHandler<StatusEventArgs> Authorized;
        public event EventHandler<TransferProgressEventArgs> SendingDataStream;
        public event EventHandler<SmtpRcptErrorEventArgs> RcptToError;
        /// <summary>
        /// Upper bound on the bytes requested per LoadAsync in ConnectAsync2; a longer reply simply
        /// arrives over several loads.
        /// </summary>
        const int SO_MAX_MSG_SIZE = 8191;
        /// <summary>
        /// Seconds allowed for one whole reply in ConnectAsync2. It is multiplied by 1000 there, so
        /// 60 gives a single 60000 ms token that covers every chunk of the reply, not each chunk
        /// separately.
        /// </summary>
        int timeout = 60;
        /// <summary>
        /// Collects the decoded text of every reply chunk ConnectAsync2 reads. ResetCoreAsync and
        /// QuitCoreAsync replace it with a fresh builder, so SmtpConversation holds only the
        /// replies since the last reset or quit.
        /// </summary>
        StringBuilder smtpConversation = new StringBuilder();
        /// <summary>
        /// Empty means no logging. Otherwise ConnectAsync2 treats it as a full file path and
        /// appends each received chunk to that file, which must already exist.
        /// </summary>
        string logFileName = "";
        string lastErrorMessage = "";
        /// <summary>
        /// When true, SendMailCoreAsync clones the recipient list before the envelope is sent and
        /// saves a copy of the message for the recipients the server accepted.
        /// </summary>
        bool saveCopy = true;
        /// <summary>
        /// Bytes of the most recent complete reply, replaced by each successful ConnectAsync2 call.
        /// Callers read the status code from its first three bytes right after that call.
        /// </summary>
        byte[] buffer = new byte[0];

        string currentCommand = "";

        int pendingReads = 0;
        int bytesSent = 0;
        int lastReplyCode = 0;

        bool isSSLConnection = false;

        /// <summary>
        /// Decides what a rejected RCPT TO does: false aborts the send with
        /// SmtpMailBadRcptToException, true drops or skips that recipient and carries on.
        /// </summary>
        bool rcptToErrorContinue = false;
        /// <summary>
        /// Set by LoginAsync and the XOAUTH2 path, and cleared by QuitCoreAsync.
        /// </summary>
        bool isAuthenticated = false;
        bool isConnected = false;

        SmtpServer2 currentSmtpServer = null;

        object tag = null;
        bool isCancelled = false;
        bool isDisposed = false;

        /// <summary>
        /// Receives each recipient that SendMailCoreAsync drops after a 5xx RCPT TO reply while
        /// RcptToErrorContinue is on; no method in this class clears it, so it grows across sends
        /// on the same instance.
        /// </summary>
        AddressCollection2 recipientsFailed = new AddressCollection2();

        /// <summary>
        /// Cookies from the last remote-queue POST, added to the next request's container so that a
        /// session can carry across posts made on this instance.
        /// </summary>
        System.Net.CookieCollection cookies;

        System.Threading.CancellationToken cancellationToken = System.Threading.CancellationToken.None;

        /// <summary>
        /// Set to true by the TLS upgrade steps in the handshake methods; no method in this class
        /// sets it back to false.
        /// </summary>
        public bool IsSSLConnection
        {
            get
            {
                return this.isSSLConnection;
            }
        }

        /// <summary>
        /// Runs Close when the object is finalized, so a client that is dropped without being
        /// closed still has Close called on it.
        /// </summary>
        ~SmtpClient2()
        {
            Close();
        }

        public string LastErrorMessage
        {
            get
            {
                return lastErrorMessage;
            }
        }

        /// <summary>
        /// Returns a snapshot string; replies read later do not change a value that was already
        /// returned.
        /// </summary>
        public string SmtpConversation
        {
            get
            {
                return this.smtpConversation.ToString();
            }
        }

        public string LogFileName
        {
            get
            {
                return this.logFileName;
            }
            set
            {
                this.logFileName = value;
            }
        }

        public bool SaveCopy
        {
            get
            {
                return this.saveCopy;
            }
            set
            {
                this.saveCopy = value;
            }
        }

        /// <summary>
        /// Maps a package-relative path or an app-data URI to an absolute file-system path with
        /// backslashes. Each branch returns, so the loop body runs once. The checks run in order:
        /// bare name, then scheme-less path, then ms-appx, then the three ms-appdata roots.
        /// Anything else, such as a path that already holds a drive letter and so contains a colon,
        /// comes back unchanged.
        /// </summary>
        internal string ResolvePackagePath(string s)
        {
            while (true)
            {
                // No slash of either kind means a bare file name, which is placed in the install
                // folder: "app.log" becomes "<install>\app.log". An empty string yields the
                // install path plus a trailing backslash.
                if ((s.IndexOfAny("\\/".ToCharArray()) == -1))
                {
                    s = Package.Current.InstalledLocation.Path + @"\" + s;
                    s = s.Replace("/", @"\");
                    return s;
                }

                if ((s.IndexOf(":") == -1) && s.Length > 0)
                {
                    if ((s[0] == '/'))
                    {
                        s = "ms-appx://" + s;
                    }
                    else
                    {
                        s = "ms-appx:///" + s;
                    }
                }

                // The prefix test is case-sensitive and accepts any number of slashes after
                // "ms-appx:", because the leftover leading slashes are stripped just below.
                if ((string.Compare(s, 0, "ms-appx:/", 0, "ms-appx:/".Length) == 0))
                {
                    s = s.Substring("ms-appx:/".Length);

                    int s_off = 0;
                    for (s_off = 0; (s_off < s.Length); s_off++)
                    {
                        if (((s[s_off] != '\\')
                                    && (s[s_off] != '/')))
                        {
                            break;
                        }
                    }

                    if ((s_off > 0))
                    {
                        s = s.Substring(s_off);
                    }

                    s = Package.Current.InstalledLocation.Path + @"\" + s;
                    s = s.Replace("/", @"\");
                    return s;
                }

                if ((string.Compare(s, 0, "ms-appdata:///local/", 0, "ms-appdata:///local/".Length) == 0))
                {
                    s = s.Substring("ms-appdata:///local/".Length);
                    s = ApplicationData.Current.LocalFolder.Path + @"\" + s;
                    s = s.Replace("/", @"\");
                    return s;
                }

                if ((string.Compare(s, 0, "ms-appdata:///temp/", 0, "ms-appdata:///temp/".Length) == 0))
                {
                    s = s.Substring("ms-appdata:///temp/".Length);
                    s = ApplicationData.Current.TemporaryFolder.Path + @"\" + s;
                    s = s.Replace("/", @"\");
                    return s;
                }

                if ((string.Compare(s, 0, "ms-appdata:///roaming/", 0, "ms-appdata:///roaming/".Length) == 0))
                {
                    s = s.Substring("ms-appdata:///roaming/".Length);
                    s = ApplicationData.Current.RoamingFolder.Path + @"\" + s;
                    s = s.Replace("/", @"\");
                    return s;
                }

                return s;
            }
        }

        /// <summary>
        /// Reads one complete server reply into buffer. When s is non-empty, the reply must start
        /// with s; otherwise it throws an Exception whose message is the whole reply text. Every
        /// SMTP command in this class is followed by a call here. Passing "" skips the check, so
        /// the caller can parse the code from buffer itself.
        /// </summary>
        async Task ConnectAsync2(string s)
        {
            byte[] strReturn = null;
            
            // One token covers the whole reply. If all the chunks together take longer than
            // timeout seconds, the pending LoadAsync is cancelled and an
            // OperationCanceledException escapes to the caller.
            using (var timeoutSource = new CancellationTokenSource(timeout * 1000)) {
                DataReader dataReader = new DataReader(socket.InputStream);
                // Partial lets LoadAsync complete with whatever has arrived, instead of waiting
                // for the full SO_MAX_MSG_SIZE bytes.
                dataReader.InputStreamOptions = InputStreamOptions.Partial;
                try
                {
                    while (true)
                    {
                        uint availLength = await dataReader.LoadAsync(SO_MAX_MSG_SIZE).AsTask(timeoutSource.Token);

                        // A partial load that returns zero bytes means the stream has ended, so a
                        // server that hangs up mid-reply is reported as an error instead of the
                        // loop spinning.
                        if ((availLength == 0))
                        {
                            throw new Exception("The connection was closed by the server.");
                        }

                        byte[] oneBuffer = new byte[availLength];
                        dataReader.ReadBytes(oneBuffer);
                        strReturn = CopyAppend(strReturn, oneBuffer);

                        // Only the new chunk is decoded and appended, so the transcript and the
                        // log grow chunk by chunk without repeating earlier text.
                        string content = Encoding.UTF8.GetString(oneBuffer, 0, oneBuffer.Length);
                        smtpConversation.Append(content);

                        if (LogFileName.Length > 0)
                        {
                            StorageFile LogFile;

                            // The log file is looked up by path for every chunk; if it cannot be
                            // found, GetFileFromPathAsync throws and the read is aborted.
                            LogFile = await StorageFile.GetFileFromPathAsync(LogFileName);

                            await FileIO.AppendTextAsync(LogFile, content);
                        }

                        // The loop ends only when LastRespLine returns true for all the bytes
                        // gathered so far, so a reply split over several loads is collected before
                        // the method returns.
                        if ((LastRespLine(strReturn) == true))
                        {
                            break;
                        }
                    }
                }
                finally
                {
                    // Detaching keeps the socket's input stream usable by the DataReader created
                    // for the next reply, and it runs even after a timeout or an error.
                    dataReader.DetachStream();
                }
            }

            // buffer changes only after a complete read; when the read throws, it still holds the
            // previous reply.
            buffer = strReturn;

            if (s.Length > 0)
            {
                string reply = Encoding.UTF8.GetString(strReturn, 0, strReturn.Length);
                // Only the start of the whole reply is checked, so in a multi-line reply the code
                // on the first line decides the outcome.
                if (!reply.StartsWith(s))
                {
                    throw new Exception(reply);
                }
            }
        }

        public object Tag
        {
            get
            {
                return tag;
            }
            set
            {
                this.tag = value;
            }
        }

        public AddressCollection2 RecipientsFailed
        {
            get
            {
                return this.recipientsFailed;
            }
        }

        public bool RcptToErrorContinue
        {
            get
            {
                return this.rcptToErrorContinue;
            }
            set
            {
                this.rcptToErrorContinue = value;
            }
        }

        public SmtpServer2 CurrentSmtpServer
        {
            get
            {
                return currentSmtpServer;
            }
        }

        /// <summary>
        /// Sends RSET with a fresh transcript and requires a 250 reply; any other reply throws with
        /// its text.
        /// </summary>
        async Task ResetCoreAsync()
        {
            smtpConversation = new StringBuilder();

            // GetBytes never emits the byte-order mark that UTF8Encoding(true) allows for, so only
            // the command and CRLF are written. Every command below is built the same way.
            await WriteAsync(new System.Text.UTF8Encoding(true).GetBytes("RSET" + "\r\n"));
            await ConnectAsync2("250");
        }

        /// <summary>
        /// Exposes ResetAsync2 as a Windows Runtime action and passes it the token supplied by
        /// AsyncInfo.Run.
        /// </summary>
        public IAsyncAction ResetAsync()
        {
            return AsyncInfo.Run(new Func<CancellationToken, Task>(ResetAsync2));
        }

        /// <summary>
        /// Sends QUIT and waits for 221, but swallows any failure, including a dropped connection
        /// or a timeout, so isAuthenticated is cleared in every case.
        /// </summary>
        async Task QuitCoreAsync()
        {
            smtpConversation = new StringBuilder();

            try
            {
                await WriteAsync(new System.Text.UTF8Encoding(true).GetBytes("QUIT" + "\r\n"));
                await ConnectAsync2("221");
            }
            catch (Exception)
            {
            }

            isAuthenticated = false;
        }

        /// <summary>
        /// Exposes CancelAsync as a Windows Runtime action and passes it the token supplied by
        /// AsyncInfo.Run.
        /// </summary>
        public IAsyncAction QuitAsync()
        {
            return AsyncInfo.Run(new Func<CancellationToken, Task>(CancelAsync));
        }

        /// <summary>
        /// Performs CRAM-MD5: it takes the base64 challenge from the 334 reply and computes an
        /// HMAC-MD5 keyed with the UTF-8 password bytes. It answers with the base64 of the user
        /// name, a space and the 32-character lowercase hex digest, and the final reply must be
        /// 235. The reserved argument is not read.
        /// </summary>
        async Task ConnectCoreAsync(string sUser, string sPassword, object reserved)
        {
            await WriteAsync(new System.Text.UTF8Encoding(true).GetBytes("AUTH CRAM-MD5" + "\r\n"));

            await ConnectAsync2("334");
            // The text after the four-character "334 " prefix is the base64 challenge. Trim
            // removes the trailing CRLF before decoding, and a challenge that is not valid base64
            // throws FormatException.
            string sResp = Encoding.UTF8.GetString(buffer, 0, buffer.Length);

            if ((sResp.Substring(0, 3) != "334"))
            {
                throw (new Exception("Failed "));
            }

            Byte[] by = new Byte[16];
            ComputeHmacMd5(Convert.FromBase64String(sResp.Substring(4).Trim()), Encoding.UTF8.GetBytes(sPassword), by);
            string sBuff = string.Concat(sUser, " ");
            for (int ii = 0; (ii < 16); ii++)
            {
                // Formats each byte as two lowercase hex digits. 0x0A prints as "A", becomes "a",
                // and is padded to "0a"; 0xFF prints as "FF" and becomes "ff".
                sBuff = (sBuff + (by[ii].ToString("X").Length == 1 ? by[ii].ToString("X").ToLower().PadLeft(2, '0') : by[ii].ToString("X").ToLower()));
            }

            // convert to base64 text and append "\r\n"
            byte[] byBuff = Encoding.UTF8.GetBytes(Convert.ToBase64String(Encoding.UTF8.GetBytes(sBuff)) + "\r\n");
            await WriteAsync(byBuff);

            // read response
            await ConnectAsync2("235");
        }

        /// <summary>
        /// Computes the HMAC-MD5 of data under key and copies the first output.Length bytes of the
        /// 16-byte result into output. A key longer than the 64-byte block is first replaced by its
        /// MD5 digest. Shorter keys end up zero-padded to 64 bytes, because the pad arrays start
        /// zeroed. One CryptographicHash object is reused, and GetValueAndReset clears it between
        /// the key hash, the inner pass and the outer pass.
        /// </summary>
        void ComputeHmacMd5(byte[] data, byte[] key, byte[] output)
        {
            byte[] innerPad = new byte[64];
            byte[] outerPad = new byte[64];
            byte[] keyBytes = new byte[key.Length];
            Buffer.BlockCopy(key, 0, keyBytes, 0, key.Length);
            int keyLength = key.Length;

            CryptographicHash hash = HashAlgorithmProvider.OpenAlgorithm(HashAlgorithmNames.Md5).CreateHash();
            if (keyLength > 64)
            {
                hash.Append(CryptographicBuffer.CreateFromByteArray(key));
                CryptographicBuffer.CopyToByteArray(hash.GetValueAndReset(), out keyBytes);
                // The MD5 digest is 16 bytes, so only that many bytes are copied into the pads
                // below.
                keyLength = 16;
            }

            Buffer.BlockCopy(keyBytes, 0, innerPad, 0, keyLength);
            Buffer.BlockCopy(keyBytes, 0, outerPad, 0, keyLength);
            // The XOR covers all 64 bytes, including the zero padding past keyLength, so each pad
            // is the fixed mask wherever no key byte was copied in.
            for (int i = 0; i < 64; i++)
            {
                innerPad[i] ^= 0x36;
                outerPad[i] ^= 0x5c;
            }

            // The inner pass hashes the inner pad and then the data. The outer pass hashes the
            // outer pad and then the inner digest.
            hash.Append(CryptographicBuffer.CreateFromByteArray(innerPad));
            hash.Append(CryptographicBuffer.CreateFromByteArray(data));
            byte[] innerHash;
            CryptographicBuffer.CopyToByteArray(hash.GetValueAndReset(), out innerHash);

            hash.Append(CryptographicBuffer.CreateFromByteArray(outerPad));
            hash.Append(CryptographicBuffer.CreateFromByteArray(innerHash));
            byte[] outerHash;
            CryptographicBuffer.CopyToByteArray(hash.GetValueAndReset(), out outerHash);

            // Copies output.Length bytes, so an output array longer than the 16-byte digest makes
            // BlockCopy throw. The CRAM-MD5 caller passes exactly 16.
            Buffer.BlockCopy(outerHash, 0, output, 0, output.Length);
        }

        /// <summary>
        /// Runs AUTH LOGIN as three exchanges. The command and the base64 user name must each get a
        /// 334, and the base64 password must get a final 235; the user name "user", for example, is
        /// sent as "dXNlcg==". A wrong reply at any step throws with the server's text and leaves
        /// isAuthenticated unchanged.
        /// </summary>
        async Task LoginAsync(string Username, string Password)
        {
            await WriteAsync(new System.Text.UTF8Encoding(true).GetBytes("AUTH LOGIN" + "\r\n"));

            // read response
            await ConnectAsync2("334");

            // user name
            await WriteAsync(new System.Text.UTF8Encoding(true).GetBytes(Convert.ToBase64String(Encoding.UTF8.GetBytes(Username)) + "\r\n"));

            // read response
            await ConnectAsync2("334");

            // password
            await WriteAsync(new System.Text.UTF8Encoding(true).GetBytes(Convert.ToBase64String(Encoding.UTF8.GetBytes(Password)) + "\r\n"));

            // read response
            await ConnectAsync2("235");

            isAuthenticated = true;
        }

        async Task SendCommandAsync(string User, string Password, object reserved1, object reserved2, object reserved3)
        {
            string token = "user=" + User + "\u0001auth=Bearer " + Password + "\u0001\u0001";

            byte[] byToken = Encoding.UTF8.GetBytes(token);

            string base64 = Convert.ToBase64String((byte[])byToken);

            await WriteAsync(new System.Text.UTF8Encoding(true).GetBytes("AUTH XOAUTH2 " + base64 + "\r\n"));

            // read response
            await ConnectAsync2("235");

            isAuthenticated = true;
        }

        /// <summary>
        /// Windows Runtime entry point for sending prebuilt message bytes. The cancellation token
        /// from AsyncInfo.Run is not passed on to the core method.
        /// </summary>
        public IAsyncAction SendRawMailAsync(SmtpServer2 server, [ReadOnlyArray()] byte[] mail, MailAddress2 from, AddressCollection2 recipients)
        {
            return AsyncInfo.Run(async (token) =>
            {
                await SendRawMailCoreAsync(server, mail, from, recipients);
            });
        }

        /// <summary>
        /// Sends one message: optional TLS, EHLO or HELO, optional authentication, MAIL FROM, one
        /// RCPT TO per recipient, then DATA with the body written by SendMeAsync and the
        /// terminating dot. Recipient rejections are handled according to RcptToErrorContinue and
        /// may remove entries from mail.Recipients. When saveCopy is on, the copy for the accepted
        /// recipients is saved before DATA is sent.
        /// </summary>
        async Task SendMailCoreAsync(SmtpServer2 server, MailMessageImpl mail)
        {
            // STARTTLS must get a 220 before the upgrade. The host name given to UpgradeToSslAsync
            // is the name the server certificate is checked against.
            if ((server.ConnectType == ConnectionMode.ConnectSTARTTLS))
            {
                await WriteAsync(new System.Text.UTF8Encoding(true).GetBytes("STARTTLS" + "\r\n"));
                await ConnectAsync2("220");

                await socket.UpgradeToSslAsync(SocketProtectionLevel.Tls12, new HostName(server.Server));
                isSSLConnection = true;
            }

            // This check is independent of ConnectType and upgrades the socket directly, without
            // sending any STARTTLS command.
            if ((server.TLS_Direct == true))
            {
                await socket.UpgradeToSslAsync(SocketProtectionLevel.Tls12, new HostName(server.Server));
                isSSLConnection = true;
            }

            string strHeloDomain = server.HeloDomain;
            string strEHLOCmd = "EHLO";
            if ((server.EHLO == false))
            {
                strEHLOCmd = "HELO";
            }

            // EHLO or HELO is sent only after any TLS upgrade, so the capability list used by the
            // auth checks below comes from the secured session.
            await WriteAsync(new System.Text.UTF8Encoding(true).GetBytes(strEHLOCmd + " " + strHeloDomain + "\r\n"));
            await ConnectAsync2("250");
            // Keeps the EHLO reply for the auth checks, because buffer itself is overwritten by
            // the next read.
            byte[] strEHLORet = buffer;

            if (server.AuthType != Authtype.AUTH_NONE)
            {
                string strResps = Encoding.UTF8.GetString(strEHLORet, 0, strEHLORet.Length);

                // An AuthType value that is not one of the four cases below falls through the
                // switch, and no authentication is attempted.
                switch (server.AuthType)
                {
                    case Authtype.AUTH_LOGIN:
                        // Capability checks are case-insensitive substring tests over the whole
                        // EHLO reply. "250-AUTH PLAIN LOGIN" passes for LOGIN, and so does any
                        // reply that contains both words anywhere.
                        if ((strResps.IndexOf("AUTH", StringComparison.CurrentCultureIgnoreCase) != -1 && strResps.IndexOf("LOGIN", StringComparison.CurrentCultureIgnoreCase) != -1))
                        {
                            await LoginAsync(server.User, server.Password);
                        }
                        else
                        {
                            throw (new SmtpMailAuthNotSupportException("Authentication Login is not supported"));
                        }
                        break;

                    case Authtype.AUTH_XOAUTH2:
                        if ((strResps.IndexOf("AUTH", StringComparison.CurrentCultureIgnoreCase) != -1 && strResps.IndexOf("XOAUTH2", StringComparison.CurrentCultureIgnoreCase) != -1))
                        {
                            await SendCommandAsync(server.User, server.Password, null, null, null);
                        }
                        else
                        {
                            throw (new SmtpMailAuthNotSupportException("Authentication XOAUTH2 is not supported"));
                        }
                        break;

                    case Authtype.AUTH_CRAM_MD5:
                        if ((strResps.IndexOf("AUTH", StringComparison.CurrentCultureIgnoreCase) != -1 && strResps.IndexOf("CRAM-MD5", StringComparison.CurrentCultureIgnoreCase) != -1))
                        {
                            await ConnectCoreAsync(server.User, server.Password, null);
                        }
                        else
                        {
                            throw (new SmtpMailAuthNotSupportException("Authentication CRAM-MD5 is not supported"));
                        }
                        break;

                    case Authtype.AUTH_APOP:
                        // Passes when "APOP" appears anywhere in the EHLO reply, and then hands
                        // the credentials to APOPAsync.
                        if ((strResps.IndexOf("APOP", StringComparison.CurrentCultureIgnoreCase) != -1))
                        {
                            await APOPAsync(server.User, server.Password);
                        }
                        else
                        {
                            throw (new SmtpMailAuthNotSupportException("Authentication APOP is not supported"));
                        }
                        break;
                }
            }

            // Holds the clone to save when saveCopy is on. If DeepClone throws, the exception is
            // swallowed and this stays null.
            MailMessageImpl saveCopyOfRcpt = null;
            if (saveCopy)
            {
                MailMessageImpl copy = (MailMessageImpl)(mail);
                try
                {
                    saveCopyOfRcpt = (MailMessageImpl)(copy.Recipients.DeepClone());
                }
                catch (Exception)
                {
                
                }
            }

            // MAIL FROM uses server.MailFrom, not an address taken from the message, and must get
            // a 250.
            await WriteAsync(new System.Text.UTF8Encoding(true).GetBytes("MAIL FROM:" + " <" + server.MailFrom + ">" + "\r\n"));
            await ConnectAsync2("250");

            for (int iTo = 0; (iTo < mail.Recipients.Count); iTo++)
            {
                MailAddress2 oTo = (MailAddress2)(mail.Recipients[iTo]);
                string sTo = oTo.Email;

                await WriteAsync(new System.Text.UTF8Encoding(true).GetBytes("RCPT TO:" + " <" + sTo + ">" + "\r\n"));

                // No expected prefix here, so the reply's first three bytes are parsed below. A
                // non-numeric prefix makes Convert.ToInt32 throw FormatException.
                await ConnectAsync2("");
                string sresponse = Encoding.UTF8.GetString(buffer, 0, 3);
                int res = Convert.ToInt32(sresponse);
                int codeInRcpt = 0;
                // With a single recipient, a 5xx reply is followed by a second read. If that next
                // reply's first three bytes parse as a number, codeInRcpt becomes nonzero; if the
                // parse fails, codeInRcpt stays 0.
                if ((int)(res) >= 500 && (int)(res) < 600)
                {
                    if (mail.Recipients.Count == 1)
                    {
                        await ConnectAsync2("");
                        string temp = Encoding.UTF8.GetString(buffer, 0, 3);
                        try { codeInRcpt = Convert.ToInt32(temp); }
                        catch (Exception) { }
                    }
                }

                // Any code outside 200–299 counts as a rejection, so 450 and 550 both fail while
                // 251 is accepted.
                if (!(res >= 200 && (int)(res) < 300) || codeInRcpt>0)
                {
                    if ((this.RcptToErrorContinue == false))
                    {
                        //remove all sent recipients
                        if ((this.saveCopy))
                        {
                            // On abort, every entry of the saved clone is removed, counting down
                            // from mail.Recipients.Count, so no copy is saved for a failed send.
                            // The exception carries the address and its 1-based position; the
                            // second recipient, for example, reports 2.
                            for (int iCopy = mail.Recipients.Count; (iCopy > 0); iCopy--)
                            {
                                saveCopyOfRcpt.Recipients.RemoveAt(iCopy - 1);
                            }
                        }

                        throw (new SmtpMailBadRcptToException(oTo.Email, iTo + 1));
                    }
                    else
                    {
                        // Continuing after a 5xx moves the address to RecipientsFailed and out of
                        // mail.Recipients. Setting iTo to -1 makes the loop's iTo++ restart at 0,
                        // so RCPT TO is sent again for every remaining recipient. For [a, b, c]
                        // with b rejected, the list becomes [a, c], and a and c are each sent a
                        // second time.
                        if (res >= 500 && res < 600)
                        {
                            recipientsFailed.Add(oTo);
                            mail.Recipients.RemoveAt(iTo);
                            iTo = -1;//remove and resend again
                        }
                        else
                        {
                            //remove failure recipient
                            if (saveCopy)
                            {
                                // A rejection that is not 5xx, such as a 4xx, only drops the
                                // address from the saved copy; it stays in mail.Recipients, and
                                // the loop moves on.
                                saveCopyOfRcpt.Recipients.RemoveAt(iTo);
                            }
                        }
                    }
                }
            }

            // The copy is saved before DATA, so it reflects the outcome of the envelope, not
            // whether the body was later accepted.
            if (saveCopy && (saveCopyOfRcpt.Recipients.Count > 0))
            {
                MailMessageImpl copy = (MailMessageImpl)(mail);
                await copy.SaveTemplateToFolderAsync(saveCopyOfRcpt);
            }

            await WriteAsync(new System.Text.UTF8Encoding(true).GetBytes("DATA" + "\r\n"));
            await ConnectAsync2("");
            string sDataResp = Encoding.UTF8.GetString(buffer, 0, 3);

            // Only a 5xx reply aborts here; any other reply, 354 included, goes on to stream the
            // body.
            if ((((int)(Convert.ToInt32(sDataResp))) >= 500 && ((int)(Convert.ToInt32(sDataResp))) < 600))
            {
                throw (new InvalidOperationException("Failed to send mail"));
            }

            // SendMeAsync writes the message content. The single dot line after it ends DATA and
            // must get 250 for the send to succeed.
            await SendMeAsync(mail);

            await WriteAsync(new System.Text.UTF8Encoding(true).GetBytes("." + "\r\n"));
            await ConnectAsync2("250");
        }

        /// <summary>
        /// Runs the same handshake and envelope as SendMailCoreAsync, but for a ready-made byte
        /// array and an explicit recipient list. No copy is saved, no address is added to
        /// RecipientsFailed, and the caller's recipients collection may shrink.
        /// </summary>
        async Task SendRawMailCoreAsync(SmtpServer2 server, byte[] mail, MailAddress2 from, AddressCollection2 recipients)
        {
            if ((server.ConnectType == ConnectionMode.ConnectSTARTTLS))
            {
                await WriteAsync(new System.Text.UTF8Encoding(true).GetBytes("STARTTLS" + "\r\n"));
                await ConnectAsync2("220");

                await socket.UpgradeToSslAsync(SocketProtectionLevel.Tls12, new HostName(server.Server));
                isSSLConnection = true;
            }

            if ((server.TLS_Direct == true))
            {
                await socket.UpgradeToSslAsync(SocketProtectionLevel.Tls12, new HostName(server.Server));
                isSSLConnection = true;
            }

            string strHeloDomain = server.HeloDomain;
            string strEHLOCmd = "EHLO";
            if ((server.EHLO == false))
            {
                strEHLOCmd = "HELO";
            }

            await WriteAsync(new System.Text.UTF8Encoding(true).GetBytes(strEHLOCmd + " " + strHeloDomain + "\r\n"));
            await ConnectAsync2("250");
            byte[] strEHLORet = buffer;

            if (server.AuthType != Authtype.AUTH_NONE)
            {
                string strResps = Encoding.UTF8.GetString(strEHLORet, 0, strEHLORet.Length);

                switch (server.AuthType)
                {
                    case Authtype.AUTH_LOGIN:
                        if ((strResps.IndexOf("AUTH", StringComparison.CurrentCultureIgnoreCase) != -1 && strResps.IndexOf("LOGIN", StringComparison.CurrentCultureIgnoreCase) != -1))
                        {
                            await LoginAsync(server.User, server.Password);
                        }
                        else
                        {
                            throw (new SmtpMailAuthNotSupportException("Authentication Login is not supported"));
                        }
                        break;

                    case Authtype.AUTH_XOAUTH2:
                        if ((strResps.IndexOf("AUTH", StringComparison.CurrentCultureIgnoreCase) != -1 && strResps.IndexOf("XOAUTH2", StringComparison.CurrentCultureIgnoreCase) != -1))
                        {
                            await SendCommandAsync(server.User, server.Password, null, null, null);
                        }
                        else
                        {
                            throw (new SmtpMailAuthNotSupportException("Authentication XOAUTH2 is not supported"));
                        }
                        break;

                    case Authtype.AUTH_CRAM_MD5:
                        if ((strResps.IndexOf("AUTH", StringComparison.CurrentCultureIgnoreCase) != -1 && strResps.IndexOf("CRAM-MD5", StringComparison.CurrentCultureIgnoreCase) != -1))
                        {
                            await ConnectCoreAsync(server.User, server.Password, null);
                        }
                        else
                        {
                            throw (new SmtpMailAuthNotSupportException("Authentication CRAM-MD5 is not supported"));
                        }
                        break;

                    case Authtype.AUTH_APOP:
                        if ((strResps.IndexOf("APOP", StringComparison.CurrentCultureIgnoreCase) != -1))
                        {
                            await APOPAsync(server.User, server.Password);
                        }
                        else
                        {
                            throw (new SmtpMailAuthNotSupportException("Authentication APOP is not supported"));
                        }
                        break;
                }
            }

            await WriteAsync(new System.Text.UTF8Encoding(true).GetBytes("MAIL FROM:" + " <" + server.MailFrom + ">" + "\r\n"));
            await ConnectAsync2("250");

            for (int iTo = 0; (iTo < recipients.Count); iTo++)
            {
                MailAddress2 oTo = (MailAddress2)(recipients[iTo]);
                string sTo = oTo.Email;

                await WriteAsync(new System.Text.UTF8Encoding(true).GetBytes("RCPT TO:" + " <" + sTo + ">" + "\r\n"));

                await ConnectAsync2("");
                string sresponse = Encoding.UTF8.GetString(buffer, 0, 3);
                int res = Convert.ToInt32(sresponse);
                int codeInRcpt = 0;
                if ((int)(res) >= 500 && (int)(res) < 600)
                {
                    if (recipients.Count == 1)
                    {
                        await ConnectAsync2("");
                        string temp = Encoding.UTF8.GetString(buffer, 0, 3);
                        try { codeInRcpt = Convert.ToInt32(temp); }
                        catch (Exception) { }
                    }
                }

                if (!(res >= 200 && (int)(res) < 300) || codeInRcpt > 0)
                {
                    if ((this.RcptToErrorContinue == false))
                    {
                        // Aborts with the address and its 1-based position; nothing was cloned, so
                        // there is nothing to clean up.
                        throw (new SmtpMailBadRcptToException(oTo.Email, iTo + 1));
                    }
                    else
                    {
                        // With continue on, a 5xx recipient is removed from the caller's
                        // collection and the loop restarts at 0. Any other rejection leaves the
                        // recipient in place and moves on.
                        if (res >= 500 && res < 600)
                        {
                            recipients.RemoveAt(iTo);
                            iTo = -1;
                        }
                    }
                }
            }

            await WriteAsync(new System.Text.UTF8Encoding(true).GetBytes("DATA" + "\r\n"));
            await ConnectAsync2("");
            string sDataResp = Encoding.UTF8.GetString(buffer, 0, 3);

            if ((((int)(Convert.ToInt32(sDataResp))) >= 500 && ((int)(Convert.ToInt32(sDataResp))) < 600))
            {
                throw (new InvalidOperationException("Failed to send mail"));
            }

            // SendRawAsync writes the given bytes as the DATA body, before the terminating dot
            // line.
            await SendRawAsync(mail);

            await WriteAsync(new System.Text.UTF8Encoding(true).GetBytes("." + "\r\n"));
            await ConnectAsync2("250");
        }

        /// <summary>
        /// Windows Runtime entry point for sending a built message to an explicit server; the
        /// AsyncInfo.Run token is not passed on.
        /// </summary>
        public IAsyncAction SendMailAsync(SmtpServer2 server, MailMessageImpl mail)
        {
            return AsyncInfo.Run(async (token) =>
            {
                await SendMailCoreAsync(server, mail);
            });
        }

        /// <summary>
        /// Checks each recipient without sending a message. It runs the handshake and MAIL FROM,
        /// sends RCPT TO for every address, and records any problem in that address's
        /// InvalidReason. It never sends DATA, RSET or QUIT, so the session is left in the middle
        /// of a transaction, and the list itself is never changed.
        /// </summary>
        async Task TestRecipientsCoreAsync(SmtpServer2 server, MailMessageImpl mail)
        {
            if ((server.ConnectType == ConnectionMode.ConnectSTARTTLS))
            {
                await WriteAsync(new System.Text.UTF8Encoding(true).GetBytes("STARTTLS" + "\r\n"));
                await ConnectAsync2("220");

                await socket.UpgradeToSslAsync(SocketProtectionLevel.Tls12, new HostName(server.Server));
                isSSLConnection = true;
            }

            if ((server.TLS_Direct == true))
            {
                await socket.UpgradeToSslAsync(SocketProtectionLevel.Tls12, new HostName(server.Server));
                isSSLConnection = true;
            }

            string strHeloDomain = server.HeloDomain;
            string strEHLOCmd = "EHLO";
            if ((server.EHLO == false))
            {
                strEHLOCmd = "HELO";
            }

            await WriteAsync(new System.Text.UTF8Encoding(true).GetBytes(strEHLOCmd + " " + strHeloDomain + "\r\n"));
            await ConnectAsync2("250");
            byte[] strEHLORet = buffer;

            if (server.AuthType != Authtype.AUTH_NONE)
            {
                string strResps = Encoding.UTF8.GetString(strEHLORet, 0, strEHLORet.Length);

                switch (server.AuthType)
                {
                    case Authtype.AUTH_LOGIN:
                        if ((strResps.IndexOf("AUTH", StringComparison.CurrentCultureIgnoreCase) != -1 && strResps.IndexOf("LOGIN", StringComparison.CurrentCultureIgnoreCase) != -1))
                        {
                            await LoginAsync(server.User, server.Password);
                        }
                        else
                        {
                            throw (new SmtpMailAuthNotSupportException("Authentication Login is not supported"));
                        }
                        break;

                    case Authtype.AUTH_XOAUTH2:
                        if ((strResps.IndexOf("AUTH", StringComparison.CurrentCultureIgnoreCase) != -1 && strResps.IndexOf("XOAUTH2", StringComparison.CurrentCultureIgnoreCase) != -1))
                        {
                            await SendCommandAsync(server.User, server.Password, null, null, null);
                        }
                        else
                        {
                            throw (new SmtpMailAuthNotSupportException("Authentication XOAUTH2 is not supported"));
                        }
                        break;

                    case Authtype.AUTH_CRAM_MD5:
                        if ((strResps.IndexOf("AUTH", StringComparison.CurrentCultureIgnoreCase) != -1 && strResps.IndexOf("CRAM-MD5", StringComparison.CurrentCultureIgnoreCase) != -1))
                        {
                            await ConnectCoreAsync(server.User, server.Password, null);
                        }
                        else
                        {
                            throw (new SmtpMailAuthNotSupportException("Authentication CRAM-MD5 is not supported"));
                        }
                        break;

                    case Authtype.AUTH_APOP:
                        if ((strResps.IndexOf("APOP", StringComparison.CurrentCultureIgnoreCase) != -1))
                        {
                            await APOPAsync(server.User, server.Password);
                        }
                        else
                        {
                            throw (new SmtpMailAuthNotSupportException("Authentication APOP is not supported"));
                        }
                        break;
                }
            }

            await WriteAsync(new System.Text.UTF8Encoding(true).GetBytes("MAIL FROM:" + " <" + server.MailFrom + ">" + "\r\n"));
            await ConnectAsync2("250");

            for (int iTo = 0; (iTo < mail.Recipients.Count); iTo++)
            {
                MailAddress2 oTo = (MailAddress2)(mail.Recipients[iTo]);
                string sTo = oTo.Email;

                await WriteAsync(new System.Text.UTF8Encoding(true).GetBytes("RCPT TO:" + " <" + sTo + ">" + "\r\n"));

                await ConnectAsync2("");
                string sresponse = Encoding.UTF8.GetString(buffer, 0, 3);
                int res = Convert.ToInt32(sresponse);

                oTo.InvalidReason = "";

                // A code of 300 or more triggers one more read. InvalidReason then becomes the
                // code, a space and the text of that next reply, so a 550 gives "550 " followed by
                // the second reply's text. The first reply's own text is not stored.
                if ((int)(res) >= 300)
                {
                    await ConnectAsync2("");
                    oTo.InvalidReason += res + " " + Encoding.UTF8.GetString(buffer, 0, buffer.Length);
                }
                else
                {
                    oTo.InvalidReason = "";
                }
            }
        }

        /// <summary>
        /// Windows Runtime entry point for the recipient check; the results come back through each
        /// address's InvalidReason.
        /// </summary>
        public IAsyncAction TestRecipientsAsync(SmtpServer2 server, MailMessageImpl mail)
        {
            return AsyncInfo.Run(async (token) =>
            {
                await TestRecipientsCoreAsync(server, mail);
            });
        }

        /// <summary>
        /// Uses only the first server from GetSmtpServerList. The loop breaks after one send, and
        /// an exception from that send propagates, so later servers are never tried; an empty list
        /// sends nothing.
        /// </summary>
        public IAsyncAction SendMailAsync(MailMessageImpl mail)
        {
            return AsyncInfo.Run(async (token) =>
            {
                foreach (SmtpServer2 server in mail.GetSmtpServerList())
                {
                    await SendMailCoreAsync(server, mail);
                    break;
                }
            });
        }

        /// <summary>
        /// Writes every SmtpServer2 setting, credentials included, into one folded header. The
        /// pairs have the form key="value"; and are joined by CRLF plus a tab, and the last pair
        /// ends in a plain CRLF. Enums and EHLO are written as integers: port 587 with EHLO on
        /// gives port="587"; and ehlo="1";. host is left out when Server is blank after trimming.
        /// </summary>
        static byte[] BuildXDeliveryHeader(SmtpServer2 s)
        {
            StringBuilder oBuffer = new StringBuilder();

            oBuffer.Append("X-Delivery-Server:;");

            if ((s.Server.Trim().Length > 0))
            {
                oBuffer.Append(string.Format("host=\"{0}\";" + "\r\n" + "\t", s.Server));
            }

            oBuffer.Append(string.Format("port=\"{0}\";" + "\r\n" + "\t", s.Port));
            oBuffer.Append(string.Format("user=\"{0}\";" + "\r\n" + "\t", s.User));
            oBuffer.Append(string.Format("password=\"{0}\";" + "\r\n" + "\t", s.Password));
            oBuffer.Append(string.Format("mailfrom=\"{0}\";" + "\r\n" + "\t", s.MailFrom));
            oBuffer.Append(string.Format("helodomain=\"{0}\";" + "\r\n" + "\t", s.HeloDomain));
            oBuffer.Append(string.Format("ehlo=\"{0}\";" + "\r\n" + "\t", (s.EHLO ? 1 : 0)));
            oBuffer.Append(string.Format("connectType=\"{0}\";" + "\r\n" + "\t", (int)s.ConnectType));
            oBuffer.Append(string.Format("authType=\"{0}\";" + "\r\n" + "\t", (int)s.AuthType));

            oBuffer.Append(string.Format("socksProxyServer=\"{0}\";" + "\r\n" + "\t", s.SocksProxyServer));
            oBuffer.Append(string.Format("socksProxyPort=\"{0}\";" + "\r\n" + "\t", s.SocksProxyPort));
            oBuffer.Append(string.Format("socksProxyUser=\"{0}\";" + "\r\n" + "\t", s.SocksProxyUser));
            oBuffer.Append(string.Format("socksProxyPassword=\"{0}\";" + "\r\n" + "\t", s.SocksProxyPassword));

            oBuffer.Append(string.Format("proxyProtocol=\"{0}\";" + "\r\n" + "\t", (int)(s.ProxyProtocol)));
            oBuffer.Append(string.Format("protocol=\"{0}\";" + "\r\n" + "\t", (int)(s.Protocol)));

            oBuffer.Append(string.Format("alias=\"{0}\";" + "\r\n" + "\t", s.Alias));

            oBuffer.Append(string.Format("drafts=\"{0}\";" + "\r\n", s.Drafts));
            return Encoding.UTF8.GetBytes(oBuffer.ToString());
        }

        /// <summary>
        /// Runs the same handshake and authentication, then hands the message off instead of
        /// sending RCPT TO and DATA. The message goes to a remote bucket when user is "DRAFTS", and
        /// otherwise is sent as a multipart POST to an HTTP queue. In both cases the server
        /// settings travel with it in the X-Delivery-Server block.
        /// </summary>
        async Task PostToRemoteQueueCoreAsync(SmtpServer2 server, MailMessageImpl mail, string instance, string url, string user, string password)
        {
            if ((server.ConnectType == ConnectionMode.ConnectSTARTTLS))
            {
                await WriteAsync(new System.Text.UTF8Encoding(true).GetBytes("STARTTLS" + "\r\n"));
                await ConnectAsync2("220");

                await socket.UpgradeToSslAsync(SocketProtectionLevel.Tls12, new HostName(server.Server));
                isSSLConnection = true;
            }

            if ((server.TLS_Direct == true))
            {
                await socket.UpgradeToSslAsync(SocketProtectionLevel.Tls12, new HostName(server.Server));
                isSSLConnection = true;
            }

            string strHeloDomain = server.HeloDomain;
            string strEHLOCmd = "EHLO";
            if ((server.EHLO == false))
            {
                strEHLOCmd = "HELO";
            }

            await WriteAsync(new System.Text.UTF8Encoding(true).GetBytes(strEHLOCmd + " " + strHeloDomain + "\r\n"));
            await ConnectAsync2("250");
            byte[] strEHLORet = buffer;

            if (server.AuthType != Authtype.AUTH_NONE)
            {
                string strResps = Encoding.UTF8.GetString(strEHLORet, 0, strEHLORet.Length);

                switch (server.AuthType)
                {
                    case Authtype.AUTH_LOGIN:
                        if ((strResps.IndexOf("AUTH", StringComparison.CurrentCultureIgnoreCase) != -1 && strResps.IndexOf("LOGIN", StringComparison.CurrentCultureIgnoreCase) != -1))
                        {
                            await LoginAsync(server.User, server.Password);
                        }
                        else
                        {
                            throw (new SmtpMailAuthNotSupportException("Authentication Login is not supported"));
                        }
                        break;

                    case Authtype.AUTH_XOAUTH2:
                        if ((strResps.IndexOf("AUTH", StringComparison.CurrentCultureIgnoreCase) != -1 && strResps.IndexOf("XOAUTH2", StringComparison.CurrentCultureIgnoreCase) != -1))
                        {
                            await SendCommandAsync(server.User, server.Password, null, null, null);
                        }
                        else
                        {
                            throw (new SmtpMailAuthNotSupportException("Authentication XOAUTH2 is not supported"));
                        }
                        break;

                    case Authtype.AUTH_CRAM_MD5:
                        if ((strResps.IndexOf("AUTH", StringComparison.CurrentCultureIgnoreCase) != -1 && strResps.IndexOf("CRAM-MD5", StringComparison.CurrentCultureIgnoreCase) != -1))
                        {
                            await ConnectCoreAsync(server.User, server.Password, null);
                        }
                        else
                        {
                            throw (new SmtpMailAuthNotSupportException("Authentication CRAM-MD5 is not supported"));
                        }
                        break;

                    case Authtype.AUTH_APOP:
                        if ((strResps.IndexOf("APOP", StringComparison.CurrentCultureIgnoreCase) != -1))
                        {
                            await APOPAsync(server.User, server.Password);
                        }
                        else
                        {
                            throw (new SmtpMailAuthNotSupportException("Authentication APOP is not supported"));
                        }
                        break;
                }
            }


            // A case-insensitive match on "DRAFTS" saves the message with the delivery header
            // through SaveToRemoteBucketAsync and returns, so no HTTP request is made.
            if ((string.Compare(user, "DRAFTS", true) == 0))
            {
                byte[] relayheader = BuildXDeliveryHeader(server);
                MailMessageImpl copy = (MailMessageImpl)(mail);
                await copy.SaveToRemoteBucketAsync(instance, relayheader, true);
                return;
            }

            Uri requesturi;
            // An empty url falls back to a fixed default endpoint.
            if ((url.Length == 0))
            {
                url = "http://queue.mailrelay.example:8810/";
            }

            // A malformed url is rethrown as a plain Exception with the same message, so callers
            // cannot catch UriFormatException by its type.
            try
            {
                requesturi = new Uri(url);
            }
            catch (Exception ep)
            {
                throw new Exception(ep.Message);
            }

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(requesturi);
            // Cookies saved from the previous post are sent again, and redirects are not followed,
            // so a 3xx response is returned as it is.
            request.CookieContainer = new System.Net.CookieContainer();
            if ((cookies != null))
            {
                request.CookieContainer.Add(cookies);
            }

            request.AllowAutoRedirect = false;
            request.Method = "POST";
            request.MediaType = "application/octet-stream";
            // The boundary includes the current tick count in hex, so requests made at different
            // ticks get different boundaries.
            string boundary = "XXeasendmailXX" + DateTime.Now.Ticks.ToString("x");
            request.ContentType = ("multipart/form-data; boundary=" + boundary);
            // pre authentication
            request.Headers["X-EAPOST-USER"] = user;
            request.Headers["X-EAPOST-PASS"] = password;

            // Body layout: the first part header, the X-Delivery-Server block, the message written
            // by SendMeToRequestAsync, then an instance_name field and the closing boundary.
            byte[] relheader = BuildXDeliveryHeader(server);
            string header = "--" + boundary + "\r\n" + "Content-Disposition: form-data; name=\"postdata\";filename=\"postdata\"" + "\r\n" + "Content-Type: application/octet-stream" + "\r\n" + "\r\n";
            await WriteRequestAsync(request, Encoding.UTF8.GetBytes(header));
            await WriteRequestAsync(request, relheader);

            bool bHasType1 = await SendMeToRequestAsync(mail, request);

            header = "\r\n" + "--" + boundary + "\r\n" + "Content-Disposition: form-data; name=\"instance_name\"" + "\r\n" + "\r\n" + instance + "\r\n" + "--" + boundary + "--" + "\r\n" + "\r\n";
            await WriteRequestAsync(request, Encoding.UTF8.GetBytes(header));

            // The status header is added only when SendMeToRequestAsync returned true.
            if (bHasType1)
            {
                request.Headers["X-EAStatus"] = "Ok";
            }

            cookies = request.CookieContainer.GetCookies(requesturi);

            // GetResponseAsync raises WebException for error statuses, which ends the call; on
            // success the response is disposed without being read.
            HttpWebResponse response = (HttpWebResponse)(await ((Task<WebResponse>)(request.GetResponseAsync())));
            response.Dispose();
        }

        /// <summary>
        /// Windows Runtime entry point for the remote-queue hand-off; the AsyncInfo.Run token is
        /// not passed on.
        /// </summary>
        public IAsyncAction PostToRemoteQueueAsync(SmtpServer2 server, MailMessageImpl mail, string instance, string url, string user, string password)
        {
            return AsyncInfo.Run(async (token) =>
            {
                await PostToRemoteQueueCoreAsync(server, mail, instance, url, user, password);
            });
        }
    }
}
