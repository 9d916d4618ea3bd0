/*
 * Public encoding choices numbered 0 to 3, separate from the internal BodyEncoding values.
 */
namespace CalsaFen
{
	public enum TransferEncoding
	{
		EncodingAuto,
		EncodingQuotedPrintable,
		EncodingBase64,
		EncodingNone,
	}
}
