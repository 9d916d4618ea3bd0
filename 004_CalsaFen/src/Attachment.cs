using System;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;

namespace CalsaFen
{
	public sealed partial class Attachment : IMimePartPtr
	{
        public Attachment()
		{
        }

        /// <summary>
        /// Loading is done only asynchronously here.
        /// </summary>
        public IAsyncAction LoadAsync(string fileName)
        {
            return LoadAsyncHelper(fileName);
        }

        /// <summary>
        /// Always throws; callers need LoadAsync instead.
        /// </summary>
        public void Load(string fileName, [ReadOnlyArray] byte[] content)
        {
            throw new Exception("NotSupported");
        }

        public override string ToString()
        {
            return this.Name;
        }
	}
}
