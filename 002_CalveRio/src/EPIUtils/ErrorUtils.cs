using System;

namespace EPIUtils
{
    // Shared error-handling utility functions
    internal static class ErrorUtils
    {
        // Throws an exception whose message includes the messages from all inner exceptions
        public static void ThrowWrapMessage(String stMessage, Exception exInner)
        {
            // Collects the inner chain first, so an empty outer message is replaced by the inner
            // ones rather than lost.
            String stAllMessages = GetAllMessages(exInner);
            if (String.IsNullOrEmpty(stMessage))
            { stMessage = stAllMessages; }
            else if (!String.IsNullOrEmpty(stAllMessages))
            { stMessage += "\n\n" + stAllMessages; }
            // The original exception stays as InnerException so its stack trace is kept.
            throw new Exception(stMessage, exInner);
        }

        /// <summary>
        /// Returns null, not an empty string, when no exception in the chain has a message.
        /// </summary>
        public static String GetAllMessages(Exception ex)
        {
            String stMessage = null;
            while (ex != null)
            {
                // If this is a TargetInvocationException, the real message is in the next one
                if ((ex is System.Reflection.TargetInvocationException) ||
                        String.IsNullOrEmpty(ex.Message))
                {
                    // Don't include messages from these exceptions
                }
                else
                {
                    if (stMessage == null)
                    { stMessage = ex.Message; }
                    else
                    { stMessage += "\n\n" + ex.Message; }
                }
                // Walks the whole InnerException chain; skipped entries still pass their inner
                // exceptions on.
                ex = ex.InnerException;
            }
            return stMessage;
        }
    }
}
