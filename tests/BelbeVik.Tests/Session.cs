using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using BelbeVik.Collage;
using BelbeVik.Common;
using Microsoft.Phone.Controls;
using StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BelbeVik.Tests
{
    /// <summary>
    /// Starts each test as a new process of the app would start: a fresh device folder, the
    /// project's static state as it is before first use, and the device reset.
    /// </summary>
    public static class Session
    {
        static Session()
        {
            // No test reaches a host outside this machine: the default proxy is a closed port here.
            System.Net.WebRequest.DefaultWebProxy = new System.Net.WebProxy("http://127.0.0.1:9", true);
        }

        /// <summary>
        /// A fresh device with nothing launched; returns its folder.
        /// </summary>
        public static string NewDevice()
        {
            End();
            Device.Folder = Path.Combine(Path.GetTempPath(), "phone-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Device.Folder);
            return Device.Folder;
        }

        /// <summary>
        /// Ends the app and launches it again on the same device, as a new process.
        /// </summary>
        public static App Restart()
        {
            End();
            return Start();
        }

        /// <summary>
        /// Ends the last app as its process would end: its requests and background work done, the device and the statics reset.
        /// </summary>
        private static void End()
        {
            var requestsInProgress = typeof(HttpHelper).GetField("count", BindingFlags.Static | BindingFlags.NonPublic);
            Device.RunUntil(() => (int)requestsInProgress.GetValue(null) == 0, TimeSpan.FromSeconds(10));
            Device.RunUntilIdle();
            Device.Reset();
            ResetStatics();
            // Pumping once makes the test's thread the phone's UI thread.
            Device.RunUntilIdle();
        }

        /// <summary>
        /// A fresh device, then the app launched on its homepage.
        /// </summary>
        public static App Launch()
        {
            NewDevice();
            return Start();
        }

        /// <summary>
        /// Launches the app on the device as it is now.
        /// </summary>
        public static App Start()
        {
            var app = new App();
            Device.Launch(app, "/MainPage.xaml");
            return app;
        }

        /// <summary>
        /// Taps the current page's application bar menu item with that text.
        /// </summary>
        public static void Menu(string text)
        {
            var page = (Microsoft.Phone.Controls.PhoneApplicationPage)Device.Frame.Content;
            Device.Click(page.ApplicationBar.MenuItems.Cast<Microsoft.Phone.Shell.ApplicationBarMenuItem>().Single(item => item.Text == text));
        }

        /// <summary>
        /// A JPEG photo of that size, a colour gradient.
        /// </summary>
        public static MemoryStream Photo(int width, int height)
        {
            var pixels = new byte[width * height * 3];
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = (byte)(i % 3 == 0 ? (i / 3) % width : (i % 3 == 1 ? (i / 3) / width : 200));
            }
            var stream = new MemoryStream();
            new StbImageWriteSharp.ImageWriter().WriteJpg(pixels, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlue, stream, 90);
            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// The pixels of an image file in the device folder.
        /// </summary>
        public static StbImageSharp.ImageResult Image(string path)
        {
            return StbImageSharp.ImageResult.FromMemory(File.ReadAllBytes(path), StbImageSharp.ColorComponents.RedGreenBlue);
        }

        /// <summary>
        /// The page the frame shows now.
        /// </summary>
        public static T Page<T>() where T : class
        {
            return Device.Frame.Content as T;
        }

        /// <summary>
        /// Every element of type T in the visual tree below the element, in tree order.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<T> Descendants<T>(DependencyObject element) where T : DependencyObject
        {
            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(element); i++)
            {
                var child = System.Windows.Media.VisualTreeHelper.GetChild(element, i);
                if (child is T)
                {
                    yield return (T)child;
                }
                foreach (var descendant in Descendants<T>(child))
                {
                    yield return descendant;
                }
            }
        }

        /// <summary>
        /// A file of the phone's isolated storage, by its phone path.
        /// </summary>
        public static string StorePath(string phonePath)
        {
            return Path.Combine(Device.Folder, "IsolatedStore", phonePath.TrimStart('\\').Replace('\\', Path.DirectorySeparatorChar));
        }

        /// <summary>
        /// Writes a collage file into storage as the app saves one.
        /// </summary>
        public static void WriteCollage(string id, DateTime lastUpdated, string background, string items)
        {
            Directory.CreateDirectory(StorePath("Collages"));
            File.WriteAllText(StorePath("Collages\\" + id), string.Format(
                "<Artboard Id=\"{0}\" BackgroundName=\"{1}\" BackgroundPictureId=\"\" LastUpdated=\"{2:yyyy-MM-ddTHH:mm:ss}\"><Items>{3}</Items></Artboard>",
                id, background, lastUpdated, items));
        }

        /// <summary>
        /// The static fields of the app and the library with the values a new process starts with.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<FieldInfo, object> initialValues = typeof(App).Assembly.GetTypes()
            .Concat(typeof(ViewModelBase).Assembly.GetTypes())
            .Where(t => !t.IsGenericTypeDefinition)
            .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            .Where(f => !f.IsLiteral && !f.IsInitOnly)
            .ToDictionary(f => f, f => f.GetValue(null));

        private static void ResetStatics()
        {
            foreach (var entry in initialValues)
            {
                if (entry.Value is System.Collections.IDictionary)
                {
                    ((System.Collections.IDictionary)entry.Key.GetValue(null)).Clear();
                }
                else if (entry.Value is System.Collections.IList)
                {
                    ((System.Collections.IList)entry.Key.GetValue(null)).Clear();
                }
                else
                {
                    entry.Key.SetValue(null, entry.Value);
                }
            }
        }
    }
}
