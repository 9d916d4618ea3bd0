/*
 * Names three encoding kinds, text, binary and header, numbered 0 to 2.
 */
namespace CalsaFen
{
	internal enum MimeEncodingKind
	{
		EncodingText,

		EncodingBinary,

		EncodingHeader
	}
}
