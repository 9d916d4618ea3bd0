/*
 * Represents one MIME part: its headers, its child parts, and its content, held as raw bytes or as
 * transfer-encoded bytes and converted between the two on demand. Setting UnencodeContent clears
 * the encoded cache, and reading EncodedContent encodes the raw bytes using TransferEncoding and
 * Charset and caches the result. Reading UnencodeContent when only encoded bytes exist decodes
 * them by the transfer-encoding header's value and then drops the encoded copy. Setting Boundary
 * picks a content type from reportType and the child parts' headers, then rewrites the header
 * whose value those children expose. SaveAsAsync writes the raw bytes to a file.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Foundation.Metadata;
using Windows.Storage;

namespace CalsaFen
{
	[global::Windows.Foundation.Metadata.Version(117440515u)]
	[ActivatableAttribute(117440515u)]
	internal sealed class MimePart : IMimePartPtr
	{
		private TextEncodingMode headerEncoding;

		/// <summary>
		/// Null means the encoded form must be rebuilt from unencodedContent; it is internal, so it
		/// can be filled directly with bytes that are decoded later.
		/// </summary>
		internal byte[] encodedContent;

		private HeaderList headers = new HeaderList();

		internal MimePartCollection mimeParts = new MimePartCollection();

		/// <summary>
		/// Passed to Encoding.GetEncoding each time EncodedContent has to build new bytes.
		/// </summary>
		private string charset = ContentLoader.EmptyValue();

		private bool isBodyText = true;

		private string name = "";

		private string contentId = "";

		/// <summary>
		/// Empty rather than null, so an empty array combined with non-null encodedContent is what
		/// tells the UnencodeContent getter to decode.
		/// </summary>
		private byte[] unencodedContent = new byte[0];

		private TransferEncoding transferEncoding = TransferEncoding.EncodingQuotedPrintable;

		private string boundary = "";

		private string reportType = "";

		private string source = "";

		private async Task SaveAsync(string path, bool overwrite)
		{
			// The path must contain one of these separator characters; otherwise the index is -1
			// and Substring throws.
			int separatorIndex = path.LastIndexOfAny(ResourceStrings.LookupString("", 63482).ToCharArray());
			string folderPath = path.Substring(0, separatorIndex);
			string fileNameOnly = path.Substring(separatorIndex + 1);
			StorageFolder folder = await StorageFolder.GetFolderFromPathAsync(folderPath);
			// When overwrite is false, FailIfExists makes creation fail if the file is already
			// there.
			StorageFile file = await folder.CreateFileAsync(fileNameOnly, overwrite ? CreationCollisionOption.ReplaceExisting : CreationCollisionOption.FailIfExists);
			Stream stream = await file.OpenStreamForWriteAsync();
			// Reading this property may first decode encodedContent, which changes
			// transferEncoding and clears the encoded cache.
			byte[] bytes = UnencodeContent;
			stream.Write(bytes, 0, bytes.Length);
			stream.Dispose();
		}

		public TextEncodingMode HeaderEncoding
		{
			get
			{
				return headerEncoding;
			}
			set
			{
				headerEncoding = value;
			}
		}

		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}

		public string ReportType
		{
			get
			{
				return reportType;
			}
			set
			{
				reportType = value;
			}
		}

		public string ContentID
		{
			get
			{
				return contentId;
			}
			set
			{
				contentId = value;
			}
		}

		public string Boundary
		{
			get
			{
				return boundary;
			}
			set
			{
				// The boundary is checked before anything is stored, so a null value leaves the
				// part unchanged.
				if (value == null)
				{
					throw new NullReferenceException();
				}
				boundary = value;
				string contentType = ResourceStrings.LookupString("", 63126);
				// The trimmed value is written back, so surrounding spaces are also removed from
				// ReportType.
				reportType = reportType.Trim();
				if (reportType.Length > 0)
				{
					contentType = string.Format(ResourceStrings.LookupString("", 58158), new object[] { reportType });
				}
				// With no child parts the boundary is stored but the header is not rewritten.
				int count = MimeParts.Count;
				if (count == 0)
				{
					return;
				}
				// The first child whose type has the first token, or that has a non-empty value in
				// the second header, settles the type. A child of one paired type followed by any
				// later child of a matching type selects the pairing type, which also ends the
				// scan. For example, if child 0 has the first pair token and child 2 has a
				// matching one, the inner loop picks the pairing type and the check below stops
				// the outer loop.
				for (int i = 0; i < count; i++)
				{
					IMimePartPtr part = MimeParts[i];
					string partType = ((HeaderList)part.Headers).GetValueOfKey(ResourceStrings.LookupString("", 61328)).ToLower();
					if (partType.IndexOf(ResourceStrings.LookupString("", 58776)) != -1)
					{
						contentType = ResourceStrings.LookupString("", 58834);
						break;
					}
					if (((HeaderList)part.Headers).GetValueOfKey(ResourceStrings.LookupString("", 58658)).Trim().Length > 0)
					{
						contentType = ResourceStrings.LookupString("", 61127);
						break;
					}
					if (partType.IndexOf(ResourceStrings.LookupString("", 59957)) != -1 && i < count - 1)
					{
						for (int j = i + 1; j < count; j++)
						{
							IMimePartPtr nextPart = MimeParts[j];
							string nextType = ((HeaderList)nextPart.Headers).GetValueOfKey(ResourceStrings.LookupString("", 61328)).ToLower();
							if (nextType.IndexOf(ResourceStrings.LookupString("", 58194)) != -1 || nextType.IndexOf(ResourceStrings.LookupString("", 58277)) != -1)
							{
								contentType = ResourceStrings.LookupString("", 62709);
								break;
							}
						}
					}
					else if (partType.IndexOf(ResourceStrings.LookupString("", 58194)) != -1 && i < count - 1)
					{
						for (int j = i + 1; j < count; j++)
						{
							IMimePartPtr nextPart = MimeParts[j];
							string nextType = ((HeaderList)nextPart.Headers).GetValueOfKey(ResourceStrings.LookupString("", 61328)).ToLower();
							if (nextType.IndexOf(ResourceStrings.LookupString("", 58277)) != -1)
							{
								contentType = ResourceStrings.LookupString("", 62709);
								break;
							}
						}
					}
					if (string.Compare(contentType, ResourceStrings.LookupString("", 62709), StringComparison.OrdinalIgnoreCase) == 0)
					{
						break;
					}
				}
				// The header value is built from the chosen content type, a line break and the
				// boundary, and it replaces the existing entry.
				string headerValue = string.Format(ResourceStrings.LookupString("", 63555), new object[] { contentType, ContentLoader.LineBreak, boundary });
				Headers.ReplaceHeader(new HeaderItemImpl(ResourceStrings.LookupString("", 61328), headerValue));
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
				// Decoding happens only when there are no raw bytes (null or empty) and encoded
				// bytes exist; otherwise the raw field is returned as it is.
				bool needDecode = false;
				if (unencodedContent != null)
				{
					if (unencodedContent.Length == 0 && encodedContent != null)
					{
						needDecode = true;
					}
				}
				else if (encodedContent != null)
				{
					needDecode = true;
				}
				if (!needDecode)
				{
					return unencodedContent;
				}
				string encodingName = Headers.GetValueOfKey(ResourceStrings.LookupString("", 60229)).Trim();
				// Only the first n characters of the header value are compared, where n is the
				// length of the name, so a value that merely starts with the name also matches.
				if (string.Compare(encodingName, 0, ResourceStrings.LookupString("", 58300), 0, ResourceStrings.LookupString("", 58300).Length, StringComparison.OrdinalIgnoreCase) == 0)
				{
					transferEncoding = TransferEncoding.EncodingBase64;
					// The first call only measures the decoded size; the second call fills an
					// array of that size.
					byte[] decoded = null;
					int size = ContentLoader.DecodeBase64Bytes(encodedContent, ref decoded);
					decoded = new byte[size];
					ContentLoader.DecodeBase64Bytes(encodedContent, ref decoded);
					unencodedContent = decoded;
				}
				else if (string.Compare(encodingName, 0, ResourceStrings.LookupString("", 60483), 0, ResourceStrings.LookupString("", 60483).Length, StringComparison.OrdinalIgnoreCase) == 0)
				{
					transferEncoding = TransferEncoding.EncodingQuotedPrintable;
					byte[] decoded = null;
					int size = ContentLoader.DecodeQuotedPrintable(encodedContent, ref decoded);
					decoded = new byte[size];
					ContentLoader.DecodeQuotedPrintable(encodedContent, ref decoded);
					unencodedContent = decoded;
				}
				else if (string.Compare(encodingName, 0, ResourceStrings.LookupString("", 58676), 0, ResourceStrings.LookupString("", 58676).Length, StringComparison.OrdinalIgnoreCase) == 0)
				{
					transferEncoding = TransferEncoding.Encoding7bit;
					unencodedContent = encodedContent;
				}
				else
				{
					// An unknown or empty encoding name falls back to 8bit, and the same array is
					// shared with no decoding.
					transferEncoding = TransferEncoding.Encoding8bit;
					unencodedContent = encodedContent;
				}
				// This sets only the field, not the header, so the next EncodedContent read
				// encodes again using the encoding chosen here.
				encodedContent = null;
				return unencodedContent;
			}
			set
			{
				// The cache is cleared before the null check, so a null value still discards the
				// encoded bytes and then throws.
				encodedContent = null;
				if (value == null)
				{
					throw new NullReferenceException();
				}
				unencodedContent = new byte[value.Length];
				Buffer.BlockCopy(value, 0, unencodedContent, 0, value.Length);
			}
		}

		public int EncodedLength
		{
			get
			{
				// This forces encoding if no cached bytes exist.
				return EncodedContent.Length;
			}
		}

		public MimePart()
			: base()
		{
			InitializeHeaders();
		}

		public IAsyncAction SaveAsAsync(string fileName, bool bOverwrite)
		{
			// The cancellation token is ignored.
			return AsyncInfo.Run(token => SaveAsync(fileName, bOverwrite));
		}

		public byte[] EncodedContent
		{
			get
			{
				if (encodedContent != null)
				{
					return encodedContent;
				}
				// This runs before the switch for every mode, including Base64, which does not use
				// the charset.
				Encoding encoding = Encoding.GetEncoding(charset);
				string encoded = "";
				string text = "";
				switch (TransferEncoding)
				{
					case TransferEncoding.Encoding7bit:
						// For 7bit and 8bit, the bytes become text through the charset, lines are
						// wrapped at LineLength, and the text is converted back to bytes below.
						text = encoding.GetString(unencodedContent, 0, unencodedContent.Length);
						encoded = ContentLoader.WrapString(text, ContentLoader.LineLength, ContentLoader.ProductName);
						break;
					case TransferEncoding.EncodingQuotedPrintable:
						encoded = ContentLoader.EncodeQuotedPrintable(unencodedContent, ContentLoader.LineLength, ContentLoader.ProductName, ContentEncodingKind.EncodingText);
						break;
					case TransferEncoding.Encoding8bit:
						text = encoding.GetString(unencodedContent, 0, unencodedContent.Length);
						encoded = ContentLoader.WrapString(text, ContentLoader.LineLength, ContentLoader.ProductName);
						break;
					case TransferEncoding.Encoding8bitNoWrap:
						// The raw array itself is cached without being copied, so changes to one
						// array appear in the other.
						encodedContent = unencodedContent;
						return encodedContent;
				}
				// Base64 has no case in the switch; its output is returned directly without
				// passing through the charset.
				if (TransferEncoding == TransferEncoding.EncodingBase64)
				{
					encodedContent = ContentLoader.EncodeBase64(unencodedContent, ContentLoader.LineLength, ContentLoader.ProductName);
					return encodedContent;
				}
				encodedContent = encoding.GetBytes(encoded);
				return encodedContent;
			}
		}

		public bool IsBodyText
		{
			get
			{
				return isBodyText;
			}
			set
			{
				isBodyText = value;
			}
		}

		public TransferEncoding TransferEncoding
		{
			get
			{
				return transferEncoding;
			}
			set
			{
				int count = MimeParts.Count;
				// When there are child parts, the header entry is removed before being written
				// again. Unlike the decode path, this setter updates both the header and the
				// field.
				if (count > 0)
				{
					Headers.RemoveKey(ResourceStrings.LookupString("", 60229));
				}
				string encodingName = ContentLoader.GetTransferEncodingName(value);
				Headers.ReplaceHeader(new HeaderItemImpl(ResourceStrings.LookupString("", 60229), encodingName));
				transferEncoding = value;
			}
		}

		public string Charset
		{
			get
			{
				return charset;
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException(ResourceStrings.LookupString("", 62159));
				}
				// This is called only for validation: an unknown name throws before the field
				// changes. The name is stored in lowercase.
				Encoding.GetEncoding(value);
				charset = value.ToLower();
			}
		}

		private void InitializeHeaders()
		{
			// Five headers are added with empty values in a fixed order. The constructor runs
			// this, so later lookups and replacements find existing entries.
			HeaderItemImpl header = new HeaderItemImpl(ResourceStrings.LookupString("", 61328), "");
			Headers.Add(header);
			header = new HeaderItemImpl(ResourceStrings.LookupString("", 60229), "");
			Headers.Add(header);
			header = new HeaderItemImpl(ResourceStrings.LookupString("", 58236), "");
			Headers.Add(header);
			header = new HeaderItemImpl(ResourceStrings.LookupString("", 58658), "");
			Headers.Add(header);
			header = new HeaderItemImpl(ResourceStrings.LookupString("", 57897), "");
			Headers.Add(header);
		}

		public HeaderList Headers
		{
			get
			{
				return headers;
			}
		}

		public MimePartCollection MimeParts
		{
			get
			{
				return mimeParts;
			}
		}
	}
}
