/*
 * Exposes the message SmtpClient sends through public Windows Runtime types, forwarding each call
 * to the MailMessageImpl it creates. File loads and saves hand the internal IAsyncAction straight
 * back, while AddAttachmentAsync is wrapped with AsyncInfo.Run so the attachment can be returned
 * in the public Attachment class. Four static helpers convert single addresses and address
 * collections between the public and internal classes in both directions; SmtpClient also uses
 * them for its raw send and its failed recipients.
 */
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;

namespace CalsaFen
{
    /// <summary>
    /// The public message holds a 004 MailMessageImpl, the message the SMTP client sends, and
    /// forwards to it. Addresses and headers are handed over as copies in the public classes, so
    /// they are read and set as a whole.
    /// </summary>
    public sealed class SmtpMail : ISmtpMailClass
    {
        /// <summary>
        /// SmtpClient reads this field directly and passes it to SmtpClientCore for every send and
        /// recipient test.
        /// </summary>
        internal readonly MailMessageImpl Message;

        /// <summary>
        /// v is the licence code, which the message checks.
        /// </summary>
        public SmtpMail(string v)
        {
            Message = new MailMessageImpl(v);
        }

        public void ClearAttachments() { Message.ClearAttachments(); }

        public IAsyncAction LoadMessageAsync(string fileName) { return Message.LoadMessageAsync(fileName); }

        public void LoadMessage([ReadOnlyArray] byte[] data) { Message.LoadMessage(data); }

        public void RemoveAttachment(string fileName) { Message.RemoveAttachment(fileName); }

        public void Reset() { Message.Reset(); }

        public void ResetMessageID() { Message.ResetMessageID(); }

        public IAsyncAction SaveAsAsync(string fileName, bool overwrite) { return Message.SaveAsAsync(fileName, overwrite); }

        public Attachment AddAttachment(string fileName, [ReadOnlyArray] byte[] content)
        {
            // The internal attachment is wrapped in a new public Attachment on each call.
            return new Attachment(Message.AddAttachment(fileName, content));
        }

        public IAsyncOperation<Attachment> AddAttachmentAsync(string fileName)
        {
            // The cancellation token AsyncInfo.Run supplies is not handed to AddAttachmentAsync.
            return AsyncInfo.Run(async token => new Attachment(await Message.AddAttachmentAsync(fileName)));
        }

        public IAsyncAction ImportHtmlBodyAsync(string fileName, HtmlImportOptions options) { return Message.ImportHtmlBodyAsync(fileName, options); }

        public IAsyncAction ImportHtmlAsync(string html, string basePath, HtmlImportOptions options) { return Message.ImportHtmlAsync(html, basePath, options); }

        public MailAddress From { get { return ToPublic(Message.From); } set { Message.From = ToInternal(value); } }

        public MailAddress ReplyTo { get { return ToPublic(Message.ReplyTo); } set { Message.ReplyTo = ToInternal(value); } }

        /// <summary>
        /// Each read builds a new AddressCollection, so adding to the returned list leaves the
        /// message unchanged until the list is assigned back.
        /// </summary>
        public AddressCollection To { get { return ToPublic(Message.To); } set { Message.To = ToInternal(value); } }

        public AddressCollection Cc { get { return ToPublic(Message.Cc); } set { Message.Cc = ToInternal(value); } }

        public AddressCollection Bcc { get { return ToPublic(Message.Bcc); } set { Message.Bcc = ToInternal(value); } }

        public string Subject { get { return Message.Subject; } set { Message.Subject = value; } }

        public string TextBody { get { return Message.TextBody; } set { Message.TextBody = value; } }

        public string HtmlBody { get { return Message.HtmlBody; } set { Message.HtmlBody = value; } }

        public string Charset { get { return Message.Charset; } set { Message.Charset = value; } }

        public MailPriority Priority { get { return Message.Priority; } set { Message.Priority = value; } }

        /// <summary>
        /// The two enums are cast by numeric value in both directions, so TransferEncodingType and
        /// BodyEncoding must keep matching numbers for each member.
        /// </summary>
        public TransferEncodingType TransferEncoding { get { return (TransferEncodingType)Message.TransferEncoding; } set { Message.TransferEncoding = (BodyEncoding)value; } }

        public TransferEncoding HeaderEncoding { get { return Message.HeaderEncoding; } set { Message.HeaderEncoding = value; } }

        public DateTimeOffset Date { get { return Message.Date; } set { Message.Date = value; } }

        public string MessageID { get { return Message.MessageID; } }

        public byte[] EncodedContent { get { return Message.EncodedContent; } }

        public HeaderCollection Headers
        {
            get
            {
                HeaderCollection headers = new HeaderCollection();
                // Headers keep their order and ShowAnyway flag in the copy; a new HeaderCollection
                // is built on every read.
                foreach (HeaderItem2 item in Message.Headers)
                {
                    headers.Add(new HeaderItem(item.HeaderKey, item.HeaderValue, item.ShowAnyway));
                }
                return headers;
            }
            set
            {
                // Clearing first means the message ends up with exactly the headers in value, in
                // their order, with none of the earlier ones kept.
                Message.Headers.Clear();
                foreach (HeaderItem item in value)
                {
                    Message.Headers.Add(new HeaderItem2(item.Key, item.Value, item.ShowAnyway));
                }
            }
        }

        internal static MailAddress ToPublic(MailAddress2 address)
        {
            // address must not be null, since its Name is read with no test.
            return new MailAddress(address.Name, address.Address);
        }

        internal static MailAddress2 ToInternal(MailAddress address)
        {
            // A null Name becomes an empty string while Address is passed as it is; for example a
            // MailAddress with Name null and Address "a@b" becomes MailAddress2("", "a@b").
            return new MailAddress2(address.Name ?? "", address.Address);
        }

        internal static AddressCollection ToPublic(AddressCollection2 addresses)
        {
            // Copies element by element in the source order, converting each address with the
            // single-address ToPublic.
            AddressCollection list = new AddressCollection();
            foreach (MailAddress2 address in addresses)
            {
                list.Add(ToPublic(address));
            }
            return list;
        }

        internal static AddressCollection2 ToInternal(AddressCollection addresses)
        {
            // Same copy in the other direction; each element goes through ToInternal, so any null
            // Name in the list becomes an empty string.
            AddressCollection2 list = new AddressCollection2();
            foreach (MailAddress address in addresses)
            {
                list.Add(ToInternal(address));
            }
            return list;
        }
    }
}
