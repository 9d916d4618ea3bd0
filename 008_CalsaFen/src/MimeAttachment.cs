/*
 * Holds one MIME attachment as decoded bytes plus a header collection. Content can come from
 * app-package URIs, file paths, HTTP URLs or a byte array, and the decoded bytes can be saved back
 * to a storage file. Decoded content lives in m_ContentBuffer, and the transfer-encoded form is
 * cached in encodedBytes; setters that change content or encoding clear that cache so
 * EncodedContent rebuilds it on the next read. If encodedBytes holds bytes while the content
 * buffer is empty, UnencodeContent decodes them according to the Content-Transfer-Encoding header.
 * Name, ContentID and Boundary rewrite headers as they are set, so ReportType and child parts must
 * be in place before Boundary is assigned.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage.Streams;
using Windows.Storage;
using System.Net;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;




namespace CalsaFen {
/// <summary>
/// Public and sealed, with LoadAsync and SaveAsAsync returning IAsyncAction and Load taking a
/// [ReadOnlyArray] parameter, so the class can be exposed through a Windows Runtime component.
/// </summary>
public sealed class MimeAttachment : IMimePartPtr
{//1
	string m_strPath;

	/// <summary>
	/// Both load paths set this flag to true once content is in place, and it is cleared while a
	/// file or URL load is in progress.
	/// </summary>
	bool m_bLoaded;

	HeaderCollection2 m_Header;

	internal MimePartCollection2 childParts;

	/// <summary>
	/// Charset name stored in lower case; EncodedContent uses it to turn quoted-printable text into
	/// bytes, and Name uses it to decode and encode header words.
	/// </summary>
	string m_strCharset;

	bool m_bBodyText;

	/// <summary>
	/// Cached attachment name; while it is empty, the Name getter derives it from the headers on
	/// each read.
	/// </summary>
	string m_strName;

	string m_strContentID;

	/// <summary>
	/// Decoded content bytes; an empty array together with non-null encodedBytes is the state that
	/// makes UnencodeContent decode.
	/// </summary>
	byte[] m_ContentBuffer;

        MimeTransferEncoding m_TransferEncoding;

        BodyEncodingType m_HeaderEncoding;

	string m_strBoundary;

	string m_strReportType;

        string m_strSource;

	/// <summary>
	/// Transfer-encoded form of the content, where null means it must be rebuilt by EncodedContent;
	/// it can also hold received encoded bytes that are waiting to be decoded.
	/// </summary>
	internal byte[] encodedBytes;

	public MimeAttachment()
	{//2

		m_strPath = "";
		// The header collection must exist before InitMimePart seeds it and before the
		// ReplaceHeader call below runs.
		m_Header = new HeaderCollection2();

		childParts = new MimePartCollection2();

		m_strCharset = MimeHelper.DefaultCharset();

        m_strName = "";

        m_strContentID = "";

        m_ContentBuffer = new byte[0];

        m_TransferEncoding = MimeTransferEncoding.EncodingBase64;

        m_strBoundary = "";

        m_strReportType = "";

        m_strSource = "";

		InitMimePart();

		m_TransferEncoding = MimeTransferEncoding.EncodingBase64;

		// Set after InitMimePart so that the seeded empty Content-Transfer-Encoding entry ends up
		// holding base64, matching the default encoding.
		Headers.ReplaceHeader(new HeaderItem2("Content-Transfer-Encoding", "base64"));


	}//2


	public BodyEncodingType HeaderEncoding
	{//2
		get
		{//3
			return m_HeaderEncoding;

		}//3

		set
		{//3
			m_HeaderEncoding = value;
		}//3

	}//2

	public MimeTransferEncoding TransferEncoding
	{//2
		get
		{//3
			return m_TransferEncoding;
		}//3

		set
		{//3
			// Received encoded bytes are decoded with the current header before it is rewritten.
			byte[] decoded = UnencodeContent;

			switch (value)
			{//4
				// The 7bit and 8bit cases change only the field and leave the
				// Content-Transfer-Encoding header as it was.
				case MimeTransferEncoding.Encoding7bit:
					this.m_TransferEncoding = MimeTransferEncoding.Encoding7bit;					
					break;

				case MimeTransferEncoding.Encoding8bit:
					this.m_TransferEncoding = MimeTransferEncoding.Encoding8bit;
					break;

				case MimeTransferEncoding.Encoding8bitNoWrap:
					m_TransferEncoding = MimeTransferEncoding.Encoding8bitNoWrap;
					// For the no-wrap variant, the header value is replaced with an empty string.
					Headers.ReplaceHeader("Content-Transfer-Encoding", "");
					break;

				case MimeTransferEncoding.EncodingQuotedPrintable:
					m_TransferEncoding = MimeTransferEncoding.EncodingQuotedPrintable;
					Headers.ReplaceHeader(new HeaderItem2("Content-Transfer-Encoding", "quoted-printable"));
					break;

				case MimeTransferEncoding.EncodingBase64:
				// Any value not listed above falls back to base64 for both the field and the
				// header.
				default:
					m_TransferEncoding = MimeTransferEncoding.EncodingBase64;
                    Headers.ReplaceHeader(new HeaderItem2("Content-Transfer-Encoding", "base64"));
					break;    
                    
			}//4
    

            // Clearing the cache makes EncodedContent re-encode under the new encoding. Received
            // encoded bytes were already decoded above, which cleared them.
            if( m_ContentBuffer == null ) return;
            
			if ( m_ContentBuffer.Length > 0)
			{//4
				encodedBytes = null;
			}//4


		}//3


	}//2

	public string Name
	{//2
		get
		{//3
			// A name cached by the setter or by an earlier read is returned as is. Otherwise the
			// sources are tried in order: the filename parameter of Content-Disposition, then the
			// name parameter of Content-Type, then the Content-Location value.
			if( m_strName.Length == 0 )
			{//4

				int index;

				index=  m_Header.SearchKey("Content-Disposition");
				if( index != -1 )
				 {//5
					HeaderItem2 header=m_Header[index];
                    m_strName = header.SubValue("filename");

				 }//5

                if (m_strName.Length <= 0)
                {//5
                    index = m_Header.SearchKey("Content-Type");
                    if (index != -1)
                    {//6
                        HeaderItem2 header = m_Header[index];

                        m_strName = header.SubValue("name");
                    }//6
          
                }//5

				if( m_strName.Length <= 0 )
				 {//5
                    index = m_Header.SearchKey("Content-Location");
                    if( index !=-1  )
                    {//6
                        HeaderItem2 header = m_Header[index];
                        m_strName = header.SubValue(null);
                    }//6
  
				 }//5

                if (m_strName.Length > 0)
                {//5
                    // Decoding happens before path stripping, so separators inside an encoded word
                    // are also removed. For example, a decoded value of C:\docs\a?b.txt becomes
                    // a?b.txt here and a_b.txt after the loop below.
                    m_strName = MimeHelper.DecodeMimeHeader(m_strName, Charset);
                    int nPos = m_strName.LastIndexOfAny("/\\".ToCharArray());
                    if( nPos != -1 )
                    {//6
                        m_strName = m_strName.Substring(nPos+1);
                    }//6
                }//5

                m_strName = m_strName.Trim(" \t\r\n".ToCharArray());
                
                // On each pass n is reassigned to the first remaining forbidden character, and
                // every occurrence of that character is replaced with '_'. The loop ends when
                // IndexOfAny finds none.
                for (int n=0; n < m_strName.Length; n++)
                {//5
                    if( (n = m_strName.IndexOfAny(":<>?*|\\/\"".ToCharArray())) == -1 ) break;
                    m_strName = m_strName.Replace( m_strName[n] ,'_');
                }//5

                


			}//4
    

			return m_strName;
		}//3

		set
		{//3

			// A null value throws NullReferenceException rather than ArgumentNullException.
			if (value == null)
			{//4
				throw new NullReferenceException();
			}//4

			// These are the two path separators, backslash and slash, so only the last path
			// segment of the value is kept as the name.
			char[] separators = new char[2] { (char)92, (char)47 };

			int n = value.LastIndexOfAny(separators);

			if (n == -1)
			{//4
				this.m_strName = value.Trim();
			}//4
			else
			{//4
				this.m_strName = value.Substring(n + 1).Trim();
			}//4

			
			// The MIME type is chosen by MimeHelper from the name. The name is header-encoded with
			// the current Charset and HeaderEncoding, so those should be set before Name.
			string ct = MimeHelper.GetMimeType(m_strName);
			string ctn = MimeHelper.EncodeMimeHeader(m_strName, this.Charset, m_HeaderEncoding);
			string cd = string.Format("{0};{1}name=\"{2}\"", ct, MimeHelper.FoldSeparator, ctn);
			string nd = string.Format("attachment;{1}filename=\"{0}\"", ctn, MimeHelper.FoldSeparator);

			Headers.ReplaceHeader(new HeaderItem2("Content-Type", cd));

			// Content-Disposition is written only while the part has no Content-ID, matching the
			// ContentID setter, which removes Content-Disposition when it adds an ID.
			if (Headers.GetValueOfKey("Content-ID").Length == 0)
			{//4
				Headers.ReplaceHeader(new HeaderItem2("Content-Disposition", nd));
			}//4
             
		}//3


	}//2

	public string Path
	{//2
		get
		{//3
			return m_strPath;
		}//3

	}//2

	public string ContentID
	{//2
		get
		{//3
			return m_strContentID;
		}//3

		set
		{//3

			if (value == null) throw new NullReferenceException();
			// An empty ID is ignored and leaves the headers and the stored value unchanged.
			if (value.Length == 0) return;

			string LineToAdd;
			// The header carries the ID in angle brackets, while the property keeps and returns
			// the bare value.
			LineToAdd = string.Format("<{0}>", value);
			Headers.ReplaceHeader(new HeaderItem2("Content-ID", LineToAdd));
			Headers.RemoveKey("Content-Disposition");
			m_strContentID = value;

		}//3

	}//2

	public int EncodedLength
	{//2
		get
		{//3
			if (encodedBytes != null)
			{//4
				return encodedBytes.Length;
			}//4

            // Reading EncodedContent fills the encodedBytes cache, which the next line depends on;
            // the local itself is not used.
            byte[] content = EncodedContent;

			return encodedBytes.Length;

		}//3

	}//2

	public byte[] EncodedContent
	{//2
		get
		{//3
			if (encodedBytes != null)
			{//4
				return encodedBytes;
			}//4

			// GetEncoding throws for a charset name the runtime does not recognise, so an unusable
			// charset surfaces here on first encode.
			Encoding encoding = Encoding.GetEncoding(m_strCharset);

			switch (TransferEncoding)
			{//4
                case MimeTransferEncoding.EncodingQuotedPrintable:
					{//5
                        // Quoted-printable output is text wrapped at MimeHelper.LineLength with
                        // MimeHelper.NewLine breaks, then converted to bytes in the part's
                        // charset.
                        string text = MimeHelper.EncodeQuotedPrintable(m_ContentBuffer, MimeHelper.LineLength, MimeHelper.NewLine, EncodingKind.EncodingText);
						encodedBytes = encoding.GetBytes(text);
						break;						
					}//5

				case MimeTransferEncoding.Encoding8bitNoWrap:
					// The no-wrap case caches the content array itself, so encodedBytes and
					// m_ContentBuffer refer to the same array.
					encodedBytes = m_ContentBuffer;
                    break;

				default:
					{//5
					    // The 7bit and 8bit encodings also land here. Going through the
					    // TransferEncoding setter switches them to base64 and rewrites the header,
					    // so the header matches the base64 bytes produced next.
					    if( TransferEncoding != MimeTransferEncoding.EncodingBase64 )
                        {
                            TransferEncoding = MimeTransferEncoding.EncodingBase64;
                        }//6

                        encodedBytes = MimeHelper.EncodeBase64Lines(m_ContentBuffer, MimeHelper.LineLength, MimeHelper.NewLine);
						break;						
					}//5

			}//4


			return encodedBytes;
		}//3

	}//2

	public override string ToString()
	{//2
		var builder = new StringBuilder();

		builder.Append(Headers.ToString());
		builder.Append(MimeHelper.NewLine);

		// EncodedContent is read twice, and the second read comes from the cache. The encoded
		// bytes are turned into text as UTF-8 regardless of Charset.
		builder.Append(Encoding.UTF8.GetString(EncodedContent, 0, EncodedContent.Length));

		return builder.ToString();
	}//2




	async Task LoadFileAsync(string path)
	{//2

		string fileName = path;

		encodedBytes = null;

		string scheme = "http";
		// The comparison covers only the first four characters, case-insensitively, so https URLs
		// also take the URL path.
		if (string.Compare(fileName, 0, scheme, 0, scheme.Length, StringComparison.OrdinalIgnoreCase) == 0)
		{//3
			await LoadUrlAsync(fileName);
			m_strSource = fileName;
			return;
		}//3

		if (fileName.IndexOf(":") == -1 && fileName.Length > 0)
		{//3
			if (fileName[0] == '/')
			{//4
				fileName = "ms-appx://" + fileName;
			}//4
			else
			{//4
				fileName = "ms-appx:///" + fileName;
			}//4
		}//3

		m_bLoaded = false;

		// Names with an ms- scheme are opened as application URIs with forward slashes; everything
		// else is opened as a file-system path with backslashes.
		bool isMsAppUri = string.Compare(fileName, 0, "ms-", 0, "ms-".Length, StringComparison.OrdinalIgnoreCase) == 0;

		StorageFile sampleFile = null;

		if (isMsAppUri)
		{//3
			fileName = fileName.Replace('\\', '/');
			sampleFile = await StorageFile.GetFileFromApplicationUriAsync(new Uri(fileName));
		}//3
		else
		{//3
			fileName = fileName.Replace('/', '\\');
			sampleFile = await StorageFile.GetFileFromPathAsync(fileName);
		}//3

		IBuffer buffer = await FileIO.ReadBufferAsync(sampleFile);
            
		DataReader reader = DataReader.FromBuffer(buffer);

		m_ContentBuffer = new byte[buffer.Length];

		reader.ReadBytes(m_ContentBuffer);
		reader.Dispose();

		m_bLoaded = true;
		Name = fileName;

		m_strPath = fileName;
        m_strSource = fileName;


	}//2

   
    public Windows.Foundation.IAsyncAction LoadAsync(string fileName)
    {//2
           return LoadFileAsync(fileName).AsAsyncAction();
     }//2

	public void Load(String fileName, [ReadOnlyArray] byte[] content)
	{//2

		// The input is copied, so later changes to the caller's array do not affect the part.
		this.m_ContentBuffer = new byte[content.Length];

		Buffer.BlockCopy(content, 0, this.m_ContentBuffer, 0, content.Length);
		
        this.m_bLoaded = true;

		Name = fileName;

		m_strPath = fileName;
        // Clearing the cache after the name and content change makes the next EncodedContent read
        // re-encode the new bytes.
        encodedBytes = null;
        m_strSource = fileName;
          
         }//2

      
        

    async Task LoadUrlAsync(string url)
    {//2

        string URL = url;

        this.m_bLoaded = false;
        
	    WebRequest request = WebRequest.Create(URL);
      
        WebResponse response = await request.GetResponseAsync();

        Stream responseStream = response.GetResponseStream();

        // An initial size of 0 makes ReadStreamAsync start from its default capacity of 16 KiB
        // plus one chunk.
        byte[] bytes = await MimeAttachment.ReadStreamAsync(responseStream, 0);

		this.m_ContentBuffer = bytes;
        this.encodedBytes = null;

        responseStream.Dispose();

		Name = URL;

		m_strPath = URL;

    }//2




	/// <summary>
	/// Reads a stream to its end and returns exactly the bytes read. With initialSize 0, capacity
	/// starts at 16384 + 8192 = 24576, and the first buffer holds 24577 bytes.
	/// </summary>
	internal static async Task<byte[]> ReadStreamAsync(Stream source, int initialSize)
    {//2
       

        const int chunkSize = 8192;
        int capacity;

        if ( initialSize <= 0 ) {//3 
            initialSize = chunkSize * 2;
        }//3

        capacity = initialSize + chunkSize;

        byte[] buffer;
        buffer = new byte[capacity + 1];

        int bytesRead;
        int totalRead = 0;

        for (;;) {//3
                
                // Each read asks for up to chunkSize bytes at offset totalRead, so the buffer must
                // always have at least chunkSize free bytes past totalRead; the growth step below
                // keeps that true.
                while( (bytesRead = await source.ReadAsync(buffer, totalRead, chunkSize)) > 0) {//4
                
                        totalRead += bytesRead;

                        // For example, once totalRead reaches 16384, 24576 <= 8192 + 16384 holds,
                        // and capacity becomes 24576 * 2 + 8192 = 57344. Growth doubles below 1
                        // MiB, and above that it adds 1 MiB plus one chunk.
                        if (capacity <= chunkSize + totalRead) {//5

                            if (capacity < 1024*1024*1) {//6
                                capacity = capacity * 2 + chunkSize;
                            }//6
                            else
                            { //6
                                capacity = capacity + 1024*1024*1 + chunkSize;
                            }//6

                            
                            byte[] newBuffer;
                            newBuffer = new byte[capacity];

                            Buffer.BlockCopy(buffer, 0, newBuffer, 0, totalRead);

                            buffer = newBuffer;
                        }//5
                  }//4
            
                // The outer loop runs only once; it exits when ReadAsync returns 0 at the end of
                // the stream.
                break;

        }//3
        
        byte[] result;
        result = new byte[totalRead];

        Buffer.BlockCopy(buffer, 0, result, 0, totalRead);

        return result;
    }//2



	public bool IsBodyText
	{//2
		get
		{//3
			// The getter reports false for every attachment; the value passed to the setter is
			// stored in m_bBodyText but not read by the getter.
			return false;
		}//3

		set
		{//3
			m_bBodyText = value;
		}//3
	}//2

	public string Charset
	{//2
		get
		{//3
			return m_strCharset;
		}//3

		set
		{//3
			if (value == null)
			{//4
				throw new ArgumentNullException("Charset");
			}//4

			// Called only for validation: an unknown charset name makes GetEncoding throw before
			// the field changes.
			Encoding.GetEncoding( value );

			m_strCharset = value.ToLower();
		}//3

	}//2

	void InitMimePart()
	{//2

		HeaderItem2 header = null;


		{//3
			// Seeds the five content headers with empty values so the keys exist before the
			// constructor and the Name, ContentID and TransferEncoding setters write them.
			header = new HeaderItem2("Content-Type", "");
            m_Header.Add(header);
            header = new HeaderItem2("Content-Transfer-Encoding", "");
            m_Header.Add(header);
            header = new HeaderItem2("Content-Disposition", "");
            m_Header.Add(header);
            header = new HeaderItem2("Content-ID", "");
            m_Header.Add(header);
            header = new HeaderItem2("Content-Location", "");
            m_Header.Add(header);

            
		}//3
        
	}//2

    public HeaderCollection2 Headers
	{//2
		get
		{//3
			return m_Header;
		}//3
	}//2

	public MimePartCollection2 MimeParts
	{//2
		get
		{//3
			return childParts;
		}//3
	}//2

    public string Source
    {//2
        get
        {//3
            return m_strSource;
        }//3
    }//2

	public byte[] UnencodeContent
	{//2
		get
		{//3

			bool decode = false;

			// Decoding happens only when there are no decoded bytes but encoded bytes are present.
			// Otherwise the current buffer is returned unchanged.
			if ((m_ContentBuffer == null || m_ContentBuffer.Length == 0) && encodedBytes != null)
			{//4
				decode = true;
			}//4

			if (decode)
			{//4
				string sTransferEncoding = Headers.GetValueOfKey("Content-Transfer-Encoding").Trim();
                byte[] dst = null;
                int nRet;

                // Header values are matched by prefix and case-insensitively; a value other than
                // base64, quoted-printable or 7bit is treated as 8bit and copied through
                // unchanged.
                if (string.Compare(sTransferEncoding, 0, "base64", 0, "base64".Length, StringComparison.OrdinalIgnoreCase) == 0)
                {//5
                        m_TransferEncoding = MimeTransferEncoding.EncodingBase64;

                        // The first call's return value sizes dst, and the second call fills the
                        // array of that size.
                        nRet = MimeHelper.DecodeBase64Bytes(encodedBytes, ref dst);
                        dst = new byte[nRet];
                        MimeHelper.DecodeBase64Bytes(encodedBytes, ref dst);
                        m_ContentBuffer = dst;
                }//5
                else if (string.Compare(sTransferEncoding, 0, "quoted-printable", 0, "quoted-printable".Length, StringComparison.OrdinalIgnoreCase) == 0)
                {//5
                        m_TransferEncoding = MimeTransferEncoding.EncodingQuotedPrintable;

                        nRet = MimeHelper.DecodeQuotedPrintable(encodedBytes, ref dst);
                        dst = new byte[nRet];
                        MimeHelper.DecodeQuotedPrintable(encodedBytes, ref dst);
                        m_ContentBuffer = dst;
                }//5
                else if (string.Compare(sTransferEncoding, 0, "7bit", 0, "7bit".Length, StringComparison.OrdinalIgnoreCase) == 0)
                {//5
                    m_TransferEncoding = MimeTransferEncoding.Encoding7bit;
                    m_ContentBuffer = encodedBytes;
                }//5
                else
                {//5
                    m_TransferEncoding = MimeTransferEncoding.Encoding8bit;
                    m_ContentBuffer = encodedBytes;
                }//5

                // Clearing the encoded bytes means a later EncodedContent read re-encodes from the
                // decoded buffer under the detected encoding.
                encodedBytes = null;

            }//4

			return m_ContentBuffer;


		}//3

		set
		{//3
			if (value == null)
			{//4
				throw new NullReferenceException();
			}//4

			// The value is copied, and the encoded cache is dropped so EncodedContent re-encodes
			// the new content.
			this.m_ContentBuffer = new byte[value.Length];

			this.encodedBytes = null;

			Buffer.BlockCopy(value, 0, this.m_ContentBuffer, 0, value.Length);
		}//3


	}//2

	public string ReportType
	{//2
		get
		{//3
			return m_strReportType;
		}//3

		set
		{//3
			m_strReportType = value;
		}//3
	}//2

	public string Boundary
	{//2
		get
		{//3
			return m_strBoundary;


		}//3

		set
		{//3

			if (value == null)
			{//4
				throw new NullReferenceException();
			}//4

			m_strBoundary = value;

			string nType = "multipart/mixed";

           
            // ReportType must be set before Boundary for multipart/report to be chosen, because
            // the type is computed only here.
            if (m_strReportType.Trim().Length > 0)
            {//4
          			  nType = string.Format("multipart/report;\r\n\treport-type={0}", m_strReportType);
            }//4
 
             int i = 0;

			int nCount = MimeParts.Count;

			// With no child parts, the boundary is stored but Content-Type is left untouched.
			if (nCount == 0)
			{//4
				return;
			}//4

			// Parts are scanned in order, and the first deciding part wins. For example, with
			// parts text/plain and text/html, i = 0 finds text/html at j = 1, so
			// multipart/alternative is chosen and the scan stops.
			for (i = 0; i < nCount; i++)
			{//4

				IMimePartPtr part = MimeParts[i];

                string sType = part.Headers.GetValueOfKey("Content-Type").ToLower();
                // For a given part, a PKCS#7 signature is checked before its Content-ID, so that
                // part yields multipart/signed even if it also has an ID.
                if (sType.IndexOf("application/x-pkcs7-signature") != -1)
                {//5
                    nType = "multipart/signed;\r\n\tprotocol=\"application/x-pkcs7-signature\";\r\n\tmicalg=SHA1";
                    break;

                }//5

                if (part.Headers.GetValueOfKey("Content-ID").Trim().Length > 0)
                {//5
                    nType = "multipart/related";
                    break;
                }//5

                int j;

                if (sType.IndexOf("text/plain") != -1 && i < nCount-1)
                {//5
                    
                    for (j = i+1; j < nCount; j++)
                    {//6
                        IMimePartPtr nextPart = MimeParts[j];
                        string sType2 = nextPart.Headers.GetValueOfKey("Content-Type").ToLower();
                        if (sType2.IndexOf("text/html") != -1 || sType2.IndexOf("text/calendar") != -1)
                        {//7
                            nType = "multipart/alternative";
                            break;
                        }//7

                    }//6

                }//5
                else if (sType.IndexOf("text/html") != -1 && i < nCount-1)
                {//5

                    for (j = i + 1; j < nCount; j++)
                    {//6
                        IMimePartPtr nextPart = MimeParts[j];
                        string sType2 = nextPart.Headers.GetValueOfKey("Content-Type").ToLower();
                        if ( sType2.IndexOf("text/calendar") != -1)
                        {//7
                            nType = "multipart/alternative";
                            break;
                        }//7

                    }//6

                }//5

                if (String.Compare(nType, "multipart/alternative", StringComparison.CurrentCultureIgnoreCase) == 0)
                {//5
                        break;
                }//5

			}//4

			// The result has the form type;<fold>boundary="<value>", with the boundary quoted
			// exactly as given.
			string contentType = string.Format("{0};{1}boundary=\"{2}\"", nType, MimeHelper.FoldSeparator, m_strBoundary);

            Headers.ReplaceHeader(new HeaderItem2("Content-Type", contentType));


		}//3

	}//2


	async Task SaveFileAsync(string path, bool overwrite)
	{//2

		string fileName = path;
		bool bOverwrite = overwrite;



		// A path with no slash or backslash makes nPos -1, and Substring(0, -1) then throws
		// ArgumentOutOfRangeException.
		int nPos = fileName.LastIndexOfAny("\\/".ToCharArray());

		string folderName = fileName.Substring(0, nPos);
		string filePart = fileName.Substring(nPos + 1);

		Windows.Storage.StorageFolder destinationFolder = await Windows.Storage.StorageFolder.GetFolderFromPathAsync(folderName);

		Windows.Storage.CreationCollisionOption collisionOption = Windows.Storage.CreationCollisionOption.ReplaceExisting;


		if( !bOverwrite )
		{//4
			// FailIfExists makes CreateFileAsync fail when the file already exists instead of
			// replacing it.
			collisionOption = Windows.Storage.CreationCollisionOption.FailIfExists;
		}//4

		Windows.Storage.StorageFile copiedFile = await destinationFolder.CreateFileAsync(filePart, collisionOption);


		Stream str = await copiedFile.OpenStreamForWriteAsync();


		// The decoded content is written, not the transfer-encoded form, so received base64 or
		// quoted-printable data is decoded first.
		byte[] contentBytes = ( this.UnencodeContent );


		str.Write(contentBytes, 0, contentBytes.Length);



		str.Dispose();

	}//2


	public Windows.Foundation.IAsyncAction SaveAsAsync(String fileName, bool bOverwrite)
	{//2
		// The cancellation token from AsyncInfo.Run is not passed on, so the save runs to
		// completion or failure once started.
		return AsyncInfo.Run(token => this.SaveFileAsync(fileName, bOverwrite));
	}//2



}//1
}
