/*
 * Wraps a MimePart as an attachment. It starts from a new empty part by default, loads from a file
 * asynchronously or from given bytes through Part, and displays as its Name.
 */
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;

namespace CalsaFen
{
	public sealed partial class Attachment : IMimePartPtr
	{
        public Attachment()
            : this(new MimePart())
		{
        }

        public IAsyncAction LoadAsync(string fileName)
        {
            return LoadAsyncHelper(fileName);
        }

        public void Load(string fileName, [ReadOnlyArray] byte[] content)
        {
            Part.Load(fileName, content);
        }

        public override string ToString()
        {
            return this.Name;
        }
	}
}
