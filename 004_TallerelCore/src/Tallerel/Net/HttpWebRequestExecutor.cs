/*
 * Runs a web call and turns a WebException into a result object instead of letting it propagate.
 * The caller checks WasSuccess, or calls Throw to raise the captured error later.
 */
using System;
using System.Net;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;

namespace Tallerel.Net
{
    public class HttpWebRequestExecutor
    {
        public HttpWebRequestExecutionResult<T> Execute<T>(Func<T> action)
        {
            try
            {
                return new HttpWebRequestExecutionResult<T>(action(), null);
            }
            catch (WebException ex)
            {
                // Only WebException is caught, and any other exception propagates. Result holds
                // default(T) on failure.
                return new HttpWebRequestExecutionResult<T>(default, ex);
            }
        }

        public async Task<HttpWebRequestExecutionResult<T>> ExecuteAsync<T>(Func<Task<T>> action)
        {
            try
            {
                // Both an exception thrown by action() before its task exists and one raised while
                // awaiting fall inside the try.
                return new HttpWebRequestExecutionResult<T>(await action(), null);
            }
            catch (WebException ex)
            {
                return new HttpWebRequestExecutionResult<T>(default, ex);
            }
        }
    }

    public class HttpWebRequestExecutionResult<T>
    {
        public HttpWebRequestExecutionResult(T result, Exception error)
        {
            Result = result;
            Error = error;
        }

        public T Result { get; }

        public Exception Error { get; }

        public bool WasSuccess => Error == null;

        public void Throw()
        {
            // ExceptionDispatchInfo keeps the original stack trace; on success the call does
            // nothing.
            if (Error != null)
                ExceptionDispatchInfo.Capture(Error).Throw();
        }
    }
}
