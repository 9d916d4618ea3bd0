/*
 * Lists the values that TransferEncoding on IMimePartPtr and SmtpMail's EncodingType take,
 * numbered 0 to 4.
 */
namespace CalsaFen
{
	internal enum BodyEncoding
	{
		Encoding7bit,
		Encoding8bit,
		EncodingQuotedPrintable,
		EncodingBase64,
		Encoding8bitNoWrap
	}
}
