namespace CalsaFen
{
    //
    // Summary:
    //     Defines content transfer encoding of a body part.
    enum BodyEncoding
    {
        //
        // Summary:
        //     Specifies 7-Bit encoding
        Encoding7bit = 0,
        //
        // Summary:
        //     Specifies 8-Bit encoding.
        Encoding8bit = 1,
        //
        // Summary:
        //     Specifies quotedprintable encoding
        EncodingQuotedPrintable = 2,
        //
        // Summary:
        //     Specifies base64 encoding
        EncodingBase64 = 3,
        //
        // Summary:
        //     Specifies 8-Bit no wrap encoding
        Encoding8bitNoWrap = 4
    }

}
