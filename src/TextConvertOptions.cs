/*
 * Text conversion options as bit values: NoOptions is 0 and ConvertHtmlToText is 1.
 */
namespace CalsaFen
{
	internal enum TextConvertOptions
	{
		NoOptions = 0,

		ConvertHtmlToText = 1,
	}
}
