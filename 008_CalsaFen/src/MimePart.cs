/*
 * Models one MIME entity: a header list, a body held either as decoded bytes (fContent) or as
 * wire-form bytes (encodedBytes), and a list of child parts. A parser can fill encodedBytes
 * directly. UnencodeContent then decodes it on first read, using the Content-Transfer-Encoding
 * header. EncodedContent goes the other way and caches its output in that same field. Setting
 * Boundary inspects the child parts to choose a multipart Content-Type, so the children and
 * ReportType must be in place first. SaveAsAsync writes the decoded body to a file through the
 * Windows storage APIs.
 */
using System;
using System.Text;
using System.Runtime.InteropServices.WindowsRuntime;

using Windows.Foundation;
using Windows.Storage;
using System.IO;
using System.Threading.Tasks;

namespace CalsaFen
{
    internal sealed class
       MimePart
        : IMimePartPtr
    {
        public MimePart()
        {
            // Seeds the five content headers with empty values. ReplaceHeader only updates keys
            // that already exist, so without this the Boundary and TransferEncoding setters would
            // have no entry to write into.
            InitHeaderFields();
        }

        /// <summary>
        /// Stored and returned only; nothing in this class reads it when encoding.
        /// </summary>
        BodyEncodingType fHeaderEncoding;

        HeaderCollection2 fMimeHeaders = new HeaderCollection2();
        /// <summary>
        /// Child parts. Their count decides whether Boundary rewrites Content-Type and whether the
        /// TransferEncoding setter drops its header.
        /// </summary>
        internal MimePartCollection2 mimeParts = new MimePartCollection2();


        /// <summary>
        /// Charset name passed to Encoding.GetEncoding when EncodedContent turns text back into
        /// bytes.
        /// </summary>
        String fCharset = MimeHelper.DefaultCharset();
        Boolean fIsBodyText = true;
        String fName = "", fContentID = "";


        /// <summary>
        /// An empty array doubles as the signal that no decoded content exists yet, which is what
        /// lets UnencodeContent fall back to decoding encodedBytes.
        /// </summary>
        byte[] fContent = new byte[0];
        /// <summary>
        /// Defaults to quoted-printable for EncodedContent. The Content-Transfer-Encoding header
        /// seeded by InitHeaderFields stays empty until the TransferEncoding setter runs.
        /// </summary>
        MimeTransferEncoding fTransferEncoding = MimeTransferEncoding.EncodingQuotedPrintable;
        String fBoundary = "";
        /// <summary>
        /// Read by the Boundary setter, so it must be set before Boundary to produce
        /// multipart/report.
        /// </summary>
        String fReportType = "";
            
        
        /// <summary>
        /// Holds either raw body bytes from a parsed message awaiting decode, or the cached result
        /// of EncodedContent; null means neither is present.
        /// </summary>
        internal byte[] encodedBytes;

        String fSource = "";

        public BodyEncodingType HeaderEncoding
        {
            get { return fHeaderEncoding; }

            set { fHeaderEncoding = value;  }
        }

        public String Name
        {
            get
            {
                return fName;
            }
            set
            {
                fName = value;
            }
        }

        public String ReportType
        {
            set
            {
                fReportType = value;
            }
            get
            {
                return fReportType;
            }
        }

        public String ContentID
        {
            get
            {
                return fContentID;
            }
            set
            {
                fContentID = value;
            }
        }

        public String Boundary
        {
            get
            {
                return fBoundary;
            }
            set
            {
                // Null is refused before any field changes.
                if (value == null)
                {
                    throw new NullReferenceException();
                }
                fBoundary = value;
                string Type1 = "multipart/mixed";

                // Trims the stored value in place, so a whitespace-only ReportType counts as
                // unset.
                fReportType = fReportType.Trim();
                if (fReportType.Length > 0)
                {
                    Type1 = String.Format("multipart/report;\r\n\treport-type={0}", fReportType);
                }

                int i = 0;

                int nCount = this.MimeParts.Count;

                // With no child parts the new boundary is stored but Content-Type is left
                // unchanged.
                if (nCount == 0)
                {
                    return;
                }
                // Support find signature, related, alternative from content
                for (i = 0; i < nCount; i++)
                {
                    // Scans the children in order and the first rule that fires wins. A signature
                    // part gives multipart/signed, and a part with a Content-ID gives
                    // multipart/related. A text/plain part followed later by text/html or
                    // text/calendar, or a text/html part followed later by text/calendar, gives
                    // multipart/alternative. Example: for children text/plain then text/html, at
                    // i=0 the inner loop finds text/html at j=1, so Type1 becomes
                    // multipart/alternative and the scan stops.
                    IMimePartPtr mimePart1 = this.MimeParts[i];
                    // Matching uses IndexOf on the lower-cased value, so parameters after the
                    // media type, such as a charset, do not prevent a match; a missing header
                    // reads as an empty string.
                    String mimeType1 = ((HeaderCollection2)mimePart1.Headers).GetValueOfKey("Content-Type").ToLower();
                    if (mimeType1.IndexOf("application/x-pkcs7-signature") != -1)
                    {
                        Type1 = "multipart/signed;\r\n\tprotocol=\"application/x-pkcs7-signature\";\r\n\tmicalg=SHA1";
                        break;
                    }
                    else if ((((HeaderCollection2)mimePart1.Headers).GetValueOfKey("Content-ID")).Trim().Length > 0)
                    {
                        Type1 = "multipart/related";
                        break;
                    }
                    else if (mimeType1.IndexOf("text/plain") != -1 && i < nCount - 1)
                    {
                        for(int j=i+1; j<nCount; j++)
                        {
                            IMimePartPtr mimePart2 = this.MimeParts[j];
                            String mimeType2 = ((HeaderCollection2)mimePart2.Headers).GetValueOfKey("Content-Type").ToLower();
                            if(mimeType2.IndexOf("text/html") !=-1 || mimeType2.IndexOf("text/calendar") != -1)
                            {
                                Type1 = "multipart/alternative";
                                break;
                            }
                        }
                    }
                    else if (mimeType1.IndexOf("text/html") != -1 && i < nCount - 1)
                    {
                        for (int j = i + 1; j < nCount; j++)
                        {
                            IMimePartPtr mimePart2 = this.MimeParts[j];
                            String mimeType2 = ((HeaderCollection2)mimePart2.Headers).GetValueOfKey("Content-Type").ToLower();
                            if (mimeType2.IndexOf("text/calendar") != -1)
                            {
                                Type1 = "multipart/alternative";
                                break;
                            }
                        }
                    }

                    // Only an alternative result ends the scan here. When the inner search found
                    // nothing, the outer loop moves on to the next part.
                    if (String.Compare(Type1, "multipart/alternative", StringComparison.OrdinalIgnoreCase) != 0)
                        continue;

                    break;
                }

                // Example: with boundary abc and no rule firing, the value is multipart/mixed;
                // followed by MimeHelper.FoldSeparator and boundary="abc".
                string newBoundary = String.Format("{0};{1}boundary=\"{2}\"", Type1, MimeHelper.FoldSeparator, fBoundary);

                // Overwrites the existing Content-Type entry in place; nothing is added if that
                // entry is absent.
                Headers.ReplaceHeader(new HeaderItem2("Content-Type", newBoundary));
            }
        }

        public byte[] UnencodeContent
        {
            set
            {
                byte[] bnContent = null; 
                // Clearing the cache makes the next EncodedContent call re-encode the new bytes.
                encodedBytes = null;
                if (value == null)
                {
                    throw new System.NullReferenceException();
                }

                // The input is copied, so later changes to the caller's array do not alter the
                // stored body.
                bnContent = new byte[value.Length];
                Buffer.BlockCopy(value, 0, bnContent, 0, value.Length);
                fContent = bnContent;
            }

            get
            {

                // Returns unencoded data
                if (fContent.Length == 0 && encodedBytes != null)
                {
                    // Decoding runs only when no decoded bytes exist but parsed bytes do. The
                    // header value picks the decoder and also sets fTransferEncoding to match.
                    String bodyEncodeType = this.Headers.GetValueOfKey("Content-Transfer-Encoding").Trim();
                    // Only the length of the name is compared, ignoring case, so BASE64 matches;
                    // the other names use the same prefix test.
                    if (String.Compare(bodyEncodeType, 0, "base64", 0, "base64".Length, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        fTransferEncoding = MimeTransferEncoding.EncodingBase64;
                        byte[] base64bytes = null;
                        // The first call runs with a null buffer, and its return value sizes the
                        // array that the second call fills.
                        int nsize = MimeHelper.DecodeBase64Bytes(encodedBytes, ref base64bytes);
                        base64bytes = new byte[nsize];
                        MimeHelper.DecodeBase64Bytes(encodedBytes, ref base64bytes);
                        fContent = base64bytes;
                        encodedBytes = null;
                    }
                    else if (String.Compare(bodyEncodeType, 0, "quoted-printable", 0, "quoted-printable".Length, StringComparison.OrdinalIgnoreCase)  == 0)
                    {
                        fTransferEncoding = MimeTransferEncoding.EncodingQuotedPrintable;
                        byte[] quotteprintablebytes = null;
                        int nsize = MimeHelper.DecodeQuotedPrintable(encodedBytes, ref quotteprintablebytes);
                        quotteprintablebytes = new byte[nsize];
                        MimeHelper.DecodeQuotedPrintable(encodedBytes, ref quotteprintablebytes);
                        fContent = quotteprintablebytes;
                        encodedBytes = null;
                    }
                    else if (String.Compare(bodyEncodeType, 0, "7bit", 0, "7bit".Length, StringComparison.OrdinalIgnoreCase)  == 0)
                    {
                        fTransferEncoding = MimeTransferEncoding.Encoding7bit;
                        fContent = encodedBytes;
                        encodedBytes = null;
                    }
                    else
                    {
                        // An empty or unrecognized header falls through to 8bit, and the bytes are
                        // taken unchanged.
                        fTransferEncoding = MimeTransferEncoding.Encoding8bit;
                        fContent = encodedBytes;
                        encodedBytes = null;
                    }
                }

                return fContent;
            }
        }

        public int EncodedLength
        {
            get
            {
                // Reads EncodedContent, which encodes and caches the body when no bytes are
                // cached.
                return this.EncodedContent.Length;
            }
        }

        public Windows.Foundation.IAsyncAction SaveAsAsync(string fileName, bool bOverwrite)
        {
            // Wraps the Task-based method as a Windows Runtime IAsyncAction; the cancellation
            // token passed in is not used.
            return AsyncInfo.Run((_) => SaveAs2(fileName, bOverwrite));
        }

        async Task SaveAs2(string fileName, bool bOverwrite)
        {
            // The path is split at the last backslash or slash. A name with neither gives index
            // -1, and Substring(0, -1) then throws ArgumentOutOfRangeException.
            int index = fileName.LastIndexOfAny("\\/".ToCharArray());
            string path = fileName.Substring(0, index);
            string name = fileName.Substring(index + 1);
            StorageFolder folder = await StorageFolder.GetFolderFromPathAsync(path);
            // With bOverwrite false, an existing file makes creation fail instead of replacing it.
            StorageFile file
                = await folder.CreateFileAsync(name, bOverwrite ? CreationCollisionOption.ReplaceExisting : CreationCollisionOption.FailIfExists);
            using (var stream = (await file.OpenStreamForWriteAsync()))
            {
                // Writes the decoded body, decoding parsed bytes first if needed, not the
                // transfer-encoded form.
                byte[] pData = this.UnencodeContent;
                stream.Write(pData, 0, pData.Length);
            }
        }

        public byte[] EncodedContent
        {
            get
            {
                // Cached bytes are returned as they are, whether they came from a parser or from
                // an earlier call.
                if(encodedBytes != null)
                {
                    return encodedBytes;
                }

                // GetEncoding runs before the branch, so an unknown charset name throws even when
                // base64 output is requested.
                Encoding encodechar = Encoding.GetEncoding(fCharset);
                string contentstr = "";

                if (TransferEncoding == MimeTransferEncoding.Encoding7bit)
                {
                    // For 7bit and 8bit, the bytes are decoded with the part's charset and folded
                    // to MimeHelper.LineLength with MimeHelper.NewLine. They are then encoded back
                    // with the same charset at the end.
                    string tmpstr = encodechar.GetString(fContent, 0, fContent.Length);
                    contentstr = MimeHelper.FoldString(tmpstr, MimeHelper.LineLength, MimeHelper.NewLine);
                }
                else if (TransferEncoding == MimeTransferEncoding.EncodingQuotedPrintable)
                {
                    contentstr = MimeHelper.EncodeQuotedPrintable(fContent, MimeHelper.LineLength, MimeHelper.NewLine, EncodingKind.EncodingText);
                }
                // Base64 and 8bitNoWrap return their bytes directly and skip the final GetBytes.
                if (TransferEncoding == MimeTransferEncoding.EncodingBase64)
                {
                    encodedBytes = MimeHelper.EncodeBase64Lines(fContent, MimeHelper.LineLength, MimeHelper.NewLine);
                    return encodedBytes;
                }
                else if (TransferEncoding == MimeTransferEncoding.Encoding8bit)
                {
                    string tmpstr = encodechar.GetString(fContent, 0, fContent.Length);
                    contentstr = MimeHelper.FoldString(tmpstr, MimeHelper.LineLength, MimeHelper.NewLine);
                }
                else if (TransferEncoding == MimeTransferEncoding.Encoding8bitNoWrap)
                {
                    // No copy is made: encodedBytes and fContent refer to the same array.
                    encodedBytes = fContent;
                    return encodedBytes;
                }

                // Any encoding value not handled above leaves contentstr empty, so the result is a
                // zero-length array.
                encodedBytes = encodechar.GetBytes(contentstr);

                return encodedBytes;
            }
        }

        public Boolean IsBodyText
        {
            set
            {
                fIsBodyText = value;
            }
            get
            {
                return fIsBodyText;
            }
        }

        public MimeTransferEncoding TransferEncoding
        {
            set
            {
                // Parsed encoded bytes are decoded with the current header before it is rewritten.
                byte[] decoded = UnencodeContent;

                // When child parts exist, the header is removed first, so the ReplaceHeader below
                // finds no entry. The part then carries no Content-Transfer-Encoding header, and
                // only the field records the value.
                int nSum = this.MimeParts.Count;
                if (nSum > 0)
                {
                    this.Headers.RemoveKey("Content-Transfer-Encoding");
                }

                string strEncode = MimeHelper.GetTransferEncodingName(value);

                Headers.ReplaceHeader(new HeaderItem2("Content-Transfer-Encoding", strEncode));

                // EncodedContent reads this field, not the header.
                fTransferEncoding = value;
            }
            get
            {
                return fTransferEncoding;
            }
        }

        public String Charset
        {
            set
            {

                if (value == null)
                {
                    throw new System.ArgumentNullException("Charset");
                }
                else
                {
                    // Resolving the encoding validates the name: an unknown charset throws before
                    // fCharset changes.
                    Encoding encodechar = Encoding.GetEncoding(value);
                }
                // Stored lower-cased, so reading Charset back may differ in case from the value
                // set.
                fCharset = value.ToLower();
            }

            get
            {
                return fCharset;
            }
        }

        void InitHeaderFields()
        {
            HeaderItem2 temp1 = new HeaderItem2("Content-Type", "");
            Headers.Add(temp1);
            temp1 = new HeaderItem2("Content-Transfer-Encoding", "");
            Headers.Add(temp1);
            temp1 = new HeaderItem2("Content-Disposition", "");
            Headers.Add(temp1);
            temp1 = new HeaderItem2("Content-ID", "");
            Headers.Add(temp1);
            temp1 = new HeaderItem2("Content-Location", "");
            Headers.Add(temp1);
        }

        public HeaderCollection2 Headers
        {
            get
            {
                return fMimeHeaders;
            }
        }

        public MimePartCollection2 MimeParts
        {
            get
            {
                return mimeParts;
            }
        }

        /// <summary>
        /// This is the value compared by MimePartCollection2.ExistSource.
        /// </summary>
        public string Source
        {
            get
            {
                return fSource;
            }
        }
    }
}
