/*
 * Sends commands to an SMTP server and checks each reply. It covers two login dialogues, a reset,
 * and sending a raw message. Every exchange follows the same pattern: store the text in
 * lastCommand, send it with SendTextAsync, read one reply with ReadResponseAsync, and check the
 * first character of the reply code. A rejected reply becomes an SmtpException that carries the
 * conversation transcript, a copy of currentSmtpServer and lastCommand. SendRawMailCoreAsync
 * chooses a transport from the settings; for plain SMTP it fills in a missing sender or recipient
 * list from the message's own headers, then connects, sends and quits in that order.
 */
using System;
using Windows.Foundation;
using Windows.Security.Cryptography.Certificates;
using Windows.Storage.Streams;
using System.Text;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CalsaFen
{
    /// <summary>
    /// SMTP client class
    /// </summary>
    internal sealed partial class SmtpSender : ISmtpClientClass
    {
        /// <summary>
        /// Makes two round trips. The first reply's text, after its first space, holds a Base64
        /// challenge. The challenge and the UTF-8 password fill a 16-byte digest, and the second
        /// command sends the Base64 of a formatted string built from the user name and the digest
        /// in hex.
        /// </summary>
        private async Task AuthCramMd5Async(string UserName, string Password)
        {
            string ResponseCode;
            string ResponseText;
            SmtpResponse Response;
            int SpaceIndex;

            lastCommand = ResourceStrings.LookupString("", 63274);
            await SendTextAsync(lastCommand);

            ResponseCode = "";
            ResponseText = "";

            Response = await ReadResponseAsync();

            ResponseCode = Response.Code;
            ResponseText = Response.Text;

            // Replies whose code starts with 2 or 3 pass, so an intermediate 334 continues and a
            // 535 throws.
            if (ResponseCode[0] != '3' && ResponseCode[0] != '2')
                throw new SmtpException(ResponseCode, ResponseText) { Conversation = smtpConversation.ToString(), Server = currentSmtpServer.Copy(), Command = lastCommand };

            // The challenge is taken from after the first space, so reply text without a space
            // cannot carry one and is rejected with the server's own code and text.
            SpaceIndex = ResponseText.IndexOf(' ');

            if (SpaceIndex == -1)
                throw new SmtpException(ResponseCode, ResponseText) { Conversation = smtpConversation.ToString(), Server = currentSmtpServer.Copy(), Command = lastCommand };

            // If the trimmed text is not valid Base64, Convert.FromBase64String throws a
            // FormatException, which is not caught here.
            string Challenge = ResponseText.Substring(SpaceIndex + 1).Trim(ResourceStrings.LookupString("", 59149).ToCharArray());
            byte[] ChallengeBytes = Convert.FromBase64String(Challenge);

            byte[] PasswordBytes = Encoding.UTF8.GetBytes(Password);
            // ComputeHmacMd5 writes its result into this caller-owned 16-byte buffer instead of
            // returning a new array.
            byte[] DigestBytes = new byte[16];
            ComputeHmacMd5(ChallengeBytes, PasswordBytes, DigestBytes);

            StringBuilder HexBuilder = new StringBuilder();
            int ii;
            // Each digest byte is formatted separately and in order, so the hex text keeps the
            // digest's byte order.
            for (ii = 0; ii < DigestBytes.Length; ii++)
            {
                byte b = DigestBytes[ii];
                HexBuilder.Append(b.ToString(ResourceStrings.LookupString("", 61115)));
            }

            string CramReply = String.Format(ResourceStrings.LookupString("", 63023), UserName, HexBuilder.ToString());
            byte[] CramReplyBytes = Encoding.UTF8.GetBytes(CramReply);

            // The encoded reply is stored in lastCommand before sending so that a rejection
            // reports the exact command.
            lastCommand = String.Format(ResourceStrings.LookupString("", 60920), Convert.ToBase64String(CramReplyBytes));
            await SendTextAsync(lastCommand);

            Response = await ReadResponseAsync();

            ResponseCode = Response.Code;
            ResponseText = Response.Text;

            if (ResponseCode[0] != '3' && ResponseCode[0] != '2')
            {
                SmtpException oExp = new SmtpException(ResponseCode, ResponseText);
                oExp.Conversation = smtpConversation.ToString();
                oExp.Server = currentSmtpServer.Copy();
                oExp.Command = lastCommand;
                throw oExp;
            }
        }

        /// <summary>
        /// Makes three round trips: an opening command, then the Base64 user name, then the Base64
        /// password. Each reply must start with 2 or 3, or an SmtpException is thrown.
        /// </summary>
        private async Task AuthLoginAsync(string UserName, string Password)
        {
            string ResponseCode;
            string ResponseText;
            SmtpResponse Response;

            byte[] UserNameBytes;
            byte[] PasswordBytes;

            lastCommand = ResourceStrings.LookupString("", 61522);
            await SendTextAsync(lastCommand);

            ResponseCode = "";
            ResponseText = "";

            Response = await ReadResponseAsync();

            ResponseCode = Response.Code;
            ResponseText = Response.Text;

            if (ResponseCode[0] != '3' && ResponseCode[0] != '2')
            {
                SmtpException oExp = new SmtpException(ResponseCode, ResponseText);
                oExp.Conversation = smtpConversation.ToString();
                oExp.Server = currentSmtpServer.Copy();
                oExp.Command = lastCommand;
                throw oExp;
            }

            UserNameBytes = Encoding.UTF8.GetBytes(UserName);
            PasswordBytes = Encoding.UTF8.GetBytes(Password);

            // lastCommand still holds the opening command at this step, so a rejection here
            // reports that command rather than the encoded user name.
            await SendTextAsync(String.Format(ResourceStrings.LookupString("", 60920), Convert.ToBase64String(UserNameBytes)));

            Response = await ReadResponseAsync();

            ResponseCode = Response.Code;
            ResponseText = Response.Text;

            if (ResponseCode[0] != '3' && ResponseCode[0] != '2')
            {
                SmtpException oExp = new SmtpException(ResponseCode, ResponseText);
                oExp.Conversation = smtpConversation.ToString();
                oExp.Server = currentSmtpServer.Copy();
                oExp.Command = lastCommand;
                throw oExp;
            }

            // Unlike the user-name step, this step updates lastCommand before sending.
            lastCommand = String.Format(ResourceStrings.LookupString("", 60920), Convert.ToBase64String(PasswordBytes));

            await SendTextAsync(lastCommand);
            Response = await ReadResponseAsync();

            ResponseCode = Response.Code;
            ResponseText = Response.Text;

            if ( ResponseCode[0] != '3' && ResponseCode[0] != '2')
            {
                SmtpException oExp = new SmtpException(ResponseCode, ResponseText);
                oExp.Conversation = smtpConversation.ToString();
                oExp.Server = currentSmtpServer.Copy();
                oExp.Command = lastCommand;
                throw oExp;
            }
        }

        /// <summary>
        /// Sends an already-built message. EWS and WebDav settings hand the bytes to their own
        /// routines. Any other protocol goes over SMTP, reading a missing sender or recipient list
        /// from the message headers first.
        /// </summary>
        internal async Task SendRawMailCoreAsync(SmtpServerConfig Settings, byte[] RawMessage, MailAddress2 Sender, AddressCollection2 Recipients)
        {
            ServerProtocol Protocol;

            try
            {
                // Null settings or an empty server name stop the send before any connection, and
                // the catch below records the message.
                if (Settings == null || Settings.Server.Length == 0)
                {
                    throw new Exception(ResourceStrings.LookupString("", 62247));
                }

                // SMTP is the default if the settings carry no other protocol.
                Protocol = ServerProtocol.SMTP;

                if (Settings != null)
                {
                    Protocol = Settings.Protocol;
                    // Validate runs before a transport is chosen, so every branch gets checked
                    // settings.
                    Settings.Validate();
                }

                if (Protocol == ServerProtocol.ExchangeEWS)
                {
                    await SendMessageByEWS(Settings, RawMessage);
                }
                else if (Protocol == ServerProtocol.ExchangeWebDav)
                {
                    await SaveMessageBase(Settings, RawMessage);
                }
                else
                {
                    // The cast relies on ByteCursor's conversion from a byte array; header
                    // searches run over this cursor.
                    ByteCursor MessageData = (ByteCursor)RawMessage;
                    string MatchText = "";
                    int MatchStart = 0;
                    int MatchLength = 0;

                    // The sender is parsed only when the caller passes none, and only the first
                    // matching header is used.
                    if (Sender == null && ContentLoader.TryReadNamedHeader(MessageData, ResourceStrings.LookupString("", 58356), ref MatchText, ref MatchStart, ref MatchLength))
                    {
                        Sender = new MailAddress2(MatchText);
                    }

                    // Header parsing happens only for a null list; an empty but non-null
                    // collection is sent as given.
                    if (Recipients == null)
                    {
                        int pivot;
                        var ToList = new StringBuilder();
                        // Each of the three header scans starts from a fresh clone, so advancing
                        // the scan cursor never moves MessageData.
                        ByteCursor currentStart = MessageData.Clone();
                        while (ContentLoader.TryReadNamedHeader(currentStart, ResourceStrings.LookupString("", 62726), ref MatchText, ref MatchStart, ref MatchLength))
                        {
                            // The cursor moves forward by MatchLength and the match outputs are
                            // reset before the next search. Each value is appended with a
                            // separator, so two matching headers yield value1, separator, value2,
                            // separator.
                            currentStart = currentStart + MatchLength;
                            MatchStart = 0;
                            MatchLength = 0;
                            ToList.Append(MatchText);
                            ToList.Append(ResourceStrings.LookupString("", 61921));
                        }

                        Recipients = new AddressCollection2(ToList.ToString(), true);

                        // The builder is cleared so the next header's values are not mixed with
                        // those already parsed.
                        ToList.Remove(0, ToList.Length);

                        currentStart = MessageData.Clone();
                        while (ContentLoader.TryReadNamedHeader(currentStart, ResourceStrings.LookupString("", 62494), ref MatchText, ref MatchStart, ref MatchLength))
                        {
                            currentStart = currentStart + MatchLength;
                            MatchStart = 0;
                            MatchLength = 0;
                            ToList.Append(MatchText);
                            ToList.Append(ResourceStrings.LookupString("", 61921));
                        }

                        AddressCollection2 oCCList = new AddressCollection2(ToList.ToString(), true);
                        // Addresses from the second header are appended to Recipients one at a
                        // time.
                        for (pivot = 0; pivot < oCCList.Count; pivot++)
                        {
                            Recipients.Add(oCCList[pivot]);
                        }

                        ToList.Remove(0, ToList.Length);
                        currentStart = MessageData.Clone();
                        while (ContentLoader.TryReadNamedHeader(currentStart, ResourceStrings.LookupString("", 61746), ref MatchText, ref MatchStart, ref MatchLength))
                        {
                            currentStart = currentStart + MatchLength;
                            MatchStart = 0;
                            MatchLength = 0;
                            ToList.Append(MatchText);
                            ToList.Append(ResourceStrings.LookupString("", 61921));
                        }

                        oCCList = new AddressCollection2(ToList.ToString(), true);
                        // Addresses from the third header are appended the same way, so Recipients
                        // ends up holding all three headers' addresses.
                        for (pivot = 0; pivot < oCCList.Count; pivot++)
                        {
                            Recipients.Add(oCCList[pivot]);
                        }
                    }

                    // The order matters: SendRawDataAsync needs the connection opened by
                    // ConnectAsyncInner, and QuitCoreAsync ends the session only after the data is
                    // sent.
                    await ConnectAsyncInner(Settings);
                    await SendRawDataAsync(RawMessage, Sender, Recipients);
                    await QuitCoreAsync();
                }
            }
            catch (Exception ep)
            {
                // The failure text is saved in lastErrorMessage before the exception leaves the
                // method.
                lastErrorMessage = ep.Message;
                throw ep;
            }
        }

        #region async methods

        /// <summary>
        /// Sends one command and accepts only a reply whose code starts with 2. A 3xx reply, which
        /// the login steps accept, is rejected here.
        /// </summary>
        private async Task ResetCoreAsync()
        {
            SmtpResponse Response;
            string ResponseCode;
            string ResponseText;
            try
            {
                lastCommand = ResourceStrings.LookupString("", 63147);

                await SendTextAsync(lastCommand);

                ResponseCode = "";
                ResponseText = "";

                Response = await ReadResponseAsync();

                ResponseCode = Response.Code;
                ResponseText = Response.Text;

                if (ResponseCode[0] != '2')
                {
                    SmtpException sExp = new SmtpException(ResponseCode, ResponseText);
                    sExp.Conversation = smtpConversation.ToString();
                    sExp.Server = currentSmtpServer.Copy();
                    sExp.Command = lastCommand;
                    throw sExp;
                }
            }
            catch (Exception ep)
            {
                // As in the send path, the message is recorded in lastErrorMessage before
                // rethrowing.
                lastErrorMessage = ep.Message;
                throw ep;
            }
        }

        #endregion
    }
}
