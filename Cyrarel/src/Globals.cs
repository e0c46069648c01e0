// Many of the global constants all included in here so that it is easy to sync them across the app


namespace Cyrarel
{
    public static class Globals
    {
        /// <summary>
        /// Each value selects an error page through DisplayErrorPage.
        /// </summary>
        public enum ErrorCode
        {
            Offline,
            ConnectedByWiFi,
            NICTooSlow,
            BlacklistedProcessesRunning,
            IPerfError,
            SendFailed,
            GeneralFailure
        }

        // If too many progressbar steps are needed increase this number
        public const int PROGRESSBAR_MAXIMUM = 12;
    }
}
