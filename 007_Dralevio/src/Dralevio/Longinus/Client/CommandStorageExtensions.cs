/*
 * Extension methods that fetch services from a locator, have the command factory build a client
 * command, and enqueue it on the command storage. They return the enqueue task.
 */
using System.Threading.Tasks;
using Dralevio.Collections.SpecializedT;
using Dralevio.Common;
using Dralevio.Common.Components;
using Dralevio.Longinus.Client.Net;

namespace Dralevio.Longinus.Client
{
	public static class CommandStorageExtensions
	{
		/// <summary>
		/// All four services are resolved before the command is built. The tracker's current
		/// configurations are passed along with the environment and blackboard manager.
		/// </summary>
		public static Task UpdateMachineInfoAsync(this ClientStorageBase<IClientCommand> commandStorage, IServiceLocator serviceLocator)
		{
			var environment = serviceLocator.FindThrow<IEnvironmentDescription>();
			var blackboardManager = serviceLocator.FindThrow<IBlackboardManager>();
			var appTracker = serviceLocator.FindThrow<IAppTracker>();
			var commandFactory = serviceLocator.FindThrow<IClientCommandFactory>();
			return commandStorage.Enqueue(commandFactory.MachineInfoClientCommand(environment, appTracker.All, blackboardManager));
		}

		public static Task UpdateAppListAsync(this ClientStorageBase<IClientCommand> commandStorage, IServiceLocator serviceLocator)
		{
			var environment = serviceLocator.FindThrow<IEnvironmentDescription>();
			serviceLocator.FindThrow<IBlackboardManager>();
			var appTracker = serviceLocator.FindThrow<IAppTracker>();
			var commandFactory = serviceLocator.FindThrow<IClientCommandFactory>();
			// The app-list command is built from the tracked configurations and the environment
			// only.
			return commandStorage.Enqueue(commandFactory.AppListClientCommand(appTracker.All, environment));
		}
	}
}
