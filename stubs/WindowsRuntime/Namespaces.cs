// Stand-in for the Windows Runtime namespaces that the code names in a `using` directive and
// takes nothing from: declared empty, so that those files compile unchanged.
namespace Windows.Data.Json { }
namespace Windows.Foundation.Diagnostics { }
namespace Windows.Graphics.Display { }
namespace Windows.Security.Credentials { }
namespace Windows.Security.Cryptography.Certificates { }
namespace Windows.Storage.FileProperties { }
namespace Windows.Storage.Pickers { }
namespace Windows.UI.Core { }
namespace Windows.UI.Popups { }
namespace Windows.UI.ViewManagement { }
namespace Windows.UI.Xaml.Controls.Primitives { }
namespace Windows.UI.Xaml.Data { }
namespace Windows.UI.Xaml.Input { }
namespace Windows.UI.Xaml.Interop { }
namespace Windows.UI.Xaml.Media { }
namespace Windows.UI.Xaml.Navigation { }
namespace Windows.UI.Xaml.Shapes { }
