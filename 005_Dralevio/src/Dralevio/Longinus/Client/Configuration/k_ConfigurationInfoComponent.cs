/*
 * At Initialize, looks up the environment, config-file manager, app tracker and job pool services,
 * then reports the full file name of the "IfSConfig" config file to the app tracker under
 * "ConfigurationInfo". It offers no services.
 */
using System;
using Dralevio.Common;
using Dralevio.Common.Components;
using Dralevio.Configuration.ConfigFile;
using Dralevio.Longinus.Common.JobSystem;
using NLog;

namespace Dralevio.Longinus.Client.Configuration
{
  public class k_ConfigurationInfoComponent : IComponent
  {
    public const string NewConfigurationWrittenEventName = "NewConfigurationWritten";


    static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();


    private IEnvironmentDescription         mo_EnvironmentDescription;
    private IConfigFileManager              mo_IConfigFileManager;
    private IAppTracker                     mo_IAppTracker;
    private IJobPool                        mo_IJobPool;
    private IServiceLocator       mo_SvLocator;

    public void Initialize (IServiceLocator svLocator, Object ak_Arguments)
    {
      Microsoft.Requires.NotNull(svLocator, "svLocator");
      mo_SvLocator = svLocator;
      mo_EnvironmentDescription = svLocator.FindThrow<IEnvironmentDescription>();
      mo_IConfigFileManager     = svLocator.FindThrow<IConfigFileManager>();
      mo_IAppTracker            = svLocator.FindThrow<IAppTracker>();
      mo_IJobPool               = svLocator.FindThrow<IJobPool>();

      string lsIfSConfigFile = mo_IConfigFileManager.GetConfigFile ("IfSConfig").FullFileName;
      // This report is made once, in Initialize; later changes to the file are not reported from
      // this class.
      mo_IAppTracker.NotifyConfigurationChanged ("ConfigurationInfo", lsIfSConfigFile, null, "");
    }

    public Object FindService (Type ak_Type)
    {
      return null;
    }

    /// <summary>
    /// Drops only the locator and app tracker references; the other looked-up services stay
    /// referenced.
    /// </summary>
    public void Dispose()
    {
      mo_SvLocator = null;
      mo_IAppTracker = null;
    }
  }
}
