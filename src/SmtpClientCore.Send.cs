/*
 * Sends mail for SmtpClientCore, over its open SMTP session or through separate Exchange EWS and
 * WebDav paths. Two runner classes carry the arguments of one send, reset the owner's last error
 * and cancellation token, and then start the send. SendMailWithServerAsync validates the settings,
 * opens a session, sends through SendMessageInternalAsync and quits. TestRecipientsWithServerAsync
 * takes the same path but passes no data, so only the sender and recipients are offered.
 * SendRawDataAsync writes the SMTP commands themselves, reading replies one per command or
 * together when pipelining, and callers store any error in lastErrorMessage before rethrowing.
 */
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading;
using System.Threading.Tasks;

namespace CalsaFen
{
    internal sealed partial class SmtpClientCore : ISmtpClientClass
    {
        /// <summary>
        /// The public fields hold the arguments of one raw send, and RunSend passes them unchanged
        /// to SendRawMailInternalAsync.
        /// </summary>
        private sealed class SendMailRunner
        {
            public SmtpClientCore Owner;
            public SmtpServer2 Settings;
            public byte[] Data;
            public MailAddress2 From;
            public AddressCollection2 Recipients;

            /// <summary>
            /// The last error message is cleared and the token stored on the owner before the send
            /// starts, so the send reads the token for this run and not one left by an earlier run.
            /// </summary>
            public Task RunSend(CancellationToken cancellationToken)
            {
                Owner.lastErrorMessage = "";
                Owner.cancellationToken = cancellationToken;
                return Owner.SendRawMailInternalAsync(Settings, Data, From, Recipients);
            }
        }

        /// <summary>
        /// Holds the server settings and message for one full send, which ExecuteAsync hands to
        /// SendMailWithServerAsync.
        /// </summary>
        private sealed class ExecuteRunner
        {
            public SmtpClientCore Owner;
            public SmtpServer2 Settings;
            public MailMessageImpl Message;

            /// <summary>
            /// As in RunSend, the shared last error message and token are reset on the owner before
            /// the send starts.
            /// </summary>
            public Task ExecuteAsync(CancellationToken cancellationToken)
            {
                Owner.lastErrorMessage = "";
                Owner.cancellationToken = cancellationToken;
                return Owner.SendMailWithServerAsync(Settings, Message);
            }
        }

        /// <summary>
        /// Sends an already encoded message over the current session, using the message's delivery
        /// notification setting in place of the one on currentServer for the length of the send.
        /// </summary>
        private async Task SendMessageInternalAsync(MailMessageImpl mail)
        {
            try
            {
                // None is only a placeholder, because the value is restored below only when
                // currentServer was non-null here.
                DsnNotifyOptions savedNotification = DsnNotifyOptions.None;
                if (currentServer != null)
                {
                    savedNotification = currentServer.DeliveryNotification;
                    currentServer.DeliveryNotification = (DsnNotifyOptions)mail.DeliveryNotification;
                }
                // The return path is the envelope sender unless its address is empty. For example,
                // a ReturnPath whose Address is "" makes mail.From the sender.
                await SendRawDataAsync(mail.EncodedContent, mail.ReturnPath.Address.Length == 0 ? mail.From : mail.ReturnPath, mail.Recipients);
                if (currentServer != null)
                {
                    currentServer.DeliveryNotification = savedNotification;
                }
            }
            catch (Exception ex)
            {
                lastErrorMessage = ex.Message;
                throw;
            }
        }

        /// <summary>
        /// Opens its own session, sends MAIL FROM and RCPT TO with no data, then quits. Any failure
        /// stores its message in lastErrorMessage and is rethrown.
        /// </summary>
        private async Task TestRecipientsWithServerAsync(SmtpServer2 server, MailMessageImpl mail)
        {
            try
            {
                // Defaulting to SMTP when server is null lets the check below report a missing
                // server instead of dereferencing null.
                ServerProtocol protocol = ServerProtocol.SMTP;
                if (server != null)
                {
                    protocol = server.Protocol;
                }
                if (protocol == ServerProtocol.ExchangeEWS)
                {
                    smtpConversation.Append("Exchange Web Service does not support this method!");
                    throw new Exception("Exchange Web Service does not support this method!");
                }
                if (protocol == ServerProtocol.ExchangeWebDav)
                {
                    smtpConversation.Append("Exchange WebDav does not support this method!");
                    throw new Exception("Exchange WebDav does not support this method!");
                }
                if (server == null || server.Server.Length == 0)
                {
                    smtpConversation.Append("No SMTP server specified!");
                    throw new Exception("No SMTP server specified!");
                }
                await OpenSessionAsync(server);
                // Passing null data makes SendRawDataAsync return after the RCPT TO commands, so
                // no DATA command or body is sent.
                await SendRawDataAsync(null, mail.ReturnPath.Address.Length == 0 ? mail.From : mail.ReturnPath, mail.Recipients);
                await QuitInternalAsync();
            }
            catch (Exception ex)
            {
                lastErrorMessage = ex.Message;
                throw;
            }
        }

        /// <summary>
        /// EWS and WebDav servers get the message encoded for their protocol and return at once.
        /// Otherwise the session is opened with the copy returned by Copy, carrying the message's
        /// delivery notification value, and then closed with QUIT.
        /// </summary>
        private async Task SendMailWithServerAsync(SmtpServer2 server, MailMessageImpl mail)
        {
            // error carries the exception out of the catch block so that AppendLogAsync can be
            // awaited before it is thrown again.
            Exception error = null;
            try
            {
                if (server != null)
                {
                    // Validate runs before the protocol is checked, so it applies to SMTP, EWS and
                    // WebDav settings alike.
                    server.Validate();
                    if (server.Protocol == ServerProtocol.ExchangeEWS)
                    {
                        await SendPayloadAsync(server, mail.u_EncodedContent(MailProtocol.ExchangeEWS));
                        return;
                    }
                    if (server.Protocol == ServerProtocol.ExchangeWebDav)
                    {
                        await DavSubmitAsync(server, mail.u_EncodedContent(MailProtocol.ExchangeWebDav));
                        return;
                    }
                }
                // This check is reached only for SMTP settings or a null server.
                if (server == null || server.Server.Length == 0)
                {
                    smtpConversation.Append("No SMTP server specified!");
                    throw new Exception("No SMTP server specified!");
                }
                SmtpServer2 copiedSettings = server.Copy();
                copiedSettings.DeliveryNotification = (DsnNotifyOptions)mail.DeliveryNotification;
                await OpenSessionAsync(copiedSettings);
                await SendMessageInternalAsync(mail);
                await QuitInternalAsync();
            }
            catch (Exception ex)
            {
                lastErrorMessage = ex.Message;
                // With no log file name, or an empty one, the error is rethrown at once. Otherwise
                // it is first passed to AppendLogAsync and then thrown.
                if (logFileName == null)
                {
                    throw;
                }
                if (logFileName.Length == 0)
                {
                    throw;
                }
                error = ex;
            }
            if (error != null)
            {
                await AppendLogAsync(error.Message);
                throw error;
            }
        }

        /// <summary>
        /// Each precondition is checked in turn. A failure is written to the conversation text
        /// before it is thrown, so the transcript shows why nothing was sent.
        /// </summary>
        private async Task SendRawDataAsync(byte[] data, MailAddress2 from, AddressCollection2 recipients)
        {
            // 判斷連線端狀態
            if (socket == null)
            {
                smtpConversation.Append("No active connection!");
                throw new Exception("No active connection!");
            }
            if (currentServer == null)
            {
                smtpConversation.Append("No available SMTP connection!");
                throw new Exception("No available SMTP connection!");
            }
            if (from == null)
            {
                smtpConversation.Append("From address is null!");
                throw new Exception("From address is null!");
            }
            if (recipients == null)
            {
                smtpConversation.Append("Recipients address is null!");
                throw new Exception("Recipients address is null!");
            }
            if (recipients.Count == 0)
            {
                smtpConversation.Append("No recipients specified!");
                throw new Exception("No recipients specified!");
            }

            string replyCode = "";
            string replyText = "";
            SmtpResponse reply;

            // A MailFrom value in the settings takes the place of the from address, and any
            // Additional text is then dropped.
            string mailFrom = currentServer.MailFrom;
            if (mailFrom == null || mailFrom.Length == 0)
            {
                if (from.Additional.Length != 0)
                {
                    mailFrom = string.Format("<{0}> {1}", from.Address, from.Additional);
                }
                else
                {
                    mailFrom = string.Format("<{0}>", from.Address);
                }
            }
            else
            {
                // Trim strips only the angle brackets at either end before one pair is added back.
                // For example, "<a@b>" and "a@b" both become "<a@b>".
                mailFrom = mailFrom.Trim("<>".ToCharArray());
                mailFrom = string.Format("<{0}>", mailFrom);
            }

            // MAIL FROM:
            lastCommand = string.Format("MAIL FROM:{0}\r\n", mailFrom);
            await SendTextAsync(lastCommand);
            // When the server advertised PIPELINING and the settings enable PIPELINING, replies are
            // not read per command. Otherwise the MAIL FROM reply must be 2xx.
            if (!isPipeliningSupported || !currentServer.PIPELINING)
            {
                reply = await ReadResponseAsync();
                replyCode = reply.Code;
                replyText = reply.Text;
                // Only the first digit of the code is tested, so 250 passes and 550 throws an
                // SmtpException that carries the transcript, a copy of the server settings and the
                // failed command.
                if (replyCode[0] != '2')
                {
                    throw new SmtpException(replyCode, replyText)
                    {
                        Conversation = smtpConversation.ToString(),
                        Server = currentServer.Copy(),
                        Command = lastCommand
                    };
                }
            }

            DsnNotifyOptions notification = currentServer.DeliveryNotification;
            // This drops the NOTIFY parameters when IgnoreDeliveryNotificationError is set and
            // isDsnSupported is false.
            if (!isDsnSupported && currentServer.IgnoreDeliveryNotificationError)
            {
                notification = DsnNotifyOptions.None;
            }

            // acceptedCount counts the 2xx RCPT replies. Under pipelining no replies are read
            // here, so the count stays 0, which is why the check after the loop is skipped in that
            // mode.
            int acceptedCount = 0;
            for (int index = 0; index < recipients.Count; index++)
            {
                MailAddress2 recipient = recipients[index];
                // RCPT TO:
                lastCommand = recipient.ToRcptToString();
                // A NOTIFY parameter is built only for recipients with no Additional text. If it
                // comes out empty, the line from ToRcptToString is sent unchanged.
                if (recipient.Additional.Length == 0 && notification != DsnNotifyOptions.None)
                {
                    string notify = "";
                    // NEVER takes priority over every other flag. For example, OnSuccess with
                    // Delay builds "SUCCESS,DELAY,", which TrimEnd cuts to "SUCCESS,DELAY" before
                    // the NOTIFY= prefix is added.
                    if ((notification & DsnNotifyOptions.Never) == DsnNotifyOptions.Never)
                    {
                        notify = "NOTIFY=NEVER";
                    }
                    else
                    {
                        if ((notification & DsnNotifyOptions.OnSuccess) == DsnNotifyOptions.OnSuccess)
                        {
                            notify = "SUCCESS,";
                        }
                        if ((notification & DsnNotifyOptions.OnFailure) == DsnNotifyOptions.OnFailure)
                        {
                            notify = notify + "FAILURE,";
                        }
                        if ((notification & DsnNotifyOptions.Delay) == DsnNotifyOptions.Delay)
                        {
                            notify = notify + "DELAY,";
                        }
                        notify = notify.TrimEnd(", ".ToCharArray());
                        if (notify.Length > 0)
                        {
                            notify = "NOTIFY=" + notify;
                        }
                    }
                    if (notify.Length > 0)
                    {
                        // ORCPT repeats the recipient address with the rfc822 type.
                        lastCommand = string.Format("RCPT TO:<{0}> {1} ORCPT=rfc822;{2}\r\n", recipient.Address, notify, recipient.Address);
                    }
                }

                await SendTextAsync(lastCommand);
                if (isPipeliningSupported && currentServer.PIPELINING)
                {
                    // Under pipelining no reply is read for this command, so the error handling
                    // below never runs for it.
                    continue;
                }

                reply = await ReadResponseAsync();
                replyCode = reply.Code;
                replyText = reply.Text;
                if (replyCode[0] != '2')
                {
                    // The failed recipient is stored as a copy with its SmtpException in InnerTag
                    // and added to recipientsFailed before it is decided whether to go on.
                    MailAddress2 failedRecipient = recipient.Copy();
                    SmtpException rcptError = new SmtpException(replyCode, replyText);
                    rcptError.Conversation = smtpConversation.ToString();
                    rcptError.Server = currentServer.Copy();
                    rcptError.Command = lastCommand;
                    failedRecipient.InnerTag = rcptError;
                    recipientsFailed.Add(failedRecipient);

                    // The handler is called only when at least one recipient follows. Its SendNext
                    // starts as continueOnRcptError, and the handler's answer decides whether the
                    // send goes on. For the last recipient, or when no handler is registered,
                    // continueOnRcptError alone decides.
                    EventHandler<RcptErrorEventArgs> handler = EventRegistrationTokenTable<EventHandler<RcptErrorEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref rcptToErrorTokens).InvocationList;
                    if (handler != null && index < recipients.Count - 1)
                    {
                        RcptErrorEventArgs args = new RcptErrorEventArgs();
                        args.put_Error(replyText);
                        args.put_Rcpt(recipient.Address);
                        args.put_SendNext(continueOnRcptError);
                        handler(this, args);
                        if (!args.get_SendNext())
                        {
                            throw rcptError;
                        }
                    }
                    else if (!continueOnRcptError)
                    {
                        throw rcptError;
                    }
                }
                else
                {
                    acceptedCount++;
                }
            }

            if (!isPipeliningSupported || !currentServer.PIPELINING)
            {
                // When every recipient is rejected, the exception carries the last reply and the
                // last RCPT command. For example, three recipients each answered with 550 and
                // continueOnRcptError set finish the loop with acceptedCount 0, so the send throws
                // 550.
                if (acceptedCount == 0)
                {
                    throw new SmtpException(replyCode, replyText)
                    {
                        Conversation = smtpConversation.ToString(),
                        Server = currentServer.Copy(),
                        Command = lastCommand
                    };
                }
            }

            // A null payload ends the method after the envelope, which is how recipient testing
            // stops before DATA.
            if (data == null)
            {
                return;
            }

            // DATA
            lastCommand = "DATA\r\n";
            await SendTextAsync(lastCommand);
            // When pipelining, the replies to MAIL FROM, the RCPT TOs and DATA are read together by
            // ReadPipelinedRepliesAsync; the body is sent below.
            if (isPipeliningSupported && currentServer.PIPELINING)
            {
                await ReadPipelinedRepliesAsync(from, recipients);
            }
            else
            {
                reply = await ReadResponseAsync();
                replyCode = reply.Code;
                replyText = reply.Text;
                // A 3xx reply such as 354, asking for the body, is accepted here as well as 2xx.
                if (replyCode[0] != '3' && replyCode[0] != '2')
                {
                    throw new SmtpException(replyCode, replyText)
                    {
                        Conversation = smtpConversation.ToString(),
                        Server = currentServer.Copy(),
                        Command = lastCommand
                    };
                }
            }

            // isSendingData stays true only while the raw bytes are being written; bytesSent starts
            // at 0 and bytesTotal is set to the byte count.
            isSendingData = true;
            bytesSent = 0;
            bytesTotal = data.Length;
            // The transcript and log record only a placeholder holding the byte count, not the
            // body. A 2048-byte message appears as "[Data Stream: 2048]".
            lastCommand = string.Format("[Data Stream: {0}]\r\n", data.Length);
            smtpConversation.Append(lastCommand);
            await AppendLogAsync(lastCommand);
            await SendRawAsync(data);
            isSendingData = false;

            // The reply to the body is read here, and an exception raised on it names the data
            // stream placeholder as its command.
            reply = await ReadResponseAsync();
            replyCode = reply.Code;
            replyText = reply.Text;
            if (replyCode[0] != '3' && replyCode[0] != '2')
            {
                throw new SmtpException(replyCode, replyText)
                {
                    Conversation = smtpConversation.ToString(),
                    Server = currentServer.Copy(),
                    Command = lastCommand
                };
            }
        }
    }
}
