/*
 * Part of an SMTP client that appends log text to a file and turns a mail message into the byte
 * block that gets sent. BuildMessageBytes encodes the message body and puts a run of X- metadata
 * header lines in front of it. The remaining members implement the client interface: connecting,
 * the timeout, closing the socket, and reset and cancel calls. The reset and cancel calls record a
 * cancellation token in shared state and then hand off to the core reset or quit routines.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.Threading;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;

namespace CalsaFen
{
    sealed internal partial class SmtpClient2 : ISmtpClientClass
    {
        /// <summary>
        /// Holds one server reply as a code and its text. Both start as empty strings rather than
        /// null.
        /// </summary>
        private class SmtpResponse
        {
            public string Code = "";
            public string Text = "";
        }

        private async Task WriteLogAsync(string content)
        {
            try
            {
                // Logging is skipped when no log file name is set, and any failure in the block is
                // swallowed, so logging never throws to the caller.
                if (logFileName != null && logFileName.Length > 0)
                {
                    string pt = logFileName;
                    pt = ResolvePackagePath(pt);

                    // Splits the path at the last slash or backslash. For example,
                    // "C:\logs\smtp.txt" gives the folder "C:\logs" and the file "smtp.txt". With
                    // no separator nPos is -1, Substring throws, and the catch drops the entry.
                    int nPos = pt.LastIndexOfAny("\\/".ToCharArray());
                    string path = pt.Substring(0, nPos);
                    string file = pt.Substring(nPos + 1);
                    var folder = await Windows.Storage.StorageFolder.GetFolderFromPathAsync(path);
                    // OpenIfExists keeps the existing file, so each call appends UTF-8 text to it
                    // instead of replacing it.
                    var logFile = await folder.CreateFileAsync(file, Windows.Storage.CreationCollisionOption.OpenIfExists);
                    await Windows.Storage.FileIO.AppendTextAsync((Windows.Storage.IStorageFile)logFile, content, Windows.Storage.Streams.UnicodeEncoding.Utf8);
                }
            }
            catch (Exception)
            {
            }
        }

        private static byte[] BuildMessageBytes(SmtpClient2 s, SmtpServer2 v, MailMessageImpl obj)
        {
            int nLen = 0;
            // A supplied server is validated before anything is encoded. With no server, the
            // protocol stays SMTP and no delivery header is built.
            if (v != null)
                v.Validate();

            string filename = obj.Headers.GetValueOfKey("X-DK-File");
            // The X-DK-File header is blanked while the body is encoded and restored afterwards.
            // Its value is then sent as a separate line in front of the body instead.
            if (filename.Length > 0)
            {
                obj.Headers.ReplaceHeader("X-DK-File", "");
            }

            MailProtocol protocol = MailProtocol.SMTP;
            if (v != null)
                protocol = v.Protocol;

            byte[] content = obj.u_EncodedContent(protocol);

            if (filename.Length > 0)
            {
                obj.Headers.ReplaceHeader("X-DK-File", filename);
            }

            nLen = content.Length;

            byte[] fileheader = null;
            if (filename.Length > 0)
            {
                fileheader = Encoding.GetEncoding(obj.Charset).GetBytes(string.Format("X-DK-File: {0}\r\n", filename));
            }

            if (fileheader != null)
                nLen += fileheader.Length;

            byte[] from = null;
            if( v != null )
                from = BuildXDeliveryHeader(v);

            if (from != null)
                nLen += from.Length;

            // Produces "X-SaveCopy:true\r\n", which is 17 bytes, or "X-SaveCopy:false\r\n", which
            // is 18 bytes.
            byte[] savecopy = Encoding.UTF8.GetBytes(string.Format("X-SaveCopy:{0}\r\n", s.SaveCopy ? "true" : "false"));
            nLen += savecopy.Length;

            string sender = "";
            byte[] x_sender = null;
            // X-Sender is added only when the message has no non-blank X-Sender header. It uses
            // the Return-Path when that address is non-empty and falls back to From otherwise.
            if( obj.Headers.GetValueOfKey("X-Sender").Trim().Length == 0 ) 
            {
                sender = "X-Sender:";
                if( obj.ReturnPath.Address.Length == 0 )
                {
                    sender += obj.From.ToEncodedString(obj.HeaderEncoding, obj.Charset);
                }
                else
                {
                    sender += obj.ReturnPath.ToEncodedString(obj.HeaderEncoding, obj.Charset);
                }
                sender += "\r\n";
                x_sender = Encoding.GetEncoding(obj.Charset).GetBytes(sender);
            }

            string str_charset = string.Format("X-Charset:{0}\r\n", obj.Charset);
            byte[] x_charset = Encoding.UTF8.GetBytes(str_charset);
            nLen += x_charset.Length;

            // The delivery notification setting is written as its integer value.
            string str_notify = string.Format("X-DeliveryNotification:{0}\r\n", (int)obj.DeliveryNotification);
            byte[] x_notify = Encoding.UTF8.GetBytes(str_notify);
            nLen += x_notify.Length;

            if( x_sender != null)
                nLen += x_sender.Length;

            string rcptto = "";
            byte[] x_rcptto = null;
            // X-Rcpt-To is added only when absent or blank. It lists the encoded recipients in the
            // message charset.
            if (obj.Headers.GetValueOfKey("X-Rcpt-To").Trim().Length == 0)
            {
                rcptto = "X-Rcpt-To:";
                rcptto += obj.Recipients.ToEncodedString(obj.HeaderEncoding, obj.Charset);
                rcptto += "\r\n";
                x_rcptto = Encoding.GetEncoding(obj.Charset).GetBytes(rcptto);
            }

            if(x_rcptto != null)
                nLen += x_rcptto.Length;

            // The buffer size comes from this sum of the prefix lines plus the content length.
            // Each optional line must be counted here exactly when it is copied below, or the
            // copies overrun or leave a gap.
            int metalen = 0;

            if (fileheader != null)
                metalen += fileheader.Length;
            if (from != null)
                metalen += from.Length;

            metalen += savecopy.Length;
            metalen += x_charset.Length;
            metalen += x_notify.Length;

            if (x_sender != null)
                metalen += x_sender.Length;

            if (x_rcptto != null)
                metalen += x_rcptto.Length;

            // The layout is X-DK-File, the delivery header, X-SaveCopy, X-Charset,
            // X-DeliveryNotification, X-Sender, X-Rcpt-To, and then the encoded message.
            byte[] byteToSend = new byte[metalen + content.Length];

            int dstPos = 0;

            if ( fileheader != null )
            {
                Buffer.BlockCopy(fileheader, 0, byteToSend, dstPos, fileheader.Length);
                dstPos += fileheader.Length;
            }

            if( from != null )
            {
                Buffer.BlockCopy(from, 0, byteToSend, dstPos, from.Length);
                dstPos += from.Length;
            }

            Buffer.BlockCopy(savecopy, 0, byteToSend, dstPos, savecopy.Length);
            dstPos += savecopy.Length;

            Buffer.BlockCopy(x_charset, 0, byteToSend, dstPos, x_charset.Length);
            dstPos += x_charset.Length;

            Buffer.BlockCopy(x_notify, 0, byteToSend, dstPos, x_notify.Length);
            dstPos += x_notify.Length;

            if ( x_sender != null)
            {
                Buffer.BlockCopy(x_sender, 0, byteToSend, dstPos, x_sender.Length);
                dstPos += x_sender.Length;
            }

            if (x_rcptto != null)
            {
                Buffer.BlockCopy(x_rcptto, 0, byteToSend, dstPos, x_rcptto.Length);                
                dstPos += x_rcptto.Length;
            }

            Buffer.BlockCopy(content, 0, byteToSend, dstPos, content.Length);

            return byteToSend;
        }

        #region Implement ISmtpClient
        public IAsyncAction ConnectAsync(SmtpServer2 server)
        {
            // Wraps the task-based Connect in a Windows Runtime IAsyncAction.
            return AsyncInfo.Run(cancellationToken => Connect(server));
        }

        public int Timeout
        {
            get { return timeout; }
            set { timeout = value; }
        }

        public void Close()
        {
            try
            {
                // Setting the socket to null after disposing it makes a repeated Close do nothing.
                // Exceptions from Dispose are swallowed.
                if (socket != null)
                {
                    socket.Dispose();
                    socket = null;
                }
            }
            catch (Exception)
            {
            }
        }

        public void Shutdown()
        {
            Close();
        }

        Task ResetAsync2(CancellationToken token)
        {
            // The token is kept in a field for the reset to use, and the last error is cleared
            // before the reset starts.
            cancellationToken = token;
            lastErrorMessage = "";
            return ResetCoreAsync();
        }

        Task CancelAsync(CancellationToken token)
        {
            // Replaces the stored token with CancellationToken.None before running the quit
            // routine. The token passed in is not stored.
            cancellationToken = CancellationToken.None;
            return QuitCoreAsync();
        }
        #endregion Implement ISmtpClient
    }
}
