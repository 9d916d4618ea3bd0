using System;

namespace CalsaFen
{
    public sealed partial class MimePartCollection
    {
#if REPEATED_IN_006
        /// <summary>
        /// Returns the position among all parts, not just attachments, or -1. The name match
        /// ignores case.
        /// </summary>
        public int ExistAttachment(string fileName)
        {
            int pos = 0;
            foreach (IMimePartPtr part in this)
            {
                if (part is Attachment)
                {
                    Attachment attachment = part as Attachment;
                    if (attachment.Name.ToLower() == fileName.ToLower())
                    {
                        return pos;
                    }
                }

                pos++;
            }

            return -1;
        }

        /// <summary>
        /// Matches either ContentBase or ContentLocation, ignoring case, and returns the part
        /// position or -1.
        /// </summary>
        public int ExistSource(string source)
        {
            int pos = 0;
            foreach (IMimePartPtr part in this)
            {
                if (part is Attachment)
                {
                    Attachment attachment = part as Attachment;
                    if (attachment.ContentBase.ToLower() == source.ToLower() ||
                        attachment.ContentLocation.ToLower() == source.ToLower())
                    {
                        return pos;
                    }
                }
                pos++;
            }

            return -1;
        }
#endif
    }
}
