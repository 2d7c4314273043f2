namespace JallaTia.Droid.GPSTracker
{
    /// <summary>
    /// State of the background GPS tracking, shared by KonstantenUndFunktionen and GEORGVordergrundDienst.
    /// </summary>
    public static class GPSKonstanten
    {
        /// <summary>
        /// Set by the foreground service once its notification is up; cleared when it stops.
        /// </summary>
        public static bool isRunning;

        /// <summary>
        /// Stops the position updates: the fused location client of the Play Services connection is released.
        /// </summary>
        public static void StopGPS()
        {
            KonstantenUndFunktionen.GPSProvider = null;
        }
    }
}
