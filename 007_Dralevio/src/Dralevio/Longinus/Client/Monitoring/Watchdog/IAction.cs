using System;
using System.Collections.Generic;
using System.Linq;

namespace Dralevio.Longinus.Client.Monitoring.Watchdog
{
    public interface IAction
    {
        bool IsInitialized { get; }
        IRule Rule { get; set; }
        /// <summary>
        /// For a test action, a false result makes the rule skip its remaining test actions.
        /// </summary>
        bool Execute();
        void Initialize( IDictionary<string, string> ak_Arguments );
        void Initialize(k_ActionConfiguration ak_ActionConfiguration, IWatchdog ak_Watchdog);
        void RuleStateChanged( e_RuleState ae_OldState );

        List<IAction> SubActions { get; set; }
        string ActionAlias { get; set; }

        /// <summary>
        /// Suspends the rule for the duration of time starting from the provided argument (TimeSpan)
        /// </summary>
        /// <param name="ak_Interval">EndTime of suspension as timespan from actual time</param>
        void Suspend(TimeSpan ak_Interval);
        /// <summary>
        /// Counterpart of Suspend. Suspend takes a duration counted from now, not an absolute end
        /// time.
        /// </summary>
        void Resume();
        bool IsSuspended();
    }
}
