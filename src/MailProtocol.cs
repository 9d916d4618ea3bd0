namespace CalsaFen
{
	internal enum MailProtocol
	{
		//SMTP delivery method
		SMTP,

		//Exchange Web Services (EWS)
		ExchangeEWS,

		ExchangeWebDav,
	}
}
