namespace Ozeki.Camera
{
    /// <summary>
    /// Enumeration class that contains the type of the event subscriptions used in the communication
    /// </summary>
    public enum CameraSubscriptionType
    {
        /// <summary>
        /// A pull-point in ONVIF terms refers to a one-way asynchronous event subscription that needs to be polled in order to fetch events. The pull point request can be called after a set interval of time called message timeout (by default 30 seconds).
        /// </summary>
        PullPoint = 10,
        /// <summary>
        /// In ONVIF terms a subscription refers to a two-way asynchronous event subscription.
        /// </summary>
        Base = 20
    }
}
