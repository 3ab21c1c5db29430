using System;

namespace ODataClient
{
   public class ODataException : Exception
   {
      public string message;
      public string stacktrace;
      public int code;
      public int httpStatus;

      /// <summary>
      /// Keeps the service error text, stack trace, error code and HTTP status as public fields;
      /// the error text is also the exception's Message.
      /// </summary>
      public ODataException(string exception, string stacktrace, int code, int status)
         : base(exception)
      {
         message = exception;
         this.stacktrace = stacktrace;
         this.code = code;
         this.httpStatus = status;
      }
   }
}
