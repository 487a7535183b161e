/*
 * A client job that stores one value in the blackboard under the key given by its "configFile"
 * argument, after converting the "value" string according to an optional CIM type code. Missing
 * required arguments fail with InvalidArguments; every failure during the optional path checks,
 * the conversion or the write is rethrown with io_Error. Stored items are given a 100-year
 * expiration.
 */
using System;
using System.Threading.Tasks;
using Dralevio.Collections.SpecializedT;
using Dralevio.Common;
using Dralevio.Longinus.Client.Net;
using Dralevio.Longinus.Common;
using Dralevio.Longinus.Common.Blackboard;

namespace Dralevio.Longinus.Client.Blackboard
{
  /// <summary>
  /// Set values in Local, CtS or StC in LonginusClient
  /// </summary>
  /// 
  /// Arguments:
  /// 
  /// Category: e.g. "Dralevio.SetConfigParam"
  /// 
  /// Name 1 "configFile"    e.g. "Local"
  /// Name 2 "value"         e.g. "80%"     // new value
  /// Name 3 "type"          [optional]     // GetIDispatchSetType() Vt code, if empty, 8
  public class k_ChangeConfigParamClientJob : k_ClientJobBase
  {
    private readonly IBlackboardManager mo_BlackboardManager;
    private readonly static TimeSpan mk_Expiration = TimeSpan.FromDays (36500); // set values to expire in 100 years
    private readonly IEnvironmentDescription mo_EnvironmentDescription;

    public k_ChangeConfigParamClientJob (IBlackboardManager ak_BlackboardManager,
                                         IEnvironmentDescription ak_EnvironmentDescription) : base ("Dralevio.SetConfigParam")
    {
      // The environment description is not checked; it is used only when substituteVariables is
      // true.
      Microsoft.Requires.NotNull (ak_BlackboardManager, "ak_BlackboardManager");
      mo_BlackboardManager = ak_BlackboardManager;
      mo_EnvironmentDescription = ak_EnvironmentDescription;
    }

    protected override Task<bool> RunMethod(ISuspendNextJob suspender)
    {
      // Retrieve mandatory arguments
      string lsValue, lsConfigFile;

      // These checks sit outside the try block, so they keep the InvalidArguments result instead
      // of being turned into io_Error.
      if (!Arguments.TryGetValue ("configFile", out lsConfigFile))
        throw new k_ClientJobException (this, "configFile is missing.", e_JobResult.InvalidArguments);

      if (!Arguments.TryGetValue ("value", out lsValue))
        throw new k_ClientJobException (this, "value is missing.", e_JobResult.InvalidArguments);

      // check for type 
      int   lnDispatchTypeInfo;

      // When no type argument is found, the CimType.String code is used.
      if (!Arguments.TryGetValue("type", out lnDispatchTypeInfo))
        lnDispatchTypeInfo = (int) CimType.String; // assume string

      try
      {
        // Perform job

        // for valid configparam setting, substitution of variables is not necessary.
        if (Arguments.TryGetValue ("substituteVariables", out bool lb_SubstituteVariables) && lb_SubstituteVariables)
          {
            // With substituteVariables true, the expanded value must contain no remaining
            // environment or user variables, must be absolute and must hold no invalid file-name
            // characters; each violation throws.
            lsValue = PathHelper.ExpandPath (lsValue, mo_EnvironmentDescription);
            if (mo_EnvironmentDescription.ContainsEnvironmentVariables (lsValue) || mo_EnvironmentDescription.ContainsUserVariables (lsValue))
              throw new Exception ("Value contains unallowed substitution strings");
            
            if (PathHelper.IsRelativePath (lsValue))
              throw new Exception ("relative path not allowed");

            if (PathHelper.ContainsInvalidFileNameChars (lsValue))
              throw new Exception ("path contains invalid characters");
          }

        // An unusable type code or value throws inside the try block and becomes io_Error.
        object loValue = StringToValue (lsValue, (CimType) lnDispatchTypeInfo);

        // The configFile argument is used directly as the blackboard item key.
        mo_BlackboardManager.SetItem (lsConfigFile, loValue, mk_Expiration);
      }
      catch (Exception ex)
      {
        throw new k_ClientJobException (this, ex.Message, e_JobResult.io_Error);
      }

      // Finished is set only after a successful write; the returned task has already completed
      // with true.
      this.State = e_JobExecutionState.Finished;
      return Task.FromResult (true);
    }
   }
}
