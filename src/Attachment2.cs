/*
 * Represents one MIME attachment part: it holds the raw body bytes and a header collection, and
 * rewrites the Content-Type, Content-Disposition, Content-ID and Content-Transfer-Encoding headers
 * as properties are assigned. A body comes in through Load, LoadAsync (app URIs, file paths or
 * http URLs) or the UnencodeContent setter. EncodedContent encodes that body on demand and caches
 * the result in encodedContent, and every body or encoding change clears the cache.
 * UnencodeContent works the other way: when only encoded bytes are held, it decodes them by the
 * Content-Transfer-Encoding header and keeps the result. Charset and HeaderEncoding feed the Name
 * setter, so set them before loading, and set ReportType before Boundary.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading;
using System.Threading.Tasks;

namespace CalsaFen
{
    /// <summary>
    /// Attachment part whose header values are derived from its name, content id, transfer encoding
    /// and boundary. Child parts in MimeParts decide the multipart subtype chosen by the Boundary
    /// setter.
    /// </summary>
    [global::Windows.Foundation.Metadata.VersionAttribute(117440515)]
    [global::Windows.Foundation.Metadata.ActivatableAttribute(117440515)]
    internal sealed class Attachment2 : IMimePartPtr, global::CalsaFen.IAttachmentClass
    {
        /// <summary>
        /// Path or URI the body was last read from, after any rewriting done by LoadFileAsync.
        /// </summary>
        private string m_strPath;
        /// <summary>
        /// Set to false when a load starts and to true once Load or LoadFileAsync has copied the
        /// bytes into m_bodyBlob.
        /// </summary>
        private bool m_bLoaded;

        private HeaderCollection2 m_MimeHeader;

        /// <summary>
        /// Child parts; the Boundary setter scans them in order to pick the multipart subtype.
        /// </summary>
        internal MimePartCollection2 mimePartStore;

        private string m_strCharset;
        private bool m_bIsText;

        private string m_strName;

        /// <summary>
        /// Decoded body bytes, empty until something is loaded. It may also stay empty while
        /// encodedContent holds the only copy of the body, until UnencodeContent decodes it.
        /// </summary>
        private byte[] m_bodyBlob;

        private BodyEncoding m_encoding;

        private TextEncodingMode m_HeaderEncoding;

        private string m_boundary;
        private string m_reportType;
		
        private string m_strContentID;
        /// <summary>
        /// Cache of the encoded body. Null means it must be rebuilt from m_bodyBlob; non-null with
        /// an empty body means it is the body's source form, waiting to be decoded.
        /// </summary>
        internal byte[] encodedContent;

        private string m_source;

        public Attachment2()
        {
            m_strPath = "";
            m_MimeHeader = new HeaderCollection2();
            mimePartStore = new MimePartCollection2();
            m_bLoaded = false;
            m_strCharset = ContentLoader.EmptyValue();
            m_strName = "";
            m_strContentID = "";
            m_bodyBlob = new byte[0];
            m_encoding = BodyEncoding.EncodingBase64;
            m_boundary = "";
            m_reportType = "";
            m_source = "";

            // The five placeholder headers are added first, so the Content-Transfer-Encoding value
            // written next has its slot in a fixed header order.
            InitializeHeaders();
            m_encoding = BodyEncoding.EncodingBase64;
            Headers.ReplaceHeader(new HeaderItem2("Content-Transfer-Encoding", "base64"));
        }

        /// <summary>
        /// The encoding method for Non-ASCII header if the value is non ASCII chars.
        /// </summary>
        public TextEncodingMode HeaderEncoding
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

        public BodyEncoding TransferEncoding
        {
            get
            {
                return m_encoding;

            }
            set
            {
                // Reading UnencodeContent first decodes any pending encoded bytes under the
                // current header. Once the header below is rewritten, those bytes would be read
                // with the new scheme instead.
                byte[] decoded = UnencodeContent;
                switch (value)
                {
                    // The no-wrap 8-bit mode leaves the Content-Transfer-Encoding value empty, and
                    // EncodedContent then passes the body through unchanged.
                    case BodyEncoding.Encoding8bitNoWrap:
                        {
                            m_encoding = BodyEncoding.Encoding8bitNoWrap;
                            Headers.ReplaceHeader("Content-Transfer-Encoding", "");
                            break;
                        }
                    case BodyEncoding.EncodingQuotedPrintable:
                        {
                            m_encoding = BodyEncoding.EncodingQuotedPrintable;
                            Headers.ReplaceHeader(new HeaderItem2("Content-Transfer-Encoding", "quoted-printable"));
                            break;
                        }
                    // Every other value, including 7bit and 8bit, is stored as base64.
                    default:
                        {
                            m_encoding = BodyEncoding.EncodingBase64;
                            Headers.ReplaceHeader(new HeaderItem2("Content-Transfer-Encoding", "base64"));
                            break;
                        }
                }
                // With a body present, the old encoded cache is dropped so the next EncodedContent
                // read re-encodes under the new scheme.
                if (m_bodyBlob != null && m_bodyBlob.Length > 0)
                {
                    encodedContent = null;
                }
            }
        }

        /// <summary>
        /// The name of attachment for display. For example Photo.jpg, data.xls
        /// </summary>
        public string Name
        {
            get
            {
                // The name is computed once and cached; later header changes don't affect it until
                // m_strName is empty again. Sources are tried in order: the filename parameter of
                // Content-Disposition, the name parameter of Content-Type, then the Content-ID
                // value.
                if (m_strName.Length == 0)
                {
                    int index = m_MimeHeader.SearchKey("Content-Disposition");
                    if (index != -1)
                    {
                        HeaderItem2 dispositionHeader = m_MimeHeader[index];
                        m_strName = dispositionHeader.SubValue("filename");
                    }

                    if (m_strName.Length == 0)
                    {
                        index = m_MimeHeader.SearchKey("Content-Type");
                        if (index != -1)
                        {
                            HeaderItem2 contentTypeHeader = m_MimeHeader[index];
                            m_strName = contentTypeHeader.SubValue("name");
                        }

                        if (m_strName.Length == 0)
                        {
                            index = m_MimeHeader.SearchKey("Content-ID");
                            if (index != -1)
                            {
                                HeaderItem2 contentIdHeader = m_MimeHeader[index];
                                m_strName = contentIdHeader.SubValue(null);
                            }
                        }

                    }
                    if (m_strName.Length > 0)
                    {
                        // MIME encoded words are decoded with the current Charset, and only the
                        // text after the last slash or backslash is kept.
                        m_strName = global::CalsaFen.ContentLoader.DecodeMimeText((ByteCursor)m_strName, Charset);

                        int splitpos = m_strName.LastIndexOfAny("/\\".ToCharArray());
                        if (splitpos != -1)
                            m_strName = m_strName.Substring(splitpos + 1);
                    }

                    // Surrounding quotes, spaces and tabs are trimmed. Then each pass of the loop
                    // replaces every copy of the first listed character it finds with '_', so the
                    // loop ends after at most eleven passes. For example, "a:b?.txt" becomes
                    // "a_b_.txt".
                    m_strName = m_strName.Trim("\" \t".ToCharArray());

                    int i;
                    while ((i = m_strName.IndexOfAny(":?<>#%;,\\/".ToCharArray())) != -1)
                        m_strName = m_strName.Replace(m_strName[i], '_');

                }
                return m_strName;
            }
            set
            {
                if (value == null)
                    throw new global::System.NullReferenceException();
                char[] slashCh = new char[2] { '\\', '/' };
                int pos = value.LastIndexOfAny(slashCh);

                if (pos == -1)
                    m_strName = value.Trim();
                else
                    m_strName = value.Substring(pos + 1).Trim();

                // The MIME type comes from the file name, and the name is header-encoded with
                // Charset and HeaderEncoding before it goes into both headers.
                string strMimeType = global::CalsaFen.ContentLoader.GetMimeType(m_strName);   
                
                string strEncodedName = global::CalsaFen.ContentLoader.EncodeHeader(m_strName, Charset, this.m_HeaderEncoding);

                // Content-Type becomes the MIME type, a line break, then a tab and name="<encoded
                // name>", so the name parameter sits on a folded continuation line.
                string strContentType = string.Format("{0};{1}\tname=\"{2}\"", strMimeType, ContentLoader.LineBreak, strEncodedName);
                
                string strContentDisposition = string.Format(ResourceStrings.LookupString("", 61430), ResourceStrings.LookupString("", 60193), ContentLoader.LineBreak, strEncodedName);
                Headers.ReplaceHeader(new HeaderItem2("Content-Type", strContentType));

                // Content-Disposition is written only while there is no Content-ID value, so a
                // part already marked as embedded by ContentID keeps no disposition header.
                if (Headers.GetValueOfKey("Content-ID").Length == 0)
                    Headers.ReplaceHeader(new HeaderItem2("Content-Disposition", strContentDisposition));            
            }
        }

        /// <summary>
        /// The path the attachment was loaded from.
        /// </summary>
        public string Path
        {
            get
            {
                return m_strPath;
            }
        }

        /// <summary>
        /// The content id of attachment for embedded content.
        /// </summary>
        public string ContentID
        {
            get
            {
                return m_strContentID;
            }
            set
            {
                // Null throws, and an empty value is ignored so the existing id stays.
                if (value == null)
                    throw new global::System.NullReferenceException();
                if (value.Length == 0)
                    return;

                string strContentID = string.Format(ResourceStrings.LookupString("", 58294), value);
                Headers.ReplaceHeader(new HeaderItem2("Content-ID", strContentID));
                // An embedded part carries Content-ID without Content-Disposition. Setting
                // ContentID after Name removes the disposition that Name wrote.
                Headers.RemoveKey("Content-Disposition");
                m_strContentID = value;
            }
        }

        /// <summary>
        /// The length of encoded content of attachment.
        /// </summary>
        public int EncodedLength
        {
            get
            {
                // The EncodedContent getter is read only for its effect of filling encodedContent.
                if (encodedContent == null)
                {
                    byte[] content = EncodedContent;
                }
                return encodedContent.Length;
            }
        }

        /// <summary>
        /// The encoded content of attachment.
        /// </summary>
        public byte[] EncodedContent
        {
            get
            {
                // A cached result is returned as-is until a body, encoding or load change sets it
                // to null.
                if (encodedContent != null)
                    return encodedContent;

                // Encoding.GetEncoding throws for an unsupported charset name, so this getter
                // fails before encoding when m_strCharset isn't a valid name. The encoding is used
                // only to turn quoted-printable text into bytes.
                Encoding encoding = Encoding.GetEncoding(m_strCharset);
                string encodedText = "";
                switch (TransferEncoding)
                {
                    case BodyEncoding.EncodingQuotedPrintable:
                        encodedText = ContentLoader.EncodeQuotedPrintable(m_bodyBlob, ContentLoader.LineLength, ContentLoader.ProductName, ContentEncodingKind.EncodingText);
                        break;
                    case BodyEncoding.Encoding8bitNoWrap:
                        // In no-wrap 8-bit mode the cache is the same array as m_bodyBlob, not a
                        // copy.
                        encodedContent = m_bodyBlob;
                        return encodedContent;
                    case BodyEncoding.EncodingBase64:
                        break;
                    default:
                        // Other encodings, such as 7bit or 8bit set by UnencodeContent, are
                        // switched to base64 through the setter, which also rewrites the header.
                        // The base64 branch below then runs.
                        TransferEncoding = BodyEncoding.EncodingBase64;
                        break;
                }

                if (TransferEncoding == BodyEncoding.EncodingBase64)
                {
                    encodedContent = ContentLoader.EncodeBase64(m_bodyBlob, ContentLoader.LineLength, ContentLoader.ProductName);
                    return encodedContent;
                }

                encodedContent = encoding.GetBytes(encodedText);
                return encodedContent;
            }
        }

        /// <summary>
        /// Builds the header block, then ContentLoader.ProductName, then the encoded body read as
        /// UTF-8 text.
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(Headers.ToString());
            builder.Append(ContentLoader.ProductName);
            builder.Append(Encoding.UTF8.GetString(EncodedContent, 0, EncodedContent.Length));
            return builder.ToString();
        }

        /// <summary>
        /// Load the attachment from file asynchronously.
        /// </summary>
        /// <param name="fileName">path and file name. It can be normal path or a URI to access the file in application.</param>
        public global::Windows.Foundation.IAsyncAction LoadAsync(string fileName)
        {
            // Exposes the Task-based load as a Windows Runtime IAsyncAction.
            return this.LoadFileAsync(fileName).AsAsyncAction();
        }

        private async Task LoadFileAsync(string fileName)
        {
            encodedContent = null;
            string http = "http";
            // Any name starting with "http", compared case-insensitively so "https" matches too,
            // is fetched over the network instead of from storage.
            if (string.Compare(fileName, 0, http, 0, http.Length, System.StringComparison.OrdinalIgnoreCase) == 0)
            {            
                await LoadHttpAsync(fileName);
                m_source = fileName;
                return;
            }
            
            if (fileName.IndexOf("://") == -1 && fileName.Length > 0)
            {
                if (fileName[0] == '/')
                {
                    fileName = "ms-appx:///" + fileName;
                }
                else
                {
                    fileName = "ms-appx:///local/" + fileName;
                }
            }

            m_bLoaded = false;
            string appUri = "ms-";
            // Names starting with "ms-" are opened as application URIs with forward slashes; all
            // other names are opened as file system paths with backslashes.
            bool bAppUri = (string.Compare(fileName, 0, appUri, 0, appUri.Length, System.StringComparison.OrdinalIgnoreCase) == 0);
            Windows.Storage.StorageFile fileToRead = null;
            if (bAppUri)
            {
                fileName = fileName.Replace('\\', '/');
                fileToRead = await Windows.Storage.StorageFile.GetFileFromApplicationUriAsync(new Uri(fileName));
            }
            else
            {
                fileName = fileName.Replace('/', '\\');
                fileToRead = await Windows.Storage.StorageFile.GetFileFromPathAsync(fileName);
            }

            // The whole file is read into one buffer and copied into a new body array.
            Windows.Storage.Streams.IBuffer bufferIn = await Windows.Storage.FileIO.ReadBufferAsync(fileToRead);
            Windows.Storage.Streams.DataReader dataReader = Windows.Storage.Streams.DataReader.FromBuffer(bufferIn);
            this.m_bodyBlob = new byte[bufferIn.Length];
            dataReader.ReadBytes(this.m_bodyBlob);
            dataReader.Dispose();
            m_bLoaded = true;
            // The Name setter keeps only the last path segment and rewrites Content-Type and
            // possibly Content-Disposition. Path and Source store the rewritten name, not the
            // argument as passed.
            this.Name = fileName;
            this.m_strPath = fileName;
            this.m_source = fileName;
        }
        
        /// <summary>
        /// Save attachment to a file asynchronously. 
        /// </summary>
        /// <param name="fileName">path and file name.</param>
        /// <param name="bOverwrite">overwrite existing file or not.</param>
        /// <returns></returns>
        public global::Windows.Foundation.IAsyncAction SaveAsAsync(string fileName, bool bOverwrite)
        {
            // Wraps SaveFileAsync as a Windows Runtime action.
            return global::System.Runtime.InteropServices.WindowsRuntime.AsyncInfo.Run((global::System.Threading.CancellationToken token) => this.SaveFileAsync(fileName, bOverwrite));
        }


        private async Task SaveFileAsync(string fileName, bool bOverwrite)
        {
            // fileName must contain a slash or backslash: with none, pos is -1 and Substring(0,
            // -1) throws. The part before the last separator must name an existing folder.
            int pos = fileName.LastIndexOfAny("/\\".ToCharArray());
            string path = fileName.Substring(0, pos);
            string name = fileName.Substring(pos + 1);
            Windows.Storage.StorageFolder folder = await Windows.Storage.StorageFolder.GetFolderFromPathAsync(path);
            // When bOverwrite is false, FailIfExists makes the create fail if the file already
            // exists.
            Windows.Storage.StorageFile file = await folder.CreateFileAsync(name, bOverwrite ?
                Windows.Storage.CreationCollisionOption.ReplaceExisting : Windows.Storage.CreationCollisionOption.FailIfExists);

            using (var outputStream = await file.OpenStreamForWriteAsync())
            {
                // The decoded body is written, so any pending encoded bytes are decoded first.
                byte[] content = this.UnencodeContent;
                outputStream.Write(content, 0, content.Length);
            }
        }

        /// <summary>
        /// Load attachment from byte array.
        /// </summary>
        /// <param name="fileName">path and file name used as the attachment name.</param>
        /// <param name="content">the raw content of attachment.</param>
        public void Load(string fileName, [global::System.Runtime.InteropServices.WindowsRuntime.ReadOnlyArrayAttribute()] byte[] content)
        {
            // The caller's array is copied, so later changes to it don't reach the body. A null
            // content throws at content.Length before any state changes except the cleared cache
            // and m_bLoaded.
            this.encodedContent = null;
            m_bLoaded = false;
            this.m_bodyBlob = new byte[content.Length];
            System.Buffer.BlockCopy(content, 0, this.m_bodyBlob, 0, content.Length);
            this.m_bLoaded = true;
            this.Name = fileName;
            this.m_strPath = fileName;
            this.m_source = fileName;
        }

        private async Task LoadHttpAsync(string fileName)
        {
            m_bLoaded = false;
            // The whole response body is read into memory. The caller sets m_source after this
            // returns.
            WebRequest request = WebRequest.Create(fileName);
            WebResponse response = await request.GetResponseAsync();
            Stream stream = response.GetResponseStream();
            this.m_bodyBlob = await ReadStreamAsync(stream, 0);
            this.encodedContent = null;
            stream.Dispose();
            // The Name setter keeps the text after the last '/', so a URL ending in
            // /files/report.pdf gives the name report.pdf.
            this.Name = fileName;
            this.m_strPath = fileName;
        }

        internal static async Task<byte[]> ReadStreamAsync(Stream stream, int initialSize)
        {
            // Reads a stream to its end into a growing buffer and returns an array of exactly the
            // bytes read. A non-positive initialSize becomes 16384, so the first buffer holds
            // 24577 bytes.
            int blockSize = 8192;
            if (initialSize <= 0)
                initialSize = blockSize * 2;

            int bufferSize = initialSize + blockSize;
            byte[] buffer = new byte[bufferSize + 1];
            int read = 0;
            int total = 0;
            // Each read asks for up to blockSize bytes at offset total. The growth check keeps
            // total + blockSize within the buffer for the next read.
            while ((read = await stream.ReadAsync(buffer, total, blockSize)) > 0)
            {
                total += read;
                // The buffer grows once fewer than blockSize spare bytes would remain. Under 1 MiB
                // it doubles plus 8192; from 1 MiB up it adds 1 MiB plus 8192. For example, after
                // two full reads total is 16384, 24576 <= 24576 holds, and the buffer grows to
                // 57344.
                if (bufferSize <= blockSize + total)
                {
                    if (bufferSize < 1048576)
                        bufferSize = bufferSize * 2 + blockSize;
                    else
                        bufferSize = bufferSize + 1048576 + blockSize;

                    byte[] newBuffer = new byte[bufferSize];
                    System.Buffer.BlockCopy(buffer, 0, newBuffer, 0, total);
                    buffer = newBuffer;
                }
            }

            byte[] result = new byte[total];
            System.Buffer.BlockCopy(buffer, 0, result, 0, total);
            return result;
        }

        /// <summary>
        /// Is attachment body text actually or not.
        /// </summary>
        public bool IsBodyText
        {
            get
            {
                return false;

            }
            set
            {
                m_bIsText = value;
            }
        }
        /// <summary>
        /// The charset setting for the attachment content.
        /// </summary>
        public string Charset
        {
            get
            {
                return m_strCharset;

            }
            set
            {
                // Encoding.GetEncoding throws for an unknown name before anything is stored, so
                // only names it accepts reach m_strCharset, kept in lower case. Existing headers
                // and the encoded cache are not regenerated.
                if (value == null)
                    throw new global::System.ArgumentNullException("charset");

                Encoding cs = Encoding.GetEncoding(value);

                m_strCharset = value.ToLower();
            }
        }
        

        /// <summary>
        /// Adds empty placeholders for the five content headers in a fixed order; the constructor
        /// calls this before writing any header value.
        /// </summary>
        private void InitializeHeaders()
        {
            Headers.Add(new HeaderItem2("Content-Type", ""));
            Headers.Add(new HeaderItem2("Content-Transfer-Encoding", ""));
            Headers.Add(new HeaderItem2("Content-Disposition", ""));
            Headers.Add(new HeaderItem2("Content-ID", ""));
            Headers.Add(new HeaderItem2("Content-Description", ""));
        }

        /// <summary>
        /// The mime header list of attachment.
        /// </summary>
        public HeaderCollection2 Headers
        {
            get
            {
                return m_MimeHeader;

            }
        }
        
        /// <summary>
        /// The embeded mime objects within the parent mime object. For embedded email message, this property may contains all parts within it.
        /// </summary>
        public MimePartCollection2 MimeParts
        {
            get
            {
                return mimePartStore;

            }
        }

        /// <summary>
        /// The source of MimePart.
        /// </summary>
        public string Source
        {
            get
            {
                return m_source;

            }
        }

        /// <summary>
        /// The unencoded content of attachment.
        /// </summary>
        public byte[] UnencodeContent
        {
            get
            {
                // Decoding happens only when the body is empty and encoded bytes are held, as for
                // a part built from encoded input. Each scheme is matched case-insensitively on
                // the header value's prefix.
                if ((m_bodyBlob == null || m_bodyBlob.Length == 0) && encodedContent != null)
                {
                    string strEncoding = Headers.GetValueOfKey("Content-Transfer-Encoding").Trim();

                    if (string.Compare(strEncoding, 0, "base64", 0, "base64".Length, System.StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        m_encoding = BodyEncoding.EncodingBase64;
                        byte[] bDecoded = null;
                        // The first call's return value sizes the array that the second call then
                        // fills.
                        int decodedLength = global::CalsaFen.ContentLoader.DecodeBase64Bytes(encodedContent, ref bDecoded);
                        bDecoded = new byte[decodedLength];
                        int decodedLength2 = global::CalsaFen.ContentLoader.DecodeBase64Bytes(encodedContent, ref bDecoded);
                        m_bodyBlob = bDecoded;
                    }
                    else if (string.Compare(strEncoding, 0, "quoted-printable", 0, "quoted-printable".Length, System.StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        m_encoding = BodyEncoding.EncodingQuotedPrintable;

                        byte[] bDecoded = null;
                        int decodedLength = global::CalsaFen.ContentLoader.DecodeQuotedPrintable(encodedContent, ref bDecoded);
                        bDecoded = new byte[decodedLength];
                        int decodedLength2 = global::CalsaFen.ContentLoader.DecodeQuotedPrintable(encodedContent, ref bDecoded);
                        m_bodyBlob = bDecoded;
                    }
                    else if (string.Compare(strEncoding, 0, "7bit", 0, "7bit".Length, System.StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        // 7bit, and below it any other header value including an empty one, takes
                        // the encoded bytes as the body unchanged. m_encoding is updated without
                        // touching the header.
                        m_encoding = BodyEncoding.Encoding7bit;
                        m_bodyBlob = encodedContent;
                    }
                    else
                    {
                        m_encoding = BodyEncoding.Encoding8bit;
                        m_bodyBlob = encodedContent;
                    }

                    // After decoding, the cache is cleared so EncodedContent rebuilds it from the
                    // body under m_encoding.
                    encodedContent = null;
                }
                return m_bodyBlob;

            }
            set
            {
                // The cache is cleared before the null check, so even a null value that then
                // throws leaves encodedContent null. A non-null value is copied.
                encodedContent = null;
                if (value == null)
                    throw new global::System.NullReferenceException();
                m_bodyBlob = new byte[value.Length];
                System.Buffer.BlockCopy(value, 0, m_bodyBlob, 0, value.Length);
            }
        }

        /// <summary>
        /// The report type. It must be either disposition_notification or delivery_status if you are writing email notification.
        /// </summary>
        public string ReportType
        {
            get
            {
                return m_reportType;

            }
            // Used only by the Boundary setter, so it must be set before Boundary to have any
            // effect.
            set
            {
                m_reportType = value;
            }
        }

        /// <summary>
        /// The boundary of parent mime object.
        /// </summary>
        public string Boundary
        {
            get
            {
                return m_boundary;

            }
            set
            {
                // Null throws; any other value is stored even if the method returns early below.
                if (value == null)
                    throw new global::System.NullReferenceException();

                m_boundary = value;

                string strContentType = ResourceStrings.LookupString("", 63126);

                // The stored report type is trimmed. A non-empty one gives the subtype
                // "multipart/report; report-type=<type>" unless a child part changes it.
                m_reportType = m_reportType.Trim();
                if (m_reportType.Length > 0)
                    strContentType = string.Format("multipart/report; report-type={0}", m_reportType);

                int partIndex = 0;
                int partCount = MimeParts.Count;

                // With no child parts the boundary is kept but no Content-Type header is written.
                if (partCount == 0)
                    return;

                // Parts are scanned in order, and the first rule that matches decides. A part
                // whose type contains multipart/report gives plain multipart/report, and a part
                // with a Content-ID gives multipart/related; both end the scan. A text/plain part
                // followed later by text/html or a multipart part, or a text/html part followed
                // later by a multipart part, gives multipart/alternative, which also ends the
                // scan. For example, parts [text/plain, text/html, image with Content-ID] give
                // multipart/alternative at index 0, and the image is never checked.
                for (partIndex = 0; partIndex < partCount; partIndex++)
                {
                    IMimePartPtr part = MimeParts[partIndex];

                    string contentType = part.Headers.GetValueOfKey("Content-Type").ToLower();
                    if (contentType.IndexOf("multipart/report") != -1)
                    {
                        strContentType = "multipart/report";
                        break;
                    }
                    else if (part.Headers.GetValueOfKey("Content-ID").Trim().Length > 0)
                    {
                        strContentType = "multipart/related";
                        break;
                    }
                    else if (contentType.IndexOf("text/plain") != -1 && partIndex < partCount - 1)
                    {
                        for (int i = partIndex + 1; i < partCount; i++)
                        {
                            IMimePartPtr laterPart = MimeParts[i];
                            string contentType2 = laterPart.Headers.GetValueOfKey("Content-Type").ToLower();
                            if (contentType2.IndexOf("text/html") != -1 || contentType2.IndexOf("multipart/") != -1)
                            {
                                strContentType = "multipart/alternative";
                                break;
                            }
                        }

                    }
                    else if (contentType.IndexOf("text/html") != -1 && partIndex < partCount - 1)
                    {
                        for (int i = partIndex + 1; i < partCount; i++)
                        {
                            IMimePartPtr laterPart = MimeParts[i];
                            string contentType2 = laterPart.Headers.GetValueOfKey("Content-Type").ToLower();
                            if (contentType2.IndexOf("multipart/") != -1)
                            {
                                strContentType = "multipart/alternative";
                                break;
                            }
                        }

                    }

                    if (string.Compare(strContentType, "multipart/alternative", System.StringComparison.OrdinalIgnoreCase) == 0)
                        break;


                }

                // Content-Type is rewritten from a resource format with the chosen subtype, a line
                // break and the boundary.
                string contentTypeValue = string.Format(ResourceStrings.LookupString("", 63555), strContentType, ContentLoader.LineBreak, m_boundary);

                Headers.ReplaceHeader(new HeaderItem2("Content-Type", contentTypeValue));
            }
        }

    }
}
