// SmtpMail.cs: The class respresents email object

using System;
using System.Linq;
using System.Security.Cryptography;
using Windows.Foundation;
using Windows.Storage;
using Windows.Storage.Streams;

namespace CalsaFen
{
    /// <summary>
    /// Enumeration of transfer encoding type
    /// </summary>
    public enum TransferEncodingType
    {
        Encoding7bit,
        Encoding8bit,
        EncodingQuotedPrintable,
        EncodingBase64,
        Encoding8bitNoWrap
    }

    public interface ISmtpMailClass
    {
    }

    /// <summary>
    /// The class respresents email object
    /// </summary>
    public sealed partial class SmtpMail :
        ISmtpMailClass
    {      
        /// <summary>
        /// Clear all email attachments
        /// </summary>
        public void ClearAttachments()
        {
            this.m_Attachments.Clear();
        }        

        /// <summary>
        /// Remove the specified file from email attachment.
        /// </summary>
        /// <param name="fileName"></param>
        public void RemoveAttachment(string fileName)
        {
            // A null or empty name, or one with no match, leaves the list unchanged without an
            // error.
            if (string.IsNullOrEmpty(fileName))
                return;

            // The match ignores case: both the argument and each RealFileName are lowered before
            // comparing.
            fileName = fileName.ToLower();

            int nIndex = -1;
            int nNumber = this.m_Attachments.Count;
            // Only the first matching attachment is removed, so duplicates with the same name
            // remain after one call.
            for (int ii = 0; ii < nNumber; ii++)
            {
                if (fileName == this.m_Attachments[ii].RealFileName.ToLower())
                {
                    nIndex = ii;
                    break;
                }
            }

            if (nIndex == -1)
                return;

            this.m_Attachments.RemoveAt(nIndex);            
        }       

        /// <summary>
        /// Reset mail object before you send it again
        /// </summary>
        public void Reset()
        {
            // Attachments, text fields and the top-level MIME type are cleared; the Message-ID
            // header is not touched here, so ResetMessageID is a separate call.
            this.m_Attachments.Clear();

            this.m_Message = "";
            this.m_Subject = "";
            this.m_TextBody = "";
            this.m_HtmlBody = "";
            this.m_SenderName = "";
            this.m_SenderAddress = "";
            this.m_ReceiverAddress = "";
            this.m_Body = "";

            this.TopLevelMimeType = MimeType.mixed;
                 
        }

        /// <summary>
        /// Reset Message-ID so that sender server will create
        /// a new unique ID for this email
        /// </summary>
        public void ResetMessageID()
        {
            // With no header there is nothing to remove, so the call returns quietly.
            if (this.MimeMessage.Header == null)
                return;

            // Only the first Message-ID field found is removed.
            int nIndex = this.MimeMessage.Header.FindFieldIndex("Message-ID", false);
            if (nIndex != -1)
                this.MimeMessage.Header.RemoveFieldAt(nIndex);
        }       
    }
}
