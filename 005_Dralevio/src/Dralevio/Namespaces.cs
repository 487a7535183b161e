// Namespaces that files of the client import while nothing they use from them is in the build
// yet; the later parts that bring their types fill them.

namespace Dralevio.Common.Utilities { }
namespace Dralevio.Longinus.Common.Components { }
namespace Dralevio.Longinus.Common.SiteKiosk { }
namespace SiteKiosk.Remote.Client.Local { }
namespace Dralevio.Diagnostic.NLog { }
namespace Dralevio.Common.Diagnostics { }
namespace Dralevio.Longinus.Common.Logging { }
namespace Dralevio.Longinus.Client.JobSystem { }
namespace Dralevio.Prism.Common { }
namespace Retry { }
namespace SiteKiosk.Remote.Primitives.Session { }
namespace Dralevio.Longinus.Common.Contracts { }
namespace System.Text.Json { }
namespace Longinus.Client.Contracts.Monitoring.Messages { }
