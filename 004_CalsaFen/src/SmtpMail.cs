/*
 * Gives the message a constructor that passes its string straight to LoadMessage, and a Reset that
 * sets every field it touches back to a default. Those defaults are empty address and subject
 * strings, a text body, 7-bit encoding, normal priority, an ANSI charset, no delivery notification
 * and partial sending turned off.
 */
namespace CalsaFen
{
	public sealed partial class SmtpMail
	{
        public SmtpMail(string v)
        {
            LoadMessage(v);
        }

        /// <summary>
        /// Every collection is replaced by a new empty one, so a caller still holding an old
        /// headers, attachments or recipients object no longer sees this message's state.
        /// </summary>
        public void Reset()
        {
            this.headers = new HeaderCollection();

            this.From = "";
            this.To = "";
            this.Cc = "";
            this.Bcc = "";
            this.Subject = "";

            this.BodyFormat = DocBodyFormat.BodyFormatText;
            this.MimeName = "";

            this.EncodingType = BodyEncoding.Encoding7bit;

            this.Priority = MailPriority.Normal;

            this.Charset = Charset.ANSI;

            this.Attachments = new Attachments();

            this.currentCharset = CalsaFen.Charset.ANSI;

            this.headerDelivery = DsnNotification.None;

            this.replaceHeader = false;

            this.PerRecipient = false;

            this.SendPartialEnabled = false;
            this.SuccessRecipients = "";
            this.FailedRecipients = "";
            this.Recepients = new RecipientCollection();
        }
	}
}
