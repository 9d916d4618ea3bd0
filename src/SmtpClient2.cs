/*
 * Implements part of a mail-sending client exposed through Windows Runtime-style interfaces.
 * Paired add_/remove_ methods keep event handlers in token tables that are created on first use,
 * and get_/put_ methods read and write private fields. Each public send, test or post operation
 * copies its arguments into a new state object and wraps that object's task method with
 * AsyncInfo.Run, so callers get a cancellable IAsyncAction. Private helpers resolve package and
 * app-data URIs to file paths, compute HMAC-MD5 with the platform hash provider, and turn a
 * server's settings into a folded header encoded as UTF-8.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Windows.Storage;

namespace CalsaFen
{
    internal sealed partial class SmtpClient2 : ISmtpClientClass
    {
        /// <summary>
        /// Each handler table stays null until the first add or remove. Every add_/remove_ pair
        /// passes its field by ref to GetOrCreateEventRegistrationTokenTable, which creates the
        /// table and stores it back into that field on first use.
        /// </summary>
        private System.Runtime.InteropServices.WindowsRuntime.EventRegistrationTokenTable<EventHandler<CalsaFen.SmtpStatusEventArgs>> _Connected;

        [System.Runtime.CompilerServices.SpecialName]
        public System.Runtime.InteropServices.WindowsRuntime.EventRegistrationToken add_Connected(EventHandler<CalsaFen.SmtpStatusEventArgs> value)
        {
            // The token returned here is what remove_Connected needs to unregister this handler.
            return System.Runtime.InteropServices.WindowsRuntime.EventRegistrationTokenTable<EventHandler<CalsaFen.SmtpStatusEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref this._Connected).AddEventHandler(value);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void remove_Connected(System.Runtime.InteropServices.WindowsRuntime.EventRegistrationToken value)
        {
            // Calling remove before any add still creates an empty table through the ref field.
            System.Runtime.InteropServices.WindowsRuntime.EventRegistrationTokenTable<EventHandler<CalsaFen.SmtpStatusEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref this._Connected).RemoveEventHandler(value);
        }

        private System.Runtime.InteropServices.WindowsRuntime.EventRegistrationTokenTable<EventHandler<CalsaFen.SmtpStatusEventArgs>> _Disconnecting;

        [System.Runtime.CompilerServices.SpecialName]
        public System.Runtime.InteropServices.WindowsRuntime.EventRegistrationToken add_Disconnecting(EventHandler<CalsaFen.SmtpStatusEventArgs> value)
        {
            return System.Runtime.InteropServices.WindowsRuntime.EventRegistrationTokenTable<EventHandler<CalsaFen.SmtpStatusEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref this._Disconnecting).AddEventHandler(value);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void remove_Disconnecting(System.Runtime.InteropServices.WindowsRuntime.EventRegistrationToken value)
        {
            System.Runtime.InteropServices.WindowsRuntime.EventRegistrationTokenTable<EventHandler<CalsaFen.SmtpStatusEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref this._Disconnecting).RemoveEventHandler(value);
        }

        private System.Runtime.InteropServices.WindowsRuntime.EventRegistrationTokenTable<EventHandler<CalsaFen.SmtpStatusEventArgs>> _Securing;

        [System.Runtime.CompilerServices.SpecialName]
        public System.Runtime.InteropServices.WindowsRuntime.EventRegistrationToken add_Securing(EventHandler<CalsaFen.SmtpStatusEventArgs> value)
        {
            return System.Runtime.InteropServices.WindowsRuntime.EventRegistrationTokenTable<EventHandler<CalsaFen.SmtpStatusEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref this._Securing).AddEventHandler(value);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void remove_Securing(System.Runtime.InteropServices.WindowsRuntime.EventRegistrationToken value)
        {
            System.Runtime.InteropServices.WindowsRuntime.EventRegistrationTokenTable<EventHandler<CalsaFen.SmtpStatusEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref this._Securing).RemoveEventHandler(value);
        }

        private System.Runtime.InteropServices.WindowsRuntime.EventRegistrationTokenTable<EventHandler<CalsaFen.SmtpStatusEventArgs>> _Authorized;

        [System.Runtime.CompilerServices.SpecialName]
        public System.Runtime.InteropServices.WindowsRuntime.EventRegistrationToken add_Authorized(EventHandler<CalsaFen.SmtpStatusEventArgs> value)
        {
            return System.Runtime.InteropServices.WindowsRuntime.EventRegistrationTokenTable<EventHandler<CalsaFen.SmtpStatusEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref this._Authorized).AddEventHandler(value);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void remove_Authorized(System.Runtime.InteropServices.WindowsRuntime.EventRegistrationToken value)
        {
            System.Runtime.InteropServices.WindowsRuntime.EventRegistrationTokenTable<EventHandler<CalsaFen.SmtpStatusEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref this._Authorized).RemoveEventHandler(value);
        }

        private System.Runtime.InteropServices.WindowsRuntime.EventRegistrationTokenTable<EventHandler<CalsaFen.SmtpDataStreamEventArgs>> _SendingDataStream;

        [System.Runtime.CompilerServices.SpecialName]
        public System.Runtime.InteropServices.WindowsRuntime.EventRegistrationToken add_SendingDataStream(EventHandler<CalsaFen.SmtpDataStreamEventArgs> value)
        {
            return System.Runtime.InteropServices.WindowsRuntime.EventRegistrationTokenTable<EventHandler<CalsaFen.SmtpDataStreamEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref this._SendingDataStream).AddEventHandler(value);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void remove_SendingDataStream(System.Runtime.InteropServices.WindowsRuntime.EventRegistrationToken value)
        {
            System.Runtime.InteropServices.WindowsRuntime.EventRegistrationTokenTable<EventHandler<CalsaFen.SmtpDataStreamEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref this._SendingDataStream).RemoveEventHandler(value);
        }

        /// <summary>
        /// The RcptToError accessors store their handlers in this field, despite the different
        /// name.
        /// </summary>
        private System.Runtime.InteropServices.WindowsRuntime.EventRegistrationTokenTable<EventHandler<CalsaFen.RcptErrorEventArgs>> RecipientError;

        [System.Runtime.CompilerServices.SpecialName]
        public System.Runtime.InteropServices.WindowsRuntime.EventRegistrationToken add_RcptToError(EventHandler<CalsaFen.RcptErrorEventArgs> value)
        {
            return System.Runtime.InteropServices.WindowsRuntime.EventRegistrationTokenTable<EventHandler<CalsaFen.RcptErrorEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref this.RecipientError).AddEventHandler(value);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void remove_RcptToError(System.Runtime.InteropServices.WindowsRuntime.EventRegistrationToken value)
        {
            System.Runtime.InteropServices.WindowsRuntime.EventRegistrationTokenTable<EventHandler<CalsaFen.RcptErrorEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref this.RecipientError).RemoveEventHandler(value);
        }
        private const int SO_MAX_MSG_SIZE = 0x1fff;
        private int timeout = 60;        
        private Windows.Networking.Sockets.StreamSocket socket = null;
        private int bytesSent = 0;
        private int bytesTotal = 0;
        private int messageIdCounter = 0;
        private bool isSendingData = false;
        private bool _bAborted = false;
        private bool isSslConnection = false;
        /// <summary>
        /// Accumulates the text that get_SmtpConversation returns.
        /// </summary>
        private StringBuilder smtpConversation = new StringBuilder();
        private string logFileName = "";
        private string lastErrorMessage = "";
        private SmtpServer2 currentSmtpServer = null;
        byte[] _SendDataBuffer = new byte[0];
        private string lastCommand = "";
        private string _CustomResp = "";
        private bool rcptToErrorContinue = false;
        /// <summary>
        /// get_RecipientsFailed returns this same instance, not a copy.
        /// </summary>
        private AddressCollection2 recipientsFailed = new AddressCollection2();
        private object _Tag = null;
        /// <summary>
        /// Starts as CancellationToken.None, which can never be cancelled.
        /// </summary>
        private CancellationToken cancellationToken = CancellationToken.None;
        System.Net.CookieCollection cookies = null;

        /// <summary>
        /// Maps a file name or app URI to an absolute Windows path. A bare name with no slash or
        /// backslash goes under the package install folder, so "logo.png" becomes
        /// InstalledLocation.Path + "\logo.png". An empty string also takes this branch and yields
        /// the install folder followed by a backslash.
        /// </summary>
        internal string ResolveLocalPath(string subpath)
        {
            string fullpath = subpath;
            int pos = fullpath.IndexOfAny("\\/".ToCharArray());
            if (pos == -1)
            {
                string folder = Windows.ApplicationModel.Package.Current.InstalledLocation.Path;
                fullpath = folder + "\\" + fullpath;
                fullpath = fullpath.Replace("/", "\\");
                return fullpath;
            }

            if (fullpath.IndexOf(":") == -1 && fullpath.Length > 0)
            {
                if (fullpath[0] == '/')
                    fullpath = "ms-appx://" + fullpath;
                else
                    fullpath = "ms-appx:///" + fullpath;
            }

            // These prefix checks are case-sensitive, so "MS-APPX:" is not matched and passes
            // through unchanged.
            if (string.Compare(fullpath, 0, "ms-appx:/", 0, "ms-appx:/".Length) == 0)
            {
                fullpath = fullpath.Substring("ms-appx:/".Length);
                int i = 0;
                for (i = 0; i < fullpath.Length; i++)
                {
                    if (fullpath[i] != '\\' && fullpath[i] != '/')
                        break;
                }
                if (i > 0)
                    fullpath = fullpath.Substring(i);

                // This branch does not return. The resulting drive path fails the ms-appdata
                // checks below and leaves through the final return.
                string folder = Windows.ApplicationModel.Package.Current.InstalledLocation.Path;
                fullpath = folder + "\\" + fullpath;
                fullpath = fullpath.Replace("/", "\\");
            }

            if (string.Compare(fullpath, 0, "ms-appdata:///local/", 0, "ms-appdata:///local/".Length) == 0)
            {
                fullpath = fullpath.Substring("ms-appdata:///local/".Length);
                fullpath = Windows.Storage.ApplicationData.Current.LocalFolder.Path + "\\" + fullpath;
                fullpath = fullpath.Replace("/", "\\");
                return fullpath;
            }

            if (string.Compare(fullpath, 0, "ms-appdata:///temp/", 0, "ms-appdata:///temp/".Length) == 0)
            {
                fullpath = fullpath.Substring("ms-appdata:///temp/".Length);
                fullpath = Windows.Storage.ApplicationData.Current.TemporaryFolder.Path + "\\" + fullpath;
                fullpath = fullpath.Replace("/", "\\");
                return fullpath;
            }

            if (string.Compare(fullpath, 0, "ms-appdata:///roaming/", 0, "ms-appdata:///roaming/".Length) == 0)
            {
                fullpath = fullpath.Substring("ms-appdata:///roaming/".Length);
                fullpath = Windows.Storage.ApplicationData.Current.RoamingFolder.Path + "\\" + fullpath;
                fullpath = fullpath.Replace("/", "\\");
                return fullpath;
            }

            return fullpath;
        }

        /// <summary>
        /// Close runs from the finalizer on the garbage collector's finalizer thread, at whatever
        /// point the instance is collected.
        /// </summary>
        ~SmtpClient2()
        {
            Close();
        }

        public string get_LastErrorMessage()
        {
            return lastErrorMessage;
        }
        /// <summary>
        /// Returns a snapshot. Later appends to the builder do not change a string already
        /// returned.
        /// </summary>
        public string get_SmtpConversation()
        {
            return smtpConversation.ToString();
        }
        public string get_LogFileName()
        {
            return logFileName;
        }
        public void put_LogFileName(string value)
        {
            logFileName = value;
        }

        public object get_Tag()
        {
            return _Tag;
        }
        public void put_Tag(object value)
        {
            _Tag = value;
        }
        public AddressCollection2 get_RecipientsFailed()
        {
            return recipientsFailed;
        }
        public bool get_RcptToErrorContinue()
        {
            return rcptToErrorContinue;
        }
        public void put_RcptToErrorContinue(bool value)
        {
            rcptToErrorContinue = value;
        }
        public SmtpServer2 get_CurrentSmtpServer()
        {
            return currentSmtpServer;
        }

        /// <summary>
        /// AsyncInfo.Run hands RunResetAsync a token tied to the returned IAsyncAction, so
        /// cancelling the action signals that token. QuitAsync below works the same way.
        /// </summary>
        public Windows.Foundation.IAsyncAction ResetAsync()
        {
            return AsyncInfo.Run(new Func<CancellationToken, Task>(RunResetAsync));
        }

        public Windows.Foundation.IAsyncAction QuitAsync()
        {
            return AsyncInfo.Run(new Func<CancellationToken, Task>(RunQuitAsync));
        }

        /// <summary>
        /// Computes HMAC-MD5 of data under key and writes the first output.Length bytes of the
        /// 16-byte digest into output, so output must be no longer than 16 bytes. A single
        /// CryptographicHash serves every stage, and GetValueAndReset clears it between stages, so
        /// the Append calls must stay in this order.
        /// </summary>
        private void ComputeHmacMd5(byte[] data, byte[] key, byte[] output)
        {
            byte[] innerPad = new byte[64];
            byte[] outerPad = new byte[64];
            // Working copy of the key. It is replaced by the digest when the key is too long, and
            // the caller's array is never modified.
            byte[] keyBytes = new byte[key.Length];
            Buffer.BlockCopy(key, 0, keyBytes, 0, key.Length);
            int keyLen = key.Length;

            Windows.Security.Cryptography.Core.HashAlgorithmProvider provider = Windows.Security.Cryptography.Core.HashAlgorithmProvider.OpenAlgorithm(Windows.Security.Cryptography.Core.HashAlgorithmNames.Md5);
            Windows.Security.Cryptography.Core.CryptographicHash hash = provider.CreateHash();
            if (keyLen > 64)
            {
                // keys longer than a block are hashed first
                hash.Append(Windows.Security.Cryptography.CryptographicBuffer.CreateFromByteArray(key));
                keyBytes = null;
                Windows.Security.Cryptography.CryptographicBuffer.CopyToByteArray(hash.GetValueAndReset(), out keyBytes);
                // For example, an 80-byte key becomes its 16-byte MD5 digest, and only those 16
                // bytes go into the pads.
                keyLen = 16;
            }

            // Both pads start as zeros, so a key shorter than 64 bytes is in effect right-padded
            // with zero bytes. A 64-byte key fills the pads exactly.
            Buffer.BlockCopy(keyBytes, 0, innerPad, 0, keyLen);
            Buffer.BlockCopy(keyBytes, 0, outerPad, 0, keyLen);
            for (int i = 0; i < 64; i++)
            {
                // These are the HMAC inner and outer pad constants. All 64 bytes are XORed,
                // including the zero padding past the key.
                innerPad[i] ^= 0x36;
                outerPad[i] ^= 0x5c;
            }

            // Inner stage: MD5 over the inner pad followed by the data, read out as a 16-byte
            // array while the hash resets.
            hash.Append(Windows.Security.Cryptography.CryptographicBuffer.CreateFromByteArray(innerPad));
            hash.Append(Windows.Security.Cryptography.CryptographicBuffer.CreateFromByteArray(data));
            byte[] innerHash = null;
            Windows.Security.Cryptography.CryptographicBuffer.CopyToByteArray(hash.GetValueAndReset(), out innerHash);

            // Outer stage: hashes the outer pad followed by the inner digest. Its 16-byte result
            // is the HMAC value.
            hash.Append(Windows.Security.Cryptography.CryptographicBuffer.CreateFromByteArray(outerPad));
            hash.Append(Windows.Security.Cryptography.CryptographicBuffer.CreateFromByteArray(innerHash));
            byte[] result = null;
            Windows.Security.Cryptography.CryptographicBuffer.CopyToByteArray(hash.GetValueAndReset(), out result);

            Buffer.BlockCopy(result, 0, output, 0, output.Length);
        }

        /// <summary>
        /// The arguments go onto a state object whose SendRawAsync method does the work under
        /// AsyncInfo.Run. Only the reference to the mail array is stored, not its contents.
        /// ReadOnlyArray marks the array as input-only for Windows Runtime marshalling.
        /// </summary>
        public Windows.Foundation.IAsyncAction SendRawMailAsync(SmtpServer2 server, [ReadOnlyArray] byte[] mail, MailAddress2 from, AddressCollection2 recipients)
        {
            SendRawMailState state = new SendRawMailState();
            state.Server = server;
            state.RawContent = mail;
            state.Sender = from;
            state.Recipients = recipients;
            state.Client = this;
            return AsyncInfo.Run(new Func<CancellationToken, Task>(state.SendRawAsync));
        }

        /// <summary>
        /// Same pattern as SendRawMailAsync, using a message object instead of raw bytes and
        /// SendMailState.SendAsync as the worker.
        /// </summary>
        public Windows.Foundation.IAsyncAction SendMailAsync(SmtpServer2 server, MailMessageImpl mail)
        {
            SendMailState state = new SendMailState();
            state.Server = server;
            state.Message = mail;
            state.Client = this;
            return AsyncInfo.Run(new Func<CancellationToken, Task>(state.SendAsync));
        }

        /// <summary>
        /// Each call builds a new state object, so arguments from different calls never mix. Fields
        /// held by the client itself are still shared through Client.
        /// </summary>
        public Windows.Foundation.IAsyncAction TestRecipientsAsync(SmtpServer2 server, MailMessageImpl mail)
        {
            TestRecipientsState state = new TestRecipientsState();
            state.Server = server;
            state.Message = mail;
            state.Client = this;
            return AsyncInfo.Run(new Func<CancellationToken, Task>(state.SendViaServerAsync));
        }

        /// <summary>
        /// This overload takes no server argument. The closure holds only the message and this
        /// client as Owner.
        /// </summary>
        public Windows.Foundation.IAsyncAction SendMailAsync(MailMessageImpl mail)
        {
            SendClosure state = new SendClosure();
            state.Message = mail;
            state.Owner = this;
            return AsyncInfo.Run(new Func<CancellationToken, Task>(state.SendAsync));
        }

        /// <summary>
        /// The instance name, URL and credentials are stored on the state object as given and used
        /// by SendWithCredentialsAsync.
        /// </summary>
        public Windows.Foundation.IAsyncAction PostToRemoteQueueAsync(SmtpServer2 server, MailMessageImpl mail, string instance, string url, string user, string password)
        {
            PostToRemoteQueueState state = new PostToRemoteQueueState();
            state.Server = server;
            state.Message = mail;
            state.Instance = instance;
            state.Url = url;
            state.User = user;
            state.Password = password;
            state.Owner = this;
            return AsyncInfo.Run(new Func<CancellationToken, Task>(state.SendWithCredentialsAsync));
        }

        /// <summary>
        /// Serializes server settings into one header named X-Delivery-Server. Each setting is
        /// written as key="value"; and followed by CRLF and a tab, which folds it onto a
        /// continuation line. The last setting, drafts, ends with a bare CRLF instead. Booleans
        /// become 1 or 0, and enums become their integer values.
        /// </summary>
        private static byte[] BuildDeliveryServerHeader(SmtpServer2 server)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("X-Delivery-Server:;");

            // host is left out when the server name is empty or all whitespace. server.Server must
            // not be null, because Trim is called on it.
            if (server.Server.Trim().Length > 0)
                sb.Append(string.Format("host=\"{0}\";\r\n\t", server.Server));

            sb.Append(string.Format("port=\"{0}\";\r\n\t", server.Port));
            sb.Append(string.Format("user=\"{0}\";\r\n\t", server.User));
            sb.Append(string.Format("password=\"{0}\";\r\n\t", server.Password));
            sb.Append(string.Format("mailfrom=\"{0}\";\r\n\t", server.MailFrom));
            sb.Append(string.Format("helodomain=\"{0}\";\r\n\t", server.HeloDomain));
            sb.Append(string.Format("ehlo=\"{0}\";\r\n\t", server.EHLO ? 1 : 0));
            sb.Append(string.Format("connectType=\"{0}\";\r\n\t", (int)server.ConnectType));
            sb.Append(string.Format("authType=\"{0}\";\r\n\t", (int)server.AuthType));
            sb.Append(string.Format("socksProxyServer=\"{0}\";\r\n\t", server.SocksProxyServer));
            sb.Append(string.Format("socksProxyPort=\"{0}\";\r\n\t", server.SocksProxyPort));
            sb.Append(string.Format("socksProxyUser=\"{0}\";\r\n\t", server.SocksProxyUser));
            sb.Append(string.Format("socksProxyPassword=\"{0}\";\r\n\t", server.SocksProxyPassword));
            sb.Append(string.Format("proxyProtocol=\"{0}\";\r\n\t", (int)server.ProxyProtocol));
            sb.Append(string.Format("protocol=\"{0}\";\r\n\t", (int)server.Protocol));
            sb.Append(string.Format("alias=\"{0}\";\r\n\t", server.Alias));
            sb.Append(string.Format("drafts=\"{0}\";\r\n", server.Drafts));

            // Encoded as UTF-8, so any non-ASCII character in a value takes more than one byte.
            return Encoding.UTF8.GetBytes(sb.ToString());
        }
    }
}
