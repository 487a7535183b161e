// Blackboard paths; see k_ClassPath.

namespace Dralevio.Longinus.Common.Blackboard.Local.MachineInfo
{
	public sealed class Id { }
}

namespace Dralevio.Longinus.Common.Blackboard.CtS.VNC.Server
{
	public sealed class Port { }
	public sealed class Available { }
	public sealed class Password { }
}

namespace Dralevio.Longinus.Common.Blackboard.StC.Server
{
	public sealed class Version { }
}
