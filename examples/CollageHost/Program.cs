// The start of the app: plays the phone's part, launches Collage and prints what its homepage shows.
using System;
using BelbeVik.Collage;
using BelbeVik.Common;
using StandIn;

namespace CollageHost
{
    /// <summary>
    /// Launches Collage on the stand-in device and prints the collages and adverts of its homepage.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            Device.Launch(new App(), "/MainPage.xaml");

            HomepageViewModel homepage = HomepageViewModel.Instance;
            foreach (ArtboardViewModel collage in homepage.ArtboardViewModels)
            {
                Console.WriteLine(string.Format("collage {0}, last updated {1}", collage.Id, collage.LastUpdated));
            }
            if (homepage.ArtboardViewModels.Count == 0)
            {
                Console.WriteLine("no collages");
            }

            // The adverts come from the ad server; they are given a few seconds to arrive.
            ApplicationAdvertsViewModel adverts = homepage.AdvertsViewModel;
            Device.RunUntil(() => adverts.MainAdvert != null && adverts.Adverts != null, TimeSpan.FromSeconds(5));
            if (adverts.MainAdvert != null)
            {
                Console.WriteLine(string.Format("main advert {0}", adverts.MainAdvert.Name));
            }
            if (adverts.Adverts != null)
            {
                foreach (ApplicationAdvert advert in adverts.Adverts)
                {
                    Console.WriteLine(string.Format("advert {0}", advert.Name));
                }
            }
            if (adverts.MainAdvert == null && adverts.Adverts == null)
            {
                Console.WriteLine("no adverts");
            }
            return 0;
        }
    }
}
