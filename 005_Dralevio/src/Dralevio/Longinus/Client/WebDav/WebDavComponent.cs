/*
 * Publishes a WebDavConfig built from client registration data. Initialize requires the blackboard
 * and configuration managers and gives up with a warning when no registered IClientRegistration is
 * found. Otherwise it creates the config and listens for registration changes. FindService hands
 * out that config, and Dispose detaches the listener and the config's handlers.
 */
using Dralevio.Collections.SpecializedT;
using Dralevio.Common.Components;
using Dralevio.Configuration.Manager;
using Dralevio.Framework.Diagnostic;
using Dralevio.Longinus.Client.Net;
using System;

namespace Dralevio.Longinus.Client.WebDav
{
  public class WebDavComponent : IComponent
  {
    private WebDavConfig mt_WebDav;
    private IClientRegistration mt_ClientRegistration;

    #region Private Member Methods
    private static readonly NLog.Logger NLogger = NLog.LogManager.GetCurrentClassLogger();
    #endregion

    #region Implementation of IComponent
    public void Initialize(IServiceLocator ak_SvLocator, Object ak_Arguments)
    {
      IBlackboardManager lt_BlackboardManager = ak_SvLocator.FindThrow< IBlackboardManager >();
      // The result is not kept; only the lookup succeeding matters.
      ak_SvLocator.FindThrow< IConfigurationManager >();

      // Try get client registration
      if (!ak_SvLocator.TryFind< IClientRegistration >(out mt_ClientRegistration) || !mt_ClientRegistration.IsRegistered)
      {
        // Returning here leaves mt_WebDav null, so FindService returns null for WebDavConfig and
        // Dispose skips UnregisterHandlers.
        NLogger.Warn("WebDAV Component will not be loaded because client registration was not found.");
        return;
      }

      ServerInfo registrationData = mt_ClientRegistration.GetRegistrationData();
      mt_WebDav = new WebDavConfig(lt_BlackboardManager, registrationData.TeamAppRoot, registrationData.WebServicesHostOrIpAddress, registrationData.WebServicesPort, registrationData.ValidateServerCertificate, registrationData.Guid.ToString());

      mt_ClientRegistration.RegistrationChanged += OnRegistrationChanged;
      NLogger.Info("WebDAV Component Loaded");
    }

    public Object FindService(Type ak_Type)
    {
      if (ak_Type == typeof(WebDavConfig))
        return mt_WebDav;

      return null;
    }

    public void Dispose()
    {
      if (mt_ClientRegistration != null)
        mt_ClientRegistration.RegistrationChanged -= OnRegistrationChanged;
      mt_WebDav?.UnregisterHandlers();
    }

    /// <summary>
    /// Whatever the change kind, only the base URL is refreshed from TeamAppRoot; the host, port,
    /// certificate setting and Guid keep their values from Initialize.
    /// </summary>
    private void OnRegistrationChanged(IClientRegistration registration, e_RegistrationChange change)
    {
      ServerInfo registrationData = mt_ClientRegistration.GetRegistrationData();
      mt_WebDav.UpdateBaseUrl(registrationData.TeamAppRoot);
    }

    #endregion
  }
}
