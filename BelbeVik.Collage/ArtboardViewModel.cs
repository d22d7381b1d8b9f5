/*
 * Holds one collage's state (id, date, background and placed items) and moves it to and from an
 * XML file under the Collages folder of isolated storage. The constructor loads at once.
 * SaveActive writes a working copy named Active. Save writes the collage's own file, then tells
 * the shared HomepageViewModel to update its list, drop the Active file and forget the
 * unsaved-photo list. Delete removes the photos, the file and the list entry. GetArtboardXml and
 * Load mirror each other attribute by attribute, so a change to one must be made in both.
 */
using System;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using System.Windows.Media;
using System.IO;
using BelbeVik.Common;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO.IsolatedStorage;
using System.Windows;

namespace BelbeVik.Collage
{
    public class ArtboardViewModel : ViewModelBase
    {
        private string id;
        /// <summary>
        /// Doubles as the file name under Collages and as the photo id used by Picture and Delete.
        /// </summary>
        public string Id
        {
            get { return this.id;  }
            set
            {
                this.id = value;
                this.RaisePropertyChanged("Id");
            }
        }
        
		private DateTime lastUpdated;
		public DateTime LastUpdated
		{
			get { return this.lastUpdated; }
            set
            {
				this.lastUpdated = value;
				this.RaisePropertyChanged("LastUpdated");
            }
		}

		/// <summary>
		/// Field initializers run before the constructor body, so the collection already exists
		/// when Load, called from the constructor, appends to it.
		/// </summary>
		private ObservableCollection<CollageItem> items = new ObservableCollection<CollageItem>();
		/// <summary>
		/// Load runs from the constructor, so every instance created by the homepage list reads its
		/// file from storage; the artboard page also restores the Active file.
		/// </summary>
		public ArtboardViewModel(string id, bool restoreActive = true)
        {
            this.Id = id;
            this.Load(restoreActive);
        }
        
		public ObservableCollection<CollageItem> Items
		{
			get { return this.items; }
            set
            {
				this.items = value;
				this.RaisePropertyChanged("Items");
            }
		}

		private BackgroundItem background;
		public BackgroundItem Background
		{
			get 
			{
				// Falls back to the first entry of Backgrounds when nothing is set. This also
				// covers Load passing null from GetBackgroundItem for an unknown name.
				if (this.background == null)
                {
					this.background = this.Backgrounds[0];
                }

				return this.background; 
			}
            set
            {
				this.background = value;
				this.RaisePropertyChanged("Background");
            }
		}

        private ObservableCollection<BackgroundItem> backgrounds;
        public ObservableCollection<BackgroundItem> Backgrounds
        {
            get 
			{ 
				// Built once, on first read. Load may later insert a Custom Background entry at
				// index 0, so index 0 is not always Corkboard.
				if(this.backgrounds == null)
				{
                    this.backgrounds = new ObservableCollection<BackgroundItem>();
					this.backgrounds.Add(new BackgroundItem() { Name = "Corkboard", Brush = new ImageBrush() {  ImageSource = new BitmapImage(new Uri("../Images/corkboard.jpg", UriKind.Relative) ) }});

					this.backgrounds.Add(new BackgroundItem() { Name = "Black", Brush = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0))});
					this.backgrounds.Add(new BackgroundItem() { Name = "Blue", Brush = new SolidColorBrush(Color.FromArgb(255, 27, 161, 226))});
					this.backgrounds.Add(new BackgroundItem() { Name = "Brown", Brush = new SolidColorBrush(Color.FromArgb(255, 160, 80, 0))});
					this.backgrounds.Add(new BackgroundItem() { Name = "Green", Brush = new SolidColorBrush(Color.FromArgb(255, 51, 153, 51))});
					this.backgrounds.Add(new BackgroundItem() { Name = "Lime", Brush = new SolidColorBrush(Color.FromArgb(255, 140, 191, 38))});
					this.backgrounds.Add(new BackgroundItem() { Name = "Magenta", Brush = new SolidColorBrush(Color.FromArgb(255, 255, 0, 151))});
					this.backgrounds.Add(new BackgroundItem() { Name = "Orange", Brush = new SolidColorBrush(Color.FromArgb(255, 240, 150, 9))});
					this.backgrounds.Add(new BackgroundItem() { Name = "Pink", Brush = new SolidColorBrush(Color.FromArgb(255, 230, 113, 184))});
					this.backgrounds.Add(new BackgroundItem() { Name = "Purple", Brush = new SolidColorBrush(Color.FromArgb(255, 162, 0, 255))});
					this.backgrounds.Add(new BackgroundItem() { Name = "Red", Brush = new SolidColorBrush(Color.FromArgb(255, 229, 20, 0))});
					this.backgrounds.Add(new BackgroundItem() { Name = "Teal", Brush = new SolidColorBrush(Color.FromArgb(255, 0, 171, 169))});
					this.backgrounds.Add(new BackgroundItem() { Name = "White", Brush = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255))});

					this.Background = this.backgrounds[0];
				}

				return this.backgrounds; 
			}
        }

		/// <summary>
		/// Matches by exact, case-sensitive name and returns the first hit, or null when none
		/// matches.
		/// </summary>
		private BackgroundItem GetBackgroundItem(string name)
        {
			foreach (var item in this.Backgrounds)
            {
				if (item.Name == name)
                {
					return item;
                }
            }

			return null;
        }

		/// <summary>
		/// Writes the same XML as Save but under the fixed name Active and touches nothing else, so
		/// the homepage list and the unsaved-photo list stay as they are. Load with restoreActive
		/// prefers this file.
		/// </summary>
		public void SaveActive()
        {
			// Update the last saved date.
			this.LastUpdated = DateTime.Now;

			// Make sure collages folder exists.
			var storage = IsolatedStorageFile.GetUserStoreForApplication();
			if (!storage.DirectoryExists("Collages"))
            {
				storage.CreateDirectory("Collages");
            }

			// Save the collage data.
			var xml = this.GetArtboardXml();
			IsolatedStorageHelper.SaveFileContentToIsolatedStorage(string.Format("\\Collages\\{0}", "Active"), xml.ToString());
        }

		/// <summary>
		/// Builds a fresh Picture for this collage's own id on each read, so its image getters go
		/// back to storage every time. RaiseItemChanged relies on this to show a rewritten image.
		/// </summary>
		public Picture Picture
		{
			get { return new Picture(this.Id); }
		}

        /// <summary>
        /// The collage file is written before the homepage list is updated, and the Active file is
        /// cleared only once the collage's own file holds the data.
        /// </summary>
        public void Save()
        {
			// Update the last saved date.
			this.LastUpdated = DateTime.Now;

			// Make sure collages folder exists.
			var storage = IsolatedStorageFile.GetUserStoreForApplication();
			if (!storage.DirectoryExists("Collages"))
            {
				storage.CreateDirectory("Collages");
            }

            // Save the collage data.
			var xml = this.GetArtboardXml();
			IsolatedStorageHelper.SaveFileContentToIsolatedStorage(string.Format("\\Collages\\{0}", Id), xml.ToString());

			// Update the HomepageViewModel
			HomepageViewModel.Instance.SaveArtboard(this);
			HomepageViewModel.Instance.ClearActive();
			// Only the tracking list is dropped, not the photos, because they now belong to the
			// saved collage.
			HomepageViewModel.Instance.ClearUnsavedPhotos();
        }

		/// <summary>
		/// Raising Picture makes bindings fetch a new Picture and so reload the image files.
		/// HomepageViewModel.SaveArtboard calls this on the list's own copy of a collage.
		/// </summary>
		public void RaiseItemChanged()
		{
			RaisePropertyChanged("Picture");
			RaisePropertyChanged("LastUpdated");
		}

		/// <summary>
		/// Numbers, booleans and the date go through XAttribute, which writes them in
		/// culture-independent XML form. That is why Load can parse them with the invariant culture
		/// and bool.Parse.
		/// </summary>
		private string GetArtboardXml()
        {
			// Create the collage XML structure.
			var collageXml = new XDocument();
			var collageElement = new XElement("Artboard");
			collageElement.Add(new XAttribute("Id", this.Id));
			collageElement.Add(new XAttribute("BackgroundName", this.Background.Name));
			// A null PictureId is written as empty because XAttribute does not accept a null
			// value.
			collageElement.Add(new XAttribute("BackgroundPictureId", !string.IsNullOrEmpty(this.Background.PictureId) ? this.Background.PictureId : string.Empty));
			collageElement.Add(new XAttribute("LastUpdated", this.LastUpdated));

			var itemsElement = new XElement("Items");
			foreach (var item in this.Items)
			{
				var itemElement = new XElement("Item");
				itemElement.Add(new XAttribute("Id", item.Id));
				itemElement.Add(new XAttribute("IsNote", item.IsNote));
				// The cast to Note is reached only when IsNote is true. Pictures and notes with
				// empty text get an empty Text.
				itemElement.Add(new XAttribute("Text", item.IsNote && !string.IsNullOrEmpty((item as Note).Text) ? (item as Note).Text : string.Empty));
				itemElement.Add(new XAttribute("ZIndex", item.ZIndex));
				itemElement.Add(new XAttribute("Rotation", item.Rotation));
				itemElement.Add(new XAttribute("ScaleX", item.ScaleX));
				itemElement.Add(new XAttribute("ScaleY", item.ScaleY));
				itemElement.Add(new XAttribute("X", item.X));
				itemElement.Add(new XAttribute("Y", item.Y));

				itemsElement.Add(itemElement);
			}

			collageElement.Add(itemsElement);
			collageXml.Add(collageElement);

			return collageXml.ToString();
        }

        /// <summary>
        /// The homepage list passes false so each entry shows its own saved state. Any parse
        /// failure is swallowed, keeping whatever properties and items were set before the failing
        /// step.
        /// </summary>
        public void Load(bool restoreActive = true)
        {
			// Make sure collages folder exists.
			var storage = IsolatedStorageFile.GetUserStoreForApplication();
			if (!storage.DirectoryExists("Collages"))
            {
				storage.CreateDirectory("Collages");
            }

			// When restoring, the Active file (the work in progress) wins over the collage's own
			// file whenever it exists, whichever Id this instance was created with.
			string filename = string.Format("\\Collages\\{0}", "Active");
			if (!restoreActive || !storage.FileExists(filename))
            {
				filename = string.Format("\\Collages\\{0}", Id);
            }

			if (storage.FileExists(filename))
            {
				IsolatedStorageFileStream file = storage.OpenFile(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
 
				string xml = string.Empty;
				using (StreamReader stream = new StreamReader(file))
				{
					xml = stream.ReadToEnd();
				}
 
				file.Close();

				try
				{
					var doc = XDocument.Parse(xml);

					// Get the artboard properties.
					this.LastUpdated = DateTime.Parse(doc.Element("Artboard").Attribute("LastUpdated").Value, CultureInfo.InvariantCulture);
					var backgroundName = doc.Element("Artboard").Attribute("BackgroundName").Value;
					// A custom background is not in the built-in list, so it is recreated from the
					// saved picture id and placed first before the lookup by name.
					if (backgroundName == "Custom Background")
                    {
						this.Backgrounds.Insert(0, new BackgroundItem() { Name = backgroundName, PictureId = doc.Element("Artboard").Attribute("BackgroundPictureId").Value });
                    }
					this.Background = this.GetBackgroundItem(backgroundName);

					// Get the items.
					foreach (var element in doc.Element("Artboard").Element("Items").Elements("Item"))
                    {
						var id = element.Attribute("Id").Value;

						CollageItem item;
						// IsNote decides the concrete type: a Note gets its saved text, and
						// anything else becomes a Picture whose images come from storage by id.
						if (bool.Parse(element.Attribute("IsNote").Value))
                        {
							item = new Note(id) { Text = element.Attribute("Text").Value };
                        }
						else
                        {
							item = new Picture(id);
						}

						item.ZIndex = int.Parse(element.Attribute("ZIndex").Value, CultureInfo.InvariantCulture);
						item.Rotation = double.Parse(element.Attribute("Rotation").Value, CultureInfo.InvariantCulture);
						item.ScaleX = double.Parse(element.Attribute("ScaleX").Value, CultureInfo.InvariantCulture);
						item.ScaleY = double.Parse(element.Attribute("ScaleY").Value, CultureInfo.InvariantCulture);
						item.X = double.Parse(element.Attribute("X").Value, CultureInfo.InvariantCulture);
						item.Y = double.Parse(element.Attribute("Y").Value, CultureInfo.InvariantCulture);

						// Items are appended to the current collection. The constructor call
						// starts from an empty one.
						this.Items.Add(item);
					}
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// Removes everything tied to this collage: each Picture item's photo, a custom
		/// background's photo, the photo under the collage's own id and its file. The homepage then
		/// drops the entry, the Active file goes and every photo on the unsaved list is deleted
		/// too.
		/// </summary>
		public void Delete()
		{
            // Delete the photos for every element in the collage.
            foreach (var item in this.Items)
            {
                var photo = item as Picture;
                if (photo != null)
                {
                    PhotoHelper.DeletePhoto(photo.Id);
                }
            }

			// Delete the background picture.
			if (this.Background.Name == "Custom Background")
            {
				PhotoHelper.DeletePhoto(this.Background.PictureId);
            }

            // Delete original photo.
			PhotoHelper.DeletePhoto(this.Id);

			// Delete the collage file.
			var storage = IsolatedStorageFile.GetUserStoreForApplication();
			string filename = string.Format("\\Collages\\{0}", Id);
			if (storage.FileExists(filename))
			{
                storage.DeleteFile(filename);
			}

			// Update the HomepageViewModel
			HomepageViewModel.Instance.RemoveArtboard(this.Id);
			HomepageViewModel.Instance.ClearActive();
			HomepageViewModel.Instance.DeleteUnsavedPhotos();
		}

		/// <summary>
		/// Collection.Remove compares with ModelItem.Equals, so the first item with the same
		/// non-empty Id is removed, even if it is another instance. A null item is ignored.
		/// </summary>
		public void DeleteItem(CollageItem item)
        {
			// Try to remove the exact item.
			if (item != null)
            {
				this.Items.Remove(item);
            }
        }
    }
}
