using System.Globalization;

namespace CalsaFen
{
    /// <summary>
    /// Converts the domain of an e-mail address between Unicode and its ASCII (punycode) form.
    /// Only a domain that needs it is converted; anything else is returned as given.
    /// </summary>
    internal static class AddressEncoder
    {
        private static readonly IdnMapping idn = new IdnMapping();

        internal static string NormalizeIDNEmailString(string address)
        {
            int at = address.LastIndexOf('@');
            string domain = address.Substring(at + 1);
            foreach (char c in domain)
            {
                if (c > 127)
                {
                    return address.Substring(0, at + 1) + idn.GetAscii(domain);
                }
            }
            return address;
        }

        internal static string DenormalizeIDNEmailString(string address)
        {
            int at = address.LastIndexOf('@');
            string domain = address.Substring(at + 1);
            if (at != -1 && domain.IndexOf("xn--", System.StringComparison.OrdinalIgnoreCase) != -1)
            {
                return address.Substring(0, at + 1) + idn.GetUnicode(domain);
            }
            return address;
        }
    }
}
