/*
 * Writes a text file into a Cached folder of isolated storage, reads it back through a callback,
 * then tries a converter, ToObservableCollection and the settings view model. Device.RunUntilIdle
 * runs after the save and after ClearCachedData, so queued storage work has finished before the
 * next step reads its result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using BelbeVik.Common;
using StandIn;

namespace BelbeVik.CommonExample
{
    /// <summary>
    /// A short program using a few of the library's calls: storage with its background queue,
    /// a converter and the settings view model.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            IsolatedStorageHelper.ApplicationStorage.CreateDirectory("Cached");
            IsolatedStorageHelper.SaveFileContentToIsolatedStorage("Cached\\hello.txt", "Hello from BelbeVik.Common");

            string contents = null;
            Device.RunUntilIdle();
            IsolatedStorageHelper.GetFileContentFromIsolatedStorage("Cached\\hello.txt", delegate(string text) { contents = text; });
            // If the callback has not run within 5 seconds, contents is still null and the next
            // line prints an empty value.
            Device.RunUntil(delegate { return contents != null; }, TimeSpan.FromSeconds(5));
            Console.WriteLine("Read back: {0}", contents);

            var converter = new DateTimeToDayStringConverter();
            Console.WriteLine("Yesterday is shown as: {0}", converter.Convert(DateTime.Now.AddDays(-1), typeof(string), null, CultureInfo.InvariantCulture));

            var dates = new List<string>() { "a", "b" }.ToObservableCollection();
            Console.WriteLine("Observable collection of {0} items", dates.Count);

            Console.WriteLine("Available storage: {0}", SettingsViewModel.Instance.AvailableStorage);
            SettingsViewModel.Instance.ClearCachedData();
            Device.RunUntilIdle();
            Console.WriteLine("Cached file left after clearing: {0}", IsolatedStorageHelper.FileExists("Cached\\hello.txt"));
        }
    }
}
