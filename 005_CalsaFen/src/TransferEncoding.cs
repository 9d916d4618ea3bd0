namespace CalsaFen
{
    //
    // Summary:
    //     Defines the target type of content transfer encoding.
    enum TransferEncoding
    {
        //
        // Summary:
        //     Let the component decide which textencoding method is proper.
        EncodingAuto = 0,
        //
        // Summary:
        //     Specifies QuotedPrintable encoding method.
        EncodingQuotedPrintable = 1,
        //
        // Summary:
        //     Specifies Base64 encoding method.
        EncodingBase64 = 2,
        //
        // Summary:
        //     No encoding.
        EncodingNone = 3
    }
}
