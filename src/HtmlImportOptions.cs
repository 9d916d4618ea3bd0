namespace CalsaFen
{
	/// <summary>
	/// The values are bit flags and can be ORed together.
	/// </summary>
	public enum HtmlImportOptions
	{
		NoOptions = 0,

		ImportLocalPictures = 1,

		ImportHttpPictures = (1 << 1),

		ImportCss = (1 << 2),

		ErrorThrowException = (1 << 3),
	}
}
