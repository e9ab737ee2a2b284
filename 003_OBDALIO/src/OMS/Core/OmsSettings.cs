namespace OMS.Core
{
    /// <summary>
    /// Where the registration server is looked for and started, and the address this machine's own
    /// services listen on. All point at this machine by default.
    /// </summary>
    public static class OmsSettings
    {
        /// <summary>
        /// The address discovery requests go to, and the one a local registration server binds.
        /// </summary>
        public static string Address = "127.0.0.1";

        /// <summary>
        /// The UDP port the registration server answers discovery on.
        /// </summary>
        public static int DiscoveryPort = 60666;

        /// <summary>
        /// The address the services this machine hosts listen on and register with.
        /// </summary>
        public static string LocalAddress = "127.0.0.1";
    }
}
