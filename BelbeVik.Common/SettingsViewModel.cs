/*
 * Offers settings actions through a shared view model: it deletes the files cached in the Cached
 * and Images folders of the app's isolated storage and reports the free storage quota in
 * megabytes. Bound views re-read the quota only when RefreshQuota raises its change notification,
 * so it should be called after clearing to show the new value.
 */
using System;
using System.IO.IsolatedStorage;

namespace BelbeVik.Common
{
    public class SettingsViewModel : ViewModelBase
    {
        private static SettingsViewModel current;

        public SettingsViewModel()
        {
            // The first instance built, whether through Instance or by XAML or a binding, becomes
            // the shared one; later constructions leave it unchanged.
            if (Current == null)
            {
                Current = this;
            }
        }

        public static SettingsViewModel Instance
        {
            get
            {
                if (current == null)
                {
                    current = new SettingsViewModel();
                }
                return current;
            }
        }

        public SettingsViewModel Current
        {
            get { return current; }
            set
            {
                current = value;
                RaisePropertyChanged("Current");
            }
        }

        public void ClearCachedData()
        {
            IsolatedStorageFile storageFile = IsolatedStorageFile.GetUserStoreForApplication();
            if (storageFile.DirectoryExists("Cached"))
            {
                // The pattern lists only files directly inside the folder, so subfolders are not
                // entered; the names come back without the folder prefix, which is why it is added
                // again when deleting.
                var files = storageFile.GetFileNames("Cached\\*");
                foreach (var file in files)
                {
                    if (!String.IsNullOrEmpty(file))
                    {
                        // Delete file that was cached
                        IsolatedStorageHelper.DeleteFileFromIsolatedStorage("Cached\\"+file);
                    }
                }
            }
        }

        public void ClearCachedImages()
        {
            IsolatedStorageFile storageFile = IsolatedStorageFile.GetUserStoreForApplication();
            if (storageFile.DirectoryExists("Images"))
            {
                // These are the same steps as ClearCachedData, applied to the Images folder.
                var files = storageFile.GetFileNames("Images\\*");
                foreach (var file in files)
                {
                    if (!String.IsNullOrEmpty(file))
                    {
                        // Delete file that was cached
                        IsolatedStorageHelper.DeleteFileFromIsolatedStorage("Images\\"+file);
                    }
                }
            }
        }

        //  Calculate, format, and return  available storage quota for this application.
        public string AvailableStorage
        {
            get
            {
                // Integer division by 1024 twice truncates toward zero: 5,767,168 free bytes gives
                // 5 MB.
                return String.Format("{0} MB", (int)(IsolatedStorageHelper.ApplicationStorage.AvailableFreeSpace / 1024 / 1024));
            }
        }

        public void RefreshQuota()
        {
            RaisePropertyChanged("AvailableStorage");
        }
    }

}
