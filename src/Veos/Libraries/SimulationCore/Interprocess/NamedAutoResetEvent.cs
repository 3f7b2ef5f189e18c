/*
 * Wraps a cross-process auto-reset signal behind one set of calls. The constructor picks a named
 * EventWaitHandle on Windows, or a POSIX semaphore through libc elsewhere. Set, WaitOne and
 * Dispose then branch on which of the two it holds. A Set through any handle of a name releases
 * one WaitOne on a handle of that name.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace torneTec.Veos.Libraries.SimulationCore.Interprocess
{
    /// <summary>
    /// An auto-reset event that other processes reach by its name. On Windows it is a named
    /// EventWaitHandle; elsewhere a POSIX named semaphore stands for it, which the handle that
    /// created the name removes when it is disposed.
    /// </summary>
    public sealed class NamedAutoResetEvent : IDisposable
    {
        /// <summary>
        /// Open flags and access mode passed to sem_open. The mode gives the semaphore's owner read
        /// and write access.
        /// </summary>
        private const int CreateFlag = 0x40;
        private const int ExclusiveFlag = 0x80;
        private const uint OwnerReadWrite = 0x180;
        private const int InterruptedError = 4;

        private readonly EventWaitHandle windowsEvent;
        private readonly IntPtr semaphore;
        private readonly string semaphoreName;
        private readonly bool created;

        public NamedAutoResetEvent(string name)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                windowsEvent = new EventWaitHandle(false, EventResetMode.AutoReset, name);
                return;
            }

            semaphoreName = "/" + name;
            // The first open asks to create the name exclusively with a count of zero. The
            // fallback open below joins a name that already exists.
            semaphore = sem_open(semaphoreName, CreateFlag | ExclusiveFlag, OwnerReadWrite, 0);
            created = semaphore != IntPtr.Zero;
            if (!created)
            {
                semaphore = sem_open(semaphoreName, 0, 0, 0);
            }

            if (semaphore == IntPtr.Zero)
            {
                throw new IOException($"Could not open the semaphore {semaphoreName}, error {Marshal.GetLastPInvokeError()}.");
            }
        }

        /// <summary>
        /// On Windows, repeated Sets with no waiter count once. On the semaphore path each sem_post
        /// adds one to the count, so two Sets let two later WaitOne calls through.
        /// </summary>
        public void Set()
        {
            if (windowsEvent != null)
            {
                windowsEvent.Set();
            }
            else if (sem_post(semaphore) != 0)
            {
                throw new IOException($"Could not set the semaphore {semaphoreName}, error {Marshal.GetLastPInvokeError()}.");
            }
        }

        /// <summary>
        /// Blocks until the event is set, retrying the wait when a signal interrupts it.
        /// </summary>
        public void WaitOne()
        {
            if (windowsEvent != null)
            {
                windowsEvent.WaitOne();
                return;
            }

            // sem_wait returns zero once it has taken one from the count. A signal that interrupts
            // it ends the call with the interrupted error, and the loop then waits again.
            while (sem_wait(semaphore) != 0)
            {
                int error = Marshal.GetLastPInvokeError();
                if (error != InterruptedError)
                {
                    throw new IOException($"Could not wait for the semaphore {semaphoreName}, error {error}.");
                }
            }
        }

        public void Dispose()
        {
            if (windowsEvent != null)
            {
                windowsEvent.Dispose();
                return;
            }

            // Unlinking removes only the name, so handles already open keep working. The next open
            // of that name starts a fresh semaphore at zero.
            sem_close(semaphore);
            if (created)
            {
                sem_unlink(semaphoreName);
            }
        }

        [DllImport("libc", SetLastError = true)]
        private static extern IntPtr sem_open(string name, int flags, uint mode, uint value);

        [DllImport("libc", SetLastError = true)]
        private static extern int sem_post(IntPtr semaphore);

        [DllImport("libc", SetLastError = true)]
        private static extern int sem_wait(IntPtr semaphore);

        [DllImport("libc")]
        private static extern int sem_close(IntPtr semaphore);

        [DllImport("libc")]
        private static extern int sem_unlink(string name);
    }
}
