// Part of the phone host (stands in for the phone): counts the process's web requests in flight, so the UI queue runs until their answers are back.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace PhoneHost
{
    /// <summary>
    /// Counts the process's web requests in flight (from the HTTP handler's diagnostic events), so that the UI queue
    /// is run until their answers have come back through it.
    /// </summary>
    internal sealed class HttpActivity : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        static readonly HttpActivity Instance = new HttpActivity();
        static int _inFlight;

        static HttpActivity()
        {
            DiagnosticListener.AllListeners.Subscribe(Instance);
        }

        public static bool Busy
        {
            get { return Volatile.Read(ref _inFlight) > 0; }
        }

        public void OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
                listener.Subscribe(this);
        }

        public void OnNext(KeyValuePair<string, object> e)
        {
            if (e.Key == "System.Net.Http.Request")
                Interlocked.Increment(ref _inFlight);
            else if (e.Key == "System.Net.Http.Response")
                Interlocked.Decrement(ref _inFlight);
        }

        public void OnCompleted()
        {
        }

        public void OnError(Exception error)
        {
        }
    }
}
