using Ozeki.Common;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Class ranges follow the first digit of the status code: 1xx provisional, 2xx success and so
    /// on. Codes outside 100 to 699 fall into no class method, but IsFailure and
    /// IsMidDialogTerminateResponse still accept them.
    /// </summary>
    public static class ResponseCodeHelper
    {
        /// <summary>
        /// Returns true if the status code represents a provisional SIP response.
        /// </summary>
        public static bool IsProvisional(int statusCode)
        {
            return statusCode >= 100 && statusCode < 200;
        }

        /// <summary>
        /// Returns true if the status code represents a successful SIP response.
        /// </summary>
        public static bool IsSuccessful(int statusCode)
        {
            return statusCode >= 200 && statusCode < 300;
        }

        /// <summary>
        /// Returns true if the status code represents a redirection SIP response.
        /// </summary>
        public static bool IsRedirection(int statusCode)
        {
            return statusCode >= 300 && statusCode < 400;
        }

        /// <summary>
        /// Returns true if the status code represents a request failure SIP response.
        /// </summary>
        public static bool IsRequestFailure(int statusCode)
        {
            return statusCode >= 400 && statusCode < 500;
        }

        /// <summary>
        /// Returns true if the status code represents a server failure SIP response.
        /// </summary>
        public static bool IsServerFailure(int statusCode)
        {
            return statusCode >= 500 && statusCode < 600;
        }

        /// <summary>
        /// Returns true if the status code represents a global failure SIP response.
        /// </summary>
        public static bool IsGlobalFailure(int statusCode)
        {
            return statusCode >= 600 && statusCode < 700;
        }

        /// <summary>
        /// Returns true if the status code represents a failure SIP response.
        /// </summary>
        public static bool IsFailure(int statusCode)
        {
            // No upper bound: 700 or above also counts as a failure.
            return statusCode >= 400;
        }
    
        /// <summary>
        /// Returns true if response code terminates a dialog.
        /// </summary>
        public static bool IsMidDialogTerminateResponse(int statusCode)
        {
            // Any code from 500 up ends the dialog, which covers server and global failures and
            // any code above 699.
            if (statusCode >= 500)  return true;
            if (statusCode == 481)  return true; //481 Call/Transaction Does Not Exist
            if (statusCode == 408)  return true; //408 Request Time-out
            return false;
        }
    }
}
