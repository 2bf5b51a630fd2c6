// Small replacement for the Xam.Plugin.Connectivity package (no registry serves it): only the members the app calls.
// The platform tells whether the phone has a network, as a phone does: it sets CrossConnectivity.Current.
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity.Abstractions
{
    /// <summary>The platform's connectivity service.</summary>
    public interface IConnectivity
    {
        bool IsConnected { get; }
    }
}

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        /// <summary>The platform's connectivity service; until a platform sets it, there is no network.</summary>
        public static IConnectivity Current { get; set; } = new NoConnectivity();

        private class NoConnectivity : IConnectivity
        {
            public bool IsConnected => false;
        }
    }
}
