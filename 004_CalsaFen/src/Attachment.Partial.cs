using System;
using Windows.Foundation;
using CalsaFen;

namespace CalsaFen
{
	public sealed partial class Attachment
	{
		/// <summary>
		/// bOverwrite is not passed on to the helper.
		/// </summary>
		public IAsyncAction SaveAsAsync(String fileName, bool bOverwrite)
		{
			return SaveAsAsyncHelper(fileName);
		}
	}
}
