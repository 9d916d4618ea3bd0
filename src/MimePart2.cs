/*
 * Represents one MIME body part that keeps its content in two forms: decoded bytes and a cached
 * transfer-encoded byte array, converting between them lazily. Encoded input placed in
 * encodedBytes is decoded on the first read of UnencodeContent, which picks the decoder from the
 * Content-Transfer-Encoding header and then drops the encoded copy. EncodedContent rebuilds the
 * encoded form from the decoded bytes whenever that cache is empty. Setting TransferEncoding
 * decodes first, so the old header still governs decoding. Setting Boundary derives the multipart
 * Content-Type from the child parts, so children and ReportType must be in place before it is set.
 */
using System;
using System.IO;
using System.Text;

namespace CalsaFen
{
    internal sealed class MimePart2 : IMimePartPtr
    {
        /// <summary>
        /// Field initializers run before this body, so the header collection already exists when
        /// CreateHeader fills it.
        /// </summary>
        public MimePart2()
        {
            CreateHeader();
        }

        private TransferEncoding m_HeaderEncoding;

        /// <summary>
        /// Transfer-encoded form of the content; null means EncodedContent must rebuild it, and
        /// when it is set while the decoded array is empty, the next read of UnencodeContent
        /// decodes it.
        /// </summary>
        internal byte[] encodedBytes;

        private HeaderCollection2 mHeaders = new HeaderCollection2();

        internal MimePartCollection2 childParts = new MimePartCollection2();

        private string m_sCharset = MimeHelper.DefaultCharset();

        private bool m_bIsBodyText = true;

        private string m_sName = "";

        private string m_sContentId = "";

        /// <summary>
        /// Starts as an empty array rather than null; an empty array is what lets UnencodeContent
        /// fall back to decoding encodedBytes.
        /// </summary>
        private byte[] m_bUnencodeContent = new byte[0];

        /// <summary>
        /// Defaults to quoted-printable until the TransferEncoding setter or the decode path in
        /// UnencodeContent changes it.
        /// </summary>
        private BodyEncoding m_EncodingMethod = BodyEncoding.EncodingQuotedPrintable;

        private string m_sBoundary = "";

        private string m_sReportType = "";

        string m_sSource = "";

        public TransferEncoding HeaderEncoding
        {
            get
            {
                return m_HeaderEncoding;
            }
            set
            {
                m_HeaderEncoding = value;
            }
        }

        public string Name
        {
            get
            {
                return m_sName;
            }
            set
            {
                m_sName = value;
            }
        }

        public string ReportType
        {
            get
            {
                return m_sReportType;
            }
            set
            {
                m_sReportType = value;
            }
        }

        public string ContentID
        {
            get
            {
                return m_sContentId;
            }
            set
            {
                m_sContentId = value;
            }
        }

        public string Boundary
        {
            get
            {
                return m_sBoundary;
            }
            set
            {
                // A null boundary throws before anything is stored.
                if (value == null)
                {
                    throw new NullReferenceException();
                }

                m_sBoundary = value;

                // Default type when no child part selects a more specific one; ReportType is read
                // here, so it must be set before Boundary to produce multipart/report.
                string sContentType = "multipart/mixed";

                if (m_sReportType.Trim().Length > 0)
                {
                    sContentType = String.Format("multipart/report;\r\n\treport-type={0}", m_sReportType);
                }

                int nCounter = 0;

                int nCount = this.MimeParts.Count;

                // With no children the boundary is stored but the Content-Type header is left
                // unchanged.
                if (nCount == 0)
                {
                    return;
                }

                // Parts are examined in order: a signature part gives multipart/signed, a part
                // with a Content-ID gives multipart/related, and a text part followed later by a
                // matching partner gives multipart/alternative. For example, children [text/html,
                // image/png with a Content-ID] give related at index 1, because the HTML part
                // finds no later text/calendar.
                while (nCounter < nCount)
                {
                    IMimePartPtr mimePart = MimeParts[nCounter];

                    string sCType = mimePart.Headers.GetValueOfKey("Content-Type").ToLower();

                    if (sCType.IndexOf("application/x-pkcs7-signature") != -1)
                    {
                        sContentType = "multipart/signed;\r\n\tprotocol=\"application/x-pkcs7-signature\";\r\n\tmicalg=SHA1";
                        break;
                    }

                    if (mimePart.Headers.GetValueOfKey("Content-ID").Trim().Length > 0)
                    {
                        sContentType = "multipart/related";
                        break;
                    }

                    // A plain-text part leads to alternative only if some later part is HTML
                    // flagged as body text or is a calendar; the last part has nothing after it
                    // and skips this check.
                    if (sCType.IndexOf("text/plain") != -1 && nCounter < nCount - 1)
                    {
                        //check alterenative
                        for (int nPart = nCounter + 1; nPart < nCount; nPart++)
                        {
                            IMimePartPtr nextPart = MimeParts[nPart];
                            string sNextCType = nextPart.Headers.GetValueOfKey("Content-Type").ToLower();

                            if ((sNextCType.IndexOf("text/html") != -1 && nextPart.IsBodyText) ||
                                sNextCType.IndexOf("text/calendar") != -1)
                            {
                                sContentType = "multipart/alternative";
                                break;
                            }
                        }
                    }
                    else if (sCType.IndexOf("text/html") != -1 && nCounter < nCount - 1)
                    {
                        //check alterenative
                        for (int nPart = nCounter + 1; nPart < nCount; nPart++)
                        {
                            IMimePartPtr nextPart = MimeParts[nPart];
                            string sNextCType = nextPart.Headers.GetValueOfKey("Content-Type").ToLower();

                            if (sNextCType.IndexOf("text/calendar") != -1)
                            {
                                sContentType = "multipart/alternative";
                                break;
                            }
                        }
                    }

                    // Stops the scan once alternative is chosen; otherwise later parts are still
                    // checked and can switch the type to signed or related.
                    if (string.Compare(sContentType, "multipart/alternative", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        break;
                    }

                    nCounter++;
                }

                // Example: with boundary b1 and no special parts the value is multipart/mixed;,
                // then MimeHelper's newline, then boundary="b1".
                string sContent = String.Format("{0};{1}boundary=\"{2}\"", sContentType,
                    MimeHelper.NewLine, m_sBoundary);

                this.Headers.ReplaceHeader(new HeaderItem2("Content-Type", sContent));
            }
        }

        public string Source
        {
            get
            {
                return m_sSource;
            }
        }

        public byte[] UnencodeContent
        {
            get
            {
                // Decodes only when no decoded bytes exist yet and an encoded copy is present;
                // otherwise the stored decoded array is returned as is.
                if ((m_bUnencodeContent == null || m_bUnencodeContent.Length == 0) &&
                    encodedBytes != null)
                {
                    String sEncoding = this.Headers.GetValueOfKey("Content-Transfer-Encoding").Trim();
                    // Matching is case-insensitive and by prefix, so BASE64 matches; an empty or
                    // unrecognized header value falls through to the 8bit branch, which keeps the
                    // bytes unchanged.
                    if (string.Compare(sEncoding, 0, "base64", 0, "base64".Length, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        m_EncodingMethod = BodyEncoding.EncodingBase64;
                        byte[] temp = null;
                        // The first decode call's return value sizes the buffer that the second
                        // call fills.
                        temp = new byte[MimeHelper.DecodeBase64Bytes(encodedBytes, ref temp)];
                        MimeHelper.DecodeBase64Bytes(encodedBytes, ref temp);
                        m_bUnencodeContent = temp;
                    }
                    else if (string.Compare(sEncoding, 0, "quoted-printable", 0, "quoted-printable".Length, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        m_EncodingMethod = BodyEncoding.EncodingQuotedPrintable;
                        byte[] temp = null;
                        temp = new byte[MimeHelper.DecodeQuotedPrintable(encodedBytes, ref temp)];
                        MimeHelper.DecodeQuotedPrintable(encodedBytes, ref temp);
                        m_bUnencodeContent = temp;
                    }
                    else if (string.Compare(sEncoding, 0, "7bit", 0, "7bit".Length, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        m_EncodingMethod = BodyEncoding.Encoding7bit;
                        m_bUnencodeContent = encodedBytes;
                    }
                    else
                    {
                        m_EncodingMethod = BodyEncoding.Encoding8bit;
                        m_bUnencodeContent = encodedBytes;
                    }

                    // Dropping the encoded copy means a later EncodedContent read rebuilds it from
                    // the decoded bytes under the current TransferEncoding.
                    encodedBytes = null;
                }

                return m_bUnencodeContent;
            }

            set
            {
                encodedBytes = null;
                if (value == null)
                {
                    throw new NullReferenceException();
                }
                // The input is copied into a new array, so later changes to the caller's array do
                // not reach this part.
                m_bUnencodeContent = new byte[value.Length];
                Buffer.BlockCopy(value, 0, m_bUnencodeContent, 0, value.Length);
            }
        }

        public int EncodedLength
        {
            get
            {
                // reading EncodedContent forces the encoded bytes to be generated; their length is
                // returned
                return this.EncodedContent.Length;
            }
        }

        public Windows.Foundation.IAsyncAction SaveAsAsync(String fileName, Boolean bOverwrite)
        {
            Func<System.Threading.CancellationToken, System.Threading.Tasks.Task> taskProvider =
            (cancellationToken) => this.SaveAsAsyncEx(fileName, bOverwrite);

            return System.Runtime.InteropServices.WindowsRuntime.AsyncInfo.Run(taskProvider);
        }

        private async System.Threading.Tasks.Task SaveAsAsyncEx(string fileName, bool bOverwrite)
        {
            // The path must contain a slash or backslash: with none, nPos is -1 and Substring(0,
            // -1) throws. For C:\out\a.txt the folder is C:\out and the file name is a.txt.
            int nPos = fileName.LastIndexOfAny(@"\/".ToCharArray());

            string sFolder = fileName.Substring(0, nPos);
            string sFileName = fileName.Substring(nPos + 1);

            var storageFolder = await Windows.Storage.StorageFolder.GetFolderFromPathAsync(sFolder);
            // Without overwrite, an existing file makes creation fail instead of being replaced.
            var storageFile = await storageFolder.CreateFileAsync(sFileName, bOverwrite ?
                Windows.Storage.CreationCollisionOption.ReplaceExisting :
                Windows.Storage.CreationCollisionOption.FailIfExists);

            var stream = await storageFile.OpenStreamForWriteAsync();
            byte[] content = this.UnencodeContent; // decode first
            stream.Write(content, 0, content.Length);
            stream.Dispose();
        }

        public byte[] EncodedContent
        {
            get
            {
                // Builds and caches the encoded form only when the cache is empty; it reads the
                // decoded field directly, so encoded bytes that have not been decoded yet are
                // returned untouched.
                if (encodedBytes == null)
                {
                    Encoding enc = Encoding.GetEncoding(m_sCharset);
                    string sContent = "";
                    // The text encodings turn the bytes into a string with the part's charset and
                    // fold its lines; base64 has no case here and is handled after the switch,
                    // straight from the raw bytes.
                    switch (TransferEncoding)
                    {
                        case BodyEncoding.Encoding7bit:
                            sContent = MimeHelper.FoldString(enc.GetString(m_bUnencodeContent, 0, m_bUnencodeContent.Length),
                                MimeHelper.LineLength, MimeHelper.NewLine);
                            break;
                        case BodyEncoding.EncodingQuotedPrintable:
                            sContent = MimeHelper.EncodeQuotedPrintable(m_bUnencodeContent,
                                MimeHelper.LineLength, MimeHelper.NewLine, HeaderEncodingMode.EncodingText);
                            break;
                        case BodyEncoding.Encoding8bit:
                            sContent = MimeHelper.FoldString(enc.GetString(m_bUnencodeContent, 0, m_bUnencodeContent.Length),
                                MimeHelper.LineLength, MimeHelper.NewLine);
                            break;
                        case BodyEncoding.Encoding8bitNoWrap:
                            // No copy is made: the cache and the decoded field then refer to the
                            // same array.
                            encodedBytes = m_bUnencodeContent;
                            return encodedBytes;
                    }

                    if (TransferEncoding == BodyEncoding.EncodingBase64)
                    {
                        encodedBytes = MimeHelper.EncodeBase64Lines(m_bUnencodeContent,
                            MimeHelper.LineLength, MimeHelper.NewLine);
                    }
                    else
                    {
                        // Turns the folded or quoted-printable text back into bytes with the same
                        // charset.
                        encodedBytes = enc.GetBytes(sContent);
                    }
                }

                return encodedBytes;
            }
        }

        public bool IsBodyText
        {
            get
            {
                return m_bIsBodyText;
            }
            set
            {
                m_bIsBodyText = value;
            }
        }

        public BodyEncoding TransferEncoding
        {
            get
            {
                return m_EncodingMethod;
            }
            set
            {
                // Parsed encoded bytes are decoded with the current header before it is rewritten.
                byte[] decoded = UnencodeContent;

                int nCount = this.MimeParts.Count;
                while (nCount-- > 0)
                {
                    this.Headers.RemoveKey("Content-Transfer-Encoding");
                }

                // ReplaceHeader keeps one Content-Transfer-Encoding header matching the new
                // encoding; parsed encodedBytes were decoded above, which cleared them.
                string sEncoding = MimeHelper.GetTransferEncodingName(value);
                this.Headers.ReplaceHeader(new HeaderItem2("Content-Transfer-Encoding", sEncoding));

                // EncodedContent reads this value the next time it rebuilds the encoded bytes.
                m_EncodingMethod = value;
            }
        }

        public string Charset
        {
            get
            {
                return m_sCharset;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("Charset");
                }

                // Encoding.GetEncoding throws for an unsupported name, so an invalid charset is
                // rejected before it replaces the stored one.
                Encoding enc = Encoding.GetEncoding(value);

                // Stored lowercased, so UTF-8 is kept as utf-8.
                m_sCharset = value.ToLower();
            }
        }

        /// <summary>
        /// Adds the five content headers with empty values, so every part starts with the same
        /// header set that Boundary and TransferEncoding later update through ReplaceHeader.
        /// </summary>
        private void CreateHeader()
        {
            HeaderItem2 header;

            header = new HeaderItem2("Content-Type", "");
            this.Headers.Add(header);

            header = new HeaderItem2("Content-Transfer-Encoding", "");
            this.Headers.Add(header);

            header = new HeaderItem2("Content-Disposition", "");
            this.Headers.Add(header);

            header = new HeaderItem2("Content-ID", "");
            this.Headers.Add(header);

            header = new HeaderItem2("Content-Location", "");
            this.Headers.Add(header);
        }

        public HeaderCollection2 Headers
        {
            get
            {
                return mHeaders;
            }
        }

        public MimePartCollection2 MimeParts
        {
            get
            {
                return childParts;
            }
        }
    }
}
