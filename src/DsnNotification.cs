/*
 * Each setting besides None is a distinct bit, so OnSuccess | OnFailure equals 6.
 */
namespace CalsaFen
{
    internal enum DsnNotification
    {
        None = 0,
        OnSuccess = 2,
        OnFailure = 4,
        Delay = 8,
        Never = 16,
    }
}
