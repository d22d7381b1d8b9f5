/*
 * Holds one advert's four text fields (name, image URL, web URL and marketplace id) as settable
 * properties. Each setter stores the new value and then passes the property's own name to
 * RaisePropertyChanged from ModelBase. ApplicationAdvertsViewModel fills these objects from
 * attributes in parsed XML.
 */
using System.Windows;
using System.Windows.Controls;

namespace BelbeVik.Common
{
    public class ApplicationAdvert : BelbeVik.Common.ModelBase
    {
        private string name;
        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                // The field is written before RaisePropertyChanged is called, so code that reads
                // Name in response sees the new value; the three setters below keep the same
                // order. There is no equality check, so assigning the current value calls
                // RaisePropertyChanged again.
                this.name = value;
                this.RaisePropertyChanged("Name");
            }
        }

        private string imageUrl;
        public string ImageUrl
        {
            get
            {
                return this.imageUrl;
            }
            set
            {
                this.imageUrl = value;
                this.RaisePropertyChanged("ImageUrl");
            }
        }

        private string webUrl;
        public string WebUrl
        {
            get
            {
                return this.webUrl;
            }
            set
            {
                this.webUrl = value;
                this.RaisePropertyChanged("WebUrl");
            }
        }

        private string marketplaceId;
        public string MarketplaceId
        {
            get
            {
                return this.marketplaceId;
            }
            set
            {
                this.marketplaceId = value;
                this.RaisePropertyChanged("MarketplaceId");
            }
        }

        public ApplicationAdvert()
        {
        }
    }
}
