using System;

namespace ObvoTor.Common
{
    /// <summary>
    /// Outcome of a load or send: success, a message for the user, and optional text for an alert box.
    /// </summary>
    public class OperationCompletedEventArgs : EventArgs
    {
        public OperationCompletedEventArgs(bool success, string message, string alertBoxContent = null)
        {
            Success = success;
            Message = message;
            AlertBoxContent = alertBoxContent;
        }

        public bool Success { get; private set; }

        public string Message { get; private set; }

        public string AlertBoxContent { get; private set; }
    }
}
