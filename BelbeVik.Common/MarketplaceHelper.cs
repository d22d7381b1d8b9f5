/*
 * Holds one lazily created shared helper that records whether the app runs under a trial license.
 * IsTrial stays false until Initialize has been called to read the license.
 */
using Microsoft.Phone.Marketplace;
using System.Windows;

namespace BelbeVik.Common
{
    public class MarketplaceHelper
    {
        // Instance of Marketplace Helper.
        private static MarketplaceHelper instance = null;

        public static MarketplaceHelper Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new MarketplaceHelper();
                }
                return instance;
            }
        }

        // Determine whether this app is trial or full.
        bool isTrial;
        public bool IsTrial
        {
            get { return isTrial; }
        }

        // Initializes the MarketplaceHelper class.
        public void Initialize()
        {
            LicenseInformation licenseInformation = new LicenseInformation();
            // The trial flag is read once and cached; a later license change shows only after
            // another Initialize call.
            isTrial = licenseInformation.IsTrial();
        }
    }
}
