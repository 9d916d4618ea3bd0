/*
 * Carries one recipient, its error text and a SendNext flag for a recipient-error event; all three
 * are plain read/write properties with no logic.
 */
using System;
using Windows.Foundation.Metadata;

namespace CalsaFen
{
	[ActivatableAttribute(117440515u)]
	[global::Windows.Foundation.Metadata.Version(117440515u)]
	internal sealed class RecipientErrorEventArgs : ISmtpRcptErrorEventArgsClass
	{
		private string error;

		private string rcpt;

		private bool sendNext;

		public string Error
		{
			get
			{
				return error;
			}
			set
			{
				error = value;
			}
		}

		public string Rcpt
		{
			get
			{
				return rcpt;
			}
			set
			{
				rcpt = value;
			}
		}

		public bool SendNext
		{
			get
			{
				return sendNext;
			}
			set
			{
				sendNext = value;
			}
		}

		public RecipientErrorEventArgs()
			: base()
		{
		}
	}
}
