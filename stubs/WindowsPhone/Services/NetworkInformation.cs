// Stand-in for Windows Phone: System.Net.NetworkInformation.NetworkInterface, the phone's network
// state, which the device sets (StandIn.Device.NetworkAvailable).
using StandIn;

namespace System.Net.NetworkInformation
{
    /// <summary>
    /// The phone's network connection.
    /// </summary>
    public abstract class NetworkInterface
    {
        /// <summary>
        /// True while the device has a network connection.
        /// </summary>
        public static bool GetIsNetworkAvailable()
        {
            return Device.NetworkAvailable;
        }
    }
}
