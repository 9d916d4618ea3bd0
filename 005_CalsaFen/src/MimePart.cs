/*
 * Models one MIME body part. It keeps the body both as transfer-encoded bytes (RawContent) and as
 * decoded bytes, converts between the two lazily, and holds a header list and a list of child
 * parts. The first read of UnencodeContent decodes the body as base64, quoted-printable or
 * pass-through, chosen from the Content-Transfer-Encoding header, and then drops RawContent.
 * EncodedContent goes the other way: it encodes the decoded bytes using TransferEncoding and
 * Charset and caches the result in RawContent. Setting Boundary reads the current children's
 * headers to write a multipart Content-Type, so children must be added before Boundary is set.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;

namespace CalsaFen
{
    [Windows.Foundation.Metadata.VersionAttribute(117637123u)]
    [Windows.Foundation.Metadata.ActivatableAttribute(117637123u)]
    internal sealed class MimePart : IMimePartPtr
    {
        /// <summary>
        /// Charset name that EncodedContent uses to read 7bit/8bit bytes as text and to turn the
        /// folded or quoted-printable text back into bytes; the Charset setter stores it
        /// lowercased.
        /// </summary>
        string unencodeCharset = MimeHelper.DefaultCharset();
        bool isBodyText = true;

        TransferEncoding addrCharset;

        internal MimePartCollection2 PartCollection = new MimePartCollection2();
        
        string strName = "";
        string strContentID = "";
        
        /// <summary>
        /// Decoded body bytes. The array starts empty, not null, and the UnencodeContent getter
        /// only tries to decode from RawContent while it is empty.
        /// </summary>
        byte[] unencodeBytes = new byte[0];

        /// <summary>
        /// The UnencodeContent getter sets this field straight from the header without touching the
        /// header list, while the TransferEncoding setter also rewrites the header.
        /// </summary>
        BodyEncoding encodingType = BodyEncoding.EncodingQuotedPrintable;

        string boundary = "";
        string reportType = "";

        string source = "";

        /// <summary>
        /// Transfer-encoded body. While it is non-null, EncodedContent returns it unchanged. The
        /// UnencodeContent getter clears it after decoding, and the UnencodeContent setter clears
        /// it so the next EncodedContent call re-encodes.
        /// </summary>
        internal byte[] RawContent;

        /// <summary>
        /// All field initializers, including headerColl declared further down, run before this
        /// body, so Headers already exists when InitHeader adds to it.
        /// </summary>
        public MimePart()
        {
            this.InitHeader();
        }
        
        public TransferEncoding HeaderEncoding
        {
            get
            {
                return this.addrCharset;
            }
            set
            {
                this.addrCharset = value;
            }
        }

        public string Name
        {
            get
            {
                return this.strName;
            }
            set
            {
                this.strName = value;
            }
        }

        public string ReportType
        {
            get
            {
                return this.reportType;
            }
            set
            {
                this.reportType = value;
            }
        }

        public string ContentID
        {
            get
            {
                return this.strContentID;
            }
            set
            {
                this.strContentID = value;
            }
        }

        public string Boundary
        {
            get
            {
                return this.boundary;
            }
            set
            {
                if (value == null)
                {
                    throw new NullReferenceException();
                }

                this.boundary = value;

                // Starting value is multipart/mixed, or multipart/report carrying the report type;
                // the trimmed report type is also written back to the field.
                String strContentType = "multipart/mixed";
                this.reportType = reportType.Trim();

                if (this.reportType.Length > 0)
                {
                    strContentType = String.Format("multipart/report;\r\n\treport-type={0}", this.reportType);
                }

                int i = 0;
                int count = this.MimeParts.Count;
                // With no children the boundary is stored, but the Content-Type header is left as
                // it was.
                if (count == 0)
                {
                    return;
                }
                // Determine Content-Type by child parts

                for (i = 0; i < count; i++)
                {
                    // Children are scanned in order and the first decisive child wins. For
                    // example, [text/html, image with Content-ID] passes index 0, which has no
                    // calendar after it, and stops at index 1 with multipart/related. [text/plain,
                    // text/html with IsBodyText] stops at index 0 with multipart/alternative.
                    IMimePartPtr sub = this.MimeParts[i];

                    String strPartContentType = ((HeaderList)sub.Headers).GetValueOfKey("Content-Type").ToLower();
                    // These are substring tests on the lowercased value, so parameters after the
                    // type, such as a charset, do not prevent a match.
                    if (strPartContentType.IndexOf("application/x-pkcs7-signature") != -1)
                    {
                        // Digital Signed
                        strContentType = "multipart/signed;\r\n\tprotocol=\"application/x-pkcs7-signature\";\r\n\tmicalg=SHA1";
                        break;
                    }

                    String strPartContentId = ((HeaderList)sub.Headers).GetValueOfKey("Content-ID").Trim();
                    if (strPartContentId.Length > 0)
                    {
                        // Inline resource
                        strContentType = "multipart/related";
                        break;
                    }
                    else if (strPartContentType.IndexOf("text/plain") != -1)
                    {
                        // A text/plain part in last position has nothing after it to pair with, so
                        // the scan moves on to the next child.
                        if (i >= count - 1)
                        {
                            continue;
                        }

                        // Text + HTML Mixed
                        for (int j = i + 1; j < count; j++)
                        {
                            IMimePartPtr nextsub = this.MimeParts[j];
                            String strNextPartContentType = ((HeaderList)nextsub.Headers).GetValueOfKey("Content-Type").ToLower();
                            // An HTML partner only counts if it is a body part (IsBodyText); a
                            // calendar part counts whatever its IsBodyText value.
                            if ((strNextPartContentType.IndexOf("text/html") != -1 && nextsub.IsBodyText)
                                || strNextPartContentType.IndexOf("text/calendar") != -1)
                            {
                                strContentType = "multipart/alternative";
                                break;
                            }
                        }

                        // The outer scan stops only if a partner was found; otherwise later
                        // children are still checked.
                        if (string.Compare(strContentType, "multipart/alternative", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            break;
                        }
                    }
                    else if (strPartContentType.IndexOf("text/html") != -1)
                    {
                        if (i >= count - 1)
                        {
                            continue;
                        }
                        for (int j = i + 1; j < count; j++)
                        {
                            // HTML + Calendar
                            IMimePartPtr nextsub = this.MimeParts[j];
                            String strNextPartContentType = ((HeaderList)nextsub.Headers).GetValueOfKey("Content-Type").ToLower();
                            if (strNextPartContentType.IndexOf("text/calendar") != -1)
                            {
                                strContentType = "multipart/alternative";
                                break;
                            }
                        }
                        if (string.Compare(strContentType, "multipart/alternative", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            break;
                        }
                    }
                }

                // Produces "type;" then FoldSeparator then boundary="value", and this replaces the
                // Content-Type header.
                String strContentType2 = String.Format("{0};{1}boundary=\"{2}\"", strContentType, MimeHelper.FoldSeparator, this.boundary);
                this.Headers.ReplaceHeader(new HeaderEntry("Content-Type", strContentType2));
            }
        }

        public string Source
        {
            get
            {
                return source;
            }
        }

        public byte[] UnencodeContent
        {
            get
            {
                // Decoding runs only while the decoded buffer is null or empty and RawContent is
                // set; later reads return the cached decoded bytes.
                if (unencodeBytes == null || unencodeBytes.Length == 0)
                {
                    if (this.RawContent != null)
                    {
                        // Each branch is a case-insensitive prefix test on the trimmed value, so
                        // "BASE64" matches. A value that matches no branch, including an empty
                        // header, is treated as 8bit and passed through unchanged.
                        string strEncoding = Headers.GetValueOfKey("Content-Transfer-Encoding").Trim();
                        if (string.Compare(strEncoding, 0, "base64", 0, "base64".Length, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            encodingType = BodyEncoding.EncodingBase64;

                            System.Byte[] decoded = null;
                            // The first call's return value sets the length of the buffer that the
                            // second call fills; the first call's output is not kept.
                            int iDecoded = MimeHelper.DecodeBase64Bytes(this.RawContent, ref decoded);
                            decoded = new byte[iDecoded];
                            MimeHelper.DecodeBase64Bytes(this.RawContent, ref decoded);
                            this.unencodeBytes = decoded;
                        }
                        else if (string.Compare(strEncoding, 0, "quoted-printable", 0, "quoted-printable".Length, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            encodingType = BodyEncoding.EncodingQuotedPrintable;

                            System.Byte[] decoded = null;
                            int iDecoded = MimeHelper.DecodeQuotedPrintable(RawContent, ref decoded);

                            decoded = new byte[iDecoded];
                            MimeHelper.DecodeQuotedPrintable(RawContent, ref decoded);
                            this.unencodeBytes = decoded;
                        }
                        else if (string.Compare(strEncoding, 0, "7bit", 0, "7bit".Length, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            encodingType = BodyEncoding.Encoding7bit;
                            // The 7bit and 8bit branches keep the RawContent array itself rather
                            // than a copy.
                            this.unencodeBytes = RawContent;
                        }
                        else
                        {
                            encodingType = BodyEncoding.Encoding8bit;
                            this.unencodeBytes = RawContent;
                        }
                        // With RawContent dropped, the next EncodedContent call re-encodes from
                        // unencodeBytes using encodingType.
                        RawContent = null;
                    }
                }
                return this.unencodeBytes;
            }

            set
            {
                // RawContent is cleared before the null check, so even a rejected null assignment
                // discards the cached encoded bytes.
                this.RawContent = null;

                if (value == null)
                {
                    throw new NullReferenceException();
                }

                // The value is copied, so later changes to the caller's array do not affect this
                // part.
                this.unencodeBytes = new byte[value.Length];

                System.Buffer.BlockCopy(value, 0, this.unencodeBytes, 0, value.Length); ;
            }
        }

        public int EncodedLength
        {
            get
            {
                // Reading this length may compute EncodedContent and cache it in RawContent.
                return EncodedContent.Length;
            }
        }

        public Windows.Foundation.IAsyncAction SaveAsAsync(string fileName, bool bOverwrite)
        {
            // Wraps the Task-based save as a Windows Runtime IAsyncAction; the cancellation token
            // is not passed to the save.
            return System.Runtime.InteropServices.WindowsRuntime.AsyncInfo.Run((System.Threading.CancellationToken cancellationToken) => {return SaveToFileAsync(fileName, bOverwrite);});
        }

        private async Task SaveToFileAsync(string strFile, bool overwrite)
        {
            // Splits the path at the last '\' or '/': C:\out\a.txt gives the folder C:\out and the
            // file a.txt.
            int separatorIndex = strFile.LastIndexOfAny("\\/".ToCharArray());
            string folderPath = strFile.Substring(0, separatorIndex);
            string fileNameOnly = strFile.Substring(separatorIndex + 1);

            Windows.Storage.StorageFolder targetFolder = await Windows.Storage.StorageFolder.GetFolderFromPathAsync(folderPath);
            Windows.Storage.StorageFile targetFile = await targetFolder.CreateFileAsync(fileNameOnly,
                overwrite ? Windows.Storage.CreationCollisionOption.ReplaceExisting : Windows.Storage.CreationCollisionOption.FailIfExists);
            Stream outputStream = await targetFile.OpenStreamForWriteAsync();

            // Writes the decoded body, not its transfer-encoded form.
            byte[] bytes = this.UnencodeContent;
            outputStream.Write(bytes, 0, bytes.Length);
            outputStream.Dispose();
        }

        public byte[] EncodedContent
        {
            get
            {
                // A cached or received encoded body is returned as it is, so changing
                // TransferEncoding or Charset afterwards has no effect until UnencodeContent is
                // assigned.
                if (RawContent != null)
                {
                    return RawContent;
                }

                System.Text.Encoding encoding = System.Text.Encoding.GetEncoding(this.unencodeCharset);

                string strContent = "";

                string strUnencode = "";
                // 7bit and 8bit bodies are read as text in the charset and then folded to
                // MimeHelper.LineLength; quoted-printable encodes the bytes directly.
                switch (TransferEncoding)
                {
                    case BodyEncoding.Encoding7bit:
                        strUnencode = encoding.GetString(this.unencodeBytes, 0, this.unencodeBytes.Length);
                        strContent = MimeHelper.FoldString(strUnencode, MimeHelper.LineLength, MimeHelper.NewLine);
                        break;
                    case BodyEncoding.EncodingQuotedPrintable:
                        strContent = MimeHelper.EncodeQuotedPrintable(this.unencodeBytes, MimeHelper.LineLength, MimeHelper.NewLine, HeaderEncodingMode.EncodingText);
                        break;
                    case BodyEncoding.Encoding8bit:
                        strUnencode = encoding.GetString(this.unencodeBytes, 0, this.unencodeBytes.Length);
                        strContent = MimeHelper.FoldString(strUnencode, MimeHelper.LineLength, MimeHelper.NewLine);
                        break;
                    case BodyEncoding.Encoding8bitNoWrap:
                        // No folding is done here: the decoded array itself becomes RawContent, so
                        // both fields point to the same array.
                        RawContent = this.unencodeBytes;
                        return this.RawContent;
                    default:
                        break;
                }

                // Base64 has no case in the switch and is handled here, producing bytes directly
                // instead of going through strContent.
                if (TransferEncoding == BodyEncoding.EncodingBase64)
                {
                    this.RawContent = MimeHelper.EncodeBase64Lines(this.unencodeBytes, MimeHelper.LineLength, MimeHelper.NewLine);
                }
                else
                {
                    // For an encoding value that no case handles, strContent stays empty and
                    // RawContent becomes an empty array.
                    this.RawContent = encoding.GetBytes(strContent);
                }
                return this.RawContent;
            }
        }

        public bool IsBodyText
        {
            get
            {
                return this.isBodyText;
            }
            set
            {
                this.isBodyText = value;
            }
        }

        public BodyEncoding TransferEncoding
        {
            get
            {
                return encodingType;
            }
            set
            {
                // For a part with children, the existing Content-Transfer-Encoding header is
                // removed before ReplaceHeader writes the new name.
                int count = this.MimeParts.Count;
                if (count > 0)
                {
                    this.Headers.RemoveKey("Content-Transfer-Encoding");
                }

                String strEncoding = MimeHelper.GetTransferEncodingName(value);
                this.Headers.ReplaceHeader(new HeaderEntry("Content-Transfer-Encoding", strEncoding));
                // Only the header and the field change; a RawContent that is already cached is not
                // re-encoded.
                this.encodingType = value;
            }
        }

        public string Charset
        {
            get
            {
                return this.unencodeCharset;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("Charset");
                }

                // GetEncoding throws for an unsupported name, so an invalid charset is rejected
                // before the field changes; the returned Encoding object is not kept.
                System.Text.Encoding encoding = System.Text.Encoding.GetEncoding(value);
                this.unencodeCharset = value.ToLower();
            }
        }

        // Set default header
        void InitHeader()
        {                        
            // Creates the five Content-* headers up front with empty values, in this fixed order.
            HeaderEntry defaultHeader = new HeaderEntry("Content-Type", "");                  
            this.Headers.Add(defaultHeader);
            defaultHeader = new HeaderEntry("Content-Transfer-Encoding", "");                  
            this.Headers.Add(defaultHeader);
            defaultHeader = new HeaderEntry("Content-Disposition", "");                  
            this.Headers.Add(defaultHeader);
            defaultHeader = new HeaderEntry("Content-ID", "");                  
            this.Headers.Add(defaultHeader);
            defaultHeader = new HeaderEntry("Content-Location", "");                  
            this.Headers.Add(defaultHeader);
        }

	    private HeaderList headerColl = new HeaderList();
        public HeaderList Headers
        {
            get
            {
                return headerColl;
            }
        }

        public MimePartCollection2 MimeParts 
        {
            get
            {
                return PartCollection;
            }
        }
    }
}
