// Namespaces that files of the client import while nothing they use from them is in the build
// yet; the later parts that bring their types fill them.

namespace Dralevio.Common.Utilities { }
namespace Dralevio.Diagnostic { }
namespace Dralevio.Longinus.Common.Components { }
namespace Dralevio.Longinus.Common.SiteKiosk { }
namespace SiteKiosk.Remote.Client.Local { }
namespace SiteKiosk.Remote.Client.SiteKiosk { }
namespace Dralevio.Longinus.Common.Contracts { }
