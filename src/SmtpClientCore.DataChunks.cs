/*
 * Splits a byte array into sequential WriteRawAsync calls and, only while isSendingData is set,
 * appends the SMTP end-of-data sequence, records it in smtpConversation and the log, and reports
 * cumulative progress to subscribers after each chunk.
 */
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;

namespace CalsaFen
{
    sealed partial class SmtpClientCore
    {
        /// <summary>
        /// Holds a reply's code and text, both empty strings until set.
        /// </summary>
        private class SmtpResponse
        {
            public string Code = "";
            public string Text = "";
        }

        /// <summary>
        /// Writes the message body in pieces of at most SO_MAX_MSG_SIZE bytes; while isSendingData
        /// is set, the final piece also carries the end-of-data terminator.
        /// </summary>
        private async Task SendDataChunksAsync(byte[] data)
        {
            int offset = 0;
            int remaining = data.Length;
            int maxChunkSize = SO_MAX_MSG_SIZE;
            int chunkSize = 0;

            // An empty array skips the loop, so nothing is written, not even the terminator.
            while (remaining > 0)
            {
                // For example, with a 1000-byte maximum and 2500 bytes of data, the writes are
                // 1000, 1000, then 500 plus the 5 terminator bytes.
                if (remaining > maxChunkSize)
                    chunkSize = maxChunkSize;
                else
                    chunkSize = remaining;

                if (isSendingData && remaining <= chunkSize)
                {
                    // the last chunk carries the end-of-data marker
                    byte[] terminator = new byte[] { 13, 10, 46, 13, 10 };
                    // The terminator goes after the payload in the same buffer, so the data and
                    // its end marker leave in a single write.
                    byte[] lastChunk = new byte[chunkSize + 5];
                    Buffer.BlockCopy(data, offset, lastChunk, 0, chunkSize);
                    Buffer.BlockCopy(terminator, 0, lastChunk, chunkSize, terminator.Length);
                    await WriteRawAsync(lastChunk);
                    offset += lastChunk.Length;
                    remaining -= lastChunk.Length;

                    smtpConversation.Append("\r\n.\r\n");
                    await AppendLogAsync("\r\n.\r\n");
                }
                else
                {
                    byte[] chunk = new byte[chunkSize];
                    Buffer.BlockCopy(data, offset, chunk, 0, chunkSize);
                    await WriteRawAsync(chunk);
                    offset += chunk.Length;
                    remaining -= chunk.Length;
                }

                if (isSendingData)
                {
                    // Counts only payload bytes and is capped at bytesTotal, so Sent never reports
                    // more than Total.
                    bytesSent += chunkSize;
                    if (bytesSent >= bytesTotal)
                        bytesSent = bytesTotal;

                    // The WinRT token table returns a null invocation list when no handler is
                    // registered, hence the check below.
                    EventHandler<SmtpDataStreamEventArgs> handler = EventRegistrationTokenTable<EventHandler<SmtpDataStreamEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref sendingDataStreamTokens).InvocationList;
                    if (handler != null)
                    {
                        SmtpDataStreamEventArgs e = new SmtpDataStreamEventArgs();
                        e.Sent = bytesSent;
                        e.Total = bytesTotal;
                        handler(this, e);
                    }
                }
            }
        }
    }
}
