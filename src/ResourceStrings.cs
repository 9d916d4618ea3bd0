/*
 * Looks up text by XOR-ing each character against a 16-byte table that is read from an embedded
 * manifest resource. LookupString forwards to one shared decoder instance. The static constructor
 * of that decoder sets up the resource-name delegate before it builds the instance, because the
 * instance constructor calls the delegate.
 */
using System.IO;
using System.Reflection;
using Windows.Foundation.Metadata;

namespace CalsaFen
{
    internal sealed class ResourceStrings
    {
        public static string LookupString(string text, int key)
        {
            return ResourceDecoder.Instance.DecodeText(text, key);
        }

        public static string GetResourceName()
        {
            char[] name = "íèêù".ToCharArray();
            for (int i = name.Length - 1; i >= 0; i--)
            {
                // Each character of the literal is XOR-ed with 155 to produce the manifest
                // resource name.
                name[i] = (char)(name[i] ^ 155);
            }
            return new string(name);
        }

        private sealed class ResourceDecoder
        {
            private static readonly NameProvider s_nameProvider;
            public static readonly ResourceDecoder Instance;
            private byte[] m_table;

            static ResourceDecoder()
            {
                s_nameProvider = new NameProvider(ResourceStrings.GetResourceName);
                Instance = new ResourceDecoder();
            }

            private ResourceDecoder()
            {
                Assembly assembly = typeof(ResourceDecoder).GetTypeInfo().Assembly;
                Stream stream = assembly.GetManifestResourceStream(s_nameProvider.Invoke());
                if (stream != null)
                {
                    m_table = new byte[16];
                    // Only the first 16 bytes of the resource fill the table, which matches the
                    // four-bit index used in DecodeText.
                    stream.Read(m_table, 0, m_table.Length);
                }
            }

            public string DecodeText(string text, int key)
            {
                char[] chars = text.ToCharArray();
                for (int i = text.Length - 1; i >= 0; i--)
                {
                    // The low four bits of key pick a table entry, which is then OR-ed with key to
                    // form the mask. For example, key 0x12 uses m_table[2] | 0x12. XOR undoes
                    // itself, so applying the same key twice gives back the original text.
                    chars[i] = (char)(chars[i] ^ (m_table[key & 15] | key));
                }
                return new string(chars);
            }
        }

        private delegate string NameProvider();
    }
}
