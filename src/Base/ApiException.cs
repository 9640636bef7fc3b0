using System;

namespace Syncfusion.Server.Base
{
    /// <summary>
    /// A failed call to another server or service; ErrorMessage says what went wrong.
    /// </summary>
    public class ApiException : Exception
    {
        public ApiException()
        {
        }

        public ApiException(string errorMessage) : base(errorMessage)
        {
            ErrorMessage = errorMessage;
        }

        public ApiException(string errorMessage, Exception innerException) : base(errorMessage, innerException)
        {
            ErrorMessage = errorMessage;
        }

        public string ErrorMessage { get; set; }

        public override string Message
        {
            get { return string.IsNullOrEmpty(ErrorMessage) ? base.Message : ErrorMessage; }
        }
    }
}
