/*
 * Keeps the shared list of saved collages for the homepage, plus the storage bookkeeping around
 * them. The list is filled lazily from the files in the Collages folder and then kept in step by
 * ArtboardViewModel through SaveArtboard and RemoveArtboard. A separate UnsavedPhotos XML file
 * lists photo ids added since the last save: AddUnsavedPhoto appends to it, ClearUnsavedPhotos
 * forgets it after a save, and DeleteUnsavedPhotos deletes the listed photos when a collage is
 * deleted. ClearActive removes the Active working copy.
 */
using BelbeVik.Common;
using System.IO.IsolatedStorage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using System.Xml.Linq;
using System.Collections.ObjectModel;

namespace BelbeVik.Collage
{
    public class HomepageViewModel : ViewModelBase
    {
        private static HomepageViewModel instance;
        /// <summary>
        /// Created on first access and shared afterwards. ArtboardViewModel reaches the list only
        /// through this.
        /// </summary>
        public static HomepageViewModel Instance
        {
			get
            {
				if (instance == null)
                {
					instance = new HomepageViewModel();
                }
				return instance;
            }
        }

		private ApplicationAdvertsViewModel advertsViewModel;
		/// <summary>
		/// Built on first read with the UI dispatcher, so the first read needs
		/// Application.Current.RootVisual to be set.
		/// </summary>
		public ApplicationAdvertsViewModel AdvertsViewModel
		{
			get
			{		
				if (this.advertsViewModel == null)
				{
					this.advertsViewModel = new ApplicationAdvertsViewModel(Application.Current.RootVisual.Dispatcher, "http://adserver.example/ads/collageadvert.xml", "http://adserver.example/ads/collageadverts.xml");
				}
				return this.advertsViewModel;
			}
		}

		public bool IsTrial
		{
			// Read from MarketplaceHelper on each access, with no copy kept here.
			get { return MarketplaceHelper.Instance.IsTrial; }
		}

        private ObservableCollection<ArtboardViewModel> artboardViewModels;
		public ObservableCollection<ArtboardViewModel> ArtboardViewModels
        {
            get
            {
                // Built once. Later changes go through SaveArtboard and RemoveArtboard rather than
                // rereading the folder.
                if (this.artboardViewModels == null)
                {
					var artboards = new List<ArtboardViewModel>();

					var storage = IsolatedStorageFile.GetUserStoreForApplication();
					if (storage.DirectoryExists("Collages"))
                    {
						// GetFileNames returns bare names, so each name is a collage id. The
						// working copy appears as Active and is skipped.
						string[] filenames = storage.GetFileNames(@"Collages\*");
						foreach (var filename in filenames)
						{
							if (filename != "Active")
							{
								// Each entry loads its own file, never the in-progress data.
								artboards.Add(new ArtboardViewModel(filename, false));
							}
						}
					}

					// Sorted newest first by the date each file records. A file whose date fails
					// to parse keeps the default date and sorts last.
					this.artboardViewModels = artboards.OrderByDescending(viewModel => viewModel.LastUpdated).ToObservableCollection();
				}

				return this.artboardViewModels;
			}
        }

		/// <summary>
		/// New collages go to the top; an existing entry stays where it is, takes the saved date and
		/// is told to refresh its picture and date bindings.
		/// </summary>
		public void SaveArtboard(ArtboardViewModel artboard)
		{
			bool artboardFound = false;
            foreach (var currentArtboard in this.ArtboardViewModels)
            {
				if (currentArtboard.Id == artboard.Id)
                {
					artboardFound = true;
					currentArtboard.LastUpdated = artboard.LastUpdated;
					currentArtboard.RaiseItemChanged();
					break;
                }
            }

			if (!artboardFound)
			{
				this.ArtboardViewModels.Insert(0, artboard);
			}

			this.RaisePropertyChanged("ArtboardViewModels");
		}

        /// <summary>
        /// Removes only the first entry with a matching id. An unknown id leaves the list unchanged
        /// but still raises the change.
        /// </summary>
        internal void RemoveArtboard(string Id)
        {
			ArtboardViewModel artboardToRemove = null;
            foreach (var artboard in this.ArtboardViewModels)
            {
				if (artboard.Id == Id)
                {
					artboardToRemove = artboard;
					break;
                }
            }

			if (artboardToRemove != null)
            {
				this.ArtboardViewModels.Remove(artboardToRemove);
            }

			this.RaisePropertyChanged("ArtboardViewModels");
        }

        public void ClearActive()
        {
            // Delete the active collage file.
            var storage = IsolatedStorageFile.GetUserStoreForApplication();
            string filename = string.Format("\\Collages\\{0}", "Active");
            if (storage.FileExists(filename))
            {
                storage.DeleteFile(filename);
            }
        }

		/// <summary>
		/// Deletes the list alone and leaves the photos, unlike DeleteUnsavedPhotos.
		/// </summary>
		public void ClearUnsavedPhotos()
		{
			var storage = IsolatedStorageFile.GetUserStoreForApplication();
			if (storage.FileExists("UnsavedPhotos"))
			{
				storage.DeleteFile("UnsavedPhotos");
			}
		}

		/// <summary>
		/// The list file is deleted only after every listed photo has been deleted. A parse error
		/// or a failing delete leaves the file in place for a later call.
		/// </summary>
		public void DeleteUnsavedPhotos()
		{
            var storage = IsolatedStorageFile.GetUserStoreForApplication();
            if (storage.FileExists("UnsavedPhotos"))
            {
                IsolatedStorageFileStream file = storage.OpenFile("UnsavedPhotos", FileMode.Open, FileAccess.Read, FileShare.Read);

                string xml = string.Empty;
                using (StreamReader stream = new StreamReader(file))
                {
                    xml = stream.ReadToEnd();
                }

                file.Close();

                try
                {
                    var doc = XDocument.Parse(xml);

                    // Ids are collected into an array first, so parsing is finished before any
                    // photo is deleted.
                    var ids = doc.Element("Pictures").Elements("Picture").Select(picture => picture.Attribute("Id").Value).ToArray();

					foreach (var id in ids)
					{
						PhotoHelper.DeletePhoto(id);
					}

					storage.DeleteFile("UnsavedPhotos");
                }
                catch (Exception)
                {
                }
            }
		}

		/// <summary>
		/// Appends the photo id to the UnsavedPhotos XML list, creating the list when the file is
		/// absent or unreadable.
		/// </summary>
		public void AddUnsavedPhoto(string id)
		{
            // Read the "unsaved photos" file.
            XDocument unsavedPicturesXml = null;

            // Rewrites the whole file on each call. A repeated id is appended again, so
            // DeleteUnsavedPhotos will try that photo twice.
            var storage = IsolatedStorageFile.GetUserStoreForApplication();
            if (storage.FileExists("UnsavedPhotos"))
            {
                IsolatedStorageFileStream file = storage.OpenFile("UnsavedPhotos", FileMode.Open, FileAccess.Read, FileShare.Read);

                string xml = string.Empty;
                using (StreamReader stream = new StreamReader(file))
                {
                    xml = stream.ReadToEnd();
                }

                file.Close();

                try
                {
                    unsavedPicturesXml = XDocument.Parse(xml);
                }
                catch (Exception)
                {
                    // An unreadable list, such as one cut short by an interrupted write, starts
                    // again empty so the photo is still tracked.
                    unsavedPicturesXml = XDocument.Parse("<Pictures />");
                }
            }
			else
            {
                unsavedPicturesXml = XDocument.Parse("<Pictures />");
            }

			{
				// Starting with no file, adding p1 then p2 leaves a Pictures root holding two
				// Picture elements, Id p1 then Id p2.
				var element = new XElement("Picture");
				element.Add(new XAttribute("Id", id));
				unsavedPicturesXml.Element("Pictures").Add(element);

				IsolatedStorageHelper.SaveFileContentToIsolatedStorage("UnsavedPhotos", unsavedPicturesXml.ToString());
			}
		}
    }
}
