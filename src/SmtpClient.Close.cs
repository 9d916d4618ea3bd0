/*
 * Close only calls Disconnect, so calling either has the same effect.
 */
using CalsaFen;

namespace CalsaFen
{
    public sealed partial class SmtpClient
    {
        public void Close()
        {
            this.Disconnect();
        }
	}
}
