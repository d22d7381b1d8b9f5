/*
 * Loads adverts from two optional XML URLs. The constructor starts up to two requests through
 * HttpHelper, and each response goes to its own callback, which parses the text with LINQ to XML
 * and sets MainAdvert or Adverts. A response that is empty, is not valid XML or lacks an expected
 * element or attribute is swallowed by an empty catch. The property then keeps its previous value,
 * which is null if it was never set. The dispatcher is stored and passed to HttpHelper with each
 * request.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Windows.Threading;
using System.Linq;

namespace BelbeVik.Common
{
    public class ApplicationAdvertsViewModel : ViewModelBase
    {
        private ApplicationAdvert mainAdvert;
        public ApplicationAdvert MainAdvert
        {
            get
            {
                return this.mainAdvert;
            }
            set
            {
                this.mainAdvert = value;
                this.RaisePropertyChanged("MainAdvert");
            }
        }

        private IEnumerable<ApplicationAdvert> adverts;
        public IEnumerable<ApplicationAdvert> Adverts
        {
            get
            {
                return this.adverts;
            }
            set
            {
                this.adverts = value;
                this.RaisePropertyChanged("Adverts");
            }
        }

        private Dispatcher dispatcher;

        public ApplicationAdvertsViewModel(Dispatcher dispatcher, string mainAdvertXmlUrl, string advertXmlUrl)
        {
            this.dispatcher = dispatcher;

            // A null or empty URL skips its request, so that property stays null. The URL is
            // passed both as the first argument and as the request's Uri.
            if (!String.IsNullOrEmpty(mainAdvertXmlUrl))
                HttpHelper.GetHttpResponseString(mainAdvertXmlUrl, new GetHttpResponseStringRequest { Uri = mainAdvertXmlUrl, Callback = GetMainAdvertCompleted }, dispatcher, false);

            if (!String.IsNullOrEmpty(advertXmlUrl))
                HttpHelper.GetHttpResponseString(advertXmlUrl, new GetHttpResponseStringRequest { Uri = advertXmlUrl, Callback = GetAdvertsCompleted }, dispatcher, false);
        }

        private void GetMainAdvertCompleted(GetHttpResponseStringResult result)
        {
            if (!String.IsNullOrEmpty(result.ResponseString))
            {
                try
                {
                    // Expects a root element named Advert that carries all four attributes. If
                    // Element or Attribute returns null, the following .Value access throws a
                    // NullReferenceException, which the empty catch absorbs, and MainAdvert keeps
                    // its old value.
                    var doc = XDocument.Parse(result.ResponseString);
                    MainAdvert = new ApplicationAdvert
                    {
                        Name = doc.Element("Advert").Attribute("Name").Value,
                        ImageUrl = doc.Element("Advert").Attribute("ImageUrl").Value,
                        WebUrl = doc.Element("Advert").Attribute("WebUrl").Value,
                        MarketplaceId = doc.Element("Advert").Attribute("MarketplaceId").Value
                    };
                }
                catch (Exception)
                {
                }
            }
        }

        private void GetAdvertsCompleted(GetHttpResponseStringResult result)
        {
            // The root must be named Adverts. With any other root name, Element returns null and
            // the call on it throws, which the catch absorbs. An Adverts root with no child
            // elements yields an empty list rather than null.
            if (!String.IsNullOrEmpty(result.ResponseString))
            {
                try
                {
                    var doc = XDocument.Parse(result.ResponseString);
                    // Descendants() takes nested elements at any depth, not just direct children.
                    // The list is built here inside the try, so an element lacking an attribute
                    // leaves Adverts unchanged instead of failing when a binding enumerates it.
                    Adverts = (from advert in doc.Element("Adverts").Descendants()
                              select new ApplicationAdvert
                              {
                                  Name = advert.Attribute("Name").Value,
                                  ImageUrl = advert.Attribute("ImageUrl").Value,
                                  WebUrl = advert.Attribute("WebUrl").Value,
                                  MarketplaceId = advert.Attribute("MarketplaceId").Value
                              }).ToList();
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
