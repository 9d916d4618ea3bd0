namespace CalsaFen
{
	/// Authentication method for SMTP client
	internal enum AuthType
	{
		AuthAuto,
		AuthLogin,
		AuthPlain,
		AuthCRAM5,
		AuthNTLM,
		AuthMSN,
		XOAUTH2
	}
}
