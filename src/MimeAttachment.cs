namespace CalsaFen
{
    using System;
    using System.IO;
    using System.Runtime.InteropServices.WindowsRuntime;
    using Windows.Foundation;
    using Windows.Foundation.Metadata;
    using Windows.Storage;
    using Windows.Storage.Streams;

    /// <summary>	
    /// An attachment within a mail message.
    /// </summary>
    [VersionAttribute(0x07030003u)]
    [ActivatableAttribute(0x07030003u)]
    internal sealed class MimeAttachment : IMimePartPtr, IAttachmentClass
    {
        /// <summary>
        /// Set only while content is being loaded and after it has been copied in; it is false
        /// while a load is running.
        /// </summary>
        bool m_bReady;
        HeaderCollection2 m_headers;
        internal MimePartCollection2 mimeParts;
        /// <summary>
        /// Raw attachment bytes. EncodedContent encodes from this array, and UnencodeContent fills
        /// it from encodedContentBytes when it is empty or null.
        /// </summary>
        byte[] m_binDecodedContent;
        /// <summary>
        /// Cache of the encoded form, and also the holder of received content that has not been
        /// decoded yet. Anything that changes the raw bytes sets it to null so the next read
        /// encodes again.
        /// </summary>
        internal byte[] encodedContentBytes;

        /// <summary>
        /// An attachment within a mail message.
        /// </summary>
        public MimeAttachment()
        {
            m_strPath = "";
            m_headers = new HeaderCollection2();
            mimeParts = new MimePartCollection2();          			
            m_charset = MimeHelper.DefaultCharset();
           
            m_strFileName = "";
            m_strContentID = "";
            m_binDecodedContent = new byte[0];
            m_TransferEncoding = BodyEncoding.EncodingBase64;
            m_strBoundary = "";
            m_strReportType = "";
            m_strSource = "";
            
            // InitHeader must run before the Content-Transfer-Encoding header is set, because it
            // adds that key with an empty value.
            InitHeader();
            m_TransferEncoding = BodyEncoding.EncodingBase64;
            m_headers.ReplaceHeader(new HeaderItem2("Content-Transfer-Encoding", "base64"));
                                    
        }
        TransferEncoding m_NameEncoding;
        /// <summary>	
        /// Encoding of the attachment name in headers.
        /// </summary>
        public TransferEncoding HeaderEncoding
        {
            get
            {
                return m_NameEncoding;
            }
            set
            {
                m_NameEncoding = value;
            }
        }

        
        BodyEncoding m_TransferEncoding;
        /// <summary>	
        /// Attachment content encoding.		
        /// </summary>
        public BodyEncoding TransferEncoding
        {
            get
            {
                return m_TransferEncoding;
            }
            set
            {
                // Received encoded bytes are decoded with the current header before it is rewritten.
                byte[] decoded = UnencodeContent;

                switch (value)
                {
                    case BodyEncoding.Encoding8bitNoWrap:
                        m_TransferEncoding = BodyEncoding.Encoding8bitNoWrap;
                        m_headers.ReplaceHeader("Content-Transfer-Encoding", "");
                        break;

                    case BodyEncoding.EncodingQuotedPrintable:
                        m_TransferEncoding = BodyEncoding.EncodingQuotedPrintable;
                        m_headers.ReplaceHeader(new HeaderItem2("Content-Transfer-Encoding", "quoted-printable"));
                        break;

                    case BodyEncoding.EncodingBase64:
                    default:
                        m_TransferEncoding = BodyEncoding.EncodingBase64;
                        m_headers.ReplaceHeader(new HeaderItem2("Content-Transfer-Encoding", "base64"));
                        break;
                }

                // The cache is dropped only when there are raw bytes to encode again; received
                // encoded bytes were already decoded above, which cleared them.
                if (m_binDecodedContent != null)
                {
                    if (m_binDecodedContent.Length > 0)
                    {
                        encodedContentBytes = null; // free to memory
                    }
                }
            }
        }

        string m_strFileName;
        /// <summary>
        /// Attachment file name.
        /// </summary>
        public string Name
        {
            get
            {
                // The name is worked out once from the headers and then stored, so later header
                // changes do not affect it. Sources, in order: the Content-Disposition filename,
                // then the Content-Type name, then the Content-Location value.
                if (m_strFileName.Length == 0)
                {
                    int nHeader = m_headers.SearchKey("Content-Disposition");
                    if (nHeader != -1)
                    {
                        HeaderItem2 hi = m_headers[nHeader];
                        m_strFileName = hi.SubValue("filename");
                    }

                    if (m_strFileName.Length <= 0)
                    {
                        nHeader = m_headers.SearchKey("Content-Type");
                        if (nHeader != -1)
                        {
                            HeaderItem2 hi = m_headers[nHeader];
                            m_strFileName = hi.SubValue("name");
                        }

                        if (m_strFileName.Length <= 0)
                        {
                            nHeader = m_headers.SearchKey("Content-Location");
                            if (nHeader != -1)
                            {
                                HeaderItem2 hi = m_headers[nHeader];
                                m_strFileName = hi.SubValue(null);
                            }
                        }
                    }

                    if (m_strFileName.Length > 0)
                    {
                        m_strFileName = MimeHelper.DecodeMimeHeader((ByteCursor)m_strFileName, Charset);

                        // remove folders from file name
                        int nSlash = m_strFileName.LastIndexOfAny("/\\".ToCharArray());
                        if (nSlash != -1)
                        {
                            m_strFileName = m_strFileName.Substring(nSlash + 1);
                        }
                    }

                    // trim
                    m_strFileName = m_strFileName.Trim(" \t\r\n".ToCharArray());

                    // Remove char not supported in file name.
                    // All of \/:*?"<>| should not be contained in file name.
                    for (int nIndex = m_strFileName.IndexOfAny(":<>?*|\\/\"".ToCharArray()); nIndex != -1; )
                    {
                        m_strFileName = m_strFileName.Replace(m_strFileName[nIndex], '_');
                        nIndex = m_strFileName.IndexOfAny(":<>?*|\\/\"".ToCharArray());
                    }
                }

                return m_strFileName;
            }
            set
            {
                // Null is rejected here. Any folder part is cut at the last '/' or '\', so
                // "dir\\x.pdf" becomes "x.pdf".
                if (value == null)
                {
                    throw new NullReferenceException();
                }
                {
                    char[] pattern = { '\\', '/' };
                    int nIndex;

                    nIndex = value.LastIndexOfAny(pattern);
                    if (nIndex == -1)
                    {
                        m_strFileName = value.Trim();
                    }
                    else
                    {
                        // remove folder
                        m_strFileName = value.Substring(nIndex + 1).Trim();
                    }
                }

                // Content-Type is taken from the file name. For example, a .png name gets the type
                // GetMimeType returns for it, with the encoded name added as a parameter.
                string strContentType = MimeHelper.GetMimeType(m_strFileName);
                string szName = MimeHelper.EncodeMimeHeader(m_strFileName, Charset, m_NameEncoding);
                string strTypeValue = strContentType + ";" + MimeHelper.FoldSeparator
                        + "name=\"" + szName + "\"";

                string strDisposition = "attachment" + ";" + MimeHelper.FoldSeparator
                        + "filename=\"" + szName + "\"";

                Headers.ReplaceHeader(new HeaderItem2("Content-Type", strTypeValue));

                // For inline objects, we assume that you intend
                // for the object to be displayed within the
                // body of the message (the normal viewing
                // position for most messages encoded in
                // Multipurpose Internet Mail Extensions
                // [MIME]), unless there is a Content-ID header
                // present, in which case you intend for it to
                // act as a MIME header only, not to be
                // displayed in the body of the message.
                //
                // For attach, we assume that you intend for
                // the object to be displayed as a placeholder,
                // such as an icon for a picture, and that the
                // subject of the message can provide
                // information about how to access the actual
                // attachment if desired.
                if (Headers.GetValueOfKey("Content-ID").Length == 0)
                {
                    Headers.ReplaceHeader(new HeaderItem2("Content-Disposition", strDisposition));
                }
            }
        }

        string m_strPath;

        public string get_Path()
        {
            return m_strPath;
        }

        string m_strContentID;
        /// <summary>	
        /// Content ID of attachment. 		
        /// </summary>
        public string ContentID
        {
            get
            {
                return m_strContentID;
            }
            set
            {
                if (value == null)
                {
                    throw new NullReferenceException();
                }
                // An empty ID is ignored and leaves the existing headers as they are.
                if (value.Length == 0)
                {
                    return;
                }

                //
                // This indicates the id in content-ID should appeared in < >
                string strContentID = "<" + value + ">";

                // The Content-ID header
                Headers.ReplaceHeader(new HeaderItem2("Content-ID", strContentID));

                // For inline objects, we assume that you intend
                // for the object to be displayed within the
                // body of the message (the normal viewing
                // position for most messages encoded in
                // Multipurpose Internet Mail Extensions
                // [MIME]), unless there is a Content-ID header
                // present, in which case you intend for it to
                // act as a MIME header only, not to be
                // displayed in the body of the message.
                //
                // For attach, we assume that you intend for
                // the object to be displayed as a placeholder,
                // such as an icon for a picture, and that the
                // subject of the message can provide
                // information about how to access the actual
                // attachment if desired.
                Headers.RemoveKey("Content-Disposition");
                Headers.ReplaceHeader(new HeaderItem2("Content-Disposition", "inline"));

                m_strContentID = value;
            }
        }

        

        /// <summary>	
        /// Get MIME encoded attachment length.		
        /// </summary>			
        public int EncodedLength
        {
            get
            {
                // Reading the length makes the content encoded and cached as a side effect.
                if (encodedContentBytes == null)
                {
                    byte[] encodeContent = this.EncodedContent; // lazy encoding
                }

                return encodedContentBytes.Length;
            }
        }
        
        /// <summary>	
        /// Get MIME encoded attachment content.	
        /// </summary>			
        public byte[] EncodedContent
        {
            get
            {
                // The cached bytes are returned until something sets encodedContentBytes to null.
                if (encodedContentBytes != null)
                {
                    return encodedContentBytes;
                }
                System.Text.Encoding encoding = System.Text.Encoding.GetEncoding(m_charset);

            string strAttachment = "";
            switch (TransferEncoding)
            {
                case BodyEncoding.EncodingQuotedPrintable:	// QuotedPrintable encoding		
                    strAttachment = MimeHelper.EncodeQuotedPrintable(m_binDecodedContent,
                        MimeHelper.LineLength,
                        MimeHelper.NewLine, HeaderEncodingMode.EncodingText);
                    break;

                // 8bit returns the same array as the raw content, not a copy.
                case BodyEncoding.Encoding8bitNoWrap:
                    // 8bit encoding
                    encodedContentBytes = m_binDecodedContent;
                    return encodedContentBytes;

                case BodyEncoding.EncodingBase64: // Base64 encoding
                    break; // pass to base64 encoding

                // Any other value, such as 7bit, is changed to base64 here. Setting the property
                // also updates the Content-Transfer-Encoding header.
                default:	// Base64 encoding
                    TransferEncoding = BodyEncoding.EncodingBase64;
                    break;
            }

            if (TransferEncoding == BodyEncoding.EncodingBase64)
            {
                // Base64 encoding
                encodedContentBytes = MimeHelper.EncodeBase64Lines(m_binDecodedContent,
                    MimeHelper.LineLength,
                    MimeHelper.NewLine);
                return encodedContentBytes;
            }

            //Simple attachment.
            encodedContentBytes = encoding.GetBytes(strAttachment);
                return encodedContentBytes;
            }
        }

        /// <summary>	
        /// Get MIME encoded attachment. 
        /// <see cref="CalsaFen.MimeAttachment.EncodedContent"/>
        /// </summary>			
        public override string ToString()
        {
            System.Text.StringBuilder str = new System.Text.StringBuilder();
            str.Append(Headers.ToString()); // header						
            str.Append(MimeHelper.NewLine); // empty line
            // The encoded content is read as UTF-8. Base64 and quoted-printable output are ASCII,
            // so the bytes stay the same; raw 8bit bytes may not.
            str.Append(System.Text.Encoding.UTF8.GetString(this.EncodedContent,0, this.EncodedContent.Length));				
            return str.ToString();
        }

        /// <summary>	
        /// Async methid to load file 	
        /// </summary>
        /// <param name="fileName">file name</param>
        public IAsyncAction LoadAsync(String fileName)
        {
            return LoadAsyncInternal(fileName).AsAsyncAction();
        }

        private async System.Threading.Tasks.Task LoadAsyncInternal(string fileName)
        {
            encodedContentBytes = null;

            // The match is on the prefix without regard to case, so both http and https addresses
            // are downloaded.
            if (fileName.StartsWith("http", StringComparison.OrdinalIgnoreCase))
            {
                await LoadUrlAsync(fileName);
                m_strSource = fileName;
                return;
            }

            // put master 
            if (fileName.IndexOf(":") == -1
                && fileName.Length > 0)
            {
                if (fileName[0] == '/')
                {
                    fileName = "ms-appx://" + fileName;
                }
                else
                {
                    fileName = "ms-appx:///" + fileName;
                }
            }

            m_bReady = false;          
            StorageFile storageFile = null;
            // Any "ms-" URI goes through the application URI API, which needs forward slashes.
            // Everything else is treated as a file system path with backslashes.
            bool bAppData = (String.Compare(fileName, 0, "ms-", 0, "ms-".Length, StringComparison.OrdinalIgnoreCase) == 0);
            if (bAppData)
            {
                fileName = fileName.Replace('\\', '/');

                storageFile = await StorageFile.GetFileFromApplicationUriAsync(
                      new Uri(fileName));
            }
            else
            {
                fileName = fileName.Replace('/', '\\');
                storageFile = await StorageFile.GetFileFromPathAsync(fileName);
            }

            var someBuffer = await FileIO.ReadBufferAsync(storageFile);
            IBuffer readIBuffer = someBuffer;
            DataReader someBufferReader = Windows.Storage.Streams.DataReader.FromBuffer(readIBuffer);
            m_binDecodedContent = new byte[readIBuffer.Length];
            someBufferReader.ReadBytes(m_binDecodedContent);
            someBufferReader.Dispose();

            m_bReady = true;

            // Name is set after the bytes are read. Its setter fills Content-Type and
            // Content-Disposition from the file name, with the folder part removed.
            Name = fileName;

            this.m_strPath = fileName;
            this.m_strSource = fileName;
        }

        private async System.Threading.Tasks.Task LoadUrlAsync(String uri)
        {
            m_bReady = false;
            System.Net.WebRequest request = System.Net.WebRequest.Create(uri);
            System.Net.WebResponse response = await request.GetResponseAsync();
            System.IO.Stream stm = response.GetResponseStream();            
            // A length of 0 makes ReadStreamAsync use its default starting size.
            byte[] downloadedBytes = await MimeAttachment.ReadStreamAsync(stm, 0);

            this.m_binDecodedContent = downloadedBytes;
            this.encodedContentBytes = null;

            stm.Dispose();
            // For a URL, Name keeps only the text after the last slash, query string included.
            Name = uri;            
            m_strPath = uri;
        }

        /// <summary>
        /// Async method to read all to buff from stream.
        /// </summary>
        /// <param name="stm"></param>
        /// <param name="nBuffLen"></param>
        /// <returns></returns>
        static internal async System.Threading.Tasks.Task<byte[]> ReadStreamAsync(System.IO.Stream stm, int nBuffLen)
        {			
            const int BufferSize = 8192;
			// With nBuffLen 0 or less, nBuffSize is 16384 and nMaxBuffSize is 24576. The first
			// array holds 24577 bytes.
			int nBuffSize = nBuffLen;
            if (nBuffSize <= 0)
            {
                nBuffSize = BufferSize * 2;
            }

            int nMaxBuffSize = nBuffSize + BufferSize;
            byte[] data = new byte[nMaxBuffSize + 1]; // 1 is for zero termination;            
            int nReceivedBodyLength = 0;
            int nReceivedBodyBufferIndex = 0;
            while (true)
            {
                nReceivedBodyBufferIndex += nReceivedBodyLength;
                // This makes sure at least BufferSize (8192) free bytes remain before each read.
                // Growth doubles the size plus 8192 below 1 MB, so 24576 becomes 57344. At 1 MB or
                // more it adds 1 MB plus 8192 instead.
                if (nMaxBuffSize <= (BufferSize + nReceivedBodyBufferIndex))
                {
                    // make buffer bigger
                    if (nMaxBuffSize < (1024 * 1024))
                    {
                        // under 1M, we allocat double size
                        nMaxBuffSize = nMaxBuffSize * 2 + BufferSize;
                    }
                    else
                    {
                        // over 1M, we allocat more 1M
                        nMaxBuffSize = nMaxBuffSize + 1024 * 1024 + BufferSize;
                    }

                    byte[] newData = new byte[nMaxBuffSize];
                    // Only the bytes received so far are copied into the larger array.
                    Buffer.BlockCopy(data, 0, newData, 0, nReceivedBodyBufferIndex);
                    data = newData;
                }

                System.Threading.Tasks.Task<int> readTask = stm.ReadAsync(data,
                  nReceivedBodyBufferIndex,
                  BufferSize);
                nReceivedBodyLength = await readTask;            

                // A read of zero means the stream has ended, and the total is
                // nReceivedBodyBufferIndex.
                if (nReceivedBodyLength <= 0)
                {
                    // The remote has stopped Responding
                    break;
                }
            }

            // The result is trimmed to exactly the bytes received. An empty stream gives a
            // zero-length array.
            byte[] bin = new byte[nReceivedBodyBufferIndex];
            Buffer.BlockCopy(data, 0, bin, 0, nReceivedBodyBufferIndex);
            return bin;
        }

        /// <summary>	
        /// Sync method to load file 	
        /// </summary>
        /// <param name="fileName">file name</param>
        /// <param name="content">should always be null, as parameter only for binding rule. </param>		
        public void Load(String fileName, [ReadOnlyArray] byte[] content)
        {
            encodedContentBytes = null;
            m_bReady = false;
            // The caller's array is copied, so later changes to it do not affect the attachment. A
            // null array throws here before any state changes except the cleared cache and flag.
            m_binDecodedContent = new byte[content.Length];
            System.Buffer.BlockCopy(content, 0, m_binDecodedContent, 0, content.Length);
            m_bReady = true;
            this.Name = fileName;
            m_strPath = fileName;
            m_strSource = fileName;
        }

        /// <summary>	
        /// Async methid to save MIME decoded file to local file system 
        /// </summary>
        /// <param name="fileName">file name to be saved</param> 
        /// <param name="bOverwrite">overwirte existing file</param> 
        public IAsyncAction SaveAsAsync(String fileName, bool bOverwrite)
        {
            return System.Runtime.InteropServices.WindowsRuntime.AsyncInfo.Run(
                (cancellationToken) => this.SaveAsInternalAsync(fileName, bOverwrite));
        }

        private async System.Threading.Tasks.Task SaveAsInternalAsync(string fileName, bool bOverwrite)
        {
            char[] pattern = { '\\', '/' };
            int nIndex;

            nIndex = fileName.LastIndexOfAny(pattern);
            // The path is split at the last slash or backslash. The folder part must be an
            // existing folder the app can reach by path.
            string strPath = fileName.Substring(0, nIndex);
            string strFileName = fileName.Substring(nIndex + 1);

            StorageFolder folder = await StorageFolder.GetFolderFromPathAsync(strPath);

            StorageFile newFile;
            // When overwriting is off, creation fails if the file already exists.
            newFile = await folder.CreateFileAsync(strFileName, bOverwrite ? CreationCollisionOption.ReplaceExisting : CreationCollisionOption.FailIfExists);
            var fileStream = await newFile.OpenStreamForWriteAsync();
            // Saving writes the decoded bytes. Reading UnencodeContent may decode pending received
            // content first.
            byte[] bin = this.UnencodeContent;
            fileStream.Write(bin, 0, bin.Length);
            fileStream.Dispose();
        }

        bool m_bIsBodyText;
        /// <summary>	
        /// This is attachment is a body text for mail body.
        /// </summary>	
        public bool IsBodyText
        {
            get
            {
                // Always false, whatever was assigned.
                return false; // remove support;
            }
            set
            {
                m_bIsBodyText = value;
            }
        }

        string m_charset;
        /// <summary>	
        /// Attachment content character encoding charset.	
        /// </summary>		
        public String Charset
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
                
                // Called only to check the name: an unknown charset throws here and m_charset is
                // left unchanged.
                System.Text.Encoding.GetEncoding(value);

                // Stored in lower case, so later charset comparisons do not depend on case.
                m_charset = value.ToLower();
            }
        }

        private void InitHeader()
        {
            HeaderItem2 header = null;

            // Adds the five content headers with empty values. The setters later fill them through
            // ReplaceHeader.
            header = new HeaderItem2("Content-Type", "");
            m_headers.Add(header);

            header = new HeaderItem2("Content-Transfer-Encoding", "");
            m_headers.Add(header);

            header = new HeaderItem2("Content-Disposition", "");
            m_headers.Add(header);

            header = new HeaderItem2("Content-ID", "");
            m_headers.Add(header);

            header = new HeaderItem2("Content-Location", "");
            m_headers.Add(header);

        }


        /// <summary>	
        /// Attachment header collection.	
        /// </summary>
        public HeaderCollection2 Headers
        {
            get
            {
                return m_headers;
            }
        }

        /// <summary>
        /// attachment's MIME parts
        /// 
        /// </summary>
        public MimePartCollection2 MimeParts
        {
            get
            {
               return mimeParts;                    
            }
        }

        string m_strSource;
        /// <summary>	
        /// Attachment soure file name.		
        /// </summary>
        public String Source
        {
            get
            {
                return m_strSource;
            }
        }
        
        /// <summary>	
        /// Get MIME unencoded attachment		
        /// </summary>	
        public byte[] UnencodeContent
        {
            get
            {
                // Decoding happens only when there is no raw content but encoded bytes exist, as
                // with a received part. Otherwise the raw array is returned as it is, possibly
                // null.
                bool bContinue = false;
                if (m_binDecodedContent != null)
                {
                    if (m_binDecodedContent.Length == 0
                        && encodedContentBytes != null)
                    {
                        bContinue = true;
                    }
                }
                else if (encodedContentBytes != null)
                {
                    bContinue = true;
                }

                if (bContinue == false)
                {
                    return m_binDecodedContent;
                }

                string strEncoding = Headers.GetValueOfKey("Content-Transfer-Encoding").Trim();
                // The header is matched by prefix without regard to case, so a value with extra
                // text after "base64" still matches.
                if (String.Compare(strEncoding, 0, "base64", 0, "base64".Length, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    this.m_TransferEncoding = BodyEncoding.EncodingBase64;

                    byte[] binDecodedBuffer = null;
                    // The first call only finds the decoded size. The buffer is then made exactly
                    // that size, and a second call fills it.
                    int nLength = MimeHelper.DecodeBase64Bytes(encodedContentBytes, ref binDecodedBuffer);
                    binDecodedBuffer = new byte[nLength];
                    MimeHelper.DecodeBase64Bytes(encodedContentBytes, ref binDecodedBuffer);
                    m_binDecodedContent = binDecodedBuffer;
                }
                else if (String.Compare(strEncoding, 0, "quoted-printable", 0, "quoted-printable".Length, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    this.m_TransferEncoding = BodyEncoding.EncodingQuotedPrintable;

                    byte[] binDecodedBuffer = null;
                    int nLength = MimeHelper.DecodeQuotedPrintable(encodedContentBytes, ref binDecodedBuffer);
                    binDecodedBuffer = new byte[nLength];
                    MimeHelper.DecodeQuotedPrintable(encodedContentBytes, ref binDecodedBuffer);
                    m_binDecodedContent = binDecodedBuffer;
                }
                else if (String.Compare(strEncoding, 0, "7bit", 0, "7bit".Length, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    this.m_TransferEncoding = BodyEncoding.Encoding7bit;
                    // For 7bit and any other encoding, the encoded bytes are used as they are, in
                    // the same array.
                    m_binDecodedContent = encodedContentBytes;
                }
                else
                {
                    this.m_TransferEncoding = BodyEncoding.Encoding8bit;
                    m_binDecodedContent = encodedContentBytes;
                }

                // After decoding, the encoded cache is cleared, so the next EncodedContent read
                // encodes again from the raw bytes using m_TransferEncoding.
                encodedContentBytes = null;

                return m_binDecodedContent;
            }

            set
            {
                // The cache is cleared before the null check, so a null value still drops cached
                // encoded bytes before throwing.
                encodedContentBytes = null;
                if (value == null)
                {
                    throw new NullReferenceException();
                }
                // The value is copied, so the caller keeps ownership of its array.
                m_binDecodedContent = new byte[value.Length];
                System.Buffer.BlockCopy(value, 0, m_binDecodedContent, 0, value.Length);
            }

        }

        string m_strReportType;
        /// <summary>	
        /// MIME report type. 
        /// </summary>
        public string ReportType
        {
            get
            {
                return m_strReportType;
            }
            set
            {
                m_strReportType = value;
            }
        }

        string m_strBoundary;
        /// <summary>	
        /// MIME boundary. 	
        /// </summary>
        public string Boundary
        {
            get
            {
                return m_strBoundary;
            }

            set
            {
                if (value == null)
                {
                    throw new NullReferenceException();
                }

                // The boundary is stored even when there are no child parts. In that case the
                // Content-Type header is not changed.
                m_strBoundary = value;

                string strContentType = "multipart/mixed";

                // A non-empty report type makes the default multipart/report, unless one of the
                // child-part checks below picks another type.
                m_strReportType = m_strReportType.Trim();
                if (m_strReportType.Length > 0)
                {
                    strContentType =
                      "multipart/report;\r\n\t"
                      + "report-type=" + m_strReportType;
                }

                int i = 0;
                int nCount = this.MimeParts.Count;
                if (nCount == 0)
                {
                    return;
                }

                //When an entity/x-application-pkcs7-signature content-type is contained in this MIME part,
                //it should be used as multipart/signed multipart/signed;
                //	protocol="application/x-pkcs7-signature"; micalg=SHA1.
                for (i = 0; i < nCount; i++)
                {
                    // Child parts are checked in order, and the first signature part or part with
                    // a Content-ID ends the search. Alternative detection needs a text/plain
                    // followed later by text/html or text/calendar, or a text/html followed later
                    // by text/calendar.
                    IMimePartPtr mimePart = this.MimeParts[i];
                    string strContentType1 = mimePart.Headers.GetValueOfKey("Content-Type").ToLower();
                    if (strContentType1.IndexOf("application/x-pkcs7-signature") != -1)
                    {
                        // in signed mail
                        strContentType = "multipart/signed;\r\n\t"
                        + "protocol=\"application/x-pkcs7-signature\";\r\n\t"
                        + "micalg=SHA1";
                        break;
                    }
                    // detect multipart/related
                    else if (mimePart.Headers.GetValueOfKey("Content-ID").Trim().Length > 0)
                    {
                        strContentType = "multipart/related";
                        break;
                    }
                    // detect multipart/alternative, text plain preceds rich text or text calendar
                    else if (strContentType1.IndexOf("text/plain") != -1 && i < nCount - 1)
                    {
                        for (int j = i + 1; j < nCount; j++)
                        {
                            IMimePartPtr mimePart2 = this.MimeParts[j];
                            string strContentType2 = mimePart2.Headers.GetValueOfKey("Content-Type").ToLower();
                            if (strContentType2.IndexOf("text/html") != -1
                                || strContentType2.IndexOf("text/calendar") != -1)
                            {
                                strContentType = "multipart/alternative";
                                break;
                            }
                        }
                    }
                    // detect multipart/alternative, html preceds text calendar
                    else if (strContentType1.IndexOf("text/html") != -1 && i < nCount - 1)
                    {
                        for (int j = i + 1; j < nCount; j++)
                        {
                            IMimePartPtr mimePart2 = this.MimeParts[j];
                            string strContentType2 = mimePart2.Headers.GetValueOfKey("Content-Type").ToLower();
                            if (strContentType2.IndexOf("text/calendar") != -1)
                            {
                                strContentType = "multipart/alternative";
                                break;
                            }
                        }
                    }

                    // Once alternative is chosen, later parts are not checked, so a later
                    // signature or Content-ID part cannot change the type.
                    if (String.Compare(strContentType, "multipart/alternative", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        break;
                    }
                }//end for

                // The boundary is written in quotes, after the fold separator, as a Content-Type
                // parameter.
                String strTypeValue = strContentType + ";" + MimeHelper.FoldSeparator
                  + "boundary=\"" + m_strBoundary + "\"";

                Headers.ReplaceHeader(new HeaderItem2("Content-Type", strTypeValue));
            }
        }
    }
}
