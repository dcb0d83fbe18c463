// Stand-in for Google Play services' Task (Android.Gms.Tasks): the outcome of a call, handed to
// each listener. Calls to the stand-ins here finish at once, so listeners run when added.
using System;
using Android.Runtime;

namespace Android.Gms.Tasks
{
    public interface IOnCompleteListener : IJavaObject
    {
        void OnComplete(Task task);
    }

    public class Task : Java.Lang.Object
    {
        readonly Java.Lang.Object _Result;

        internal Task(Java.Lang.Object result, Exception exception)
        {
            _Result = result;
            Exception = exception;
        }

        public static Task FromResult(Java.Lang.Object result)
        {
            return new Task(result, null);
        }

        public static Task FromException(Exception exception)
        {
            return new Task(null, exception);
        }

        public bool IsSuccessful => Exception == null;
        public Exception Exception { get; }
        public Java.Lang.Object Result => IsSuccessful ? _Result : throw new InvalidOperationException("The task failed", Exception);

        public Task AddOnCompleteListener(IOnCompleteListener listener)
        {
            listener.OnComplete(this);
            return this;
        }
    }
}
