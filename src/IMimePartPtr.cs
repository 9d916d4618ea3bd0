/*
 * Declares what a MIME part exposes: an async save by file name, plus internal properties for
 * headers, child parts, raw and encoded content, boundary, encoding, charset, name and content ID.
 * Attachment implements this interface, so attachments are read through the same members as any
 * other part.
 */
using Windows.Foundation;

namespace CalsaFen
{
	public interface IMimePartPtr
	{
		Windows.Foundation.IAsyncAction SaveAsAsync([System.Runtime.InteropServices.In] string fileName, [System.Runtime.InteropServices.In] bool bOverwrite);

		// What the message, the parts and the part lists read on every part.
		internal HeaderCollection2 Headers { get; }
		internal MimePartCollection2 MimeParts { get; }
		internal byte[] UnencodeContent { get; set; }
		internal byte[] EncodedContent { get; }
		internal int EncodedLength { get; }
		internal string Boundary { get; set; }
		internal BodyEncoding TransferEncoding { get; set; }
		internal string Charset { get; set; }
		internal string Name { get; set; }
		internal string ContentID { get; set; }
		internal string Source { get; }
		internal string ReportType { get; set; }
		internal bool IsBodyText { get; set; }
	}
}
