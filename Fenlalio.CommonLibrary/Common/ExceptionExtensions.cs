/*
 * Builds one text from the exception's message and each inner exception's message, one per line,
 * followed only by the outermost exception's stack trace.
 */
using System;
using System.Text;

namespace Fenlalio.CommonLibrary.Common
{
    public static class ExceptionExtensions
    {
        public static string GetAllMessagesAndStackTrace(this Exception exception)
        {
            StringBuilder messages = new StringBuilder();
            for (Exception current = exception; current != null; current = current.InnerException)
            {
                messages.AppendLine(current.Message);
            }
            messages.Append(exception.StackTrace);
            return messages.ToString();
        }
    }
}
