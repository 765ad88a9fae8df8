using System;
using System.Collections.Generic;
using System.Linq;

namespace Tallerel
{
    /// <summary>
    /// Collapses a whole exception tree into one line of text, parents before their inner
    /// exceptions.
    /// </summary>
    public static class ExceptionMessageExtensions
    {
        /// <summary>
        /// The messages of the exception and of all its inner exceptions (every branch of an
        /// <see cref="AggregateException"/>), each with its type, joined by " ---> ".
        /// </summary>
        public static string ToAggregatedErrorMessage(this Exception exception)
        {
            if (exception == null) throw new ArgumentNullException(nameof(exception));
            // For an AggregateException holding A (whose inner is B) and then C, this gives
            // "AggregateException: … ---> A: … ---> B: … ---> C: …".
            return string.Join(" ---> ", Flatten(exception).Select(x => $"{x.GetType().Name}: {x.Message}"));
        }

        /// <summary>
        /// Depth-first and lazy: each aggregate branch is followed down its own inner chain before
        /// the next branch starts.
        /// </summary>
        private static IEnumerable<Exception> Flatten(Exception exception)
        {
            yield return exception;

            var inner = exception is AggregateException aggregate
                ? aggregate.InnerExceptions
                : (IEnumerable<Exception>)(exception.InnerException == null ? new Exception[0] : new[] { exception.InnerException });

            foreach (var child in inner.SelectMany(Flatten))
            {
                yield return child;
            }
        }
    }
}
