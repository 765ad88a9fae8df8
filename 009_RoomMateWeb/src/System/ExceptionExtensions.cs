/*
 * Joins an exception's type and message with those of each inner exception, outermost first,
 * separated by " ---> ", for example "A: x ---> B: y".
 */
using System.Text;

namespace System
{
    public static class ExceptionExtensions
    {
        public static string GetFlattenedMessages(this Exception exception)
        {
            var sb = new StringBuilder();
            sb.Append($"{exception.GetType()}: ")
                .Append(exception.Message);
            for (var ex = exception.InnerException; ex is not null; ex = ex.InnerException)
            {
                sb.Append($" ---> {ex.GetType()}: ")
                    .Append(ex.Message);
            }

            return sb.ToString();
        }
    }
}
