// Stand-in for Silverlight for Windows Phone: System.IO.IsolatedStorage, the application's store
// kept in the folder "IsolatedStore" of the device folder.
using System;
using System.IO;
using StandIn;

namespace System.IO.IsolatedStorage
{
    /// <summary>
    /// The application's isolated store. Paths are the phone's: '\' and '/' both separate and a
    /// leading one is the root of the store. The device folder is read on each call.
    /// </summary>
    public sealed class IsolatedStorageFile
    {
        private IsolatedStorageFile()
        {
        }

        public static IsolatedStorageFile GetUserStoreForApplication()
        {
            return new IsolatedStorageFile();
        }

        /// <summary>
        /// The real free space of the disk that holds the store.
        /// </summary>
        public long AvailableFreeSpace
        {
            get
            {
                return new DriveInfo(this.GetRoot()).AvailableFreeSpace;
            }
        }

        public bool FileExists(string path)
        {
            return File.Exists(this.GetFullPath(path));
        }

        public bool DirectoryExists(string dir)
        {
            return Directory.Exists(this.GetFullPath(dir));
        }

        public void CreateDirectory(string dir)
        {
            Directory.CreateDirectory(this.GetFullPath(dir));
        }

        public void DeleteFile(string file)
        {
            string fullPath = this.GetFullPath(file);
            if (!File.Exists(fullPath))
            {
                throw new IsolatedStorageException("Unable to delete file.");
            }

            try
            {
                File.Delete(fullPath);
            }
            catch (IOException e)
            {
                throw new IsolatedStorageException("Unable to delete file.", e);
            }
        }

        /// <summary>
        /// Bare file names in the pattern's folder that match its last part, e.g. "Images\*".
        /// </summary>
        public string[] GetFileNames(string searchPattern)
        {
            string relative = searchPattern.Replace('\\', '/');
            int cut = relative.LastIndexOf('/');
            string folder = this.GetFullPath(cut < 0 ? string.Empty : relative.Substring(0, cut));
            if (!Directory.Exists(folder))
            {
                return new string[0];
            }

            string[] names = Directory.GetFiles(folder, relative.Substring(cut + 1));
            for (int i = 0; i < names.Length; i++)
            {
                names[i] = Path.GetFileName(names[i]);
            }

            Array.Sort(names, StringComparer.Ordinal);
            return names;
        }

        public IsolatedStorageFileStream OpenFile(string path, FileMode mode)
        {
            return this.OpenFile(path, mode, mode == FileMode.Append ? FileAccess.Write : FileAccess.ReadWrite, FileShare.None);
        }

        public IsolatedStorageFileStream OpenFile(string path, FileMode mode, FileAccess access)
        {
            return this.OpenFile(path, mode, access, FileShare.None);
        }

        /// <summary>
        /// As on the phone, a missing folder or file, or a file in use, throws IsolatedStorageException.
        /// </summary>
        public IsolatedStorageFileStream OpenFile(string path, FileMode mode, FileAccess access, FileShare share)
        {
            string fullPath = this.GetFullPath(path);
            try
            {
                return new IsolatedStorageFileStream(fullPath, mode, access, share);
            }
            catch (IOException e)
            {
                throw new IsolatedStorageException("Operation not permitted on IsolatedStorageFileStream.", e);
            }
            catch (UnauthorizedAccessException e)
            {
                throw new IsolatedStorageException("Operation not permitted on IsolatedStorageFileStream.", e);
            }
        }

        private string GetRoot()
        {
            string root = Path.GetFullPath(Path.Combine(Device.Folder, "IsolatedStore"));
            Directory.CreateDirectory(root);
            return root;
        }

        private string GetFullPath(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            string root = this.GetRoot();
            string fullPath = Path.GetFullPath(Path.Combine(root, path.Replace('\\', '/').TrimStart('/')));
            if (fullPath != root && !fullPath.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.Ordinal))
            {
                throw new IsolatedStorageException(string.Format("The path {0} is outside the store.", path));
            }

            return fullPath;
        }
    }

    /// <summary>
    /// A file opened in the isolated store.
    /// </summary>
    public class IsolatedStorageFileStream : FileStream
    {
        internal IsolatedStorageFileStream(string fullPath, FileMode mode, FileAccess access, FileShare share)
            : base(fullPath, mode, access, share)
        {
        }
    }

    /// <summary>
    /// Thrown when an operation on the isolated store fails.
    /// </summary>
    public class IsolatedStorageException : Exception
    {
        public IsolatedStorageException(string message)
            : base(message)
        {
        }

        public IsolatedStorageException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
