using System;
using Windows.Foundation;
using CalsaFen;

namespace CalsaFen
{
	public sealed partial class Attachment
	{
		/// <summary>
		/// With bOverwrite false an existing file is refused.
		/// </summary>
		public IAsyncAction SaveAsAsync(String fileName, bool bOverwrite)
		{
			return SaveAsAsyncHelper(fileName, bOverwrite);
		}
	}
}
