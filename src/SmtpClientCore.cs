/*
 * Implements the client side of an SMTP session as a sealed class exposed to Windows Runtime
 * callers. Status and data-stream events keep their handlers in lazily created registration token
 * tables, and most property accessors are synchronized, so they lock on the instance and never
 * interleave with each other. Per-session state such as the socket, byte counters, server
 * capability flags, the recorded conversation and the failed-recipient list lives in private
 * fields. A path helper turns bare names and app URIs into file system paths, an HMAC-MD5 helper
 * produces keyed digests, and the public async methods wrap task-returning methods in IAsyncAction
 * objects.
 */
using Windows.Networking.Sockets;
using Windows.Networking.Connectivity;
using Windows.Storage.Pickers;
using Windows.Storage;
using Windows.Security.Cryptography;
using Windows.Security.Cryptography.Core;
using Windows.Storage.Streams;
using Windows.ApplicationModel;
using System.Text;
using System.Threading;
using System.Net;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Linq;

namespace CalsaFen
{
    sealed partial class SmtpClientCore : ISmtpClientClass
    {
        const int SO_MAX_MSG_SIZE = 0x1FFF;

        /// <summary>
        /// Handlers for Connected; stays null until the first add or remove creates the table. The
        /// other event fields below follow the same pattern.
        /// </summary>
        EventRegistrationTokenTable<EventHandler<StatusEventArgs>> connectedTokens;

        public event EventHandler<StatusEventArgs> Connected 
        {
	        // Each event accessor is synchronized, so adding and removing handlers on one instance
	        // runs under a lock on that instance.
	        [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                // GetOrCreateEventRegistrationTokenTable creates the table through the ref field
                // on first use, so neither accessor needs a null check.
                EventRegistrationTokenTable<EventHandler<StatusEventArgs>>
                   .GetOrCreateEventRegistrationTokenTable(ref connectedTokens).AddEventHandler(value);
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                EventRegistrationTokenTable<EventHandler<StatusEventArgs>>
                    .GetOrCreateEventRegistrationTokenTable(ref connectedTokens).RemoveEventHandler(value);
            }
        }

        EventRegistrationTokenTable<EventHandler<StatusEventArgs>> disconnectingTokens;

        public event EventHandler<StatusEventArgs> Disconnecting
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                EventRegistrationTokenTable<EventHandler<StatusEventArgs>>
                   .GetOrCreateEventRegistrationTokenTable(ref disconnectingTokens).AddEventHandler(value);
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                EventRegistrationTokenTable<EventHandler<StatusEventArgs>>
                    .GetOrCreateEventRegistrationTokenTable(ref disconnectingTokens).RemoveEventHandler(value);
            }
        }

        EventRegistrationTokenTable<EventHandler<StatusEventArgs>> securingTokens;

        public event EventHandler<StatusEventArgs> Securing
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                EventRegistrationTokenTable<EventHandler<StatusEventArgs>>
                   .GetOrCreateEventRegistrationTokenTable(ref securingTokens).AddEventHandler(value);
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                EventRegistrationTokenTable<EventHandler<StatusEventArgs>>
                    .GetOrCreateEventRegistrationTokenTable(ref securingTokens).RemoveEventHandler(value);
            }
        }

        EventRegistrationTokenTable<EventHandler<StatusEventArgs>> authorizedTokens;
        public event EventHandler<StatusEventArgs> Authorized
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                EventRegistrationTokenTable<EventHandler<StatusEventArgs>>
                   .GetOrCreateEventRegistrationTokenTable(ref authorizedTokens).AddEventHandler(value);
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                EventRegistrationTokenTable<EventHandler<StatusEventArgs>>
                    .GetOrCreateEventRegistrationTokenTable(ref authorizedTokens).RemoveEventHandler(value);
            }
        }

        /// <summary>
        /// Unlike the status events, SendingDataStream carries SmtpDataStreamEventArgs.
        /// </summary>
        EventRegistrationTokenTable<EventHandler<SmtpDataStreamEventArgs>> sendingDataStreamTokens;

        public event EventHandler<SmtpDataStreamEventArgs> SendingDataStream 
        {
	        [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                EventRegistrationTokenTable<EventHandler<SmtpDataStreamEventArgs>>
                   .GetOrCreateEventRegistrationTokenTable(ref sendingDataStreamTokens).AddEventHandler(value);
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                EventRegistrationTokenTable<EventHandler<SmtpDataStreamEventArgs>>
                    .GetOrCreateEventRegistrationTokenTable(ref sendingDataStreamTokens).RemoveEventHandler(value);
            }
        }
        
        /// <summary>
        /// Handlers for RcptToError, which carries RcptErrorEventArgs rather than a status.
        /// </summary>
        EventRegistrationTokenTable<EventHandler<RcptErrorEventArgs>> rcptToErrorTokens;

        public event EventHandler<RcptErrorEventArgs> RcptToError
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                EventRegistrationTokenTable<EventHandler<RcptErrorEventArgs>>
                   .GetOrCreateEventRegistrationTokenTable(ref rcptToErrorTokens).AddEventHandler(value);
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                EventRegistrationTokenTable<EventHandler<RcptErrorEventArgs>>
                    .GetOrCreateEventRegistrationTokenTable(ref rcptToErrorTokens).RemoveEventHandler(value);
            }
        }

        private StreamSocket socket;
        /// <summary>
        /// bytesSent and bytesTotal are plain ints, so each holds at most int.MaxValue bytes.
        /// </summary>
        private int bytesSent;
        private int bytesTotal;
        private int messageIdCounter;
        private int timeoutSeconds = 60;
        /// <summary>
        /// Accumulates the session text; SmtpConversation returns a new string snapshot of it on
        /// each read.
        /// </summary>
        private StringBuilder smtpConversation = new StringBuilder();
        private String logFileName = "";
        private String lastErrorMessage = "";
        private bool saveCopy = true;

        CancellationToken cancellationToken = CancellationToken.None;

        /// <summary>
        /// Starts as an empty array rather than null, so code reading its Length works before any
        /// mail is set.
        /// </summary>
        byte[] mailBytes = new byte[0];

        private bool isSslConnection = false;
        /// <summary>
        /// These capability flags start false and are never set in this class's constructor.
        /// </summary>
        private bool isPipeliningSupported;
        private bool isDsnSupported;
        private bool isStartTlsSupported;
        private bool isSendingData;

        private String lastCommand = "";

        private SmtpServer2 currentServer;

        private bool continueOnRcptError;

        private object tag;

        private CookieCollection cookies;

        public SmtpClientCore()
        {
        }

        public bool IsSSLConnection
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                return isSslConnection;
            }
        }

        /// <summary>
        /// Finalizer that calls Close when the object is collected without being closed; it runs on
        /// the finalizer thread, not the caller's.
        /// </summary>
        ~SmtpClientCore()
        {
            this.Close();
        }

        public String LastErrorMessage
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                return lastErrorMessage;
            }
        }

        /// <summary>
        /// Holds the instance lock during ToString, so the returned text cannot interleave with
        /// another synchronized member of this instance.
        /// </summary>
        public string SmtpConversation
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                return smtpConversation.ToString();
            }
        }

        public String LogFileName
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                return logFileName;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                logFileName = value;
            }
        }

        public bool SaveCopy
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                return saveCopy;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                saveCopy = value;
            }
        }

        /// <summary>
        /// Returns the path unchanged when it is neither a bare name nor an ms-appx or ms-appdata
        /// form; for example "C:\dir\f.txt" has a separator and a colon and matches no prefix, so
        /// it comes back as given.
        /// </summary>
        internal String ResolveFilePath(String fileName)
        {
            String newPath = fileName;
            // The do ... while (false) block runs once and lets each break jump straight to the
            // return.
            do
            {
                // A name with no slash or backslash is taken as relative to the package install
                // folder; "file.txt" becomes the install path plus "\file.txt", and an empty
                // string becomes the install path plus a trailing backslash.
                if (newPath.IndexOfAny("\\/".ToCharArray()) == -1)
                { // No path separator.
                    String currentPath = Package.Current.InstalledLocation.Path;
                    newPath = currentPath + "\\" + newPath;
                    newPath = newPath.Replace("/", @"\");
                    break;
                }
                else
                {
                    // Only paths without a colon get an ms-appx prefix, so drive-letter paths and
                    // URIs with a scheme skip this step.
                    if (newPath.IndexOf(":") == -1)
                    {
                        // support ms-appx:// as well
                        if (newPath.Length > 0)
                        {
                            if(newPath[0] == '/')
                            {
                                newPath = "ms-appx://" + newPath;
                            }
                            else
                            {
                                // a relative path to the app package dir. 
                                newPath = "ms-appx:///" + newPath;
                            }
                            
                        }
                        
                    }
                }

                const String _MS_APPDATA = "ms-appdata:///";
                const String _MS_LOCAL_APPDATA = "local/";
                const String _MS_TEMP_APPDATA = "temp/";
                const String _MS_ROAMING_APPDATA = "roaming/";
                const String _MS_APPX = "ms-appx:/";

                // Comparing only the first nine characters ("ms-appx:/") matches every number of
                // slashes after the scheme; the loop below removes the rest.
                if (String.Compare(newPath, 0, _MS_APPX, 0, _MS_APPX.Length) == 0)
                {
                    newPath = newPath.Substring(_MS_APPX.Length);
                    // Remove extra slashes
                    int n = 0;
                    for (n = 0; n < newPath.Length; n++)
                    {
                        if (newPath[n]!='\\' && newPath[n] !='/')
                        {
                            break;
                        }
                    }

                    if (n > 0)
                    {
                        newPath = newPath.Substring(n);
                    }
                    
                    String currentPath = Package.Current.InstalledLocation.Path;
                    newPath = currentPath + "\\" + newPath;
                    // The result is now a file system path, so the ms-appdata test below fails and
                    // the loop ends without another rewrite.
                    newPath = newPath.Replace("/", @"\");
                }
                
                if (String.Compare(newPath, 0, _MS_APPDATA, 0, _MS_APPDATA.Length) == 0)
                {
                    if (String.Compare(newPath, _MS_APPDATA.Length, _MS_LOCAL_APPDATA, 0, _MS_LOCAL_APPDATA.Length) == 0)
                    {
                        newPath = newPath.Substring(_MS_APPDATA.Length + _MS_LOCAL_APPDATA.Length);
                        newPath = ApplicationData.Current.LocalFolder.Path + "\\" + newPath;
                        newPath = newPath.Replace("/", @"\");
                        break;
                    }

                    if (String.Compare(newPath, _MS_APPDATA.Length, _MS_TEMP_APPDATA, 0, _MS_TEMP_APPDATA.Length) == 0)
                    {
                        newPath = newPath.Substring(_MS_APPDATA.Length + _MS_TEMP_APPDATA.Length);
                        newPath = ApplicationData.Current.TemporaryFolder.Path + "\\" + newPath;
                        newPath = newPath.Replace("/", @"\");
                        break;
                    }

                    if (String.Compare(newPath, _MS_APPDATA.Length, _MS_ROAMING_APPDATA, 0, _MS_ROAMING_APPDATA.Length) == 0)
                    {
                        newPath = newPath.Substring(_MS_APPDATA.Length + _MS_ROAMING_APPDATA.Length);
                        newPath = ApplicationData.Current.RoamingFolder.Path + "\\" + newPath;
                        newPath = newPath.Replace("/", @"\");
                    }

                    // An ms-appdata path with a folder other than local, temp or roaming leaves
                    // the loop unchanged.
                    break;
                }
            } while (false);

            return newPath;
        }

        public object Tag
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                return tag;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                tag = value;
            }
        }

        /// <summary>
        /// Returns the live collection, not a copy, so changes to it are visible to every holder;
        /// the lock covers only reading the field.
        /// </summary>
        public AddressCollection2 RecipientsFailed
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                return recipientsFailed;
            }
        }
        
        /// <summary>
        /// Created with the instance, so RecipientsFailed never returns null unless the field is
        /// reassigned.
        /// </summary>
        AddressCollection2 recipientsFailed = new AddressCollection2();

        public bool RcptToErrorContinue 
        {
	        [MethodImpl(MethodImplOptions.Synchronized)]
            get { return continueOnRcptError; }

	        [MethodImpl(MethodImplOptions.Synchronized)]
            set { continueOnRcptError = value; }
        }

        public SmtpServer2 CurrentSmtpServer
        { 
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                return currentServer;
            }
        }

        public Windows.Foundation.IAsyncAction ResetAsync()
        {
            // AsyncInfo.Run hands the Windows Runtime cancellation token to the task-returning
            // method, so cancelling the IAsyncAction signals ResetCoreAsync; QuitAsync passes its
            // token the same way.
            return AsyncInfo.Run(token => ResetCoreAsync(token));
        }

        public Windows.Foundation.IAsyncAction QuitAsync()
        {
            return AsyncInfo.Run(token => QuitCoreAsync(token));
        }

        /// <summary>
        /// Computes HMAC-MD5 of data with key as the HMAC key.
        /// The first outbuf.Length bytes of the 16-byte digest are copied out, so outbuf must not
        /// be longer than 16 bytes.
        /// </summary>
        void ComputeHmacMd5(byte[] data, byte[] key, byte[] outbuf)
        {
            byte[] innerpad = new byte[64];
            byte[] outerpad = new byte[64];
            // Copies the key into newkey, so the padding steps read from newkey rather than the
            // caller's array.
            byte[] newkey = new byte[key.Length];

            Buffer.BlockCopy(key, 0, newkey, 0, key.Length);
            int newkeyLen = key.Length;

            HashAlgorithmProvider md5Provider = HashAlgorithmProvider.OpenAlgorithm(HashAlgorithmNames.Md5);
            CryptographicHash myHash = md5Provider.CreateHash();
            // A key longer than the 64-byte block is first replaced by its 16-byte MD5 digest;
            // keys of 64 bytes or less are used as given.
            if (newkeyLen > 64)
            {
                myHash.Append(CryptographicBuffer.CreateFromByteArray(key));
                newkey = null;
                CryptographicBuffer.CopyToByteArray(myHash.GetValueAndReset(), out newkey);
                newkeyLen = 16;
            }

            // The pads start zero-filled, so a key shorter than 64 bytes is zero-padded; with a
            // 10-byte key, pad bytes 10 to 63 end up as 0x36 in the inner pad and 0x5c in the
            // outer pad after the XOR loop.
            Buffer.BlockCopy(newkey, 0, innerpad, 0, newkeyLen);
            Buffer.BlockCopy(newkey, 0, outerpad, 0, newkeyLen);

            for (int i = 0; i < 64; ++i)
            {
                innerpad[i] ^= 0x36;
                outerpad[i] ^= 0x5c;
            }

            // Inner hash over the inner pad followed by the data; GetValueAndReset clears the
            // hash, so the same object can compute the outer hash next.
            myHash.Append(CryptographicBuffer.CreateFromByteArray(innerpad));
            myHash.Append(CryptographicBuffer.CreateFromByteArray(data));
            byte[] hashBuffer = null;
            CryptographicBuffer.CopyToByteArray(myHash.GetValueAndReset(), out hashBuffer);
            // Outer hash over the outer pad followed by the 16-byte inner digest gives the final
            // HMAC value.
            myHash.Append(CryptographicBuffer.CreateFromByteArray(outerpad));
            myHash.Append(CryptographicBuffer.CreateFromByteArray(hashBuffer));
            byte[] outmd5 = null;
            CryptographicBuffer.CopyToByteArray(myHash.GetValueAndReset(), out outmd5);
            // Copies exactly outbuf.Length bytes, so a shorter buffer receives a leading part of
            // the digest.
            Buffer.BlockCopy(outmd5, 0, outbuf, 0, outbuf.Length);
        }

        public Windows.Foundation.IAsyncAction SendRawMailAsync(
            SmtpServer2 server,
            [ReadOnlyArray()] byte[] mail,
            MailAddress2 from,
            AddressCollection2 recipients)
        {
            // Wraps the raw-mail send in an IAsyncAction; the token is not passed on, and the same
            // holds for the other send, test and post wrappers below.
            return AsyncInfo.Run(token => SendRawMailInternalAsync(server, mail, from, recipients));
        }

        public Windows.Foundation.IAsyncAction SendMailAsync(
            SmtpServer2 server,
            MailMessageImpl mail)
        {
            return AsyncInfo.Run(token => SendMailWithServerAsync(server, mail));
        }

        public Windows.Foundation.IAsyncAction TestRecipientsAsync(
            SmtpServer2 server,
            MailMessageImpl mail)
        {
            return AsyncInfo.Run(token => TestRecipientsWithServerAsync(server, mail));
        }

        /// <summary>
        /// This overload takes no server argument and calls SendMessageInternalAsync instead of
        /// SendMailWithServerAsync.
        /// </summary>
        public Windows.Foundation.IAsyncAction SendMailAsync(MailMessageImpl mail)
        {
            return AsyncInfo.Run(token => SendMessageInternalAsync(mail));
        }
        
        public Windows.Foundation.IAsyncAction PostToRemoteQueueAsync(
            SmtpServer2 server,
            MailMessageImpl mail,
            string instance,
            string url,
            string user,
            string password)
        {
            // Forwards the server, message, instance, URL and credentials unchanged to
            // PostToRemoteQueueInternalAsync.
            return AsyncInfo.Run(token => this.PostToRemoteQueueInternalAsync(server, mail, instance, url, user, password));
        }
    }
}
