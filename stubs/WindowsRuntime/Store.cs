// Stand-in for Windows.ApplicationModel.Store: the app is not bought from a store here, so the
// licence is not active. Only a test's own call may set it otherwise (the internal setter).
namespace Windows.ApplicationModel.Store
{
    public static class CurrentApp
    {
        public static LicenseInformation LicenseInformation { get; } = new LicenseInformation();
    }

    public sealed class LicenseInformation
    {
        public bool IsActive { get; internal set; }
    }
}
