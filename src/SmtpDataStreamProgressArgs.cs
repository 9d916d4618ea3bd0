/*
 * Carries two plain settable counters, Sent and Total, for a data-stream progress event; both
 * start at zero and accept any value.
 */
using System;
using Windows.Foundation.Metadata;

namespace CalsaFen
{
    [Activatable(0x07000003)]
    [Version(0x07000003)]
    internal sealed class SmtpDataStreamProgressArgs : ISmtpDataStreamEventArgsClass
    {
        public int Sent
        {
            get
            {
                return sent;
            }
            set
            {
                sent = value;
            }
        }

        public int Total
        {
            get
            {
                return total;
            }
            set
            {
                total = value;
            }
        }

        private int sent;

        private int total;
    }
}
