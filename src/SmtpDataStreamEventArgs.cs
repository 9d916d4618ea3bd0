
/*
 * Carries two plain settable counters, Sent and Total, through the ISmtpDataStreamEventArgsClass
 * interface, and never checks one against the other.
 */
namespace CalsaFen
{
    public sealed class SmtpDataStreamEventArgs : ISmtpDataStreamEventArgsClass
    {
		private int sent;
		private int total;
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
	}
}
