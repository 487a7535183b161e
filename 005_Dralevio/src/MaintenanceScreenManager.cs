/*
 * Switches a maintenance state through two injected delegates, one that reads it and one that sets
 * it. Each change signals a named system-wide wait handle and raises ActiveStateChanged.
 */
using Longinus.Client.Contracts.Monitoring;
using Microsoft;
using Dralevio.Longinus.Client;
using System;
using System.Threading;

internal sealed class MaintenanceScreenManager : IMaintenanceScreenManager
{
    Func<bool>     onChecker;
    Action<bool>   onChanger;


    public MaintenanceScreenManager(Func<bool> onChecker, Action<bool> onChanger)
    {
        Requires.NotNull(onChecker, nameof(onChecker));
        Requires.NotNull(onChanger, nameof(onChanger));

        this.onChecker = onChecker;
        this.onChanger = onChanger;
    }

    private void DoChangeState(bool on)
    { 
        // The named auto-reset event is opened or created, set once to release a single waiter,
        // and disposed right away.
        var handle = new EventWaitHandle(false, EventResetMode.AutoReset, ClientConstants.k_MaintenanceWaitHandleName);

        handle.Set();
        handle.Dispose();
                    
        if (on)
        {
            ApplyState(true);
        }

        ActiveStateChanged?.Invoke(true);
    }

    private void ApplyState(bool on)
    {
        onChanger?.Invoke(on);
    }

    public event Action<bool>? ActiveStateChanged;

    public void Activate()
    {
        DoChangeState(true);
    }

    /// <summary>
    /// Asks the checker every time. No value is cached.
    /// </summary>
    public bool IsOn => onChecker?.Invoke() == true;
    
    public void Deactivate()
    {    
        var handle = new EventWaitHandle(false, EventResetMode.AutoReset, ClientConstants.k_MaintenanceWaitHandleName);
        
        handle.Set();
        handle.Dispose();

        // The off state is applied before listeners are notified.
        ApplyState(false);

        ActiveStateChanged?.Invoke(false); 
    }
}
