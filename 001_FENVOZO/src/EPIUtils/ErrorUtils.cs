using System;

namespace EPIUtils
{
    internal static class ErrorUtils
    {
        /// <summary>
        /// Integrate the amalgam of reflected and explicit inner exceptions received across component boundaries
        /// </summary>
        /// <param name="stMessage"></param>
        /// <param name="exInner"></param>
        public static void ThrowWrapMessage(string stMessage, Exception exInner)
        {
            // Messages are combined from the whole inner chain. If both are empty, the new
            // exception gets a null message.
            string stInnerMessage = GetAllMessages(exInner);

            if (string.IsNullOrEmpty(stMessage))
                stMessage = stInnerMessage;     // replace null message with inner exception text
            else if (!string.IsNullOrEmpty(stInnerMessage))
                stMessage = stMessage + "\n\n" + stInnerMessage;     // extend message with inner text

            // Always throws. The original exception is kept as InnerException so its stack trace
            // survives.
            throw new Exception(stMessage, exInner);
        }

        /// <summary>
        /// Flatten an exception stack to include every level of InnerException text
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        public static string GetAllMessages(Exception ex)
        {
            string stMessages = null;

            // TargetInvocationException levels are skipped because they only wrap the real error.
            // Returns null if no level has a message.
            for (Exception exInner = ex; exInner != null; exInner = exInner.InnerException)
            {
                // Collect the messages of all exceptions but System.Reflection exceptions
                if (!(exInner is System.Reflection.TargetInvocationException)
                    && !string.IsNullOrEmpty(exInner.Message))
                {   // Collect the messages in a string to permit caller to filter if desired
                    if (stMessages == null)
                        stMessages = exInner.Message;   // first insert
                    else
                        stMessages = stMessages + "\n\n" + exInner.Message;   // append with line break
                }
            }
            return stMessages;
        }
    }
}
