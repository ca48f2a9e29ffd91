/*
 * Wraps System.Threading primitives in a thread class, a lock object and a sleep helper. TElThread
 * runs the overridable Execute once on a managed thread unless Terminate was called first. Resume
 * starts an unstarted thread and WaitFor joins it. TElCriticalSection brackets work between
 * Acquire and Release on a private Monitor object.
 */
namespace SBThreading {
    using System;
    using System.Runtime.InteropServices;
    using System.Threading;
    
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public class TElThread {
        private bool FFreeOnTerminate;
        
        private bool FTerminated;
        
        private System.Threading.Thread FThread;
        
        /// <summary>
        /// Thread entry point. Terminated is checked once, before Execute. Exceptions from Execute
        /// are caught and discarded, so a failing Execute ends without reporting.
        /// </summary>
        private void ThreadFunc() {
            TElThread cachedThread = this;
            {
                if (!cachedThread.Terminated) {
                    try {
                        this.Execute();
                    }
                    catch  {
                    }
                }
                FThread.Abort();
            }
        }
        
        /// <summary>
        /// Empty by default. Subclasses put their work here and must poll Terminated themselves to
        /// stop early.
        /// </summary>
        protected virtual void Execute() {
        }
        
        /// <summary>
        /// Invokes the delegate at once on the calling thread, with no switch to another thread.
        /// </summary>
        protected void Synchronize(SBThreading.TThreadMethod AMethod) {
            AMethod();
        }
        
        /// <summary>
        /// With CreateSuspended false, the thread starts inside this constructor before a derived
        /// constructor body runs, so Execute may see derived fields not yet set.
        /// </summary>
        public TElThread(bool CreateSuspended) {
            {
                FTerminated = false;
                FThread = new System.Threading.Thread(new System.Threading.ThreadStart(this.ThreadFunc));
                if (!CreateSuspended) {
                    FThread.Start();
                }
            }
        }
        
        /// <summary>
        /// Starts the thread only while it is Unstarted; later calls do nothing.
        /// </summary>
        public void Resume() {
            if (FThread.ThreadState == System.Threading.ThreadState.Unstarted) {
                FThread.Start();
            }
        }
        
        /// <summary>
        /// Only sets the flag; a running Execute is not interrupted.
        /// </summary>
        public void Terminate() {
            FTerminated = true;
        }
        
        /// <summary>
        /// Blocks until the thread ends. Join throws ThreadStateException if the thread was never
        /// started.
        /// </summary>
        public void WaitFor() {
            FThread.Join();
        }
        
        public virtual MetaClass GetMetaClass() {
            return MetaClass.instance;
        }
        
        public bool FreeOnTerminate {
            get {
                return FFreeOnTerminate;
            }
            set {
                FFreeOnTerminate = value;
            }
        }
        
        public bool Terminated {
            get {
                return FTerminated;
            }
        }
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public class MetaClass {
            internal static readonly TElThread.MetaClass instance = new TElThread.MetaClass();
            public virtual Type ActualType {
                get {
                    return typeof(TElThread);
                }
            }
            
            public virtual object @new(bool CreateSuspended) {
                return new TElThread(CreateSuspended);
            }

            protected internal MetaClass() {
            }

            public static TElThread.MetaClass Instance {
                get {
                    return SBThreading.TElThread.MetaClass.instance;
                }
            }
        }
    }

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public class TElCriticalSection {
        private object FObj;
        
        public TElCriticalSection() {
            FObj = new object();
        }
        
        /// <summary>
        /// Monitor is reentrant, so one thread may Acquire repeatedly but must Release as many
        /// times. Release from a thread that does not hold the lock throws
        /// SynchronizationLockException.
        /// </summary>
        public void Acquire() {
            System.Threading.Monitor.Enter(FObj);
        }
        
        public void Release() {
            System.Threading.Monitor.Exit(FObj);
        }
    }

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public sealed class __Global {
        private __Global() {
        }

        /// <summary>
        /// Blocks only the calling thread for the given number of milliseconds.
        /// </summary>
        internal static void Sleep(int Milliseconds) {
            System.Threading.Thread.Sleep(Milliseconds);
        }
    }
}
