/*
 * Keeps a process-wide stack of EventHandler callbacks and runs them when the application domain
 * unloads or the process exits. The static constructor creates the single instance, whose
 * constructor subscribes SingletonDomainUnload to both events. AddHandler pushes under a shared
 * lock, and the unload pass takes the same lock and invokes handlers in stack order.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Security;
using System.Security.Permissions;
using System.Threading;
#pragma warning disable 1591
namespace CrtImplementationDetails
{
    internal class ModuleUninitializer : Stack
    {
        [SecuritySafeCritical]
        internal void AddHandler(EventHandler handler)
        {
            // Monitor.Enter sets lockTaken itself, so the finally releases the lock only if it was
            // actually acquired.
            bool lockTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(_lock, ref lockTaken);
                // Prepares the handler ahead of time so it can run inside a constrained region
                // during unload.
                RuntimeHelpers.PrepareDelegate(handler);
                Push(handler);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(_lock);
                }
            }
        }

        [SecurityCritical]
        static ModuleUninitializer()
        {
            _ModuleUninitializer = new ModuleUninitializer();
        }

        [SecuritySafeCritical]
        private ModuleUninitializer()
        {
            EventHandler unloadHandler = new EventHandler(this.SingletonDomainUnload);
            AppDomain.CurrentDomain.DomainUnload += unloadHandler;
            // One handler serves both events.
            AppDomain.CurrentDomain.ProcessExit += unloadHandler;
        }

        [SecurityCritical, PrePrepareMethod]
        private void SingletonDomainUnload(object source, EventArgs arguments)
        {
            bool lockTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(_lock, ref lockTaken);
                IEnumerator enumerator = GetEnumerator();
                try
                {
                    // Stack enumeration is last-in first-out: handlers added as A then B run as B
                    // then A.
                    while (enumerator.MoveNext())
                    {
                        ((EventHandler)enumerator.Current).Invoke(source, arguments);
                        
                    }
                }
                finally
                {
                    if (typeof(IDisposable).IsAssignableFrom(enumerator.GetType()))
                    {
                        ((IDisposable)enumerator).Dispose();
                    }
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(_lock);
                }
            }
        }


        internal static ModuleUninitializer _ModuleUninitializer;
        /// <summary>
        /// Shared by AddHandler and SingletonDomainUnload, so pushes and the unload pass never
        /// overlap.
        /// </summary>
        private static object _lock = new object();
    }
}
