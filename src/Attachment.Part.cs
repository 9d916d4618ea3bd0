/*
 * Wraps one MimePart so the public Attachment forwards its name, loading, saving and every
 * IMimePartPtr property to that part. The wrapper keeps no state of its own, so each read and
 * write lands directly on Part.
 */
using Windows.Foundation;

namespace CalsaFen
{
    /// <summary>
    /// The public attachment holds its part, a 004 MimePart, and forwards to it.
    /// </summary>
    public sealed partial class Attachment
    {
        /// <summary>
        /// Set only in the constructor and read-only afterwards, so every forwarding member below
        /// uses the same part for the wrapper's lifetime.
        /// </summary>
        internal readonly MimePart Part;

        internal Attachment(MimePart part)
        {
            Part = part;
        }

        internal string Name
        {
            get { return Part.Name; }
        }

        /// <summary>
        /// Hands back the part's own IAsyncAction, so awaiting it waits on the part's load itself.
        /// </summary>
        private IAsyncAction LoadAsyncHelper(string fileName)
        {
            return Part.LoadAsync(fileName);
        }

        private IAsyncAction SaveAsAsyncHelper(string fileName, bool bOverwrite)
        {
            return Part.SaveAsAsync(fileName, bOverwrite);
        }

        /// <summary>
        /// Explicit interface members can be reached only through an IMimePartPtr reference, not on
        /// Attachment directly; each getter and setter passes straight to Part.
        /// </summary>
        HeaderCollection2 IMimePartPtr.Headers { get { return Part.Headers; } }
        MimePartCollection2 IMimePartPtr.MimeParts { get { return Part.MimeParts; } }
        byte[] IMimePartPtr.UnencodeContent { get { return Part.UnencodeContent; } set { Part.UnencodeContent = value; } }
        byte[] IMimePartPtr.EncodedContent { get { return Part.EncodedContent; } }
        int IMimePartPtr.EncodedLength { get { return Part.EncodedLength; } }
        string IMimePartPtr.Boundary { get { return Part.Boundary; } set { Part.Boundary = value; } }
        BodyEncoding IMimePartPtr.TransferEncoding { get { return Part.TransferEncoding; } set { Part.TransferEncoding = value; } }
        string IMimePartPtr.Charset { get { return Part.Charset; } set { Part.Charset = value; } }
        string IMimePartPtr.Name { get { return Part.Name; } set { Part.Name = value; } }
        string IMimePartPtr.ContentID { get { return Part.ContentID; } set { Part.ContentID = value; } }
        string IMimePartPtr.Source { get { return Part.Source; } }
        string IMimePartPtr.ReportType { get { return Part.ReportType; } set { Part.ReportType = value; } }
        bool IMimePartPtr.IsBodyText { get { return Part.IsBodyText; } set { Part.IsBodyText = value; } }
    }
}
