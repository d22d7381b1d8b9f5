// Stand-in for Windows Phone: Microsoft.Phone.Marketplace.LicenseInformation. The stand-in is
// never paid for: only a test's own call to Device.PurchaseForTest() changes that.
using System;
using StandIn;

namespace Microsoft.Phone.Marketplace
{
    /// <summary>
    /// The application's licence.
    /// </summary>
    public sealed class LicenseInformation
    {
        /// <summary>
        /// True (unpaid) always, unless Device.PurchaseForTest() was called.
        /// </summary>
        public bool IsTrial()
        {
            return !Device.Purchased;
        }
    }
}
