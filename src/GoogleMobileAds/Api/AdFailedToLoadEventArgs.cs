#if UNITY_ANDROID || UNITY_IOS || UNITY_EDITOR
using System;

namespace GoogleMobileAds.Api
{
    /// <summary>
    /// Defines the event arguments used when an ad fails to load.
    /// </summary>
    public class AdFailedToLoadEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the message describing why an app failed to load.
        /// </summary>
        public String Message { get; set; }
    }
}
#endif
