namespace Swap_Configuration.AISG
{
    /// <summary>
    /// Support static classes and functions to communicate with AISG devices
    /// </summary>
    public static class InvokeProcedure
    {
        /// <summary>
        /// Enumerator with defines possible output values of AISG functions
        /// </summary>
        public enum enumRetVal
        {
            no_error = 0,   /** No error, success **/
            no_reply,       /** Device did not respond **/
            busy,           /** Device is busy **/
            disconnected,   /** Device is disconnected **/
            fail_retcode,   /** Device returned with a failure code **/
            invalid_response,   /** Device returned with a invalid response **/
            invalid_argument,   /** Invalid arguments passed to the function **/
            response_timeout    /** Time out while waiting to recceive a response **/
        };

        /// <summary>
        /// Returns an empty string for any value not named in enumRetVal.
        /// </summary>
        public static string ConvertRetValToString(enumRetVal retval)
        {
            switch (retval)
            {
                case enumRetVal.no_error: return "No error";
                case enumRetVal.no_reply: return "No Response from device";
                case enumRetVal.busy: return "Device is busy";
                case enumRetVal.disconnected: return "Device disconnected";
                case enumRetVal.fail_retcode: return "Error code returned from Device";
                case enumRetVal.invalid_response: return "Invalid response from device";
                case enumRetVal.invalid_argument: return "Invalid arguments provided";
                case enumRetVal.response_timeout: return "Timed out while receiving response";
                default: return "";
            }
        }
    }
}
