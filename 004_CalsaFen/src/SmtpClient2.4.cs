/*
 * Sends a message through an SMTP session or hands it to an Exchange EWS or WebDav sender, picked
 * by the server's Protocol. Each closure class captures one call's arguments and, when run with a
 * token, clears the owner's m_debug and stores the token in m_cancelToken before calling the
 * matching core method. The SMTP paths run ConnectServerAsync, SendDataAsync and CleanupAsync in
 * that order on the same client, which shares m_logBuilder, m_sessionLog and m_lastCommand with
 * AUTH_LOGIN. Failures record their message in m_debug and are thrown again.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;
using System.Collections.Generic;
using Windows.Foundation;

namespace CalsaFen
{
    internal sealed partial class SmtpClient2 : ISmtpClientClass
    {
        /// <summary>
        /// Holds the arguments for sending pre-encoded bytes, so that a later call with only a
        /// cancellation token can run SendContentAsync on Owner.
        /// </summary>
        private sealed class SendMessageClosure
        {
            public SmtpServer2 ServerInfo;
            public byte[] Content;
            public MailAddress2 Sender;
            public AddressCollection2 Recipients;
            public SmtpClient2 Owner;

            /// <summary>
            /// Resets the owner's per-send state first, so m_debug only shows this send's error and
            /// the session code sees this call's token.
            /// </summary>
            internal Task SendMessageAsync(CancellationToken token)
            {
                Owner.m_debug = "";
                Owner.m_cancelToken = token;
                return Owner.SendContentAsync(ServerInfo, Content, Sender, Recipients);
            }
        }

        /// <summary>
        /// Holds a message object for SendMessageCoreAsync; the same reset-then-delegate pattern as
        /// SendMessageClosure.
        /// </summary>
        private sealed class SendRawClosure
        {
            public SmtpServer2 ServerInfo;
            public MailMessageImpl Message;
            public SmtpClient2 Owner;

            internal Task SendRawAsync(CancellationToken token)
            {
                Owner.m_debug = "";
                Owner.m_cancelToken = token;
                return Owner.SendMessageCoreAsync(ServerInfo, Message);
            }
        }

        /// <summary>
        /// Holds a message object for SendToLocalCoreAsync, which sends through SMTP using only the
        /// envelope sender and recipients.
        /// </summary>
        private sealed class SendPlainClosure
        {
            public SmtpServer2 ServerInfo;
            public MailMessageImpl Message;
            public SmtpClient2 Owner;

            internal Task SendPlainAsync(CancellationToken token)
            {
                Owner.m_debug = "";
                Owner.m_cancelToken = token;
                return Owner.SendToLocalCoreAsync(ServerInfo, Message);
            }
        }

        /// <summary>
        /// With a null oServer the protocol stays SMTP, so the missing-server check below throws
        /// rather than a null dereference in an Exchange branch.
        /// </summary>
        private async Task SendMessageCoreAsync(
            SmtpServer2 oServer,
            MailMessageImpl oMail)
        {
            Exception exception = null;

            try
            {
                MailProtocol protocol = MailProtocol.SMTP;

                if (oServer != null)
                {
                    oServer.Validate();
                    protocol = oServer.Protocol;
                }

                // Exchange paths take the message encoded for that protocol and skip the SMTP
                // session entirely.
                if (protocol == MailProtocol.ExchangeEWS)
                {
                    await SendEwsMailAsync(oServer, oMail.u_EncodedContent(MailProtocol.ExchangeEWS));
                }
                else if (protocol == MailProtocol.ExchangeWebDav)
                {
                    await SendWebDavMailAsync(oServer, oMail.u_EncodedContent(MailProtocol.ExchangeWebDav));
                }
                else
                {
                    if (oServer == null || oServer.Server.Length == 0)
                    {
                        m_logBuilder.Append("No SMTP server specified!");
                        throw new Exception("No SMTP server specified!");
                    }

                    // DeliveryNotification is set on the object returned by Copy and not on
                    // oServer, and that object is what ConnectServerAsync receives.
                    SmtpServer2 oSI = oServer.Copy();
                    oSI.DeliveryNotification = oMail.DeliveryNotification;
                    await ConnectServerAsync(oSI);
                    await SendDataAsync(oMail);
                    await CleanupAsync();
                }
            }
            catch (Exception ep)
            {
                // An empty or null m_exceptionString makes the error propagate at once; otherwise
                // it is kept and CleanupAsync gets the message once the catch block has ended.
                this.m_debug = ep.Message;
                if (this.m_exceptionString == null)
                    throw ep;
                if (this.m_exceptionString.Length == 0)
                    throw ep;
                exception = ep;
            }
            if (exception != null)
            {
                await this.CleanupAsync(exception.Message);
                throw exception;
            }
        }

        /// <summary>
        /// Unlike SendMessageCoreAsync, this path does not call Validate and gives Exchange
        /// protocols an error instead of delegating.
        /// </summary>
        private async Task SendToLocalCoreAsync(
            SmtpServer2 oServer,
            MailMessageImpl oMail)
        {
            try
            {
                MailProtocol protocol = MailProtocol.SMTP;

                if (oServer != null)
                {
                    protocol = oServer.Protocol;
                }

                if (protocol == MailProtocol.ExchangeEWS)
                {
                    m_logBuilder.Append("Exchange Web Service does not support this method!");
                    throw new Exception("Exchange Web Service does not support this method!");
                }

                if (protocol == MailProtocol.ExchangeWebDav)
                {
                    m_logBuilder.Append("Exchange WebDav does not support this method!");
                    throw new Exception("Exchange WebDav does not support this method!");
                }

                if (oServer == null || oServer.Server.Length == 0)
                {
                    m_logBuilder.Append("No SMTP server specified!");
                    throw new Exception("No SMTP server specified!");
                }

                await ConnectServerAsync(oServer);
                // Null is passed as the content; the envelope sender is ReturnPath unless its
                // address is empty, in which case From is used.
                await SendDataAsync(null, (oMail.ReturnPath.Address.Length == 0)?oMail.From:oMail.ReturnPath, oMail.Recipients);
                await CleanupAsync();
            }
            catch (Exception ep)
            {
                m_debug = ep.Message;
                throw ep;
            }
        }

        /// <summary>
        /// Runs the AUTH LOGIN exchange: the command, then the Base64 user name, then the Base64
        /// password, and each reply must start with '3' or '2' or an SmtpException is thrown
        /// carrying the log and last command.
        /// </summary>
        internal async Task AUTH_LOGIN(string userName, string password)
        {
            this.m_lastCommand = "AUTH LOGIN\r\n";
            await this.SendRequestAsync(this.m_lastCommand);

            string szRecv = "";
            string szStatusCode = "";

            SmtpResponse response = await this.ReceiveResponseAsync();
            szRecv = response.Text;
            szStatusCode = response.Code;
            if (szRecv[0] != '3' && szRecv[0] != '2')
            {
                throw new SmtpException(szRecv, szStatusCode)
                {
                    debug = this.m_logBuilder.ToString(),
                    log = this.m_sessionLog.Copy(),
                    lastCommand = this.m_lastCommand
                };
            }
            // For example, a user name of "user" encodes to the UTF-8 bytes 75 73 65 72 and is
            // sent as "dXNlcg==\r\n".
            byte[] array2 = Encoding.UTF8.GetBytes(userName);
            byte[] array3 = Encoding.UTF8.GetBytes(password);
            // m_lastCommand is not updated for the user name, so a failure at this step reports
            // "AUTH LOGIN" as the last command.
            await this.SendRequestAsync(string.Format("{0}\r\n", System.Convert.ToBase64String(array2)));
            response = await this.ReceiveResponseAsync();
            szRecv = response.Text;
            szStatusCode = response.Code;
            if (szRecv[0] != '3' && szRecv[0] != '2')
            {
                throw new SmtpException(szRecv, szStatusCode)
                {
                    debug = this.m_logBuilder.ToString(),
                    log = this.m_sessionLog.Copy(),
                    lastCommand = this.m_lastCommand
                };
            }
            string passwordCommand = string.Format("{0}\r\n", System.Convert.ToBase64String(array3));
            // The masked value is stored before sending, so any SmtpException from the password
            // reply carries "*****" and not the encoded password.
            this.m_lastCommand = "*****\r\n";
            await this.SendRequestAsync(passwordCommand);
            response = await this.ReceiveResponseAsync();
            szRecv = response.Text;
            szStatusCode = response.Code;
            // Either '3' or '2' is accepted for the final reply; any other leading character fails
            // the login.
            if (!(szRecv[0] == '3'))
            {
                if (!(szRecv[0] == '2'))
                {
                    throw new SmtpException(szRecv, szStatusCode)
                    {
                        debug = this.m_logBuilder.ToString(),
                        log = this.m_sessionLog.Copy(),
                        lastCommand = this.m_lastCommand
                    };
                }
            }
        }

        /// <summary>
        /// Send Email, asynchronized version
        /// </summary>
        /// <param name="oServer">SMTP Server</param>
        /// <param name="data">Email data (including SMTP header and body content)</param>
        /// <param name="ReturnPath">The Return-Path of email SMTP header</param>
        /// <param name="Recipients">Recipient email addresses</param>
        /// <returns></returns>
        private async Task SendContentAsync(SmtpServer2 oServer, byte[] data, MailAddress2 ReturnPath, AddressCollection2 Recipients)
        {
            // Envelope addresses given by the caller are used as they stand; only the null ones
            // are read out of the message headers in data.
            try
            {
                // This check runs before the protocol is read, so an Exchange server object also
                // needs a non-empty Server here.
                if (oServer == null || oServer.Server.Length == 0)
                    throw new Exception("No server specified!");

                MailProtocol protocol = MailProtocol.SMTP;

                if (oServer != null)
                {
                    protocol = oServer.Protocol;
                    oServer.Validate();
                }

                if (protocol == MailProtocol.ExchangeEWS)
                {
                    await SendEwsMailAsync(oServer, data);
                    return;
                }

                if (protocol == MailProtocol.ExchangeWebDav)
                {
                    await SendWebDavMailAsync(oServer, data);
                    return;
                }

                MailAddress2 From = ReturnPath;
                AddressCollection2 To = Recipients;

                ByteCursor sHdr = (ByteCursor)data;
                string sAccount = "";
                int i = 0;
                int j = 0;
                // If ReturnPath is null and no From header is found, From stays null and is passed
                // as such to SendDataAsync.
                if (From == null && MimeHelper.ParseNamedHeader(sHdr, "From", ref sAccount, ref i, ref j))
                {
                    From = new MailAddress2(sAccount);
                }

                // Recipients are gathered from every To, Cc and Bcc header in that order; a
                // caller-supplied collection skips header parsing completely.
                if (To == null)
                {
                    StringBuilder strCc = new StringBuilder();

                    // Each header scan starts from a fresh clone of sHdr, so the To loop moving
                    // its cursor does not affect the Cc or Bcc scans.
                    ByteCursor cursor = sHdr.Clone();

                    while (MimeHelper.ParseNamedHeader(cursor, "To", ref sAccount, ref i, ref j))
                    {
                        // Advancing by j and resetting i and j makes the next ParseNamedHeader
                        // call continue past the header just found, so repeated To headers are all
                        // collected.
                        cursor += j;
                        i = 0;
                        j = 0;
                        strCc.Append(sAccount);
                        strCc.Append(",");
                    }

                    // Values are joined with a trailing comma, e.g. To headers "a@x" and "b@y"
                    // give "a@x,b@y,", which AddressCollection2 parses with its second argument
                    // true.
                    To = new AddressCollection2(strCc.ToString(), true);

                    // The builder is emptied before each scan so Cc and Bcc lists do not repeat
                    // addresses from the previous header name.
                    strCc.Remove(0, strCc.Length);

                    cursor = sHdr.Clone();
                    while (MimeHelper.ParseNamedHeader(cursor, "Cc", ref sAccount, ref i, ref j))
                    {
                        cursor += j;
                        i = 0;
                        j = 0;

                        strCc.Append(sAccount);
                        strCc.Append(",");
                    }

                    AddressCollection2 CcList = new AddressCollection2(strCc.ToString(), true);
                    // Cc addresses are appended to To, so the envelope recipient list contains
                    // both.
                    for (int k = 0; k < CcList.Count; k++)
                    {
                        To.Add(CcList[k]);
                    }

                    strCc.Remove(0, strCc.Length);
                    cursor = sHdr.Clone();
                    while (MimeHelper.ParseNamedHeader(cursor, "Bcc", ref sAccount, ref i, ref j))
                    {
                        cursor += j;
                        i = 0;
                        j = 0;
                        strCc.Append(sAccount);
                        strCc.Append(",");
                    }

                    // Bcc addresses join the envelope recipients the same way; the header bytes in
                    // data are passed on as they are.
                    CcList = new AddressCollection2(strCc.ToString(), true);
                    for (int k = 0; k < CcList.Count; k++)
                    {
                        To.Add(CcList[k]);
                    }
                }

                // Uses oServer directly, without the copy and DeliveryNotification step of
                // SendMessageCoreAsync.
                await ConnectServerAsync(oServer);
                await SendDataAsync(data, From, To);
                await CleanupAsync();
            }
            catch (Exception ep)
            {
                m_debug = ep.Message;
                throw ep;
            }
        }
    }
}
