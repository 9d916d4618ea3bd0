/*
 * Lists three reply quote styles as plain enum values numbered 0 to 2.
 */
namespace CalsaFen
{
	internal enum ReplyQuoteStyle
	{
		EASendMailStyle,

		OutlookExpressStyle,

		OutlookStyle
	}
}
