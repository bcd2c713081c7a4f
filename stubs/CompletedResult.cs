// Stand-in support for the console's asynchronous service calls: every Begin call here
// finishes at once, on the calling thread, and its End call hands back the value.
using System;
using System.Threading;

namespace Microsoft.Xna.Framework.GamerServices
{
    internal class CompletedResult : IAsyncResult
    {
        private readonly object value;
        private readonly object asyncState;

        private CompletedResult(object value, object asyncState)
        {
            this.value = value;
            this.asyncState = asyncState;
        }

        public object AsyncState { get { return asyncState; } }
        public WaitHandle AsyncWaitHandle { get { return new ManualResetEvent(true); } }
        public bool CompletedSynchronously { get { return true; } }
        public bool IsCompleted { get { return true; } }

        /// <summary>
        /// Completes the call with the given value and runs the callback before returning.
        /// </summary>
        public static IAsyncResult Complete(object value, AsyncCallback callback, object asyncState)
        {
            CompletedResult result = new CompletedResult(value, asyncState);
            if (callback != null)
                callback(result);
            return result;
        }

        public static T End<T>(IAsyncResult result)
        {
            return (T)((CompletedResult)result).value;
        }
    }
}
