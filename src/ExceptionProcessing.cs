using System;

namespace SolviTec
{
    public static class ExceptionProcessing
    {
        /// <summary>
        /// The message of the exception followed by the messages of its inner exceptions, one per
        /// line.
        /// </summary>
        public static string ExtractMessage(Exception ex)
        {
            string poruka = ex.Message;
            for (Exception inner = ex.InnerException; inner != null; inner = inner.InnerException)
                poruka += Environment.NewLine + inner.Message;
            return poruka;
        }
    }
}
