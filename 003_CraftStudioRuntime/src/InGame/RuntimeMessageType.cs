namespace CraftStudioRuntime.InGame
{
    /// <summary>
    /// Runtime message types between network clients.
    /// </summary>
    internal enum RuntimeMessageType
    {
        /// <summary>
        /// Numeric values are what travel over the network, so keep existing numbers unchanged.
        /// </summary>
        RemoteMessage = 0,
    }
}
