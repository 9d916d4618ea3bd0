/*
 * Holds Sent and Total as plain settable integers with no range checks.
 */
namespace CalsaFen
{
    public sealed class SmtpDataStreamEventArgs
	{
		int sent;
		int total;

		public int Sent
		{
			get{return sent;}
			set{sent = value;}
		}

		public int Total
		{
			get{return total;}
			set{total = value;}
		}
	}
}
