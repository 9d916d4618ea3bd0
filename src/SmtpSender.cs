/*
 * Sends mail over SMTP as a Windows Runtime class: the fields hold the socket, the byte counts,
 * the server settings, the conversation log and the error state for one sender object. Each event
 * uses a lazily created registration token table, and add_ and remove_ pairs hand out tokens and
 * take them back. Getter and putter methods expose the stored state. The public async methods wrap
 * core routines in IAsyncAction through AsyncInfo.Run. ResolvePath maps special path prefixes onto
 * package and app data folders, and ComputeHmacMd5 builds an HMAC-MD5 signature with the WinRT MD5
 * provider.
 */
using System;
using System.Net;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;
using System.Threading;
using Windows.ApplicationModel;
using Windows.Foundation;
using Windows.Networking.Sockets;
using Windows.Security.Cryptography;
using Windows.Security.Cryptography.Core;
using Windows.Storage;

namespace CalsaFen
{
    [Windows.Foundation.Metadata.VersionAttribute(117440515u)]
    [Windows.Foundation.Metadata.ActivatableAttribute(117440515u)]
    sealed partial class SmtpSender : ISmtpClientClass
    {
        private const int SO_MAX_MSG_SIZE = 8191;

        /// <summary>
        /// Each table stays null until its first add or remove call, when
        /// GetOrCreateEventRegistrationTokenTable creates it through the ref field, so an event
        /// with no subscribers never allocates one.
        /// </summary>
        private EventRegistrationTokenTable<EventHandler<SmtpStatusEventArgs>> connectedHandlers;
        private EventRegistrationTokenTable<EventHandler<SmtpStatusEventArgs>> disconnectingHandlers;
        private EventRegistrationTokenTable<EventHandler<SmtpStatusEventArgs>> securingHandlers;
        private EventRegistrationTokenTable<EventHandler<SmtpStatusEventArgs>> authorizedHandlers;
        private EventRegistrationTokenTable<EventHandler<SmtpDataStreamProgressArgs>> sendingDataStreamHandlers;
        private EventRegistrationTokenTable<EventHandler<RecipientErrorEventArgs>> rcptToErrorHandlers;

        StreamSocket socket;
        int bytesSent;
        int totalBytes;
        int messageIdCounter;
        bool isSendingData;
        bool isSslConnection;
        bool rcptToErrorContinue;

        SmtpServerConfig currentSmtpServer;

        object tag;

        bool isDisposed;

        CookieCollection cookies;

        int timeoutSeconds = 60;
        /// <summary>
        /// Accumulates the conversation text; get_SmtpConversation builds a fresh string from it on
        /// every call, so callers get a snapshot rather than a live view.
        /// </summary>
        StringBuilder smtpConversation = new StringBuilder();
        String logFileName = "";
        String lastErrorMessage = "";
        /// <summary>
        /// Starts as an empty array instead of null, so code can read its length before any
        /// response has arrived.
        /// </summary>
        byte[] responseBuffer = new byte[0];
        String lastCommand = "";
        String userName = "";

        /// <summary>
        /// Created with the sender, so get_RecipientsFailed never returns null unless the field is
        /// reassigned.
        /// </summary>
        private AddressCollection2 recipientsFailed = new AddressCollection2();

        private CancellationToken cancellationToken = CancellationToken.None;

        public EventRegistrationToken add_Connected(EventHandler<SmtpStatusEventArgs> value)
        {
            // AddEventHandler returns the token that the caller must pass back to
            // remove_Connected; the other five event pairs below follow the same pattern with
            // their own tables.
            return EventRegistrationTokenTable<EventHandler<SmtpStatusEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref connectedHandlers).AddEventHandler(value);
        }

        public void remove_Connected(EventRegistrationToken value)
        {
            EventRegistrationTokenTable<EventHandler<SmtpStatusEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref connectedHandlers).RemoveEventHandler(value);
        }

        public EventRegistrationToken add_Disconnecting(EventHandler<SmtpStatusEventArgs> value)
        {
            return EventRegistrationTokenTable<EventHandler<SmtpStatusEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref disconnectingHandlers).AddEventHandler(value);
        }

        public void remove_Disconnecting(EventRegistrationToken value)
        {
            EventRegistrationTokenTable<EventHandler<SmtpStatusEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref disconnectingHandlers).RemoveEventHandler(value);
        }

        public EventRegistrationToken add_Securing(EventHandler<SmtpStatusEventArgs> value)
        {
            return EventRegistrationTokenTable<EventHandler<SmtpStatusEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref securingHandlers).AddEventHandler(value);
        }

        public void remove_Securing(EventRegistrationToken value)
        {
            EventRegistrationTokenTable<EventHandler<SmtpStatusEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref securingHandlers).RemoveEventHandler(value);
        }

        public EventRegistrationToken add_Authorized(EventHandler<SmtpStatusEventArgs> value)
        {
            return EventRegistrationTokenTable<EventHandler<SmtpStatusEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref authorizedHandlers).AddEventHandler(value);
        }

        public void remove_Authorized(EventRegistrationToken value)
        {
            EventRegistrationTokenTable<EventHandler<SmtpStatusEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref authorizedHandlers).RemoveEventHandler(value);
        }

        public EventRegistrationToken add_SendingDataStream(EventHandler<SmtpDataStreamProgressArgs> value)
        {
            return EventRegistrationTokenTable<EventHandler<SmtpDataStreamProgressArgs>>.GetOrCreateEventRegistrationTokenTable(ref sendingDataStreamHandlers).AddEventHandler(value);
        }

        public void remove_SendingDataStream(EventRegistrationToken value)
        {
            EventRegistrationTokenTable<EventHandler<SmtpDataStreamProgressArgs>>.GetOrCreateEventRegistrationTokenTable(ref sendingDataStreamHandlers).RemoveEventHandler(value);
        }

        public EventRegistrationToken add_RcptToError(EventHandler<RecipientErrorEventArgs> value)
        {
            return EventRegistrationTokenTable<EventHandler<RecipientErrorEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref rcptToErrorHandlers).AddEventHandler(value);
        }

        public void remove_RcptToError(EventRegistrationToken value)
        {
            EventRegistrationTokenTable<EventHandler<RecipientErrorEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref rcptToErrorHandlers).RemoveEventHandler(value);
        }

        public SmtpSender()
        {
        }

        // ensure everything is closed in case of failure
        ~SmtpSender()
        {
            // Runs on the finalizer thread when the object is collected, so this Close call
            // happens on whatever thread the runtime chooses.
            Close();
        }

        public string get_LastErrorMessage()
        {
            return lastErrorMessage;
        }

        public string get_SmtpConversation()
        {
            // ToString copies the builder's current contents, so later protocol traffic does not
            // change a string already returned.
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

        internal string ResolvePath(string fileName)
        {
            // A name with no slash or backslash counts as bare. The empty string also takes this
            // branch and resolves to the installation path followed by a single backslash; a null
            // name throws here.
            if (fileName.IndexOfAny("/\\".ToCharArray()) == -1)
            {
                // a bare file name is taken from the installation folder.
                string installationPath = Package.Current.InstalledLocation.Path;
                // For example, "log.txt" becomes the installation path plus "\log.txt", and the
                // Replace call then turns any forward slashes in the result into backslashes.
                fileName = installationPath + "\\" + fileName;
                fileName = fileName.Replace("/", "\\");
                return fileName;
            }

            // If the name lacks the looked-up resource string and is not empty, one backslash is
            // prepended to a name that begins with '/' and two to any other name. The prefix
            // checks below see the name after this step.
            if (fileName.IndexOf(ResourceStrings.LookupString("", 62584)) == -1 &&
                fileName.Length > 0)
            {
                if (fileName[0] == '/')
                {
                    fileName = "\\" + fileName;
                }
                else
                {
                    fileName = "\\\\" + fileName;
                }
            }

            // The prefix test compares only the first ":\package\".Length characters and uses the
            // current culture, case-sensitively.
            if (String.Compare(fileName, 0, ":\\package\\", 0, ":\\package\\".Length) == 0)
            {
                string installationPath;
                fileName = fileName.Substring(":\\package\\".Length);

                int i = 0;
                // Skips every leading slash or backslash after the prefix. For example,
                // ":\package\//data/x.txt" leaves "data/x.txt", which becomes the installation
                // path plus "\data\x.txt".
                for (i = 0; i < fileName.Length; i++)
                {
                    if (!(fileName[i] == '\\' || fileName[i] == '/'))
                    {
                        break;
                    }
                }

                if (i > 0)
                {
                    fileName = fileName.Substring(i);
                }

                installationPath = Package.Current.InstalledLocation.Path;
                fileName = installationPath + "\\" + fileName;
                fileName = fileName.Replace("/", "\\");

                return fileName;
            }

            // ":\appLocal\" maps to the app's LocalFolder, with slashes turned into backslashes.
            if (String.Compare(fileName, 0, ":\\appLocal\\", 0, ":\\appLocal\\".Length) == 0)
            {
                fileName = fileName.Substring(":\\appLocal\\".Length);
                fileName = ApplicationData.Current.LocalFolder.Path + "\\" + fileName;
                fileName = fileName.Replace("/", "\\");
                return fileName;
            }

            // ":\appCache\" maps to the app's TemporaryFolder.
            if (String.Compare(fileName, 0, ":\\appCache\\", 0, ":\\appCache\\".Length) == 0)
            {
                fileName = fileName.Substring(":\\appCache\\".Length);
                fileName = ApplicationData.Current.TemporaryFolder.Path + "\\" + fileName;
                fileName = fileName.Replace("/", "\\");
                return fileName;
            }

            // ":\appLocalLow\" maps to the app's RoamingFolder. Unlike the other branches it
            // reaches the shared return below, which gives the same result.
            if (String.Compare(fileName, 0, ":\\appLocalLow\\", 0, ":\\appLocalLow\\".Length) == 0)
            {
                fileName = fileName.Substring(":\\appLocalLow\\".Length);
                fileName = ApplicationData.Current.RoamingFolder.Path + "\\" + fileName;

                fileName = fileName.Replace("/", "\\");
            }

            // A name that matches none of the prefixes is returned as the middle step left it.
            return fileName;
        }

        public object get_Tag()
        {
            return tag;
        }

        public void put_Tag(object value)
        {
            tag = value;
        }

        public AddressCollection2 get_RecipientsFailed()
        {
            // Returns the collection object itself, not a copy, so callers can see and change its
            // contents.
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

        public SmtpServerConfig get_CurrentSmtpServer()
        {
            return currentSmtpServer;
        }

        public IAsyncAction ResetAsync()
        {
            // The token that AsyncInfo.Run supplies is not passed to the core method here or in
            // the other wrappers, so cancelling the returned IAsyncAction does not reach the core
            // routine through it.
            return AsyncInfo.Run(async (token) => await ResetCoreAsync());
        }

        public IAsyncAction QuitAsync()
        {
            return AsyncInfo.Run(async (token) => await QuitCoreAsync());
        }

        // HMAC-MD5
        private void ComputeHmacMd5(byte[] data, byte[] key, byte[] signature)
        {
            // The 64-byte pads match the MD5 block size. Array creation zero-fills them, so key
            // bytes beyond keyLen stay zero before the XOR.
            byte[] ipad = new byte[64];
            byte[] opad = new byte[64];
            byte[] pkey = new byte[key.Length];

            Buffer.BlockCopy(key, 0, pkey, 0, key.Length);

            int keyLen = key.Length;
            HashAlgorithmProvider md5 = HashAlgorithmProvider.OpenAlgorithm(HashAlgorithmNames.Md5);
            CryptographicHash hash = md5.CreateHash();

            // A key longer than 64 bytes is replaced by its 16-byte MD5 digest. For example, a
            // 100-byte key yields 16 digest bytes followed by 48 zero bytes in each pad.
            if (keyLen > 64)
            {
                hash.Append(CryptographicBuffer.CreateFromByteArray(key));
                pkey = null;
                CryptographicBuffer.CopyToByteArray(hash.GetValueAndReset(), out pkey);
                keyLen = 16;
            }

            /*
             * the HMAC_MD5 transform looks like:
             *
             * MD5(K XOR opad, MD5(K XOR ipad, data))
             *
             * where K is an n byte key
             * ipad is the byte 0x36 repeated 64 times
             * opad is the byte 0x5c repeated 64 times
             * and data is the data being protected
             */

            // start out by storing key in pads
            Buffer.BlockCopy(pkey, 0, ipad, 0, keyLen);
            // Only keyLen bytes are copied, and a key of up to 64 bytes is used as is.
            Buffer.BlockCopy(pkey, 0, opad, 0, keyLen);

            // XOR key with ipad and opad values
            for (int i = 0; i < 64; i++)
            {
                // After this loop, every pad byte past the key holds 0x36 in ipad or 0x5c in opad.
                ipad[i] ^= 0x36;
                opad[i] ^= 0x5c;
            }

            /*
             * perform inner MD5
             */
            hash.Append(CryptographicBuffer.CreateFromByteArray(ipad));
            hash.Append(CryptographicBuffer.CreateFromByteArray(data));
            byte[] hashData = null;
            // GetValueAndReset returns the inner digest and clears the hash object, which lets the
            // same object compute the outer MD5.
            CryptographicBuffer.CopyToByteArray(hash.GetValueAndReset(), out hashData);

            /*
             * perform outer MD5
             */

            hash.Append(CryptographicBuffer.CreateFromByteArray(opad));
            hash.Append(CryptographicBuffer.CreateFromByteArray(hashData));
            byte[] digest = null;
            CryptographicBuffer.CopyToByteArray(hash.GetValueAndReset(), out digest);

            // The signature array must be at most 16 bytes long, because the copy takes
            // signature.Length bytes from the 16-byte MD5 digest; a longer array makes BlockCopy
            // throw an ArgumentException.
            Buffer.BlockCopy(digest, 0, signature, 0, signature.Length);
        }

        public IAsyncAction SendRawMailAsync(SmtpServerConfig server, [ReadOnlyArray] byte[] mail, MailAddress2 from, AddressCollection2 recipients)
        {
            // ReadOnlyArray on the parameter tells the Windows Runtime that the mail bytes are
            // only read, so changes made to the array are not copied back to the caller.
            return AsyncInfo.Run(async (token) => await SendRawMailCoreAsync(server, mail,
                                                        from, recipients));
        }

        public IAsyncAction SendMailAsync(SmtpServerConfig server, MailMessage mail)
        {
            return AsyncInfo.Run(async (token) => await ConnectAndSendAsync(server, mail));
        }

        public IAsyncAction TestRecipientsAsync(SmtpServerConfig server, MailMessage mail)
        {
            return AsyncInfo.Run(async (token) => await TestRecipientsCoreAsync(server, mail));
        }

        public IAsyncAction SendMailAsync(MailMessage mail)
        {
            return AsyncInfo.Run(async (token) => await SendMessageCoreAsync(mail));
        }
    }
}
