/*
 * Base for jobs that the job manager writes to and restores from its job file: subclasses call
 * SignalSaveState to raise SaveStateEvent and request a save, and AfterLoad restores progress
 * while forcing the state to Paused.
 */
using System;
using System.Threading.Tasks;

using Dralevio.Longinus.Common;

namespace Dralevio.Longinus.Client.Net {
   public abstract class k_PersistentClientJobBase : k_ClientJobBase, IPersistentClientJob {
      #region Events

      public event EventHandler SaveStateEvent;

      #endregion

      #region Construction

      protected k_PersistentClientJobBase(String as_Name)
         : base(as_Name) {
      }

      #endregion

      #region Methods

      protected void SignalSaveState() {
         // With no subscriber, as before the job manager has added the job, nothing happens.
         if (SaveStateEvent != null)
            SaveStateEvent(this, null);
      }

      #endregion

      #region IPersistentClientJob Members

      /// <summary>
      /// The stored state is ignored here; subclasses may override to use it.
      /// </summary>
      public virtual void AfterLoad(e_JobExecutionState ae_OldState, UInt16 auc_OldProgress) {
         Progress = auc_OldProgress;
         State = e_JobExecutionState.Paused;
      }

      #endregion

      #region K_CLIENTJOB OVERRIDES

      protected override abstract Task<Boolean> RunMethod(ISuspendNextJob suspender);

      protected override abstract Task<Boolean> PauseMethod();

      #endregion

      public abstract bool IsStartedAfterLoad { get; }
   }
}
