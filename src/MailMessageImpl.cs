/*
 * Holds one email message, loads it from raw bytes, builds its MIME tree and serializes it back to
 * bytes. LoadMessage parses headers and parts (MIME boundaries or uuencoded blocks), moves the
 * first text and HTML bodies into strings, flattens the remaining leaf parts into the attachment
 * list and copies addresses and headers into fields. EncodedContent calls BuildMime to nest the
 * bodies, an optional calendar part and the attachments into container parts. GetMimePartSize then
 * sizes a buffer and WriteMimePart fills it with the headers from GetCopyHeaders. ResetHeaders
 * rebuilds the header slots whenever Style changes, and NotifyPriority rewrites the priority
 * lines. The async wrappers store a failure's message in LastErrorMessage before rethrowing.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.Foundation;
using Windows.Storage;
using Windows.Storage.Streams;

namespace CalsaFen
{
    /// <summary>
    /// Composes and modifies an email message.
    /// </summary>
    [Windows.Foundation.Metadata.MarshalingBehavior(Windows.Foundation.Metadata.MarshalingType.Agile)]
    [Windows.Foundation.Metadata.Threading(Windows.Foundation.Metadata.ThreadingModel.Both)]
    internal sealed class MailMessageImpl : ISmtpMailClass
    {
        #region Fields

        /// <summary>
        /// Header collection of Email.
        /// </summary>
        private HeaderCollection2 m_headerCollection = new HeaderCollection2();

        /// <summary>
        /// MimePart collection of Email.
        /// </summary>
        private MimePartCollection2 m_mimeCollection = new MimePartCollection2();

        //seed start from 0 - 999
        private static int m_seed_start;

        /// <summary>
        /// Transfer encoding given to the generated text and HTML body parts; when it is base64,
        /// BuildMime skips the CRLF normalization of the bodies.
        /// </summary>
        private BodyEncoding m_transferEncoding = BodyEncoding.EncodingQuotedPrintable;
        /// <summary>
        /// Encoding used by GetCopyHeaders and the Bcc writers for address lists and the subject;
        /// parts that already exist keep their own settings.
        /// </summary>
        private TransferEncoding m_oHeaderEncoding;
        /// <summary>
        /// Copied into each attachment part when that part is created, so a later change affects
        /// only parts added afterwards.
        /// </summary>
        private TransferEncoding m_oAttachmentHeaderEncoding;
        /// <summary>
        /// Starts at the enum's default value until the Style setter runs; it selects header order,
        /// MessageID format, priority lines and the boundary format.
        /// </summary>
        private ReplyQuoteStyle m_eStyle;
        /// <summary>
        /// Read only by NotifyPriority, which maps it to style-specific priority header text.
        /// </summary>
        private MailPriority m_priority;

        /// <summary>
        /// Starts as an empty address so the getter never hands out null.
        /// </summary>
        private MailAddress2 m_returnPath = new MailAddress2("");
        /// <summary>
        /// From, Sender and ReplyTo start as empty addresses; GetCopyHeaders writes Sender and
        /// Reply-To only when their Address is non-empty, but always writes From.
        /// </summary>
        private MailAddress2 m_from = new MailAddress2("");
        private MailAddress2 m_sender = new MailAddress2("");
        private MailAddress2 m_replyTo = new MailAddress2("");
        /// <summary>
        /// Recipient lists; LoadMessage replaces these instances, so a reference a caller took
        /// earlier stops reflecting the message after a load.
        /// </summary>
        private AddressCollection2 m_to = new AddressCollection2();
        private AddressCollection2 m_cc = new AddressCollection2();
        private AddressCollection2 m_bcc = new AddressCollection2();

        /// <summary>
        /// Overwritten by ResetMessageID with the ticks of m_oDate; together with m_nSeed it is the
        /// input MessageID passes to GenerateMessageId.
        /// </summary>
        private long m_ticks = DateTime.Now.Ticks;
        /// <summary>
        /// Per-instance copy of the shared static counter, taken under a lock in ResetMessageID.
        /// </summary>
        private int m_nSeed;
        /// <summary>
        /// Message date; written into the Date header by GetCopyHeaders when that header is empty,
        /// and used for the hex field of one MessageID style.
        /// </summary>
        private DateTimeOffset m_oDate = DateTimeOffset.Now;
        /// <summary>
        /// True groups inline parts (those with a ContentID) with the body in BuildMime; false puts
        /// every part beside the body.
        /// </summary>
        private bool m_bRelatedMode = true;
        /// <summary>
        /// Charset for bodies and headers; ExtractBodyText can overwrite it with a charset
        /// parameter read from a loaded body part.
        /// </summary>
        private string m_charset = MimeHelper.DefaultCharset();
        private string m_subject = "";
        private string m_sTextBody = "";
        private string m_sHtmlBody = "";

        /// <summary>
        /// Mailer programm's user agent string
        /// </summary>
        private string m_sMailer = "";
        /// <summary>
        /// Boundary format string; BuildMime and ParseMimePart pass it to string.Format with a part
        /// number in place of {0}.
        /// </summary>
        private string m_sMailSplitor = CreateMimeSplitor(ReplyQuoteStyle.EASendMailStyle);
        /// <summary>
        /// A non-empty value disables the calendar detection in BuildMime and is copied to the
        /// outer part's ReportType.
        /// </summary>
        private string m_sReportType = "";
        /// <summary>
        /// When true and only an HTML body exists, BuildMime derives the text body from it.
        /// </summary>
        private bool m_bAutoTextBody = true;
        private string m_sLicense = "";
        /// <summary>
        /// Passed with the license key to ContentLoader.IsValidLicenseLength on each validation
        /// step.
        /// </summary>
        private string m_sGUID = "{A04229E8-1449-4b6a-90D3-8D59B55DF1A1}";
        /// <summary>
        /// When true, BuildMime searches the attachments for an .ics file to emit as a
        /// text/calendar part.
        /// </summary>
        private bool m_AutoCalendar = true;
        /// <summary>
        /// Set by the async task bodies when they fail; some wrappers clear it before running.
        /// </summary>
        private string m_sLastErrorMessage = "";

        /// <summary>
        /// Result of the last IsValidLicenseLength call; TriedValid calls CheckTrialStatus only
        /// while this is false.
        /// </summary>
        private bool m_bKeyAccepted;
        /// <summary>
        /// Recomputed by ResetHeaders as the AND of the five flags below; TriedValid returns it.
        /// </summary>
        private bool m_bValidated;
        /// <summary>
        /// Each of these five flags is set true by its CheckValid method; BuildMime returns null
        /// and ResetHeaders does nothing until all five are true.
        /// </summary>
        private bool m_bValidVersion;
        private bool m_bValidWindows;
        private bool m_bValidDotnet;
        private bool m_bValidCE;
        private bool m_bValidCPU;
        /// <summary>
        /// Drives the Disposition-Notification-To header in GetCopyHeaders; LoadMessage sets it
        /// from that header in the source.
        /// </summary>
        private bool m_bReadReceipt;
        private DsnNotification m_oDeliveryNotification;

        #endregion

        #region CreateMethodNew
        /// <summary>
        /// Construct a message object with license key
        /// </summary>
        public MailMessageImpl([In] string sLicenseKey)
        {
            // Seeds m_ticks and m_nSeed from the initial date before anything else can read
            // MessageID.
            ResetMessageID();
            m_sLicense = sLicenseKey;

            // Each CheckValid call below sets one flag and re-evaluates the key; ResetHeaders
            // returns early until all five flags are set, so only the rebuild right after
            // CheckValidCPU actually fills the header collection.
            CheckValidVersion(true, null);
            ResetHeaders(m_eStyle, null);
            TriedValid();
            ResetHeaders(m_eStyle, null);

            // Second step: with only two flags set, the ResetHeaders and TriedValid calls that
            // follow still leave the headers empty.
            CheckValidWindows(true, false, null);
            ResetHeaders(m_eStyle, null);
            TriedValid();
            ResetHeaders(m_eStyle, null);

            // Third step; the flags are still incomplete, so the header collection stays empty.
            CheckValidDotnet(true, false, true, null);
            ResetHeaders(m_eStyle, null);
            TriedValid();
            ResetHeaders(m_eStyle, null);

            // Fourth step; one flag is still missing, so the header collection stays empty.
            CheckValidCE(true, false, true, false, null);
            ResetHeaders(m_eStyle, null);
            TriedValid();
            ResetHeaders(m_eStyle, null);

            // Last flag: after this, ResetHeaders computes m_bValidated as true, clears and fills
            // the header slots for the current style.
            CheckValidCPU(true, false, true, false, true, null);
            ResetHeaders(m_eStyle, null);
            // With all flags set, this calls CheckTrialStatus if the last IsValidLicenseLength
            // call returned false.
            TriedValid();
        }

        /// <summary>
        /// Checks the license key once all validation steps have passed
        /// </summary>
        private bool TriedValid()
        {
            // Consults ContentLoader.CheckTrialStatus only when every step has passed and the key
            // was not accepted; otherwise it returns the combined flag that ResetHeaders last
            // computed. SaveAsAsync_Task calls it again before writing.
            if (m_bValidated && m_bValidVersion && m_bValidWindows && m_bValidDotnet && m_bValidCE && m_bValidCPU && !m_bKeyAccepted)
            {
                return ContentLoader.CheckTrialStatus(m_sLicense, this.GetType());
            }

            return m_bValidated;
        }

        /// <summary>
        /// Rebuilds the default header set for the given style
        /// </summary>
        private void ResetHeaders(ReplyQuoteStyle style, Exception oException)
        {
            // Gate: while any flag is false the existing headers are left untouched, so the early
            // constructor calls change nothing.
            m_bValidated = m_bValidVersion && m_bValidWindows && m_bValidDotnet && m_bValidCE && m_bValidCPU;

            if (!m_bValidated)
            {
                return;
            }

            // Clearing drops every header, including those a caller added or LoadMessage merged
            // in, so setting Style after a load discards the loaded headers.
            Headers.Clear();

            // Empty-valued slots keep a fixed position in the collection; GetCopyHeaders fills
            // From, To, Subject, Date and similar slots only where the value is empty, and a value
            // a caller sets explicitly is kept.
            Headers.Add(new HeaderItem2("X-Delivery-Server", ""));
            Headers.Add(new HeaderItem2("X-Sender", ""));
            Headers.Add(new HeaderItem2("X-Rcpt-To", ""));
            Headers.Add(new HeaderItem2("X-Data-Connection", ""));
            Headers.Add(new HeaderItem2("X-Sql-Select", ""));
            Headers.Add(new HeaderItem2("X-Sql-OnSentError", ""));
            Headers.Add(new HeaderItem2("X-Sql-OnSentSuccess", ""));
            Headers.Add(new HeaderItem2("X-Queue-Log", ""));
            Headers.Add(new HeaderItem2("X-OnError-Log", ""));
            Headers.Add(new HeaderItem2("X-OnSuccess-Log", ""));
            Headers.Add(new HeaderItem2("X-Signer-PFX", ""));
            Headers.Add(new HeaderItem2("X-DK-File", ""));

            // Every style except the one tested here gets Message-ID right after the X- slots;
            // that style gets it after Date instead.
            if (style != ReplyQuoteStyle.OutlookStyle)
            {
                Headers.Add(new HeaderItem2("Message-ID", ""));
            }

            Headers.Add(new HeaderItem2("Return-Path", ""));
            Headers.Add(new HeaderItem2("Sender", ""));
            Headers.Add(new HeaderItem2("Reply-To", ""));
            Headers.Add(new HeaderItem2("From", "", true));
            Headers.Add(new HeaderItem2("To", ""));
            Headers.Add(new HeaderItem2("Cc", ""));
            Headers.Add(new HeaderItem2("Bcc", ""));
            Headers.Add(new HeaderItem2("Subject", "", true));
            Headers.Add(new HeaderItem2("Date", "", true));

            if (style == ReplyQuoteStyle.OutlookStyle)
            {
                Headers.Add(new HeaderItem2("Message-ID", ""));
            }

            // Only this style gets X-Priority and X-Mailer as key/value pairs; NotifyPriority
            // below then replaces them according to the priority and mailer.
            if (style == ReplyQuoteStyle.EASendMailStyle)
            {
                Headers.Add(new HeaderItem2("X-Priority", "3"));
                Headers.Add(new HeaderItem2("X-Mailer", m_sMailer));
            }

            Headers.Add(new HeaderItem2("Disposition-Notification-To", ""));
            Headers.Add(new HeaderItem2("MIME-Version", "1.0"));
            Headers.Add(new HeaderItem2("Content-Type", ""));

            // The other two styles add fixed priority and mailer lines through the single-string
            // "Key: value" form of HeaderItem2.
            if (style == ReplyQuoteStyle.OutlookExpressStyle)
            {
                Headers.Add(new HeaderItem2("X-Priority: 3"));
                Headers.Add(new HeaderItem2("X-MSMail-Priority: Normal"));
                Headers.Add(new HeaderItem2("X-Mailer: Microsoft Outlook Express 6.00.2900.2180"));
                Headers.Add(new HeaderItem2("X-MimeOLE: Produced By Microsoft MimeOLE V6.00.2900.2180"));
            }
            else if (style == ReplyQuoteStyle.OutlookStyle)
            {
                Headers.Add(new HeaderItem2("X-Priority: 3 (Normal)"));
                Headers.Add(new HeaderItem2("X-MSMail-Priority: Normal"));
                Headers.Add(new HeaderItem2("X-Mailer: Microsoft Outlook IMO, Build 9.0.2416 (9.0.2911.0)"));
                Headers.Add(new HeaderItem2("Importance: Normal"));
                Headers.Add(new HeaderItem2("X-MimeOLE: Produced By Microsoft MimeOLE V6.00.2900.2180"));
            }

            // Brings the priority lines into line with m_priority, because the values added above
            // are always the normal-priority ones.
            NotifyPriority(null);
        }

        /// <summary>
        /// Marks the version check as passed and re-evaluates the key with the AND of all five
        /// flags; the other four CheckValid methods follow the same pattern for their own flag.
        /// </summary>
        private void CheckValidVersion(bool bFlag1, Exception oException)
        {
            bool bValid = m_bValidVersion;
            if (!bValid)
            {
                m_bValidVersion = true;
            }

            // The third argument is true only once every flag is set, which happens after
            // CheckValidCPU in the constructor.
            m_bKeyAccepted = ContentLoader.IsValidLicenseLength(m_sLicense, m_sGUID, m_bValidVersion && m_bValidWindows && m_bValidDotnet && m_bValidCE && m_bValidCPU);
        }

        private void CheckValidWindows(bool bFlag1, bool bFlag2, Exception oException)
        {
            bool bValid = m_bValidWindows;
            if (!bValid)
            {
                m_bValidWindows = true;
            }

            // Same key re-evaluation after setting the Windows flag; the AND is still false at
            // this point in the constructor.
            m_bKeyAccepted = ContentLoader.IsValidLicenseLength(m_sLicense, m_sGUID, m_bValidVersion && m_bValidWindows && m_bValidDotnet && m_bValidCE && m_bValidCPU);
        }

        private void CheckValidDotnet(bool bFlag1, bool bFlag2, bool bFlag3, Exception oException)
        {
            bool bValid = m_bValidDotnet;
            if (!bValid)
            {
                m_bValidDotnet = true;
            }

            // Same key re-evaluation after the dotnet flag is set.
            m_bKeyAccepted = ContentLoader.IsValidLicenseLength(m_sLicense, m_sGUID, m_bValidVersion && m_bValidWindows && m_bValidDotnet && m_bValidCE && m_bValidCPU);
        }

        private void CheckValidCE(bool bFlag1, bool bFlag2, bool bFlag3, bool bFlag4, Exception oException)
        {
            bool bValid = m_bValidCE;
            if (!bValid)
            {
                m_bValidCE = true;
            }

            // Same key re-evaluation after the CE flag is set.
            m_bKeyAccepted = ContentLoader.IsValidLicenseLength(m_sLicense, m_sGUID, m_bValidVersion && m_bValidWindows && m_bValidDotnet && m_bValidCE && m_bValidCPU);
        }

        private void CheckValidCPU(bool bFlag1, bool bFlag2, bool bFlag3, bool bFlag4, bool bFlag5, Exception oException)
        {
            bool bValid = m_bValidCPU;
            if (!bValid)
            {
                m_bValidCPU = true;
            }

            // After this flag, all five are true in the constructor, so this call is the first
            // that passes true as the third argument.
            m_bKeyAccepted = ContentLoader.IsValidLicenseLength(m_sLicense, m_sGUID, m_bValidVersion && m_bValidWindows && m_bValidDotnet && m_bValidCE && m_bValidCPU);
        }
        #endregion

        #region Method
        /// <summary>
        /// The last error message of an asynchronous operation
        /// </summary>
        public string LastErrorMessage
        {
            // The add-attachment and import wrappers clear it before they start; every async task
            // body overwrites it with the exception message on failure.
            get
            {
                return m_sLastErrorMessage;
            }
        }

        #endregion

        #region Properties

        public string ReportType
        {
            get
            {
                return m_sReportType;
            }
            set
            {
                // A null value is stored as an empty string, so the Length tests in BuildMime
                // never see null.
                m_sReportType = "";
                if (value == null)
                {
                    return;
                }

                m_sReportType = value;
            }
        }

        /// <summary>
        /// If automatic insert calendar method request attachment
        /// </summary>
        public bool AutoCalendar
        {
            get
            {
                return m_AutoCalendar;
            }
            set
            {
                // Read by BuildMime to decide whether to search the attachments for an .ics file.
                m_AutoCalendar = value;
            }
        }

        /// <summary>
        /// If all message parts be added as alternative or related?
        /// </summary>
        public bool RelatedMode
        {
            get
            {
                return m_bRelatedMode;
            }
            set
            {
                // Read only by BuildMime when it nests the body and the attachments.
                m_bRelatedMode = value;
            }
        }

        public DsnNotification DeliveryNotification
        {
            get
            {
                return m_oDeliveryNotification;
            }
            set
            {
                m_oDeliveryNotification = value;
            }
        }

        public bool ReadReceipt
        {
            get
            {
                return m_bReadReceipt;
            }
            set
            {
                // GetCopyHeaders adds Disposition-Notification-To from the From address only when
                // this is true and From has an address.
                m_bReadReceipt = value;
            }
        }

        #endregion

        #region Attachments

        /// <summary>
        /// Add attachment to email from file.
        /// </summary>
        /// <param name="fileName">Path to source file</param>
        public IAsyncOperation<MimePart> AddAttachmentAsync(string fileName)
        {
            // The cancellation token is ignored; the last error is cleared when the operation
            // starts.
            Func<CancellationToken, Task<MimePart>> taskProvider =
                (token) =>
                {
                    m_sLastErrorMessage = "";
                    return AddAttachmentAsync_Task(fileName);
                };

            // AsyncInfo.Run exposes the task as a Windows Runtime IAsyncOperation.
            return AsyncInfo.Run(taskProvider);
        }

        private async Task<MimePart> AddAttachmentAsync_Task(string fileName)
        {
            MimePart value;
            try
            {
                value = new MimePart();
                // Header encoding and charset are copied into the part before loading, so the part
                // uses the message settings as they are at the time of the call.
                value.HeaderEncoding = m_oAttachmentHeaderEncoding;
                value.Charset = m_charset;
                await value.LoadAsync(fileName);
                // The part is added only after LoadAsync succeeds, so a failed load leaves the
                // collection unchanged.
                m_mimeCollection.Add(value);
            }
            catch (Exception oException)
            {
                // The message is stored before rethrowing so that callers who see only the failed
                // operation can still read LastErrorMessage.
                m_sLastErrorMessage = oException.Message;
                throw oException;
            }

            return value;
        }

        private MimePart AddAttachmentInternal(string fileName, byte[] content)
        {
            // Same setup as the async path, but loads from bytes supplied by the caller instead of
            // a file.
            MimePart value = new MimePart();
            value.HeaderEncoding = m_oAttachmentHeaderEncoding;
            value.Charset = m_charset;
            value.Load(fileName, content);
            m_mimeCollection.Add(value);
            return value;
        }

        /// <summary>
        /// Add attachment to email from bytes
        /// </summary>
        /// <param name="fileName">An unique file name for this attachment</param>
        /// <param name="content">Attachment content</param>
        public MimePart AddAttachment(string fileName, [ReadOnlyArray] byte[] content)
        {
            return AddAttachmentInternal(fileName, content);
        }

        public void RemoveAttachment(string fileName)
        {
            // Matches Name case-insensitively with ordinal rules and removes only the first match:
            // with two parts named "a.txt", a call with "A.TXT" removes the first one. An unknown
            // name changes nothing and raises no error.
            int nCount = m_mimeCollection.Count;
            for (int i = 0; i < nCount; i++)
            {
                if (string.Compare(m_mimeCollection[i].Name, fileName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    m_mimeCollection.RemoveAt(i);
                    return;
                }
            }
        }

        public void ClearAttachments()
        {
            // Inline images added by the HTML import share this collection, so they are removed as
            // well.
            m_mimeCollection.Clear();
        }
        #endregion

        #region message_load

        /// <summary>
        /// Parses uuencoded attachments of a message without MIME structure
        /// </summary>
        private MimePart2 ParseUuencoded(ByteCursor oData, Exception oException, ref bool bFound)
        {
            // Returns an empty root with bFound false unless at least one begin/end block decodes
            // into a part.
            MimePart2 oRoot = new MimePart2();
            ByteCursor oHeaderEnd = oData.FindHeaderEnd();
            bFound = false;

            if (oHeaderEnd == null)
            {
                return oRoot;
            }

            // Without a header/body separator there is no body to scan.
            ByteCursor oBody = oData.FindBodyStart();
            if (oBody == null)
            {
                return oRoot;
            }

            // The search starts at the beginning of the data, so a match before the body start
            // (inside the headers) is rejected just below.
            ByteCursor oPos = ByteCursor.SeekString(oData, "\r\nbegin");
            if (oPos == null)
            {
                return oRoot;
            }

            if (oPos.Offset < oBody.Offset)
            {
                return oRoot;
            }

            // Remembers where the first block starts; the bytes between the body start and this
            // point become the plain-text part.
            ByteCursor oTextEnd = oPos.Clone();
            ByteCursor oStart = oPos.Clone();
            ByteCursor oEnd = null;

            // Each pass pairs the current "begin" with the next "\r\nend" after it.
            while ((oEnd = ByteCursor.SeekString(oStart, "\r\nend")) != null)
            {
                // Moves oEnd past the CRLF so it points at "end"; oStart skips the marker text
                // itself.
                oEnd += "\r\n".Length;
                oStart += "\r\nbegin".Length;

                MimePart oAttachment = new MimePart();

                while (oStart.Current == ' ')
                {
                    oStart++;
                }

                // Skips the mode field after "begin": for "begin 644 photo.jpg" the cursor stops
                // at the space before the file name.
                oPos = oStart.FindAnyOf(" \t\n");
                if (oPos != null && oPos.Current != 'n')
                {
                    oStart = oPos.Clone();
                }

                // The name runs to the end of the line; a block with no newline ends the scan and
                // returns what has been collected so far.
                oPos = oStart.FindChar('\n');
                if (oPos == null)
                {
                    return oRoot;
                }

                // Reads from the cursor to the newline and trims surrounding whitespace and CR,
                // giving "photo.jpg" in the example above.
                string sFileName = oStart.ReadString(oPos - oStart).Trim(" \r\n\t".ToCharArray());
                oPos++;
                oStart = oPos.Clone();

                byte[] data = null;
                // The first DecodeUU call's return value sizes the buffer, and the second call
                // fills it; the input covers the encoded lines up to the "end" marker.
                data = new byte[MimeHelper.DecodeUU(oStart.Bytes, oStart.Offset, oEnd - oStart, ref data)];
                MimeHelper.DecodeUU(oStart.Bytes, oStart.Offset, oEnd - oStart, ref data);

                oAttachment.Load(sFileName, data);
                oRoot.MimeParts.Add(oAttachment);

                // Stops if the start cursor has moved past this block's end.
                if (oStart.Offset > oEnd.Offset)
                {
                    break;
                }

                // The next block must start with "begin " followed by a space; if there is none,
                // the loop ends.
                oStart = ByteCursor.SeekString(oEnd, "\r\nbegin ");
                if (oStart == null)
                {
                    break;
                }
            }

            if (oRoot.MimeParts.Count == 0)
            {
                return oRoot;
            }

            bFound = true;

            // With the body at offset 200 and the first begin at offset 260, the 60 bytes in
            // between become a text/plain part placed ahead of the attachments.
            int nTextLen = oTextEnd - oBody;
            if (nTextLen > 0)
            {
                byte[] text = new byte[nTextLen];
                System.Buffer.BlockCopy(oData.Bytes, oBody.Offset, text, 0, nTextLen);

                MimePart2 oTextPart = new MimePart2();
                oTextPart.UnencodeContent = text;
                oTextPart.Headers.ReplaceHeader("Content-Type", "text/plain");
                oRoot.MimeParts.Insert(0, oTextPart);
            }

            return oRoot;
        }

        /// <summary>
        /// Parses the header block of a raw message
        /// </summary>
        private HeaderCollection2 ParseHeaders(byte[] data, int nOffset)
        {
            // Copies the header block into its own buffer, capped at 1048576 bytes, so the line
            // scan cannot run into the body.
            HeaderCollection2 headers = new HeaderCollection2();
            ByteCursor oCursor = (ByteCursor)data;
            // nOffset lets LoadMessage skip a UTF-8 byte-order mark.
            oCursor = oCursor + nOffset;

            ByteCursor oBody = oCursor.FindBodyStart();
            byte[] buffer = null;
            int nMaxLen = 1048576;

            if (oBody != null)
            {
                // The header length is the distance from the start to the body start, and it is
                // cut to the cap if it is longer.
                int nLen = oBody - oCursor;
                if (nLen >= nMaxLen)
                {
                    nLen = nMaxLen;
                }

                buffer = new byte[nLen];
                System.Buffer.BlockCopy(data, oCursor.Offset, buffer, 0, nLen);
                oCursor = (ByteCursor)buffer;
            }

            // This also applies when no body start was found: the remaining data is cut to the
            // cap.
            if (oCursor.Remaining > nMaxLen)
            {
                buffer = new byte[nMaxLen];
                System.Buffer.BlockCopy(oCursor.Bytes, oCursor.Offset, buffer, 0, nMaxLen);
                oCursor = (ByteCursor)buffer;
            }

            ByteCursor oLineStart = oCursor.Clone();
            ByteCursor oNext = oLineStart.Clone();

            // A line break followed by a space or tab is a folded continuation, so the header is
            // closed only at a break followed by another character. "Subject: a\r\n b\r\nTo: x"
            // yields two headers, the first holding both lines.
            while ((oNext = oNext.FindLineBreak()) != null)
            {
                if (oNext.Current != ' ' && oNext.Current != '\t')
                {
                    string sLine = oLineStart.ReadString(oNext - oLineStart).Trim("\r\n \t".ToCharArray());
                    // Lines with no colon, such as stray text, are dropped.
                    if (sLine.Length > 0 && sLine.IndexOf(":") != -1)
                    {
                        headers.Add(new HeaderItem2(sLine));
                    }

                    oLineStart = oNext;
                }
            }

            if (oLineStart == null)
            {
                return headers;
            }

            // Whatever follows the last break that closed a header becomes the final header, if it
            // contains a colon.
            string sLast = oLineStart.ToString().Trim("\r\n \t".ToCharArray());
            if (sLast.Length > 0 && sLast.IndexOf(":") != -1)
            {
                headers.Add(new HeaderItem2(sLast));
            }

            return headers;
        }

        /// <summary>
        /// Parses the Date header value
        /// </summary>
        private DateTimeOffset ParseDate(string sValue, ref int nZoneMinutes, ref bool bParsed)
        {
            // If parsing throws, the catch leaves bParsed false and the method returns the current
            // time.
            DateTime oDate = DateTime.Now;
            bParsed = false;
            ByteCursor oCursor = (ByteCursor)sValue;

            try
            {
                int nDay = oDate.Day;
                int nMonth = oDate.Month;
                int nYear = oDate.Year;
                int nHour = oDate.Hour;
                int nMinute = oDate.Minute;
                int nSecond = oDate.Second;

                // Takes the text after the last ';', the form used where a date follows other
                // fields; otherwise the whole value is used.
                ByteCursor oPos = oCursor.FindCharBackward(';');
                if (oPos == null)
                {
                    oPos = oCursor.Clone();
                }
                else
                {
                    oPos++;
                }

                ByteCursor oRest = oPos.Clone();
                // Skips a weekday prefix up to its comma.
                if ((oPos = oRest.FindChar(',')) == null)
                {
                    oPos = oRest.Clone();
                }
                else
                {
                    oPos++;
                }

                while (oPos.Current == ' ')
                {
                    oPos++;
                }

                // Captures day, month name, year and h:m:s. If there is no match, the groups are
                // empty, int.Parse throws and the catch reports failure.
                GroupCollection groups = new Regex("([0-9]{1,2})[ \t-]+(Jan|Feb|Mar|Apr|May|Jun|Jul|Aug|Sep|Oct|Nov|Dec)[ \t-\r\n]+([0-9]{1,4})[ \t\r\n]+([0-9]{1,2})\\:([0-9]{1,2})\\:([0-9]{1,2})", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant).Match(oPos.ToString()).Groups;

                int nIndex = 1;
                string sItem = "";

                sItem = groups[nIndex].Value;
                nIndex++;
                nDay = int.Parse(sItem);

                sItem = groups[nIndex].Value;
                nIndex++;
                string[] months = new string[] { "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" };
                // Maps the month name to 1 to 12 case-insensitively; an unmatched name cannot
                // occur because the pattern only admits these names.
                for (int i = 1; i <= 12; i++)
                {
                    if (string.Compare(months[i - 1], sItem, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        nMonth = i;
                        break;
                    }
                }

                sItem = groups[nIndex].Value;
                nIndex++;
                nYear = int.Parse(sItem);
                // Two-digit years pivot at 90: 45 becomes 2045 and 95 becomes 1995.
                if (sItem.Length <= 2)
                {
                    if (nYear <= 90)
                    {
                        nYear += 2000;
                    }
                    else
                    {
                        nYear += 1900;
                    }
                }

                sItem = groups[nIndex].Value;
                nIndex++;
                nHour = int.Parse(sItem);

                sItem = groups[nIndex].Value;
                nIndex++;
                nMinute = int.Parse(sItem);

                sItem = groups[nIndex].Value;
                // nMatchEnd is relative to the string taken from oPos, so adding it to oPos moves
                // the cursor just past the seconds.
                int nMatchEnd = groups[nIndex].Index + groups[nIndex].Length;
                nIndex++;
                nSecond = int.Parse(sItem);

                // Built with the Utc kind so the zone offset below can be removed arithmetically
                // and ToLocalTime can convert the result.
                oDate = new DateTime(nYear, nMonth, nDay, nHour, nMinute, nSecond, DateTimeKind.Utc);

                oPos += nMatchEnd;
                while (oPos.Current == ' ')
                {
                    oPos++;
                }

                bool bHasZone = true;
                // A "+hhmm" offset is subtracted to get UTC and added to nZoneMinutes: "11:05:30
                // +0230" gives 08:35:30 UTC and 150 minutes.
                if (oPos.Current == '+')
                {
                    oPos++;
                    if (oPos.Remaining >= 2)
                    {
                        sItem = oPos.ReadString(2);
                        nIndex = int.Parse(sItem);
                        oDate = oDate.AddHours(-nIndex);
                        nZoneMinutes = nZoneMinutes + nIndex * 60;
                        oPos += 2;

                        if (oPos.Remaining >= 2)
                        {
                            sItem = oPos.ReadString(2);
                            nIndex = int.Parse(sItem);
                            oDate = oDate.AddMinutes(-nIndex);
                            nZoneMinutes = nZoneMinutes + nIndex;
                        }
                    }
                }
                else if (oPos.Current == '-')
                {
                    oPos++;
                    if (oPos.Remaining >= 2)
                    {
                        sItem = oPos.ReadString(2);
                        nIndex = int.Parse(sItem);
                        oDate = oDate.AddHours(nIndex);
                        nZoneMinutes = nZoneMinutes - nIndex * 60;
                        oPos += 2;

                        if (oPos.Remaining >= 2)
                        {
                            sItem = oPos.ReadString(2);
                            nIndex = int.Parse(sItem);
                            oDate = oDate.AddMinutes(nIndex);
                            nZoneMinutes = nZoneMinutes - nIndex;
                        }
                    }
                }
                else if (ByteCursor.ComparePrefixStringIgnoreCase(oPos, "CDT", "CDT".Length) == 0)
                {
                    oDate = oDate.AddHours(5);
                    nZoneMinutes = -300;
                }
                else if (ByteCursor.ComparePrefixStringIgnoreCase(oPos, "CST", "CST".Length) == 0)
                {
                    oDate = oDate.AddHours(6);
                    nZoneMinutes = -360;
                }
                else
                {
                    // An unrecognised or missing zone leaves the time as written, with the Utc
                    // kind and no local conversion.
                    bHasZone = false;
                }

                if (bHasZone)
                {
                    // Converts to the machine's local time; the implicit DateTimeOffset conversion
                    // on return then carries the local offset.
                    oDate = oDate.ToLocalTime();
                }

                bParsed = true;
            }
            catch (Exception)
            {
            }

            return oDate;
        }

        /// <summary>
        /// Loads a message from raw bytes
        /// </summary>
        public void LoadMessage([ReadOnlyArray] byte[] data)
        {
            // Reset clears recipients, parts, bodies and subject, and ResetHeaders restores the
            // empty header slots before the source is merged in.
            Reset();
            ResetHeaders(m_eStyle, null);

            // Numbers the generated boundaries; ParseMimePart increments it once for each
            // multipart it rewrites.
            int nPartIndex = 1;
            ByteCursor oCursor = (ByteCursor)data;
            IMimePartPtr oRoot = null;
            string sValue = "";
            int nStart = 0;
            int nEnd = 0;

            // Messages with MIME-Version are parsed as MIME. Otherwise uuencoded blocks are tried
            // first, falling back to MIME parsing, which then yields the whole message as one
            // part.
            if (MimeHelper.ParseNamedHeader(oCursor, "MIME-Version", ref sValue, ref nStart, ref nEnd))
            {
                oRoot = ParseMimePart(oCursor, ref nPartIndex);
            }
            else
            {
                bool bFound = false;
                oRoot = ParseUuencoded(oCursor, null, ref bFound);
                if (!bFound)
                {
                    oRoot = ParseMimePart(oCursor, ref nPartIndex);
                }
            }

            // ExtractBody must run before flattening, because it needs the original nesting to
            // find the body inside a multipart container.
            m_mimeCollection = oRoot.MimeParts;
            ExtractBody();

            MimePartCollection2 oParts = new MimePartCollection2();
            // Container parts are dropped here; only leaf parts remain as attachments.
            FlattenParts(oParts, m_mimeCollection);
            m_mimeCollection = oParts;

            int nOffset = 0;
            // The byte-order-mark skip applies only to the header parse below; the named-header
            // lookups still use the cursor at offset 0.
            if (data.Length > 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF)
            {
                nOffset += 3;
            }

            HeaderCollection2 oHeaders = ParseHeaders(data, nOffset);

            // Decoded after ExtractBody, so a charset found in a body part is already in
            // m_charset.
            if (MimeHelper.ParseNamedHeader(oCursor, "subject", ref sValue, ref nStart, ref nEnd))
            {
                m_subject = MimeHelper.DecodeMimeHeader((ByteCursor)sValue, m_charset);
            }

            bool bReceived = false;
            // Walks backwards so that Insert(0) keeps Received and signature headers in their
            // source order: with A then B in the source, B is inserted first and A then lands
            // ahead of it. When a key repeats, the earliest occurrence is processed last and wins
            // the replace.
            for (int i = oHeaders.Count - 1; i >= 0; i--)
            {
                HeaderItem2 header = oHeaders[i];

                // Address, subject, MIME-Version and Content-* headers are skipped, because
                // GetCopyHeaders and the part headers regenerate them from fields when the message
                // is written.
                if (string.Compare(header.HeaderKey, "X-XXXXXXXXXXX", StringComparison.OrdinalIgnoreCase) != 0 &&
                    string.Compare(header.HeaderKey, "Reply-To", StringComparison.OrdinalIgnoreCase) != 0 &&
                    string.Compare(header.HeaderKey, "From", StringComparison.OrdinalIgnoreCase) != 0 &&
                    string.Compare(header.HeaderKey, "Sender", StringComparison.OrdinalIgnoreCase) != 0 &&
                    string.Compare(header.HeaderKey, "To", StringComparison.OrdinalIgnoreCase) != 0 &&
                    string.Compare(header.HeaderKey, "Cc", StringComparison.OrdinalIgnoreCase) != 0 &&
                    string.Compare(header.HeaderKey, "Bcc", StringComparison.OrdinalIgnoreCase) != 0 &&
                    string.Compare(header.HeaderKey, "Subject", StringComparison.OrdinalIgnoreCase) != 0 &&
                    string.Compare(header.HeaderKey, "MIME-Version", StringComparison.OrdinalIgnoreCase) != 0 &&
                    string.Compare(header.HeaderKey, 0, "Content-", 0, "Content-".Length, StringComparison.OrdinalIgnoreCase) != 0)
                {
                    if (string.Compare(header.HeaderKey, "Received", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        m_headerCollection.Insert(0, header);
                        bReceived = true;
                    }
                    else if (string.Compare(header.HeaderKey, "DKIM-Signature", StringComparison.OrdinalIgnoreCase) == 0 ||
                        string.Compare(header.HeaderKey, "DomainKey-Signature", StringComparison.OrdinalIgnoreCase) == 0 ||
                        string.Compare(header.HeaderKey, 0, "X-Originating", 0, "X-Originating".Length, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        m_headerCollection.Insert(0, header);
                    }
                    else if (m_headerCollection.SearchKey(header.HeaderKey) != -1)
                    {
                        m_headerCollection.ReplaceHeader(header);
                    }
                    else
                    {
                        m_headerCollection.Add(header);
                    }
                }
            }

            // Assigning through the Date property also reseeds the Message-ID from the loaded
            // date.
            if (MimeHelper.ParseNamedHeader(oCursor, "Date", ref sValue, ref nStart, ref nEnd))
            {
                int nZoneMinutes = 0;
                bool bParsed = true;
                DateTimeOffset oDate = ParseDate(sValue, ref nZoneMinutes, ref bParsed);
                if (bParsed)
                {
                    Date = oDate;
                }
            }

            // The flag is true only when the header exists and has a non-empty value.
            m_bReadReceipt = false;
            if (MimeHelper.ParseNamedHeader(oCursor, "Disposition-Notification-To", ref sValue, ref nStart, ref nEnd))
            {
                if (sValue.Length > 0)
                {
                    m_bReadReceipt = true;
                }
                else
                {
                    m_bReadReceipt = false;
                }
            }

            // Without Received headers, the Date slot is emptied so GetCopyHeaders writes it from
            // m_oDate; with Received headers, the loaded Date text is kept.
            if (!bReceived)
            {
                m_headerCollection.ReplaceHeader("Date", "");
            }

            // Display names are MIME-decoded with the current charset; the address part is left as
            // parsed.
            if (MimeHelper.ParseNamedHeader(oCursor, "Sender", ref sValue, ref nStart, ref nEnd))
            {
                m_sender = new MailAddress2(sValue);
                m_sender.Name = MimeHelper.DecodeMimeHeader((ByteCursor)m_sender.Name, m_charset);
            }

            if (MimeHelper.ParseNamedHeader(oCursor, "From", ref sValue, ref nStart, ref nEnd))
            {
                m_from = new MailAddress2(sValue);
                m_from.Name = MimeHelper.DecodeMimeHeader((ByteCursor)m_from.Name, m_charset);
            }

            if (MimeHelper.ParseNamedHeader(oCursor, "Reply-To", ref sValue, ref nStart, ref nEnd))
            {
                m_replyTo = new MailAddress2(sValue);
                m_replyTo.Name = MimeHelper.DecodeMimeHeader((ByteCursor)m_replyTo.Name, m_charset);
            }

            StringBuilder oBuilder = new StringBuilder();

            // Collects every To header, not only the first: the cursor moves past each match, so
            // "To: a" and "To: b" give "a,b," for the collection constructor.
            ByteCursor oSearch = oCursor.Clone();
            while (MimeHelper.ParseNamedHeader(oSearch, "To", ref sValue, ref nStart, ref nEnd))
            {
                oSearch += nEnd;
                nStart = 0;
                nEnd = 0;
                oBuilder.Append(sValue);
                oBuilder.Append(",");
            }
            m_to = new AddressCollection2(oBuilder.ToString(), true);
            // The builder is emptied so the Cc list does not inherit the To values.
            oBuilder.Remove(0, oBuilder.Length);

            oSearch = oCursor.Clone();
            while (MimeHelper.ParseNamedHeader(oSearch, "Cc", ref sValue, ref nStart, ref nEnd))
            {
                oSearch += nEnd;
                nStart = 0;
                nEnd = 0;
                oBuilder.Append(sValue);
                oBuilder.Append(",");
            }
            m_cc = new AddressCollection2(oBuilder.ToString(), true);
            oBuilder.Remove(0, oBuilder.Length);

            oSearch = oCursor.Clone();
            while (MimeHelper.ParseNamedHeader(oSearch, "Bcc", ref sValue, ref nStart, ref nEnd))
            {
                oSearch += nEnd;
                nStart = 0;
                nEnd = 0;
                oBuilder.Append(sValue);
                oBuilder.Append(",");
            }
            m_bcc = new AddressCollection2(oBuilder.ToString(), true);

            // Names in all three lists are decoded after parsing, the same way as the single
            // addresses above.
            int nCount = m_to.Count;
            for (int i = 0; i < nCount; i++)
            {
                MailAddress2 oRecipient = m_to[i];
                oRecipient.Name = MimeHelper.DecodeMimeHeader((ByteCursor)oRecipient.Name, m_charset);
            }

            nCount = m_cc.Count;
            for (int i = 0; i < nCount; i++)
            {
                MailAddress2 oRecipient = m_cc[i];
                oRecipient.Name = MimeHelper.DecodeMimeHeader((ByteCursor)oRecipient.Name, m_charset);
            }

            nCount = m_bcc.Count;
            for (int i = 0; i < nCount; i++)
            {
                MailAddress2 oRecipient = m_bcc[i];
                oRecipient.Name = MimeHelper.DecodeMimeHeader((ByteCursor)oRecipient.Name, m_charset);
            }
        }

        /// <summary>
        /// Loads a message from file
        /// </summary>
        [Windows.Foundation.Metadata.DefaultOverload]
        public IAsyncAction LoadMessageAsync(string fileName)
        {
            Func<CancellationToken, Task> taskProvider =
                (token) => LoadMessageAsync_Task(fileName);

            return AsyncInfo.Run(taskProvider);
        }

        private async Task LoadMessageAsync_Task(string fileName)
        {
            try
            {
                StorageFile oFile = null;
                // Names starting with "ms-" are treated as app URIs and anything else as a file
                // path.
                if (string.Compare(fileName, 0, "ms-", 0, "ms-".Length, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    oFile = await StorageFile.GetFileFromApplicationUriAsync(new Uri(fileName));
                }
                else
                {
                    oFile = await StorageFile.GetFileFromPathAsync(fileName);
                }

                // The whole file is read into memory and parsed synchronously on the task.
                IBuffer oBuffer = await FileIO.ReadBufferAsync(oFile);
                DataReader oReader = DataReader.FromBuffer(oBuffer);
                byte[] data = new byte[(int)oBuffer.Length];
                oReader.ReadBytes(data);
                oReader.Dispose();

                LoadMessage(data);
            }
            catch (Exception oException)
            {
                m_sLastErrorMessage = oException.Message;
                throw oException;
            }
        }

        /// <summary>
        /// Depth-first: a container's leaves are appended in their position, so [A, [B, C], D]
        /// becomes [A, B, C, D] and the container headers are lost.
        /// </summary>
        private void FlattenParts(MimePartCollection2 oTarget, MimePartCollection2 oSource)
        {
            int nCount = oSource.Count;
            for (int i = 0; i < nCount; i++)
            {
                IMimePartPtr oPart = oSource[i];
                if (oPart.MimeParts.Count > 0)
                {
                    FlattenParts(oTarget, oPart.MimeParts);
                }
                else
                {
                    oTarget.Add(oPart);
                }
            }
        }

        private void ExtractBodyText(MimePartCollection2 oParts)
        {
            int nCount = oParts.Count;
            // Starts with the message charset; a charset parameter on a body part replaces both
            // this decoder and m_charset.
            Encoding coder = Encoding.GetEncoding(m_charset);
            bool bHasText = false;
            int nTextIndex = -1;
            int nHtmlIndex = -1;

            for (int i = 0; i < nCount; i++)
            {
                IMimePartPtr oPart = oParts[i];
                // Parts whose IsBodyText is false are never taken as bodies and stay in the list.
                if (!oPart.IsBodyText)
                {
                    continue;
                }

                string sContentType = oPart.Headers.GetValueOfKey("Content-Type").TrimStart();

                // Only the first two positions are checked for a nested multipart. Its children
                // are scanned recursively; if any remain, the scan stops and the container stays,
                // otherwise the entry at index 0 is removed.
                if (i == 0 || i == 1)
                {
                    if (string.Compare(sContentType, 0, "multipart", 0, "multipart".Length, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        ExtractBodyText(oPart.MimeParts);
                        if (oPart.MimeParts.Count != 0)
                        {
                            break;
                        }

                        oParts.RemoveAt(0);
                        break;
                    }
                }

                string sCharset = "";
                MimeHelper.ParseParameter((ByteCursor)sContentType, "charset", ref sCharset);
                // An unknown charset name makes GetEncoding throw; the catch keeps the previous
                // decoder and charset.
                if (sCharset.Length > 0)
                {
                    try
                    {
                        coder = Encoding.GetEncoding(sCharset);
                        m_charset = sCharset;
                    }
                    catch (Exception)
                    {
                    }
                }

                // The first HTML part ends the scan, so a text part listed after it is not taken.
                if (string.Compare(sContentType, 0, "text/htm", 0, "text/htm".Length, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    byte[] content = oPart.UnencodeContent;
                    m_sHtmlBody = coder.GetString(content, 0, content.Length);
                    nHtmlIndex = i;
                    break;
                }

                if (string.Compare(sContentType, 0, "htm", 0, "htm".Length, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    byte[] content = oPart.UnencodeContent;
                    m_sHtmlBody = coder.GetString(content, 0, content.Length);
                    nHtmlIndex = i;
                    break;
                }

                // Once a text body is held, the next body part that is not HTML ends the scan.
                if (bHasText)
                {
                    break;
                }

                if (string.Compare(sContentType, 0, "text/plain", 0, "text/plain".Length, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    byte[] content = oPart.UnencodeContent;
                    m_sTextBody = coder.GetString(content, 0, content.Length);
                    bHasText = true;
                    nTextIndex = i;
                }
                else if (string.Compare(sContentType, "text", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    byte[] content = oPart.UnencodeContent;
                    m_sTextBody = coder.GetString(content, 0, content.Length);
                    bHasText = true;
                    nTextIndex = i;
                }
                else
                {
                    // Any other non-empty content type ends the scan. An empty type, as with a
                    // part that had no Content-Type, is read as plain text.
                    if (sContentType.Length != 0)
                    {
                        break;
                    }

                    byte[] content = oPart.UnencodeContent;
                    m_sTextBody = coder.GetString(content, 0, content.Length);
                    bHasText = true;
                    nTextIndex = i;
                }
            }

            // The text part is removed first, which shifts the HTML part down by one: with text at
            // 0 and HTML at 1, both removals take index 0.
            if (nTextIndex != -1)
            {
                oParts.RemoveAt(nTextIndex);
                if (nHtmlIndex != -1)
                {
                    oParts.RemoveAt(nHtmlIndex - 1);
                }
                return;
            }

            if (nHtmlIndex != -1)
            {
                oParts.RemoveAt(nHtmlIndex);
            }
        }

        private void ExtractBody()
        {
            // Only the first part is examined for bodies: a non-multipart first part means the
            // top-level list itself is scanned.
            if (m_mimeCollection.Count == 0)
            {
                return;
            }

            IMimePartPtr oPart = m_mimeCollection[0];
            if (!oPart.IsBodyText)
            {
                return;
            }

            if (string.Compare(oPart.Headers.GetValueOfKey("Content-Type").TrimStart(), 0, "multipart", 0, "multipart".Length, StringComparison.OrdinalIgnoreCase) != 0)
            {
                ExtractBodyText(m_mimeCollection);
                return;
            }

            // For a multipart first part, its children are scanned, and the container is removed
            // once nothing is left in it.
            ExtractBodyText(oPart.MimeParts);
            if (oPart.MimeParts.Count == 0)
            {
                m_mimeCollection.RemoveAt(0);
            }
        }

        private MimePart2 CreateTextPart(ByteCursor oPart, ByteCursor oEnd, string sContentType)
        {
            MimePart2 oResult = new MimePart2();
            string sValue = sContentType;

            // A null end means the part runs to the end of the data.
            if (oEnd == null)
            {
                oEnd = oPart.CloneAdvanced(oPart.Remaining);
            }

            oResult.Headers.ReplaceHeader("Content-Type", sValue);

            int nStart = 0;
            int nStop = 0;
            // Only the transfer encoding is copied from the source headers; the content type comes
            // from the caller.
            if (MimeHelper.ParseNamedHeader(oPart, "Content-Transfer-Encoding", ref sValue, ref nStart, ref nStop))
            {
                oResult.Headers.ReplaceHeader("Content-Transfer-Encoding", sValue);
            }

            ByteCursor oBody = oPart.FindBodyStart();
            byte[] content = null;
            int nLen = oPart.Remaining;

            if (oBody != null)
            {
                // Content length runs from the body start to the next boundary line; the CRLF
                // before the boundary belongs to the delimiter and is trimmed. "abc\r\n" followed
                // by "--b" gives 3 bytes.
                nLen = oEnd - oBody;
                oEnd--;
                if (oEnd.Current == '\n')
                {
                    nLen--;
                    oEnd--;
                    if (oEnd.Current == '\r')
                    {
                        nLen--;
                    }
                    oEnd++;
                }
                oEnd++;

                // An empty body leaves the part with no content bytes.
                if (nLen > 0)
                {
                    content = new byte[nLen];
                    System.Buffer.BlockCopy(oBody.Bytes, oBody.Offset, content, 0, nLen);
                    oResult.encodedBytes = content;
                }

                return oResult;
            }

            // With no blank line after the headers, everything from the part start to the end is
            // stored as content.
            content = new byte[nLen];
            System.Buffer.BlockCopy(oPart.Bytes, oPart.Offset, content, 0, nLen);
            oResult.encodedBytes = content;
            return oResult;
        }

        private IMimePartPtr CreateAttachmentPart(ByteCursor oPart, ByteCursor oEnd, string sContentType, object oTag)
        {
            MimePart oResult = new MimePart();
            string sValue = sContentType;

            if (oEnd == null)
            {
                oEnd = oPart.CloneAdvanced(oPart.Remaining);
            }

            oResult.Headers.ReplaceHeader("Content-Type", sValue);

            int nStart = 0;
            int nStop = 0;
            string sDisposition = "";

            // Disposition, Content-ID, Location and Transfer-Encoding are copied from the source
            // part; the encoded bytes are kept as they are.
            if (MimeHelper.ParseNamedHeader(oPart, "Content-Disposition", ref sValue, ref nStart, ref nStop))
            {
                oResult.Headers.ReplaceHeader("Content-Disposition", sValue);
                sDisposition = sValue;
            }

            if (MimeHelper.ParseNamedHeader(oPart, "Content-ID", ref sValue, ref nStart, ref nStop))
            {
                // Angle brackets are stripped, so "<img1@x>" becomes "img1@x", the form used in
                // "cid:" references.
                oResult.ContentID = sValue.Trim("<>".ToCharArray());
                if (sDisposition.Length > 0)
                {
                    // Re-written after ContentID is set, so the part keeps the disposition read
                    // from the source.
                    oResult.Headers.ReplaceHeader("Content-Disposition", sDisposition);
                }
            }

            if (MimeHelper.ParseNamedHeader(oPart, "Content-Location", ref sValue, ref nStart, ref nStop))
            {
                oResult.Headers.ReplaceHeader("Content-Location", sValue);
            }

            if (MimeHelper.ParseNamedHeader(oPart, "Content-Transfer-Encoding", ref sValue, ref nStart, ref nStop))
            {
                oResult.Headers.ReplaceHeader("Content-Transfer-Encoding", sValue);
                // Only quoted-printable is mapped; other declared encodings leave TransferEncoding
                // at the part's default, while a missing header selects 8-bit without wrapping.
                if (string.Compare(sValue, "quoted-printable", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    oResult.TransferEncoding = BodyEncoding.EncodingQuotedPrintable;
                }
            }
            else
            {
                oResult.TransferEncoding = BodyEncoding.Encoding8bitNoWrap;
            }

            ByteCursor oBody = oPart.FindBodyStart();
            byte[] content = null;
            int nLen = oPart.Remaining;

            if (oBody != null)
            {
                // Same length and trailing-CRLF trimming as in CreateTextPart.
                nLen = oEnd - oBody;
                oEnd--;
                if (oEnd.Current == '\n')
                {
                    nLen--;
                    oEnd--;
                    if (oEnd.Current == '\r')
                    {
                        nLen--;
                    }
                    oEnd++;
                }
                oEnd++;

                if (nLen > 0)
                {
                    content = new byte[nLen];
                    System.Buffer.BlockCopy(oBody.Bytes, oBody.Offset, content, 0, nLen);
                    oResult.EncodedBytes = content;
                }

                return oResult;
            }

            content = new byte[nLen];
            System.Buffer.BlockCopy(oPart.Bytes, oPart.Offset, content, 0, nLen);
            oResult.EncodedBytes = content;
            return oResult;
        }

        private bool IsAttachmentPart(ByteCursor oPart)
        {
            string sValue = "";
            int nStart = 0;
            int nEnd = 0;

            // Any one of these makes a part an attachment: a disposition starting with
            // "attachment", a name parameter on Content-Type, a Content-ID or a Content-Location.
            // Inline images with a Content-ID therefore count as attachments.
            if (MimeHelper.ParseNamedHeader(oPart, "Content-Disposition", ref sValue, ref nStart, ref nEnd) &&
                string.Compare(sValue, 0, "attachment", 0, "attachment".Length, StringComparison.OrdinalIgnoreCase) == 0)
            {
                return true;
            }

            if (MimeHelper.ParseNamedHeader(oPart, "Content-Type", ref sValue, ref nStart, ref nEnd) &&
                MimeHelper.ParseParameter((ByteCursor)sValue, "name", ref sValue))
            {
                return true;
            }

            if (MimeHelper.ParseNamedHeader(oPart, "Content-ID", ref sValue, ref nStart, ref nEnd))
            {
                return true;
            }

            if (MimeHelper.ParseNamedHeader(oPart, "Content-Location", ref sValue, ref nStart, ref nEnd))
            {
                return true;
            }

            return false;
        }

        private IMimePartPtr ParseMimePart(ByteCursor oData, ref int nPartIndex)
        {
            IMimePartPtr oRoot = new MimePart2();
            ByteCursor oCursor = oData.Clone();
            string sContentType = "";
            int nStart = 0;
            int nEnd = 0;

            MimeHelper.ParseNamedHeader(oCursor, "Content-Type", ref sContentType, ref nStart, ref nEnd);

            // A non-multipart message becomes a root with a single attachment or text child.
            if (string.Compare(sContentType, 0, "multipart", 0, "multipart".Length, StringComparison.OrdinalIgnoreCase) != 0)
            {
                if (IsAttachmentPart(oData))
                {
                    oRoot.MimeParts.Add(CreateAttachmentPart(oData, null, sContentType, null));
                }
                else
                {
                    oRoot.MimeParts.Add(CreateTextPart(oData, null, sContentType));
                }

                return oRoot;
            }

            oRoot = new MimePart2();
            string sBoundary = "";
            // The source boundary is replaced in the Content-Type text by one generated from the
            // boundary format and nPartIndex; with a format ending in "{0}" and index 1, the new
            // boundary ends in "1".
            MimeHelper.ParseParameter((ByteCursor)sContentType, "boundary", ref sBoundary);
            oRoot.Boundary = string.Format(m_sMailSplitor, nPartIndex);
            sContentType = sContentType.Replace(sBoundary, oRoot.Boundary);
            oRoot.Headers.ReplaceHeader("Content-Type", sContentType);
            // Incremented before any nested part is parsed, so every multipart receives a distinct
            // generated boundary.
            nPartIndex = nPartIndex + 1;

            // Delimiter lines start with "--" followed by the boundary, and the delimiter is
            // capped at 1024 characters.
            sBoundary = sBoundary.Insert(0, "--");
            int nMaxLen = 1024;
            if (sBoundary.Length > nMaxLen)
            {
                sBoundary = sBoundary.Substring(0, nMaxLen);
            }

            ByteCursor oLine = oCursor.Clone();
            ByteCursor oPartStart = null;

            // Each boundary line closes the part opened by the previous one and opens the next;
            // the first one only opens a part.
            while ((oLine = oLine.FindLineBreak()) != null)
            {
                if (ByteCursor.ComparePrefixStringIgnoreCase(oLine, sBoundary, sBoundary.Length) == 0)
                {
                    if (oPartStart == null)
                    {
                        oPartStart = oLine.Clone();
                    }
                    else
                    {
                        MimeHelper.ParseNamedHeader(oPartStart, "Content-Type", ref sContentType, ref nStart, ref nEnd);

                        // A nested multipart is parsed recursively from its start; the recursion
                        // scans up to its own closing delimiter.
                        if (string.Compare(sContentType, 0, "multipart", 0, "multipart".Length, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            oRoot.MimeParts.Add(ParseMimePart(oPartStart.Clone(), ref nPartIndex));
                        }
                        else if (IsAttachmentPart(oPartStart))
                        {
                            oRoot.MimeParts.Add(CreateAttachmentPart(oPartStart, oLine, sContentType, null));
                        }
                        else
                        {
                            oRoot.MimeParts.Add(CreateTextPart(oPartStart, oLine, sContentType));
                        }

                        oPartStart = null;

                        // "--" right after the boundary marks the closing delimiter and ends the
                        // scan.
                        if (ByteCursor.ComparePrefixString(oLine.Clone() + sBoundary.Length, "--", "--".Length) == 0)
                        {
                            break;
                        }

                        oPartStart = oLine.Clone();
                    }
                }
            }

            // A part left open at the end of the data, with no closing delimiter, is always added
            // as a text part running to the end.
            if (oPartStart != null)
            {
                MimeHelper.ParseNamedHeader(oPartStart, "Content-Type", ref sContentType, ref nStart, ref nEnd);
                oRoot.MimeParts.Add(CreateTextPart(oPartStart, oLine, sContentType));
            }

            return oRoot;
        }
        #endregion

        #region Members

        /// <summary>
        /// Generate default MIME separator format.
        /// </summary>
        private static string CreateMimeSplitor(ReplyQuoteStyle style)
        {
            StringBuilder oBuilder = new StringBuilder();

            string post_item = "";
            DateTime date_time = DateTime.Now;

            // Generates a message id with an empty host and drops its first character to obtain
            // the basis of the boundary format.
            string szSOut = MimeHelper.GenerateMessageId(post_item, ReplyQuoteStyle.EASendMailStyle, date_time.Ticks, 0);
            string sHostOrEmail = szSOut.Substring(1);

            if (style == ReplyQuoteStyle.EASendMailStyle)
            {
                // For this style, the text before the character preceding the last '@' (or
                // everything but the last character) is kept, and "{0}" is appended for the part
                // number.
                int iAt = sHostOrEmail.LastIndexOf('@');
                if (iAt != -1)
                {
                    oBuilder.Append(sHostOrEmail.Substring(0, iAt - 1));
                }
                else
                {
                    oBuilder.Append(sHostOrEmail.Substring(0, sHostOrEmail.Length - 1));
                }

                oBuilder.Append("{0}");
                return oBuilder.ToString();
            }

            // The other styles use a fixed prefix with the part number, followed by two
            // 8-character uppercase slices at offsets 0 and 9, so the generated text must be at
            // least 17 characters long.
            oBuilder.Append("----=_NextPart_000_000{0}_");
            oBuilder.Append(sHostOrEmail.Substring(0, 8).ToUpper());
            oBuilder.Append(".");
            oBuilder.Append(sHostOrEmail.Substring(9, 8).ToUpper());

            return oBuilder.ToString();
        }
        #endregion

        /// <summary>
        /// Reset message object
        /// </summary>
        public void Reset()
        {
            // Headers, From, Sender, ReplyTo, charset, style and options are kept; only
            // recipients, parts, date, id seed, subject and bodies are reset.
            To.Clear();
            Cc.Clear();
            Bcc.Clear();

            MimeParts.Clear();
            m_oDate = DateTime.Now;

            ResetMessageID();

            Subject = "";
            TextBody = "";
            HtmlBody = "";
        }

        #region MimeMailProperties
        /// <summary>
        /// Mailer programm's user agent string
        /// </summary>
        public string Mailer
        {
            get
            {
                return m_sMailer;
            }
            set
            {
                // Null is rejected; the new value goes straight into X-Mailer through
                // NotifyPriority.
                if (value == null)
                {
                    throw new System.NullReferenceException();
                }
                m_sMailer = value;
                NotifyPriority(null);
            }
        }

        /// <summary>
        /// the message Date.
        /// </summary>
        public DateTimeOffset Date
        {
            get
            {
                return m_oDate;
            }
            set
            {
                // Changing the date also reseeds the Message-ID, so the id follows the new date.
                m_oDate = value;
                ResetMessageID();
            }
        }

        /// <summary>
        /// Reset internal messageid seed, suggest call it before compose a email
        /// </summary>
        public void ResetMessageID()
        {
            // The ticks come from the current m_oDate, so the Date setter and Reset must assign
            // the date before calling this.
            this.m_ticks = m_oDate.Ticks;

            Type sType = typeof(MailMessageImpl);

            // The counter is shared by all instances, so it is guarded by a lock on the type
            // object. It runs 1, 2 … 1000, then back to 0: the check fires only once the value
            // exceeds 999.
            lock (sType)
            {
                if (m_seed_start > 999)
                {
                    m_seed_start = 0;
                }
                else
                {
                    m_seed_start = m_seed_start + 1;
                }

                m_nSeed = m_seed_start;
            }
        }

        /// <summary>
        /// Generates a unique message ID string.
        /// </summary>
        public string MessageID
        {
            get
            {
                string szSOut = "";

                // This style passes the full From address; the others pass only the part after the
                // last '@', the whole address when there is none, or an empty string when From is
                // empty.
                if (Style == ReplyQuoteStyle.OutlookStyle)
                {
                    szSOut = MimeHelper.GenerateMessageId(From.Address, Style, m_ticks, m_nSeed);
                }
                else
                {
                    string sTemp = From.Address;
                    int nPos = sTemp.LastIndexOf('@');
                    if (nPos != -1)
                    {
                        sTemp = sTemp.Substring(nPos + 1);
                    }
                    szSOut = MimeHelper.GenerateMessageId(sTemp, Style, m_ticks, m_nSeed);
                }

                // For this style, characters 5 to 12 of the id are replaced by 8 lowercase hex
                // digits computed from the date's seconds since 1970 through the fixed linear
                // formula, so the generated id must be at least 13 characters long.
                if (Style == ReplyQuoteStyle.OutlookExpressStyle)
                {
                    long lDateTicks = new DateTime(1970, 1, 1, 0, 0, 0, 0).Ticks;
                    long lSeconds = (m_oDate.Ticks - lDateTicks) / 10000000L;
                    double OT = 0.0023283064365387;
                    long lOE = (long)(2.71119028329849e+07 + OT * lSeconds);

                    string szOET = lOE.ToString("x8");
                    szSOut = szSOut.Substring(0, 5) + szOET + szSOut.Substring(13);
                }

                return szSOut;
            }
        }

        #endregion

        #region Headers

        /// <summary>
        /// Writes the priority headers for the current style
        /// </summary>
        private void NotifyPriority(Exception oException)
        {
            // Each style writes its own priority lines through the single-string ReplaceHeader
            // form; values outside High, Normal and Low leave the headers unchanged.
            if (m_eStyle == ReplyQuoteStyle.OutlookExpressStyle)
            {
                switch (m_priority)
                {
                    case MailPriority.High:
                        Headers.ReplaceHeader("X-Priority: 1");
                        Headers.ReplaceHeader("X-MSMail-Priority: High");
                        return;

                    case MailPriority.Normal:
                        Headers.ReplaceHeader("X-Priority: 3");
                        Headers.ReplaceHeader("X-MSMail-Priority: Normal");
                        return;

                    case MailPriority.Low:
                        Headers.ReplaceHeader("X-Priority: 5");
                        Headers.ReplaceHeader("X-MSMail-Priority: Low");
                        return;

                    default:
                        return;
                }
            }

            if (m_eStyle == ReplyQuoteStyle.OutlookStyle)
            {
                switch (m_priority)
                {
                    case MailPriority.High:
                        Headers.ReplaceHeader("X-Priority: 1 (Highest)");
                        Headers.ReplaceHeader("X-MSMail-Priority: High");
                        Headers.ReplaceHeader("Importance: High");
                        return;

                    case MailPriority.Normal:
                        Headers.ReplaceHeader("X-Priority: 3 (Normal)");
                        Headers.ReplaceHeader("X-MSMail-Priority: Normal");
                        Headers.ReplaceHeader("Importance: Normal");
                        return;

                    case MailPriority.Low:
                        Headers.ReplaceHeader("X-Priority: 5 (Lowest)");
                        Headers.ReplaceHeader("X-MSMail-Priority: Low");
                        Headers.ReplaceHeader("Importance: Low");
                        return;

                    default:
                        return;
                }
            }

            // For the remaining styles, the mailer text goes into X-Mailer next to X-Priority.
            string value = m_sMailer;

            switch (m_priority)
            {
                case MailPriority.High:
                    // High and Low fall back to a fixed default mailer name when none is set.
                    if (value.Length == 0)
                    {
                        value = "EASendMail Component";
                    }

                    Headers.ReplaceHeader("X-Priority: 1");
                    Headers.ReplaceHeader("X-Mailer", value);
                    return;

                case MailPriority.Normal:
                    // Normal priority with no mailer empties both headers instead of writing
                    // defaults.
                    if (value.Length == 0)
                    {
                        Headers.ReplaceHeader("X-Priority:");
                        Headers.ReplaceHeader("X-Mailer:");
                        return;
                    }

                    Headers.ReplaceHeader("X-Priority: 3");
                    Headers.ReplaceHeader("X-Mailer", value);
                    return;

                case MailPriority.Low:
                    if (value.Length == 0)
                    {
                        value = "EASendMail Component";
                    }

                    Headers.ReplaceHeader("X-Priority: 5");
                    Headers.ReplaceHeader("X-Mailer", value);
                    return;

                default:
                    return;
            }
        }

        public HeaderCollection2 Headers
        {
            get
            {
                // Returns the live collection; GetCopyHeaders works on a copy, so the values it
                // generates are not stored here.
                return m_headerCollection;
            }
        }

        public MimePartCollection2 MimeParts
        {
            get
            {
                // Returns the live list; LoadMessage replaces the instance, so a reference taken
                // earlier stops reflecting the message.
                return m_mimeCollection;
            }
        }

        #endregion

        #region Recipients

        /// <summary>
        /// Get all recipient addresses.
        /// </summary>
        public AddressCollection2 Recipients
        {
            get
            {
                // Builds a new collection on each call with To, then Cc, then Bcc; changes to it
                // do not affect the message.
                AddressCollection2 recip = new AddressCollection2();

                recip.AddRange(To);
                recip.AddRange(Cc);
                recip.AddRange(Bcc);

                return recip;
            }
        }

        #endregion

        #region AutoTextBody

        public bool AutoTextBody
        {
            get
            {
                return m_bAutoTextBody;
            }
            set
            {
                m_bAutoTextBody = value;
            }
        }

        #endregion

        #region MimeSplitor

        /// <summary>
        /// Set or get MIME part splitor format
        /// </summary>
        public string MimeSplitor
        {
            get
            {
                return m_sMailSplitor;
            }
            set
            {
                // Null is rejected. The value should keep a {0} placeholder: BuildMime formats it
                // with "0", "1" and "2", and without the placeholder these boundaries would all be
                // the same text. The Style setter overwrites it.
                if (value == null)
                {
                    throw new ArgumentNullException("MimeSplitor");
                }
                m_sMailSplitor = value;
            }
        }

        #endregion

        #region MessageQuickSetting

        /// <summary>
        /// Email message priority. 
        /// </summary>
        public MailPriority Priority
        {
            get
            {
                return m_priority;
            }
            set
            {
                // The priority headers are rewritten at once for the current style.
                m_priority = value;
                NotifyPriority(null);
            }
        }

        /// <summary>
        /// Gets or sets the compatibility style of the message
        /// </summary>
        public ReplyQuoteStyle Style
        {
            get
            {
                return m_eStyle;
            }
            set
            {
                // The order matters: ResetHeaders reads m_eStyle, so the field is set first. The
                // rebuild discards custom headers, and the boundary format is regenerated,
                // replacing any custom MimeSplitor.
                m_eStyle = value;
                ResetHeaders(m_eStyle, null);
                m_sMailSplitor = CreateMimeSplitor(m_eStyle);
            }
        }

        /// <summary>
        /// Get or set encoding type of message body
        /// </summary>
        public BodyEncoding TransferEncoding
        {
            get
            {
                return m_transferEncoding;
            }
            set
            {
                m_transferEncoding = value;
            }
        }

        /// <summary>
        /// Encoding for message header
        /// </summary>
        public TransferEncoding HeaderEncoding
        {
            get
            {
                return m_oHeaderEncoding;
            }
            set
            {
                // Used for address and subject headers when the message is written.
                this.m_oHeaderEncoding = value;
            }
        }

        /// <summary>
        /// Encoding for attachment header
        /// </summary>
        public TransferEncoding AttachmentHeaderEncoding
        {
            get
            {
                return m_oAttachmentHeaderEncoding;
            }
            set
            {
                // Applies only to attachment parts created after the change.
                this.m_oAttachmentHeaderEncoding = value;
            }
        }

        #endregion

        #region HtmlBody

        /// <summary>
        /// Finds the attribute sSearch inside one tag and returns its value with the quotes. For
        /// &lt;img src = "a.png"&gt;, nStartPos is 8, the value is "\"a.png\"" and nEndPos is 18,
        /// so the caller can splice a new ="…" into [8, 18). The name comparison is case-sensitive.
        /// </summary>
        private bool SearchStringWithValue(string sValue, string sSearch, ref string sValueOut, ref int nStartPos, ref int nEndPos)
        {
            sValueOut = "";
            int nSearchFrom = 0;
            int nIndex = -1;
            int nValueStart = 0;
            int nValueEnd = 0;
            bool bFound = false;

            // Names are only looked for right after a space, tab or newline, so "src" inside
            // another word does not match.
            while ((nIndex = sValue.IndexOfAny(" \t\n".ToCharArray(), nSearchFrom)) != -1)
            {
                nIndex++;
                nSearchFrom = nIndex;

                // Stops when the whitespace is the last or next-to-last character, because no name
                // and value can follow.
                if (nIndex >= sValue.Length - 1)
                {
                    break;
                }

                if (string.Compare(sValue, nIndex, sSearch, 0, sSearch.Length) != 0)
                {
                    continue;
                }

                nValueStart = nIndex + sSearch.Length;

                int nWhiteSpaceLen = 0;
                for (int i = nValueStart; i < sValue.Length; i++)
                {
                    char c = sValue[i];
                    if (c != ' ' && c != '\t' && c != '\r' && c != '\n' && c != '=')
                    {
                        break;
                    }
                    nWhiteSpaceLen++;
                }

                // A name followed directly by another character, as in "srcset", ends the whole
                // search and returns false.
                if (nWhiteSpaceLen == 0)
                {
                    break;
                }

                // The run after the name must contain exactly one non-whitespace character, which
                // in practice is the '='; a name with no value, or "==", makes the search continue
                // after that run.
                if (sValue.Substring(nValueStart, nWhiteSpaceLen).Trim("\r\n \t".ToCharArray()).Length != 1)
                {
                    nSearchFrom = nValueStart + nWhiteSpaceLen;
                    continue;
                }

                nStartPos = nValueStart;
                nValueStart += nWhiteSpaceLen;

                if (sValue[nValueStart] == '"')
                {
                    // A quoted value ends after its closing quote; an unquoted value ends at the
                    // next whitespace or '>'.
                    nValueEnd = sValue.IndexOf('"', nValueStart + 1);
                    nValueEnd++;
                }
                else
                {
                    nValueEnd = sValue.IndexOfAny(" \t\n>".ToCharArray(), nValueStart);
                }

                nEndPos = nValueEnd;
                bFound = true;
                sValueOut = sValue.Substring(nValueStart, nValueEnd - nValueStart);
                break;
            }

            return bFound;
        }

        /// <summary>
        /// Imports css file referenced by a link tag. 
        /// </summary>
        /// <returns>css text</returns>
        private async Task<string> loadCss(string sSource, string sBaseFolder, HtmlImportOptions options)
        {
            string attr = "";
            int posStart = 0, posEnd = 0;
            string sCss = "";

            // A link tag without href returns an empty string, and the caller then keeps the tag
            // unchanged.
            if (!SearchStringWithValue(sSource, "href", ref attr, ref posStart, ref posEnd))
            {
                return sCss;
            }

            string fileName = attr.Trim("\" \t\r\n".ToCharArray());
            MimeHelper.CheckFileSecurity(fileName);

            // Relative names are resolved against the base folder of the imported HTML.
            string absolute_path = MimeHelper.CombinePath(fileName, sBaseFolder);

            sCss = "";
            try
            {
                // A download or decode failure leaves sCss empty, so the link tag stays in the
                // output; on success the tag is replaced by an inline style block.
                sCss = await MimeHelper.DownloadTextAsync(absolute_path, Encoding.GetEncoding(m_charset));
                sCss = "<style>\r\n" + sCss + "</style>\r\n";
            }
            catch (Exception)
            {
            }

            return sCss;
        }

        /// <summary>
        /// Embed picture to html
        /// </summary>
        private async Task<string> importPicture(string sSource, string basePath, HtmlImportOptions option, int nImageIndex)
        {
            int posStart = 0, posEnd = 0;
            string attr = "";
            string szSOut = "";

            // An empty return tells ImportHtmlAsync_Task to keep the original tag.
            if (!SearchStringWithValue(sSource, "src", ref attr, ref posStart, ref posEnd))
            {
                return szSOut;
            }

            attr = attr.Trim(" \"".ToCharArray());

            string sSrc = attr;
            string sHttpPrefix = "http";
            string sLocalPath = sSrc;
            MimePart oAttachment = null;

            // Data URIs are embedded only when local-picture import is enabled.
            if (string.Compare(sSrc, 0, "data:", 0, "data:".Length, StringComparison.OrdinalIgnoreCase) == 0)
            {
                if ((option & HtmlImportOptions.ImportLocalPictures) != HtmlImportOptions.ImportLocalPictures)
                {
                    return szSOut;
                }

                string sImage = sSrc.Substring("data:".Length);
                // Splits "data:image/png;base64,…" into the type "image/png" and the payload; URIs
                // without ';' or not base64 return an empty string.
                int firstPos = sImage.IndexOf(';');

                if (firstPos != -1)
                {
                    string sImageType = sImage.Substring(0, firstPos);

                    sImage = sImage.Substring(firstPos + 1).Trim();

                    if (string.Compare(sImage, 0, "base64,", 0, "base64,".Length, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        sImage = sImage.Substring("base64,".Length).Trim();

                        oAttachment = new MimePart();
                        oAttachment.HeaderEncoding = m_oAttachmentHeaderEncoding;
                        oAttachment.Charset = m_charset;
                        oAttachment.Headers.ReplaceHeader("Content-Type", sImageType);
                        oAttachment.Headers.ReplaceHeader("Content-Transfer-Encoding", "base64");

                        string sImageType2 = sImageType;
                        // The subtype becomes the file extension, with "jpeg" shortened to "jpg".
                        firstPos = sImageType2.IndexOf('/');

                        if (firstPos != -1)
                        {
                            sImageType2 = sImageType2.Substring(firstPos + 1);
                        }

                        if (string.Compare(sImageType2, "jpeg", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            sImageType2 = "jpg";
                        }

                        string sFileName = "";
                        string sAlt = "";
                        int alt_index = 0, alt_pos2 = 0;
                        // The file name comes from the alt text: the last path segment is kept,
                        // dots and spaces are trimmed, and the extension is appended when the name
                        // is shorter than the subtype or has no dot. alt="logo" with png gives
                        // "logo.png".
                        if (SearchStringWithValue(sSource, "alt", ref sAlt, ref alt_index, ref alt_pos2))
                        {
                            sAlt = sAlt.Trim("\" \t".ToCharArray());
                            firstPos = sAlt.LastIndexOfAny("/\\".ToCharArray());

                            if (firstPos != -1)
                            {
                                sAlt = sAlt.Substring(firstPos + 1);
                            }

                            sAlt = sAlt.Trim(". \t".ToCharArray());
                            if (sAlt.Length < sImageType2.Length || sAlt.IndexOf('.') == -1)
                            {
                                sAlt = sAlt + "." + sImageType2;
                            }

                            sFileName = sAlt;
                        }
                        else
                        {
                            // Without alt text, the name uses the running index: the first image
                            // becomes "unknown0.png".
                            sFileName = String.Format("unknown{0}.{1}", nImageIndex, sImageType2);
                        }

                        byte[] data = null;

                        char[] gb = sImage.ToCharArray();

                        // The first call's return value sizes the buffer, and the second call
                        // fills it with the decoded bytes.
                        data = new byte[MimeHelper.DecodeBase64Bytes(Encoding.UTF8.GetBytes(gb, 0, gb.Length), ref data)];
                        MimeHelper.DecodeBase64Bytes(Encoding.UTF8.GetBytes(gb, 0, gb.Length), ref data);

                        oAttachment.Load(sFileName, data);

                        // A GUID becomes the Content-ID, and the part is marked inline so
                        // BuildMime's related mode groups it with the HTML.
                        if (oAttachment.ContentID.Length == 0)
                        {
                            oAttachment.ContentID = Guid.NewGuid().ToString();
                            oAttachment.Headers.ReplaceHeader("Content-Disposition", "inline");
                        }

                        MimeParts.Add(oAttachment);

                        // Replaces the attribute's "= value" span with ="cid:…", keeping the
                        // attribute name and the rest of the tag.
                        string sRep1 = String.Format("=\"cid:{0}\" ", oAttachment.ContentID);

                        szSOut = sSource.Substring(0, posStart);
                        szSOut = szSOut + sRep1;
                        szSOut = szSOut + sSource.Substring(posEnd);
                    }
                }

                return szSOut;
            }

            string sSafeName = MimeHelper.CheckFileSecurity(sSrc);

            if (string.Compare(sLocalPath, 0, "file://", 0, "file://".Length, StringComparison.OrdinalIgnoreCase) == 0)
            {
                sLocalPath = sLocalPath.Substring("file://".Length);
                int def_index = 0;

                for (; def_index < sLocalPath.Length; def_index++)
                {
                    if (sLocalPath[def_index] != '\\' && sLocalPath[def_index] != '/')
                    {
                        break;
                    }
                }

                if (def_index > 0)
                {
                    sLocalPath = sLocalPath.Substring(def_index);
                }

                sLocalPath = sLocalPath.Replace("/", "\\");
            }

            bool bPicture = true;

            string sPath = MimeHelper.CombinePath(sLocalPath, basePath);

            // Paths starting with "http" (which includes https) need the http-picture option, and
            // all other paths need the local-picture option.
            if ((option & HtmlImportOptions.ImportHttpPictures) != HtmlImportOptions.ImportHttpPictures && string.Compare(sPath, 0, sHttpPrefix, 0, sHttpPrefix.Length, StringComparison.OrdinalIgnoreCase) == 0)
            {
                bPicture = false;
            }

            if ((option & HtmlImportOptions.ImportLocalPictures) != HtmlImportOptions.ImportLocalPictures && string.Compare(sPath, 0, sHttpPrefix, 0, sHttpPrefix.Length, StringComparison.OrdinalIgnoreCase) != 0)
            {
                bPicture = false;
            }

            if (!bPicture)
            {
                return szSOut;
            }

            // Undoes HTML escaping of '&', and for non-http paths decodes "%20" to a space so the
            // file can be opened.
            string picPath = sPath.Replace("&amp;", "&");

            if (string.Compare(sPath, 0, sHttpPrefix, 0, sHttpPrefix.Length, StringComparison.OrdinalIgnoreCase) != 0 && sPath.IndexOf("%20") != -1)
            {
                picPath = picPath.Replace("%20", " ");
            }

            bool bThrowException = ((option & HtmlImportOptions.ErrorThrowException) == HtmlImportOptions.ErrorThrowException);

            // An image already loaded from the same source is reused, so repeated tags share one
            // part and one Content-ID.
            int nExisting = MimeParts.ExistSource(picPath);

            if (nExisting == -1)
            {
                oAttachment = new MimePart();
                oAttachment.HeaderEncoding = m_oAttachmentHeaderEncoding;
                oAttachment.Charset = m_charset;

                // A load failure rethrows only when ErrorThrowException is set; otherwise the tag
                // is left unchanged.
                try
                {
                    await oAttachment.LoadAsync(picPath);
                }
                catch (Exception oError)
                {
                    if (bThrowException)
                    {
                        throw oError;
                    }
                    return szSOut;
                }

                string sNameOut = sSafeName;
                int nCounter = 1;

                // Name clashes get a counter: "a.png" becomes "a(1).png", then "a(2).png"; a name
                // without an extension, or ending in a dot, becomes "a(1)".
                while (MimeParts.ExistAttachment(sNameOut) != -1)
                {
                    int nPos = sSafeName.LastIndexOf('.');
                    string sMainName2 = sSafeName;
                    string sSubName2 = "";

                    if (nPos != -1 && nPos != sSafeName.Length - 1)
                    {
                        sMainName2 = sSafeName.Substring(0, nPos);
                        sSubName2 = sSafeName.Substring(nPos + 1);

                        sNameOut = string.Format("{0}({1}).{2}", sMainName2, nCounter, sSubName2);
                    }
                    else
                    {
                        sNameOut = string.Format("{0}({1})", sSafeName, nCounter);
                    }

                    nCounter++;
                }

                oAttachment.Name = sNameOut;
                MimeParts.Add(oAttachment);
            }
            else
            {
                // The existing part is reused; its ContentID is assigned below if it has none yet.
                oAttachment = MimeParts[nExisting] as MimePart;
            }

            if (oAttachment.ContentID.Length == 0)
            {
                oAttachment.ContentID = Guid.NewGuid().ToString();
                oAttachment.Headers.ReplaceHeader("Content-Disposition", "inline");
            }

            string sRep2 = String.Format("=\"cid:{0}\" ", oAttachment.ContentID);
            szSOut = sSource.Substring(0, posStart);
            szSOut = szSOut + sRep2;
            szSOut = szSOut + sSource.Substring(posEnd);
            return szSOut;
        }

        /// <summary>
        /// Imports html and embeds its pictures and css styles if possible 
        /// </summary>
        /// <param name="source">the source HTML</param>
        /// <param name="basePath">the base path to resolve relative resources</param>
        /// <param name="options">html importing options</param>
        public IAsyncAction ImportHtmlAsync(string source, string basePath, HtmlImportOptions options)
        {
            // The last error is cleared when the operation starts.
            Func<CancellationToken, Task> taskProvider =
                (token) =>
                {
                    m_sLastErrorMessage = "";
                    return ImportHtmlAsync_Task(source, basePath, options);
                };

            return AsyncInfo.Run(taskProvider);
        }

        private async Task ImportHtmlAsync_Task(string source, string sBasePath, HtmlImportOptions options)
        {
            try
            {
                // Pictures are imported if either picture option is set, and link tags are inlined
                // if ImportCss is set.
                bool bImportPicture = false;
                bool bImportCss = false;

                if ((options & HtmlImportOptions.ImportLocalPictures) == HtmlImportOptions.ImportLocalPictures)
                {
                    bImportPicture = true;
                }
                else if ((options & HtmlImportOptions.ImportHttpPictures) == HtmlImportOptions.ImportHttpPictures)
                {
                    bImportPicture = true;
                }

                if ((options & HtmlImportOptions.ImportCss) == HtmlImportOptions.ImportCss)
                {
                    bImportCss = true;
                }

                // With no import option, the HTML is stored unchanged.
                if (!bImportCss && !bImportPicture)
                {
                    m_sHtmlBody = source;
                    return;
                }

                int index = -1;
                int tagstart = 0;
                int start = 0;
                string html = source;
                string output = "";
                int nImageIndex = 0;

                // Scans tag by tag. When a tag is rewritten, the processed prefix moves to output,
                // html shrinks to the remainder and tagstart restarts at 0, so all indexes stay
                // relative to the remaining text.
                while ((index = html.IndexOf('<', tagstart)) != -1)
                {
                    start = index;
                    tagstart = index + 1;

                    if (string.Compare(html, start, "<img", 0, "<img".Length, StringComparison.OrdinalIgnoreCase) == 0 && bImportPicture)
                    {
                        int posEnd = html.IndexOf('>', tagstart);
                        if (posEnd == -1)
                        {
                            break;
                        }

                        posEnd = posEnd + 1;
                        string sTag = html.Substring(start, posEnd - start);
                        tagstart = posEnd;

                        // An empty result means the tag stays as it is, and the scan continues
                        // after it.
                        string sTemp = await importPicture(sTag, sBasePath, options, nImageIndex);
                        if (sTemp.Length == 0)
                        {
                            continue;
                        }

                        // Counts rewritten tags; css links below also increment it, so generated
                        // "unknownN" names count those too.
                        nImageIndex++;
                        output += html.Substring(0, start);
                        output += sTemp;
                        html = html.Substring(posEnd);
                        tagstart = 0;
                    }
                    else if (string.Compare(html, start, "<v:imagedata", 0, "<v:imagedata".Length, StringComparison.OrdinalIgnoreCase) == 0 && bImportPicture)
                    {
                        //handle <v:imagedata src=> in Word Image
                        int posEnd = html.IndexOf('>', tagstart);
                        if (posEnd == -1)
                        {
                            break;
                        }

                        posEnd = posEnd + 1;
                        string sTag = html.Substring(start, posEnd - start);
                        tagstart = posEnd;

                        string sTemp = await importPicture(sTag, sBasePath, options, nImageIndex);
                        if (sTemp.Length == 0)
                        {
                            continue;
                        }

                        nImageIndex++;
                        output += html.Substring(0, start);
                        output += sTemp;
                        html = html.Substring(posEnd);
                        tagstart = 0;
                    }
                    else if (string.Compare(html, start, "<link", 0, "<link".Length, StringComparison.OrdinalIgnoreCase) == 0 && bImportCss)
                    {
                        int posEnd = html.IndexOf('>', tagstart);
                        if (posEnd == -1)
                        {
                            break;
                        }

                        posEnd = posEnd + 1;
                        string sTag = html.Substring(start, posEnd - start);
                        tagstart = posEnd;

                        string temp = await loadCss(sTag, sBasePath, options);
                        if (temp.Length == 0)
                        {
                            continue;
                        }

                        nImageIndex++;
                        output += html.Substring(0, start);
                        output += temp;
                        html = html.Substring(posEnd);
                        tagstart = 0;
                    }
                    else
                    {
                        // Other tags are skipped up to their '>'; an unclosed tag ends the scan,
                        // and the remainder is kept as it is.
                        int posEnd = html.IndexOf('>', tagstart);
                        if (posEnd == -1)
                        {
                            break;
                        }

                        posEnd++;
                        tagstart = posEnd;
                    }
                }

                // Whatever follows the last rewritten tag is appended unchanged.
                output += html;
                m_sHtmlBody = output;
                html = null;
                output = null;
            }
            catch (Exception oException)
            {
                m_sLastErrorMessage = oException.Message;
                throw oException;
            }
        }

        #endregion

        #region TextBody

        /// <summary>
        /// Convert Html to Text
        /// </summary>
        private string convertHtmlToText(string sHtml)
        {
            string sTextOut = sHtml;

            // Keeps only the body content: "<html><body><p>Hi&nbsp;there</p></body></html>"
            // becomes "<body><p>Hi&nbsp;there</p>" and then "Hi there" after tag removal. Block
            // tags do not add line breaks.
            int startPos = SearchString(sTextOut, "<body");
            if (startPos != -1)
            {
                sTextOut = sTextOut.Substring(startPos);
            }

            int endPos = SearchString(sTextOut, "</body");
            if (endPos != -1)
            {
                sTextOut = sTextOut.Substring(0, endPos);
            }

            // Tags are stripped and only &nbsp; is decoded. Other entities stay as they are.
            Regex regex = new Regex("<[^>]*>", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.CultureInvariant);
            sTextOut = regex.Replace(sTextOut, "");

            sTextOut = sTextOut.Replace("&nbsp;", " ");

            return sTextOut;
        }

        /// <summary>
        /// The index of string in another string, case-insensitive
        /// </summary>
        /// <param name="sSource">the string to search</param>
        /// <param name="sInput">the string to be searched</param>
        /// <returns>the index of string found in searched string.-1 will be returned if not found</returns>
        private int SearchString(string sSource, string sInput)
        {
            // An empty search string returns -1 instead of matching at 0.
            int Len = sInput.Length;
            if (Len == 0)
            {
                return -1;
            }

            // IndexOfAny jumps to either case of the first character, and a full ordinal
            // case-insensitive compare then confirms the match: "<BODY" is found when searching
            // "<body".
            char c = sInput[0];
            char[] chars = null;

            if (char.IsLetter(c))
            {
                chars = new char[2];
                char cOther = char.IsLower(c) ? char.ToUpper(c) : char.ToLower(c);
                chars[0] = c;
                chars[1] = cOther;
            }
            else
            {
                chars = new char[1];
                chars[0] = c;
            }

            int posFinal = 0;

            while (posFinal >= 0)
            {
                posFinal = sSource.IndexOfAny(chars, posFinal);
                if (posFinal < 0 || string.Compare(sSource, posFinal, sInput, 0, sInput.Length, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    break;
                }

                posFinal++;
                // A candidate at the last character that does not match ends the search with -1.
                if (posFinal >= sSource.Length)
                {
                    posFinal = -1;
                    break;
                }
            }

            return posFinal;
        }

        /// <summary>
        /// Converts all line breaks to CRLF
        /// </summary>
        private string ChangeNewLineToDos(string sText, Exception oException)
        {
            // Normalizes every line ending to CRLF: "a\nb\rc\r\nd" becomes "a\r\nb\r\nc\r\nd", and
            // an existing CRLF is not doubled.
            StringBuilder oBuffer = new StringBuilder();
            int i = 0;
            int nLen = sText.Length;

            while (i < nLen)
            {
                char c = sText[i];

                // A CR is always emitted as CRLF, and a following LF is consumed so the pair
                // yields one break; a trailing CR also becomes CRLF.
                if (c == '\r')
                {
                    i++;
                    if (i == nLen)
                    {
                        oBuffer.Append("\r\n");
                        break;
                    }

                    oBuffer.Append("\r\n");
                    if (sText[i] == '\n')
                    {
                        i++;
                    }
                    continue;
                }

                if (c == '\n')
                {
                    if (i == 0)
                    {
                        oBuffer.Append("\r\n");
                        i++;
                        continue;
                    }

                    if (sText[i - 1] != '\r')
                    {
                        oBuffer.Append("\r\n");
                    }
                    else
                    {
                        oBuffer.Append("\n");
                    }
                    i++;
                    continue;
                }

                oBuffer.Append(c);
                i++;
            }

            return oBuffer.ToString();
        }

        #endregion

        #region Encoded Stream of MESSAGE

        /// <summary>
        /// Returns the encoded content, with the Bcc header written for protocols that need it
        /// </summary>
        public byte[] u_EncodedContent(MailProtocol protocol)
        {
            // For WebDav, the Bcc header carries the bare addresses joined by commas, with angle
            // brackets trimmed, only while the content is built; it is then emptied again.
            if (protocol == MailProtocol.ExchangeWebDav)
            {
                if (m_bcc.Count > 0)
                {
                    StringBuilder oBuilder = new StringBuilder();
                    for (int i = 0; i < m_bcc.Count; i++)
                    {
                        MailAddress2 oRecipient = m_bcc[i];
                        oBuilder.Append(oRecipient.Address.Trim("<>".ToCharArray()));
                        if (i < m_bcc.Count - 1)
                        {
                            oBuilder.Append(",");
                        }
                    }

                    Headers.ReplaceHeader("Bcc", oBuilder.ToString());
                }

                byte[] content = EncodedContent;
                Headers.ReplaceHeader("Bcc", "");
                return content;
            }

            // For EWS, the header uses the encoded address form instead.
            if (protocol == MailProtocol.ExchangeEWS)
            {
                if (Bcc.Count > 0)
                {
                    Headers.ReplaceHeader("Bcc", Bcc.ToEncodedString(HeaderEncoding, m_charset));
                }

                byte[] content = EncodedContent;
                Headers.ReplaceHeader("Bcc", "");
                return content;
            }

            // Other protocols write whatever the Bcc header holds, which is empty unless a caller
            // set it.
            return EncodedContent;
        }

        /// <summary>
        /// Maps an app uri or relative path to a local file path
        /// </summary>
        internal string mapLocalPath(string fileName)
        {
            // A name without any slash is placed in the app's install folder: "a.eml" becomes
            // "<install path>\a.eml".
            string sPath = fileName;

            int nIndex = sPath.IndexOfAny("\\/".ToCharArray());
            if (nIndex == -1)
            {
                sPath = Package.Current.InstalledLocation.Path + "\\" + sPath;
                sPath = sPath.Replace("/", "\\");
                return sPath;
            }

            if (sPath.IndexOf(":") == -1 && sPath.Length > 0)
            {
                if (sPath[0] == '/')
                {
                    sPath = "ms-appx://" + sPath;
                }
                else
                {
                    sPath = "ms-appx:///" + sPath;
                }
            }

            // ms-appx paths lose the scheme and leading slashes and are joined to the install
            // folder. The prefix comparisons here are case-sensitive.
            if (string.Compare(sPath, 0, "ms-appx:/", 0, "ms-appx:/".Length) == 0)
            {
                sPath = sPath.Substring("ms-appx:/".Length);
                int def_index = 0;
                for (; def_index < sPath.Length; def_index++)
                {
                    if (sPath[def_index] != '\\' && sPath[def_index] != '/')
                    {
                        break;
                    }
                }

                if (def_index > 0)
                {
                    sPath = sPath.Substring(def_index);
                }

                sPath = Package.Current.InstalledLocation.Path + "\\" + sPath;
                sPath = sPath.Replace("/", "\\");
            }

            // The local, temp and roaming app-data prefixes map to the matching ApplicationData
            // folder.
            if (string.Compare(sPath, 0, "ms-appdata:///local/", 0, "ms-appdata:///local/".Length) == 0)
            {
                sPath = sPath.Substring("ms-appdata:///local/".Length);
                sPath = ApplicationData.Current.LocalFolder.Path + "\\" + sPath;
                sPath = sPath.Replace("/", "\\");
                return sPath;
            }

            if (string.Compare(sPath, 0, "ms-appdata:///temp/", 0, "ms-appdata:///temp/".Length) == 0)
            {
                sPath = sPath.Substring("ms-appdata:///temp/".Length);
                sPath = ApplicationData.Current.TemporaryFolder.Path + "\\" + sPath;
                sPath = sPath.Replace("/", "\\");
                return sPath;
            }

            if (string.Compare(sPath, 0, "ms-appdata:///roaming/", 0, "ms-appdata:///roaming/".Length) == 0)
            {
                sPath = sPath.Substring("ms-appdata:///roaming/".Length);
                sPath = ApplicationData.Current.RoamingFolder.Path + "\\" + sPath;
                sPath = sPath.Replace("/", "\\");
            }

            // Anything else, such as an absolute drive path, is returned unchanged.
            return sPath;
        }

        /// <summary>
        /// Saves the encoded message to a file
        /// </summary>
        public IAsyncAction SaveAsAsync(string fileName, bool overwrite)
        {
            Func<CancellationToken, Task> taskProvider =
                (token) => SaveAsAsync_Task(fileName, overwrite);

            return AsyncInfo.Run(taskProvider);
        }

        private async Task SaveAsAsync_Task(string fileName, bool overwrite)
        {
            try
            {
                TriedValid();

                // The mapped path is split at the last slash into folder and file name.
                fileName = mapLocalPath(fileName);
                int nIndex = fileName.LastIndexOfAny("\\/".ToCharArray());
                if (nIndex == -1)
                {
                    throw new FileNotFoundException();
                }

                string szFolder = fileName.Substring(0, nIndex);
                string szFileName = fileName.Substring(nIndex + 1);

                StorageFolder oStorageFolder = await StorageFolder.GetFolderFromPathAsync(szFolder);
                // With overwrite false, FailIfExists makes the call throw when the file already
                // exists.
                StorageFile oStorageFile = await oStorageFolder.CreateFileAsync(szFileName, overwrite ? CreationCollisionOption.ReplaceExisting : CreationCollisionOption.FailIfExists);

                // The Bcc header is written into the saved file and emptied again after the write.
                if (Bcc.Count > 0)
                {
                    Headers.ReplaceHeader("Bcc", Bcc.ToEncodedString(HeaderEncoding, m_charset));
                }

                byte[] bOut = EncodedContent;

                await FileIO.WriteBytesAsync(oStorageFile, bOut);

                Headers.ReplaceHeader("Bcc", "");
            }
            catch (Exception oException)
            {
                m_sLastErrorMessage = oException.Message;
                throw oException;
            }
        }

        /// <summary>
        /// Grows the buffer to exactly the needed size when data would overflow it, copying only
        /// the bytes written so far: with 100 bytes, offset 95 and 10 new bytes, the new buffer
        /// holds 105.
        /// </summary>
        private static void AppendBytes(byte[] data, ref byte[] dst_buffer, ref int iDstOffset)
        {
            if (data.Length + iDstOffset > dst_buffer.Length)
            {
                byte[] newBuf = new byte[data.Length + iDstOffset];
                System.Buffer.BlockCopy(dst_buffer, 0, newBuf, 0, iDstOffset);
                dst_buffer = newBuf;
            }

            System.Buffer.BlockCopy(data, 0, dst_buffer, iDstOffset, data.Length);
            iDstOffset = iDstOffset + data.Length;
        }

        private void WriteMimePart(IMimePartPtr mime, bool bRoot, ref byte[] dst_buffer, ref int iDstOffset)
        {
            Encoding coder = Encoding.GetEncoding(m_charset);
            int nPos = -1;
            HeaderCollection2 messageHeaders = null;

            // At the root, the message headers come first. The part's own headers take the place
            // of the message's Content-Type slot: headers before it, then the part headers, then
            // the rest.
            if (bRoot)
            {
                messageHeaders = GetCopyHeaders();
                nPos = messageHeaders.SearchKey("Content-Type");

                if (nPos == -1)
                {
                    AppendBytes(coder.GetBytes(messageHeaders.ToString()), ref dst_buffer, ref iDstOffset);
                }
                else
                {
                    AppendBytes(coder.GetBytes(messageHeaders.ToString(0, nPos)), ref dst_buffer, ref iDstOffset);
                }
            }

            AppendBytes(coder.GetBytes(mime.Headers.ToString()), ref dst_buffer, ref iDstOffset);

            if (nPos != -1)
            {
                //write other of content-type
                AppendBytes(coder.GetBytes(messageHeaders.ToString(nPos + 1, messageHeaders.Count)), ref dst_buffer, ref iDstOffset);
            }

            // The blank line separates headers from content.
            AppendBytes(coder.GetBytes(MimeHelper.NewLine), ref dst_buffer, ref iDstOffset);

            MimePartCollection2 subParts = mime.MimeParts;

            // A leaf writes its encoded content and stops; containers write a preamble (root
            // only), then each child framed by delimiter lines.
            if (subParts.Count == 0)
            {
                AppendBytes(mime.EncodedContent, ref dst_buffer, ref iDstOffset);
                return;
            }

            if (bRoot)
            {
                AppendBytes(coder.GetBytes(string.Format("This is a multi-part message in MIME format.{0}", MimeHelper.NewLine)), ref dst_buffer, ref iDstOffset);
            }

            AppendBytes(coder.GetBytes(MimeHelper.NewLine), ref dst_buffer, ref iDstOffset);

            int nLen = subParts.Count;
            for (int i = 0; i < nLen; i++)
            {
                // Boundary lines are encoded as UTF-8, while headers use the message charset.
                AppendBytes(Encoding.UTF8.GetBytes(string.Format("--{0}{1}", mime.Boundary, MimeHelper.NewLine)), ref dst_buffer, ref iDstOffset);

                WriteMimePart(subParts[i], false, ref dst_buffer, ref iDstOffset);

                AppendBytes(coder.GetBytes(MimeHelper.NewLine), ref dst_buffer, ref iDstOffset);
            }

            // Boundary end
            AppendBytes(Encoding.UTF8.GetBytes(string.Format("--{0}--{1}", mime.Boundary, MimeHelper.NewLine)), ref dst_buffer, ref iDstOffset);
        }

        private HeaderCollection2 GetCopyHeaders()
        {
            // Works on a copy, so generated values never stick in Headers; a header given an
            // explicit value is kept, because slots are filled only when empty.
            HeaderCollection2 headers = Headers.Copy();

            // From, To and Cc are always written, even when empty; Sender and Reply-To only when
            // they hold an address. Bcc is written only by the protocol and save paths.
            if (headers.GetValueOfKey("From").Length == 0)
            {
                headers.ReplaceHeader(new HeaderItem2("From", From.ToEncodedString(HeaderEncoding, m_charset)));
            }

            if (headers.GetValueOfKey("Sender").Length == 0 && Sender.Address.Length > 0)
            {
                headers.ReplaceHeader(new HeaderItem2("Sender", Sender.ToEncodedString(HeaderEncoding, m_charset)));
            }

            if (headers.GetValueOfKey("Reply-To").Length == 0 && ReplyTo.Address.Length > 0)
            {
                headers.ReplaceHeader(new HeaderItem2("Reply-To", ReplyTo.ToEncodedString(HeaderEncoding, m_charset)));
            }

            if (headers.GetValueOfKey("To").Length == 0)
            {
                headers.ReplaceHeader(new HeaderItem2("To", To.ToEncodedString(HeaderEncoding, m_charset)));
            }

            if (headers.GetValueOfKey("Cc").Length == 0)
            {
                headers.ReplaceHeader(new HeaderItem2("Cc", Cc.ToEncodedString(HeaderEncoding, m_charset)));
            }

            if (headers.GetValueOfKey("Subject").Length == 0)
            {
                headers.ReplaceHeader(new HeaderItem2("Subject", MimeHelper.EncodeMimeHeader(Subject, m_charset, HeaderEncoding)));
            }

            // MessageID depends only on fields that stay the same between calls, so the sizing
            // pass and the writing pass get the same id.
            if (headers.GetValueOfKey("Message-ID").Length == 0)
            {
                headers.ReplaceHeader("Message-ID", MessageID);
            }

            // required
            if (headers.GetValueOfKey("Date").Length == 0)
            {
                // Formatted with a fixed en-US culture so day and month names are English. zzz
                // produces "+02:00", and removing the character three from the end gives "+0200".
                CultureInfo oInfo = new CultureInfo("en-US");

                string szDate = m_oDate.ToString("ddd, dd MMM yyyy HH:mm:ss zzz", oInfo);
                szDate = szDate.Remove(szDate.Length - 3, 1);
                headers.ReplaceHeader("Date", szDate);
            }

            // The read-receipt address is the From address.
            if (headers.GetValueOfKey("Disposition-Notification-To").Length == 0 && m_bReadReceipt && From.Address.Length > 0)
            {
                headers.ReplaceHeader(new HeaderItem2("Disposition-Notification-To", From.ToEncodedString(HeaderEncoding, m_charset)));
            }

            // The X-DK-File slot is emptied, and signature headers carried over by LoadMessage are
            // not written out.
            headers.ReplaceHeader("X-DK-File", "");

            headers.RemoveKey("DKIM-Signature");
            headers.RemoveKey("DomainKey-Signature");

            return headers;
        }

        private int GetMimePartSize(IMimePartPtr mime, bool bRoot)
        {
            // Mirrors WriteMimePart step by step and returns the byte count EncodedContent
            // allocates.
            Encoding coder = Encoding.GetEncoding(m_charset);
            int iHeadersLen = 0;
            int nPos = -1;
            HeaderCollection2 messageHeaders = null;

            if (bRoot)
            {
                messageHeaders = GetCopyHeaders();
                nPos = messageHeaders.SearchKey("Content-Type");
                if (nPos == -1)
                {
                    iHeadersLen = iHeadersLen + coder.GetBytes(messageHeaders.ToString()).Length;
                }
                else
                {
                    iHeadersLen = iHeadersLen + coder.GetBytes(messageHeaders.ToString(0, nPos)).Length;
                }
            }

            // This adds the character count, while WriteMimePart writes encoded bytes. With a
            // multi-byte charset the estimate can come out short, and AppendBytes then grows the
            // buffer.
            iHeadersLen = iHeadersLen + mime.Headers.ToString().Length;

            // The length counts must follow WriteMimePart step by step. If they drift, the final
            // array is sized wrongly: AppendBytes grows it when the count is short, and trailing
            // zero bytes are left when the count is long.
            if (nPos != -1)
            {
                iHeadersLen = iHeadersLen + messageHeaders.ToString(nPos + 1, messageHeaders.Count).Length;
            }

            iHeadersLen = iHeadersLen + MimeHelper.NewLine.Length;

            MimePartCollection2 subParts = mime.MimeParts;

            // A leaf adds its encoded length; containers add preamble, delimiters and children
            // below.
            if (subParts.Count == 0)
            {
                iHeadersLen = iHeadersLen + mime.EncodedLength;
                return iHeadersLen;
            }

            if (bRoot)
            {
                iHeadersLen = iHeadersLen + "This is a multi-part message in MIME format.\r\n".Length;
            }

            iHeadersLen = iHeadersLen + MimeHelper.NewLine.Length;

            // Each child adds "--", the boundary and a line break, then its own size and a closing
            // line break; with a 20-character boundary and two-character line breaks that is 26
            // bytes per child plus the child.
            int counts = subParts.Count;
            for (int i = 0; i < counts; i++)
            {
                iHeadersLen = iHeadersLen + "--".Length;
                iHeadersLen = iHeadersLen + mime.Boundary.Length;
                iHeadersLen = iHeadersLen + MimeHelper.NewLine.Length;
                iHeadersLen = iHeadersLen + GetMimePartSize(subParts[i], false);
                iHeadersLen = iHeadersLen + MimeHelper.NewLine.Length;
            }

            // Boundary end
            iHeadersLen = iHeadersLen + "--".Length;
            iHeadersLen = iHeadersLen + mime.Boundary.Length;
            iHeadersLen = iHeadersLen + "--".Length;
            iHeadersLen = iHeadersLen + MimeHelper.NewLine.Length;

            return iHeadersLen;
        }

        /// <summary>
        /// Builds the MIME tree of the message: bodies, calendar part and attachments.
        /// </summary>
        private IMimePartPtr BuildMime()
        {
            // Returns null until the constructor's flag sequence has set all five flags.
            if (!(m_bValidVersion && m_bValidWindows && m_bValidDotnet && m_bValidCE && m_bValidCPU))
            {
                return null;
            }

            Encoding coder = Encoding.GetEncoding(m_charset);
            IMimePartPtr altPart = new MimePart2();
            IMimePartPtr relatedPart = new MimePart2();

            // FoldSeparator sits between the semicolon and the charset parameter.
            string content_type_text = String.Format("text/plain;{0}charset=\"{1}\"", MimeHelper.FoldSeparator, m_charset);
            string content_type_html = String.Format("text/html;{0}charset=\"{1}\"", MimeHelper.FoldSeparator, m_charset);

            //auto generate text body from html body.
            if (HtmlBody.Length > 0 && TextBody.Length == 0 && m_bAutoTextBody)
            {
                // The generated text is stored in TextBody, so it stays after encoding and later
                // calls do not regenerate it.
                TextBody = convertHtmlToText(HtmlBody);
            }

            // Line-ending normalization also rewrites the stored bodies, not only the output.
            if (HtmlBody.Length > 0 && m_transferEncoding != BodyEncoding.EncodingBase64)
            {
                HtmlBody = ChangeNewLineToDos(HtmlBody, null);
            }

            if (TextBody.Length > 0 && m_transferEncoding != BodyEncoding.EncodingBase64)
            {
                TextBody = ChangeNewLineToDos(TextBody, null);
            }

            bool bCalRoot = true;

            IMimePartPtr calPart = null;
            string sMethod = "";
            // Picks the first attachment whose name ends in ".ics", compared case-insensitively.
            if (m_AutoCalendar && bCalRoot)
            {
                string sName = "";
                int cnts = MimeParts.Count;

                for (int ni = 0; ni < cnts; ni++)
                {
                    calPart = MimeParts[ni];

                    sName = calPart.Name;
                    int nPos = sName.LastIndexOf('.');

                    if (nPos != -1)
                    {
                        sName = sName.Substring(nPos);
                    }

                    if (string.Compare(sName, ".ics", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        break;
                    }

                    calPart = null;
                }

                if (calPart != null)
                {
                    int nStart = 0, nEnd = 0;
                    // The calendar's METHOD line is looked up like a header, so "METHOD:REQUEST"
                    // yields "REQUEST".
                    MimeHelper.ParseNamedHeader((ByteCursor)calPart.UnencodeContent, "METHOD", ref sMethod, ref nStart, ref nEnd);
                }
            }

            // Without a METHOD line, or when a report type is set, no calendar part is generated.
            if (sMethod.Length == 0 || m_sReportType.Length > 0)
            {
                calPart = null;
            }

            // A calendar plus other attachments and no bodies gets a single-space text body so an
            // alternative part exists.
            if (calPart != null && MimeParts.Count > 1 && TextBody.Length == 0 && HtmlBody.Length == 0)
            {
                TextBody = " ";
            }

            if (TextBody.Length > 0 && HtmlBody.Length > 0)
            {
                //Multi-Part/alternative:text, html, meeting request
                IMimePartPtr pMimePart1 = new MimePart2();
                pMimePart1.TransferEncoding = this.TransferEncoding;
                pMimePart1.Headers.ReplaceHeader(new HeaderItem2("Content-Type", content_type_text));
                pMimePart1.UnencodeContent = coder.GetBytes(TextBody);
                pMimePart1.Charset = Charset;
                altPart.MimeParts.Add(pMimePart1);

                //Add Html Body
                IMimePartPtr pMimePart2 = new MimePart2();
                pMimePart2.TransferEncoding = this.TransferEncoding;
                pMimePart2.Headers.ReplaceHeader(new HeaderItem2("Content-Type", content_type_html));
                pMimePart2.UnencodeContent = coder.GetBytes(HtmlBody);
                pMimePart2.Charset = Charset;
                altPart.MimeParts.Add(pMimePart2);

                if (calPart != null)
                {
                    //Add Calendar Part
                    IMimePartPtr pMimePart3 = new MimePart2();
                    pMimePart3.TransferEncoding = BodyEncoding.Encoding8bit;

                    string sCalType = String.Format("text/calendar; charset={0}; method={1}", m_charset, sMethod);

                    pMimePart3.Headers.ReplaceHeader(new HeaderItem2("Content-Type", sCalType));
                    pMimePart3.UnencodeContent = calPart.UnencodeContent;
                    pMimePart3.Charset = Charset;
                    altPart.MimeParts.Add(pMimePart3);
                }

                altPart.Boundary = String.Format(m_sMailSplitor, "0");
            }
            else if (HtmlBody.Length > 0 && TextBody.Length == 0)
            {
                //Multi-Part/alternative:html, meeting request
                altPart.Headers.ReplaceHeader(new HeaderItem2("Content-Type", content_type_html));
                altPart.TransferEncoding = this.TransferEncoding;
                altPart.Charset = Charset;
                altPart.UnencodeContent = coder.GetBytes(HtmlBody);

                if (calPart != null)
                {
                    //Add Calendar Part
                    IMimePartPtr pMimePart3 = new MimePart2();
                    pMimePart3.TransferEncoding = BodyEncoding.Encoding8bit;

                    string sCalType = String.Format("text/calendar; charset={0}; method={1}", m_charset, sMethod);
                    pMimePart3.Headers.ReplaceHeader(new HeaderItem2("Content-Type", sCalType));
                    pMimePart3.UnencodeContent = calPart.UnencodeContent;
                    pMimePart3.Charset = Charset;

                    IMimePartPtr pMimePart4 = altPart;
                    altPart = new MimePart2();
                    altPart.MimeParts.Add(pMimePart4);
                    altPart.MimeParts.Add(pMimePart3);
                    altPart.Boundary = String.Format(m_sMailSplitor, "0");
                }
            }
            else
            {
                //Multi-Part/alternative:(text or only meeting request), meeting request
                altPart.Headers.ReplaceHeader(new HeaderItem2("Content-Type", content_type_text));
                altPart.TransferEncoding = this.TransferEncoding;
                altPart.Charset = Charset;
                altPart.UnencodeContent = coder.GetBytes(TextBody);

                // No text body but attachments present: bCalRoot false keeps the body out of the
                // tree below.
                if (TextBody.Length == 0 && MimeParts.Count > 0)
                {
                    bCalRoot = false;
                }

                if (calPart != null && bCalRoot)
                {
                    //Add Calendar Part
                    IMimePartPtr pMimePart3 = new MimePart2();
                    pMimePart3.TransferEncoding = BodyEncoding.Encoding8bit;
                    string sCalType = String.Format("text/calendar; charset={0}; method={1}", m_charset, sMethod);
                    pMimePart3.Headers.ReplaceHeader(new HeaderItem2("Content-Type", sCalType));
                    pMimePart3.UnencodeContent = calPart.UnencodeContent;
                    pMimePart3.Charset = Charset;

                    IMimePartPtr pMimePart4 = altPart;
                    altPart = new MimePart2();
                    altPart.MimeParts.Add(pMimePart4);
                    altPart.MimeParts.Add(pMimePart3);
                    altPart.Boundary = String.Format(m_sMailSplitor, "0");
                }
            }

            // Multi-Part/alternative:(text or html or meeting request), attachments and inline attachment sources
            if (m_bRelatedMode)
            {
                if (bCalRoot)
                {
                    IMimePartPtr pMimePart1 = new MimePart2();
                    pMimePart1.MimeParts.Add(altPart);//inline part

                    for (int nn = 0; nn < MimeParts.Count; nn++)//Attachment part
                    {
                        IMimePartPtr mimePart = MimeParts[nn];

                        //if it is source file inline attachments, then add to related part
                        if (mimePart.ContentID.Length > 0)
                        {
                            pMimePart1.MimeParts.Add(mimePart);
                        }
                    }

                    if (pMimePart1.MimeParts.Count > 1)
                    {
                        pMimePart1.Boundary = String.Format(m_sMailSplitor, "2");
                        relatedPart.MimeParts.Add(pMimePart1);
                    }
                    else
                    {
                        relatedPart.MimeParts.Add(altPart);
                    }
                }

                for (int ndi = 0; ndi < MimeParts.Count; ndi++)//Attachment part
                {
                    IMimePartPtr mimePart = MimeParts[ndi];

                    //if it is common attachment, then add to related part
                    if (mimePart.ContentID.Length == 0)
                    {
                        relatedPart.MimeParts.Add(mimePart);
                    }
                }
            }
            else
            {
                // Without related mode, the body comes first and every attachment follows, inline
                // ones included.
                if (bCalRoot)
                {
                    relatedPart.MimeParts.Add(altPart);
                }

                for (int i = 0; i < MimeParts.Count; i++)
                {
                    relatedPart.MimeParts.Add(MimeParts[i]);
                }
            }

            // With no bodies and the .ics as the only attachment, the list holds just that
            // attachment; it is removed and the generated text/calendar part is added instead.
            if (calPart != null && !bCalRoot)
            {
                relatedPart.MimeParts.RemoveAt(0);

                //Add Calendar Part
                IMimePartPtr pMimePart3 = new MimePart2();
                pMimePart3.TransferEncoding = BodyEncoding.Encoding8bit;
                string sCalType = String.Format("text/calendar; charset={0}; method={1}", m_charset, sMethod);
                pMimePart3.Headers.ReplaceHeader(new HeaderItem2("Content-Type", sCalType));
                pMimePart3.UnencodeContent = calPart.UnencodeContent;
                pMimePart3.Charset = Charset;

                relatedPart.MimeParts.Add(pMimePart3);
            }

            // The outer part gets boundary number 1 and the report type.
            relatedPart.ReportType = m_sReportType;
            relatedPart.Boundary = String.Format(m_sMailSplitor, "1");

            // A single child replaces the outer part, so a message without attachments is not
            // wrapped; the boundary and report type set just above are then dropped.
            if (relatedPart.MimeParts.Count == 1)
            {
                relatedPart = relatedPart.MimeParts[0];
            }

            return relatedPart;
        }

        /// <summary>
        /// get mime encoded content bytes
        /// </summary>
        public byte[] EncodedContent
        {
            get
            {
                // Builds a fresh tree on every read, which can also update TextBody and HtmlBody
                // as BuildMime does.
                IMimePartPtr oMime = BuildMime();

                // Sizing and writing are two passes over the same tree; the buffer is allocated
                // once from the size.
                int nMemSize = GetMimePartSize(oMime, true);

                byte[] encodedBytes = null;

                encodedBytes = new byte[nMemSize];
                int index = 0;

                WriteMimePart(oMime, true, ref encodedBytes, ref index);

                return encodedBytes;
            }
        }

        #endregion

        #region From, Sender, To, Cc ,Bcc ....
        /// <summary>
        /// Get or set headers charset
        /// </summary>
        public string Charset
        {
            get
            {
                return m_charset;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("Charset");
                }
                else
                {
                    // GetEncoding throws for an unknown name, so an invalid charset is rejected
                    // before anything is stored; the value is stored in lowercase.
                    Encoding.GetEncoding(value);
                }
                m_charset = value.ToLower();
            }
        }

        /// <summary>
        /// Get or Set sender address.
        /// </summary>
        public MailAddress2 Sender
        {
            get
            {
                return m_sender;
            }
            set
            {
                // Null is rejected so the Address checks in GetCopyHeaders never see null; the
                // other address and list setters follow the same rule.
                if (value == null)
                {
                    throw new ArgumentNullException("Sender");
                }
                m_sender = value;
            }
        }

        /// <summary>
        /// Get or set from address
        /// </summary>
        public MailAddress2 From
        {
            get
            {
                return m_from;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("From");
                }
                m_from = value;
            }
        }

        /// <summary>
        /// Get or set Return path
        /// </summary>
        public MailAddress2 ReturnPath
        {
            get
            {
                return m_returnPath;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("From");
                }
                m_returnPath = value;
            }
        }

        /// <summary>
        /// Receiver collection.
        /// </summary>
        public AddressCollection2 To
        {
            get
            {
                return m_to;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("To");
                }
                m_to = value;
            }
        }

        /// <summary>
        /// CC collection.
        /// </summary>
        public AddressCollection2 Cc
        {
            get
            {
                return m_cc;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("Cc");
                }
                m_cc = value;
            }
        }

        /// <summary>
        /// BCC collection.
        /// </summary>
        public AddressCollection2 Bcc
        {
            get
            {
                return m_bcc;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("Bcc");
                }
                m_bcc = value;
            }
        }

        /// <summary>
        /// Get or set reply to address
        /// </summary>
        public MailAddress2 ReplyTo
        {
            get
            {
                return m_replyTo;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("ReplyTo");
                }

                m_replyTo = value;
            }
        }

        /// <summary>
        /// Gets or sets Subject of message. 
        /// </summary>
        public string Subject
        {
            get
            {
                return m_subject;
            }
            set
            {
                // Null is rejected so the Length tests in BuildMime and GetCopyHeaders are always
                // safe to run; the body setters follow the same rule.
                if (value == null)
                {
                    throw new ArgumentNullException("Subject");
                }
                m_subject = value;
            }
        }

        /// <summary>
        /// Gets or sets text format message body. 
        /// </summary>
        public string TextBody
        {
            get
            {
                return m_sTextBody;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("TextBody");
                }
                m_sTextBody = value;
            }
        }

        /// <summary>
        /// Sets text format message body from a text file.
        /// </summary>
        /// <param name="fileName">text file name which will be imported to email</param>
        /// <param name="options">text importing option</param>
        public IAsyncAction ImportTextBodyAsync(string fileName, TextConvertOptions options)
        {
            // The last error is cleared when the operation starts.
            Func<CancellationToken, Task> taskProvider =
                (token) =>
                {
                    m_sLastErrorMessage = "";
                    return ImportTextBodyAsync_Task(fileName, options);
                };

            return AsyncInfo.Run(taskProvider);
        }

        private async Task ImportTextBodyAsync_Task(string fileName, TextConvertOptions option)
        {
            try
            {
                // The file is decoded with the message charset; with ConvertHtmlToText, the tags
                // are stripped as in convertHtmlToText.
                Encoding coder = Encoding.GetEncoding(m_charset);
                m_sTextBody = await MimeHelper.DownloadTextAsync(fileName, coder);

                if ((option & TextConvertOptions.ConvertHtmlToText) == TextConvertOptions.ConvertHtmlToText)
                {
                    m_sTextBody = convertHtmlToText(m_sTextBody);
                }
            }
            catch (Exception oException)
            {
                m_sLastErrorMessage = oException.Message;
                throw oException;
            }
        }

        #endregion

        #region Html
        /// <summary>
        /// Gets or sets html format message body. 
        /// </summary>
        public string HtmlBody
        {
            get
            {
                return m_sHtmlBody;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("HtmlBody");
                }
                m_sHtmlBody = value;
            }
        }

        /// <summary>
        /// loads the html body from the specified file. 
        /// </summary>
        /// <param name="fileName">the html file name to open</param>
        /// <param name="options">html importing options</param>
        public IAsyncAction ImportHtmlBodyAsync(string fileName, HtmlImportOptions options)
        {
            // The last error is cleared when the operation starts.
            Func<CancellationToken, Task> taskProvider =
                (token) =>
                {
                    m_sLastErrorMessage = "";
                    return ImportHtmlBodyAsync_Task(fileName, options);
                };

            return AsyncInfo.Run(taskProvider);
        }

        private async Task ImportHtmlBodyAsync_Task(string fileName, HtmlImportOptions options)
        {
            try
            {
                // The file is read with the message charset before its pictures and styles are
                // imported.
                Encoding coder = Encoding.GetEncoding(m_charset);
                string sBaseHtml = await MimeHelper.DownloadTextAsync(fileName, coder);

                //insert base to head in the first of html body tag.
                string sHttpPrefix = "http";
                string sBasePath = "";
                char[] separators = new char[] { '\\', '/' };

                // The base path is the part before the last slash: "dir\page.htm" gives "dir". If
                // that slash is the second of a "//" pair, as in a bare http host, the whole name
                // becomes the base.
                int nIndex = fileName.LastIndexOfAny(separators);
                if (nIndex > 0 && fileName[nIndex - 1] == '/')
                {
                    nIndex = -1;
                }

                if (nIndex == -1)
                {
                    sBasePath = fileName;
                }
                else
                {
                    sBasePath = fileName.Substring(0, nIndex);
                }

                // For http sources, a base element with the base path is prepended to the HTML.
                if (string.Compare(fileName, 0, sHttpPrefix, 0, sHttpPrefix.Length, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    sBaseHtml = String.Format("<base href=\"{0}\">", sBasePath) + sBaseHtml;
                }

                // Goes through the public wrapper, so it clears the last error and runs the same
                // tag rewriting as ImportHtmlAsync.
                await ImportHtmlAsync(sBaseHtml, sBasePath, options);
            }
            catch (Exception oException)
            {
                m_sLastErrorMessage = oException.Message;
                throw oException;
            }
        }
        #endregion
    }
}
