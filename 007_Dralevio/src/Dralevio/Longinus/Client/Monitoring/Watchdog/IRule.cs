using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

namespace Dralevio.Longinus.Client.Monitoring.Watchdog
{
    /// <summary>
    /// A rule specifies a set of "contract checks"(see IWatchdog) and a corresponding set of actions to perform.
    /// Each contract check is represented by a check function (see CheckDelegate) that returns a boolean value
    /// indicating the result of the contract check. 
    /// 
    /// Rules are identified by their name and can be switched on and off via the Enabled property. If all contract
    /// checks pass (e.g. "Successfull"), the rule performs all defined "success actions" every <see cref="Interval"/>.
    /// Rules are suspended for the duration of their interval after they have been successfully "fired" once and change
    /// to the suspended state. After suspension they are reset to Initial state.
    /// In each of these "evaluation cycles" the rule performs all defined "test actions". If a test action fails, all
    /// remaining test actions of the rule are skipped. Finally, the rule checks if all contract checks pass. If not, it
    /// changes to the failed state and performs all defined "failure actions". If all contract checks pass, the rule
    /// changes to the suspended state and performs all defined "SuccessActions".
    /// If the rule is in the failed state and another successful check is performed, the rule changes to the suspended
    /// state again.
    /// </summary>
    public interface IRule
    {
        string ApplicationName { get; set; }
        /// <summary>
        /// This is a TimeSpan, while k_RuleConfiguration holds the interval as int milliseconds in
        /// IntervalInMs.
        /// </summary>
        TimeSpan Interval { get; set; }
        IAction LastFailedAction { get; }
        string Name { get; set; }
        int ProcessCount { get; }
        Process[] Processes { get; }
        bool SendSessionCommands { get; set; }
        /// <summary>
        /// State can be set from outside, so a caller can force a transition that evaluation would
        /// not make.
        /// </summary>
        e_RuleState State { get; set; }
        IEnumerable<IAction> FailureActions { get; }
        /// <summary>
        /// The summary describes each cycle: test actions run, then failure or success actions
        /// depending on the contract checks. After success the rule stays suspended for one
        /// Interval.
        /// </summary>
        IEnumerable<IAction> PreparationActions { get; }
        IEnumerable<IAction> SuccessActions { get; }
        IEnumerable<IAction> TestActions { get; }
        IWatchdog Watchdog { get; set; }
        void AddProcess( Process ak_Process );
        void ClearProcesses();
        bool Execute();
        bool RemoveProcess( Process ak_Process );
        
        void AddFailureAction( IAction ak_Action );
        void AddPreparationAction( IAction ak_Action );
        void AddSuccessAction( IAction ak_Action );
        void AddTestAction( IAction ak_Action );
        bool ContainsFailureAction( IAction ak_Action );
        bool ContainsPreparationAction( IAction ak_Action );
        bool ContainSuccessAction( IAction ak_Action );
        bool ContainsTestAction( IAction ak_Action );
        bool RemoveFailureAction( IAction ak_Action );
        bool RemovePreparationAction( IAction ak_Action );
        bool RemoveSuccessAction( IAction ak_Action );
        bool RemoveTestAction( IAction ak_Action );

        /// <summary>
        /// Suspends the rule for the duration of time starting from the provided argument (TimeSpan)
        /// </summary>
        /// <param name="ak_Interval">EndTime of suspension as timespan from actual time</param>
        void Suspend(TimeSpan ak_Interval);
        /// <summary>
        /// Counterpart of Suspend. Like IAction.Suspend, it takes a duration counted from now.
        /// </summary>
        void Resume();
    }
}
