namespace CalsaFen
{
	internal enum TransferEncoding
	{
		EncodingAuto,
		EncodingQuotedPrintable,
		EncodingBase64,
		EncodingNone,
	}
}
