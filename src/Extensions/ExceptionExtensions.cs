/*
 * Flattens an exception and its whole InnerException chain into one log string, each entry giving
 * message, runtime type and stack trace.
 */
using System.Text;

namespace Briraria.Delo.GraphQL.Module.Extensions;
public static class ExceptionExtensions
{
    public static string GetAllMessagesForLog(this Exception ex)
    {
        var result = new StringBuilder();
        var inner = ex;
        var iteration = false;
        while (inner != null)
        {
            var message = inner.Message;
            // Entries after the first get an inner-exception prefix.
            result.AppendFormat("{3}{0} (тип: {1})\r\n{2}", message, inner.GetType(), inner.StackTrace, iteration ? "\nInner exception: " : string.Empty);
            inner = inner.InnerException;
            iteration = true;
        }

        return result.ToString();
    }
}
