// Stands for the phone's UI thread: one queue of work, run by the thread that drives the app.
using System.Collections.Concurrent;
using System.Diagnostics;
using Microsoft.Maui.Dispatching;

namespace PhoneHost;

class UiThread : SynchronizationContext, IDispatcher, IDispatcherProvider
{
    readonly BlockingCollection<Action> queue = new();
    Thread thread;
    static int requestsInFlight;

    public static UiThread Current { get; } = new();

    UiThread()
    {
        DiagnosticListener.AllListeners.Subscribe(new HttpWatch());
    }

    /// <summary>Makes the calling thread the UI thread.</summary>
    public void Enter()
    {
        thread = Thread.CurrentThread;
        SetSynchronizationContext(this);
        DispatcherProvider.SetCurrent(this);
    }

    /// <summary>Runs the queued work until nothing has come for a moment and no server request is open.</summary>
    public void RunUntilIdle(int idleMilliseconds = 100)
    {
        while (queue.TryTake(out var work, idleMilliseconds) || Volatile.Read(ref requestsInFlight) > 0 || ThreadPool.PendingWorkItemCount > 0)
            work?.Invoke();
    }

    public bool IsDispatchRequired => Thread.CurrentThread != thread;

    public bool Dispatch(Action action)
    {
        queue.Add(action);
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action) => throw new NotSupportedException();

    public IDispatcherTimer CreateTimer() => throw new NotSupportedException();

    public IDispatcher GetForCurrentThread() => this;

    public override void Post(SendOrPostCallback callback, object state) => queue.Add(() => callback(state));

    public override SynchronizationContext CreateCopy() => this;

    /// <summary>Counts the app's open HTTP requests, since their answers come back on this queue.</summary>
    class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        public void OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
                listener.Subscribe(this);
        }

        public void OnNext(KeyValuePair<string, object> e)
        {
            if (e.Key == "System.Net.Http.Request")
                Interlocked.Increment(ref requestsInFlight);
            else if (e.Key == "System.Net.Http.Response")
                Interlocked.Decrement(ref requestsInFlight);
        }

        public void OnCompleted() { }

        public void OnError(Exception error) { }
    }
}
