/*
 * Keeps one running instance per process name by holding a named mutex, then blocks the caller
 * until a stop signal arrives. The constructor takes the mutex without waiting and creates the
 * named stop and started events. Run starts background threads that wait on the local stop event
 * and, on Windows, the global one. Whichever fires first sets a private event that lets Run
 * return. StopRunningSimulator needs no runner instance: it reopens the stop event by name and
 * signals it. Dispose closes the event handles and releases the mutex.
 */
using System;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using torneTec.Veos.Libraries.SimulationCore;
using torneTec.Veos.Libraries.SimulationCore.Interprocess;
using torneTec.Veos.Libraries.SimulationCore.Processes;
using torneTec.Veos.Libraries.VeosCore.Logging;
using System.Runtime.InteropServices;

namespace torneTec.Veos.Components.SimulatorKernelApplication
{
    /// <summary>
    /// This class is responsible for running the VEOS simulator. While it is running the simulator,
    /// it listens for the termination signal, which may be sent either through the global named stop event (Windows only)
    /// or through the local named stop event.
    /// </summary>
    internal class ApplicationRunner : IDisposable
    {
        private const string WaitingForLocalStopSignalThreadName = "Waiting For Local Stop Signal Thread";
        private const string WaitingForGlobalStopSignalThreadName = "Waiting For Global Stop Signal Thread";
        
        /// <summary>
        /// Named after the current process and held from construction until Dispose; holding it
        /// marks this instance as the only running one.
        /// </summary>
        private readonly Mutex mutex;
        private readonly EventWaitHandle globalStopEvent;
        private readonly NamedAutoResetEvent localStopEvent;
        /// <summary>
        /// Unnamed and private to this object: both waiter threads funnel into it through
        /// StopApplication, and Run blocks on it.
        /// </summary>
        private readonly AutoResetEvent genericStopEvent = new AutoResetEvent(false);
        private readonly NamedAutoResetEvent initEvent;

        public ApplicationRunner()
        {
            mutex = CreateProcessMutex();
            
            // A zero timeout tries to take the mutex without blocking. False means another holder
            // exists, so the handle is disposed and construction fails before any event is
            // created.
            if (!mutex.WaitOne(0))
            {
                mutex.Dispose();
                throw new InvalidOperationException(
                    $"The following process is already running: {ProcessUtilities.CurrentProcessName}.");
            }

            // On other platforms globalStopEvent stays null, and every later use of it sits behind
            // the same platform check.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                globalStopEvent = CreateGlobalProcessStopEvent(ProcessUtilities.CurrentProcessName);
            }
            localStopEvent = ProcessUtilities.CreateLocalProcessStopEvent(ProcessUtilities.CurrentProcessName);
            initEvent = ProcessUtilities.CreateProcessStartedEvent(ProcessUtilities.CurrentProcessName);
            
            // A shutdown request coming through the forwarder is routed through the same named
            // stop event as an external stop, so Run ends the same way in both cases.
            KernelDataForwarder.Instance.SimulatorShutdownRequested += OnSimulatorShutdownRequested;
        }

        private static void OnSimulatorShutdownRequested(object sender, EventArgs e)
        {
            StopRunningSimulator();
        }

        /// <summary>
        /// Builds the event from the process name instead of using instance fields, so any caller
        /// can signal by name. On Windows only the global event is set, and elsewhere only the
        /// local one; each is picked up by the matching waiter thread in Run.
        /// </summary>
        public static void StopRunningSimulator()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                using EventWaitHandle stopEvent = CreateGlobalProcessStopEvent(ProcessUtilities.CurrentProcessName);
                stopEvent.Set();
            }
            else
            {
                using NamedAutoResetEvent localStopEvent =
                    ProcessUtilities.CreateLocalProcessStopEvent(ProcessUtilities.CurrentProcessName);
                localStopEvent.Set();
            }
        }

        #region IDisposable

        public void Dispose()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                globalStopEvent.Dispose();
            }
            localStopEvent.Dispose();
            initEvent.Dispose();

            // The mutex is released and disposed after the events, so the single-instance claim
            // lasts until the other handles are closed.
            mutex.ReleaseMutex();
            mutex.Dispose();
        }

        #endregion

        public void Run(SimulatorKernelApplicationComponent component)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                // The started event is signalled only on Windows.
                initEvent.Set();
            }
            
            LogFile.Default.Trace("Simulator is running...");
            // Background threads do not keep the process alive, so they may still be blocked in
            // WaitOne when Run returns and the process exits.
            var localStopSignalThread = new Thread(WaitForLocalStopEvent)
            {
                IsBackground = true, Name = WaitingForLocalStopSignalThreadName
            };
            localStopSignalThread.Start();

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                var globalStopSignalThread = new Thread(WaitForGlobalStopEvent)
                {
                    IsBackground = true, Name = WaitingForGlobalStopSignalThreadName
                };
                globalStopSignalThread.Start();
            }

            // Blocks until a waiter thread calls StopApplication; Run returns only then.
            genericStopEvent.WaitOne();
        }

        private static Mutex CreateProcessMutex()
        {
            var mutexName = "torneTec.VEOS.Process." +
                            ProcessUtilities.CurrentProcessName;
            
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                // The Global\ prefix puts the name in the machine-wide Windows namespace, which is
                // shared across sessions. onlyInstance is true only when this call created the
                // mutex, and only the creator sets its access rules.
                var processMutex = new Mutex(false, @"Global\" + mutexName, out bool onlyInstance);
                if (onlyInstance)
                {
                    processMutex.SetAccessControl(CreateMutexSecurity());
                }
                
                return processMutex;    
            }

            return new Mutex(false, mutexName);
        }

        private static MutexSecurity CreateMutexSecurity()
        {
            // The world SID grants every account Synchronize and Modify, which is enough to wait
            // on the mutex and release it.
            var identifier = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
            var accessRule = new MutexAccessRule(identifier,
                                                 MutexRights.Synchronize | MutexRights.Modify,
                                                 AccessControlType.Allow);
            var mutexSecurity = new MutexSecurity();
            mutexSecurity.AddAccessRule(accessRule);

            return mutexSecurity;
        }

        private static EventWaitHandle CreateGlobalProcessStopEvent(string processName)
        {
            // Both the constructor and StopRunningSimulator build this same name, so they refer to
            // one kernel event. AutoReset releases a single waiting thread for each Set.
            var eventName = $@"Global\torneTec.VEOS.{processName}.Stop";
            var processStopEvent = new EventWaitHandle(false, EventResetMode.AutoReset, eventName, out bool created);
            if (created)
            {
                processStopEvent.SetAccessControl(CreateEventWaitHandleSecurity());
            }

            return processStopEvent;
        }

        private static EventWaitHandleSecurity CreateEventWaitHandleSecurity()
        {
            // The same everyone-may-wait-and-signal rule as the mutex, so processes under other
            // accounts can set the stop event.
            var identifier = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
            var accessRule = new EventWaitHandleAccessRule(identifier,
                                                           EventWaitHandleRights.Synchronize | EventWaitHandleRights.Modify,
                                                           AccessControlType.Allow);
            var eventSecurity = new EventWaitHandleSecurity();
            eventSecurity.AddAccessRule(accessRule);

            return eventSecurity;
        }

        /// <summary>
        /// Runs on its own thread. Any exception is logged and ends only this thread; it does not
        /// stop the application.
        /// </summary>
        private void WaitForLocalStopEvent()
        {
            try
            {
                localStopEvent.WaitOne();
                StopApplication();
            }
            catch (Exception exception)
            {
                LogFile.Default.Error(String.Format(
                    "Unexpected error in {0}. The thread will be stopped. Reason: {1}",
                    WaitingForLocalStopSignalThreadName,
                    exception));
            }
        }

        /// <summary>
        /// The same pattern for the Windows-only global event; it is started only where
        /// globalStopEvent exists.
        /// </summary>
        private void WaitForGlobalStopEvent()
        {
            try
            {
                globalStopEvent.WaitOne();
                StopApplication();
            }
            catch (Exception exception)
            {
                LogFile.Default.Error(String.Format(
                    "Unexpected error in {0}. The thread will be stopped. Reason: {1}",
                    WaitingForGlobalStopSignalThreadName,
                    exception));
            }
        }

        private void StopApplication()
        {
            genericStopEvent.Set();
        }
    }
}
