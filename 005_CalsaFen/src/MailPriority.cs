namespace CalsaFen
{
    /// <summary>
    /// Numbers do not rise with urgency: High is 1 and Low is 2.
    /// </summary>
    enum MailPriority
    {
        //
        // Summary:
        //     Mail priority is normal.
        Normal = 0,
        //
        // Summary:
        //     Mail priority is high.
        High = 1,
        //
        // Summary:
        //     Mail priority is low.
        Low = 2
    }
}
