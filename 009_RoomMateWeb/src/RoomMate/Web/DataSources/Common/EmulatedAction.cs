/*
 * Runs a sync or async delegate through HttpWebRequestExecutor and turns its failures into EWS
 * exception types. A caller creates the action, may register one matching rule with When, then
 * calls Perform, PerformAsync or the invoker's Throw, which first stores the ServiceError to
 * report. A failure that matches the rule is rethrown through
 * ServiceError.WrapAsServiceResponseException, a ServiceRemoteException passes through unchanged,
 * and any other failure becomes a ServiceRequestException.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using ExchangeWebServicesAbstractions;
using Microsoft.Exchange.WebServices.Data;
using Tallerel.Net;

namespace RoomMate.Web.DataSources.Common
{
    /// <summary>
    /// Form for actions with no result: the action is wrapped to return 0, so all execution and
    /// error mapping come from EmulatedAction&lt;int&gt;.
    /// </summary>
    public class EmulatedAction : EmulatedAction<int>, IEmulatedActionInvoker
    {
        public EmulatedAction(Action action)
            : base(() =>
            {
                action();
                return 0;
            })
        {
        }

        void IEmulatedActionInvoker.Throw(ServiceError serviceError)
        {
            ServiceError = serviceError;
            Invoke();
        }

        public void Perform()
        {
            Invoke();
        }
    }

    public class EmulatedAction<T> : IEmulatedActionInvoker<T>
    {
        private readonly Func<T> _action;
        private readonly Func<Task<T>> _asyncAction;
        /// <summary>
        /// Only one rule is kept; each When call replaces the previous one.
        /// </summary>
        private Predicate<Exception> _exceptionPredicate;

        /// <summary>
        /// Set only by the Throw members, which store the error just before running the action.
        /// </summary>
        protected ServiceError ServiceError { get; set; }

        /// <summary>
        /// Each constructor sets exactly one delegate. Perform and Throw run the sync one, and
        /// PerformAsync runs the async one.
        /// </summary>
        public EmulatedAction(Func<T> action)
        {
            _action = action;
        }

        public EmulatedAction(Func<Task<T>> asyncAction)
        {
            _asyncAction = asyncAction;
        }

        /// <summary>
        /// Matches when any exception in the InnerException chain is a WebException whose
        /// HttpWebResponse has this status, or when the failure itself is an
        /// HttpResponseMessageException with it. When(HttpStatusCode.NotFound) therefore matches a
        /// 404.
        /// </summary>
        public IEmulatedActionInvoker<T> When(HttpStatusCode statusCode)
        {
            _exceptionPredicate = (exception) => DefaultHttpExceptionHandler(exception, statusCode);
            return this;
        }

        public IEmulatedActionInvoker<T> When(Predicate<Exception> exceptionPredicate)
        {
            _exceptionPredicate = exceptionPredicate;
            return this;
        }

        /// <summary>
        /// Exceptions of any other type never match, so the predicate sees only TException
        /// instances.
        /// </summary>
        public IEmulatedActionInvoker<T> When<TException>(Predicate<TException> exceptionPredicate)
            where TException : Exception
        {
            _exceptionPredicate = (exception) =>
            {
                var castExceptionToCheck = exception as TException;
                return castExceptionToCheck != null && exceptionPredicate(castExceptionToCheck);
            };
            return this;
        }

        public T Perform()
        {
            return Invoke();
        }

        public async Task<T> PerformAsync()
        {
            return await InvokeAsync();
        }

        /// <summary>
        /// Uses the same steps and error mapping as Invoke, but awaits the executor over the async
        /// delegate.
        /// </summary>
        private async Task<T> InvokeAsync()
        {
            try
            {
                var handler = new HttpWebRequestExecutor();
                var result = await handler.ExecuteAsync(_asyncAction);

                if (result.WasSuccess)
                {
                    return result.Result;
                }
                result.Throw();
                throw result.Error;
            }
            catch (Exception ex)
            {
                if (_exceptionPredicate?.Invoke(ex) ?? false)
                {
                    throw ServiceError.WrapAsServiceResponseException(null);
                }
                if (ex is ServiceRemoteException)
                {
                    throw;
                }
                throw new ServiceRequestException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Returns the executor's result on success. Otherwise result.Throw may raise its own
        /// exception, and if it does not, the stored Error is thrown; either one is then classified
        /// by the catch.
        /// </summary>
        protected T Invoke()
        {
            try
            {
                var handler = new HttpWebRequestExecutor();
                var result = handler.Execute(_action);

                if (result.WasSuccess)
                {
                    return result.Result;
                }
                result.Throw();
                throw result.Error;
            }
            catch (Exception ex)
            {
                // The rule is checked first, so a matching failure is reported as the stored
                // ServiceError even when it is already a ServiceRemoteException. With no rule set,
                // nothing matches.
                if (_exceptionPredicate?.Invoke(ex) ?? false)
                {
                    throw ServiceError.WrapAsServiceResponseException(null);
                }
                if (ex is ServiceRemoteException)
                {
                    throw;
                }
                throw new ServiceRequestException(ex.Message, ex);
            }
        }

        T IEmulatedActionInvoker<T>.Throw(ServiceError serviceError)
        {
            ServiceError = serviceError;
            return Invoke();
        }

        private static bool DefaultHttpExceptionHandler(Exception exception, HttpStatusCode statusCode)
        {
            var innerException = GetInnerWebException(exception);
            if (innerException != null)
            {
                if (innerException.Response is HttpWebResponse httpWebResponse)
                {
                    if (httpWebResponse.StatusCode == statusCode)
                    {
                        return true;
                    }
                }
            }

            if (exception is HttpResponseMessageException httpResponseMessageException)
            {
                if (httpResponseMessageException.StatusCode == statusCode)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Follows InnerException links and returns the first WebException it meets, meaning the
        /// outermost one, or null when the chain has none.
        /// </summary>
        private static WebException GetInnerWebException(Exception ex)
        {
            WebException webException = null;
            while (ex != null && webException == null)
            {
                webException = ex as WebException;
                ex = ex.InnerException;
            }
            return webException;
        }
    }
}
