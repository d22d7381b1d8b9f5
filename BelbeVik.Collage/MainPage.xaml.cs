/*
 * A home page bound to the shared HomepageViewModel, listing saved collages and adverts. On every
 * arrival it calls RaiseItemChanged on each collage view model. Creating a new collage or opening
 * an existing one first clears the active collage and deletes photos still marked unsaved, then
 * navigates to ArtboardView, passing the collage id only when opening one. Other buttons open a
 * feedback email or the website.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using BelbeVik.Common;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;

namespace BelbeVik.Collage
{
    public partial class MainPage : BelbeVikPage
    {
        // Constructor
        public MainPage()
        {
            InitializeComponent();
        }

        // Code to execute when the page becomes the active page
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Reassigned on every navigation, so the page always binds to the one shared instance.
            ViewModel = HomepageViewModel.Instance;
            foreach (var item in HomepageViewModel.Instance.ArtboardViewModels)
            {
                item.RaiseItemChanged();
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            HomepageViewModel.Instance.ClearActive();
            HomepageViewModel.Instance.DeleteUnsavedPhotos();
            NavigationService.Navigate(new Uri("/Views/ArtboardView.xaml", UriKind.Relative));
        }

        private void Collage_Click(object sender, RoutedEventArgs e)
        {
            // The tapped element's DataContext supplies the collage; anything that is not an
            // ArtboardViewModel is ignored.
            ArtboardViewModel collage = (sender as FrameworkElement).DataContext as ArtboardViewModel;
            if (collage != null)
            {
                HomepageViewModel.Instance.ClearActive();
                HomepageViewModel.Instance.DeleteUnsavedPhotos();
                // The id query value is what ArtboardView reads to load this collage instead of
                // starting a new one.
                NavigationService.Navigate(new Uri(string.Format("/Views/ArtboardView.xaml?id={0}", collage.Id), UriKind.Relative) );
            }
        }

        private void Advert_Click(object sender, RoutedEventArgs e)
        {
            var collageAdvert = (sender as FrameworkElement).DataContext as ApplicationAdvert;
            if (collageAdvert != null)
            {
                // A marketplace id takes priority over a web address; with neither set, the
                // general website opens instead.
                if (!string.IsNullOrEmpty(collageAdvert.MarketplaceId))
                {
                    var task = new MarketplaceDetailTask();
                    task.ContentType = MarketplaceContentType.Applications;
                    task.ContentIdentifier = collageAdvert.MarketplaceId;
                    task.Show();
                    return;
                }
                else if (!string.IsNullOrEmpty(collageAdvert.WebUrl))
                {
                    var task = new WebBrowserTask();
                    task.URL = collageAdvert.WebUrl;
                    task.Show();
                    return;
                }
                //Web site as a last resort
                var webTask = new WebBrowserTask();
                webTask.URL = "http://apps.example";
                webTask.Show();
            }
        }

        private void SendEmail_Click(object sender, RoutedEventArgs e)
        {
            var task = new EmailComposeTask();
            task.To = "support@apps.example";
            task.Subject = "Feedback on Picture Frame";
            task.Show();
        }

        private void GotoWebSite_Click(object sender, RoutedEventArgs e)
        {
            var webTask = new WebBrowserTask();
            webTask.URL = "http://apps.example";
            webTask.Show();
        }
    }
}
