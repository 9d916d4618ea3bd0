/*
 * Carries one settable Status string, stored as given without checks.
 */
namespace CalsaFen
{
    public sealed class SmtpStatusEventArgs
	{
		string status;
		public string Status
		{
			get{return status;}
			set{status = value;}
		}

	}
}
