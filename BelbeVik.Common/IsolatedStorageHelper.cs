/*
 * Wraps the application's isolated storage in asynchronous operations, each run on its own
 * BackgroundWorker so the calling method returns at once. Reads and directory listings start
 * immediately and hand their result to a callback from the worker's completion handler. Saves and
 * deletes go through a per-filename queue kept in two shared static dictionaries: processes holds
 * the pending workers for each filename in call order, and processData holds each worker's
 * request. Only the head of a filename's list runs. When a queued worker completes it is removed,
 * RefreshQuota is called on SettingsViewModel.Instance, and the next worker for that filename is
 * started, so writes and deletes to one file run one at a time in call order while different files
 * proceed in parallel.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Threading;
using System.ComponentModel;
using System.Collections.Generic;

namespace BelbeVik.Common
{
    /// <summary>
    /// Helps with Isolated Storage tasks
    /// </summary>
    public static class IsolatedStorageHelper
    {
        /// <summary>
        /// Returns the IsolatedStorage for the Applicaiton
        /// </summary>
        private static IsolatedStorageFile applicationStorage;
        /// <summary>
        /// The store is created on the first read of the property and reused afterwards. Assigning
        /// a value replaces it for every later operation, and assigning null makes the next read
        /// create a fresh user store.
        /// </summary>
        public static IsolatedStorageFile ApplicationStorage
        {
            get
            {
                if (applicationStorage == null)
                {
                    applicationStorage = IsolatedStorageFile.GetUserStoreForApplication();
                }
                return applicationStorage;
            }
            set
            {
                applicationStorage = value;
            }
        }

        /// <summary>
        /// Checks if a File Exists
        /// </summary>
        public static bool FileExists(string filename)
        {
            // Synchronous, unlike the other operations, and not ordered against the queue, so it
            // reports the store's state at the moment of the call regardless of saves or deletes
            // still pending for that filename.
            return ApplicationStorage.FileExists(filename);
        }

        /// <summary>
        /// Gets the content of a file as a string and invokes a delegate when completed
        /// </summary>
        public static void GetFileContentFromIsolatedStorage(string filename, GetFileContentFromIsolatedStorageDelegate callback)
        {
            // Create New Background Thread
            BackgroundWorker workerThread = new BackgroundWorker();
            workerThread.DoWork += new DoWorkEventHandler(GetFileContentFromIsolatedStorage_DoWork);
            workerThread.RunWorkerCompleted += new RunWorkerCompletedEventHandler(GetFileContentFromIsolatedStorage_RunWorkerCompleted);
            // Reads are not queued: the worker starts at once even if a save or delete for the
            // same filename is still pending or running. The request object carries the filename
            // and callback to the worker thread and comes back through Result.
            workerThread.RunWorkerAsync(new GetFileContentFromIsolatedStorageRequest()
            {
                Filename = filename,
                GetFileContentFromIsolatedStorageDelegate = callback
            });
        }

        private static void GetFileContentFromIsolatedStorage_DoWork(object sender, DoWorkEventArgs e)
        {
            GetFileContentFromIsolatedStorageRequest filenameAndCallback = e.Argument as GetFileContentFromIsolatedStorageRequest;
            string contents = string.Empty;
            // A missing file leaves e.Result unset, which the completion handler treats as nothing
            // to report.
            if (ApplicationStorage.FileExists(filenameAndCallback.Filename))
            {
                try
                {
                    // Open the File
                    IsolatedStorageFileStream isolatedStorageFileStream = ApplicationStorage.OpenFile(filenameAndCallback.Filename, FileMode.Open, FileAccess.Read);
                    // Read from the File
                    using (StreamReader reader = new StreamReader(isolatedStorageFileStream))
                    {
                        contents = reader.ReadToEnd();
                    }
                    isolatedStorageFileStream.Close();
                }
                catch (Exception) { }
                // A read that throws gives empty contents. If the file is missing, Result stays
                // null and the callback is never invoked.
                filenameAndCallback.Contents = contents;
                e.Result = filenameAndCallback;
            }
        }

        private static void GetFileContentFromIsolatedStorage_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            GetFileContentFromIsolatedStorageRequest filenameAndCallback = e.Result as GetFileContentFromIsolatedStorageRequest;
            if (filenameAndCallback != null)
            {
                // Invoked from the completion handler rather than inside DoWork, so the callback
                // runs only after the read has finished.
                filenameAndCallback.GetFileContentFromIsolatedStorageDelegate.Invoke(filenameAndCallback.Contents);
            }
        }

        public static void GetFileStreamFromIsolatedStorage(string filename, GetFileStreamFromIsolatedStorageDelegate callback)
        {
            // Create New Background Thread
            BackgroundWorker workerThread = new BackgroundWorker();
            workerThread.DoWork += new DoWorkEventHandler(GetFileStreamFromIsolatedStorage_DoWork);
            workerThread.RunWorkerCompleted += new RunWorkerCompletedEventHandler(GetFileStreamFromIsolatedStorage_RunWorkerCompleted);
            // Same unqueued pattern as the content read, except that the stream is opened on the
            // worker and passed on still open.
            workerThread.RunWorkerAsync(new GetFileStreamFromIsolatedStorageRequest()
            {
                Filename = filename,
                GetFileStreamFromIsolatedStorageDelegate = callback
            });
        }

        private static void GetFileStreamFromIsolatedStorage_DoWork(object sender, DoWorkEventArgs e)
        {
            GetFileStreamFromIsolatedStorageRequest filenameAndCallback = e.Argument as GetFileStreamFromIsolatedStorageRequest;
            if (ApplicationStorage.FileExists(filenameAndCallback.Filename))
            {
                try
                {
                    IsolatedStorageFileStream fs = ApplicationStorage.OpenFile(filenameAndCallback.Filename, FileMode.Open, FileAccess.Read);
                    // If OpenFile throws, Stream stays unset and the callback still runs with it,
                    // because Result is set below regardless. A missing file, by contrast, leaves
                    // Result null and skips the callback.
                    filenameAndCallback.Stream = fs;
                }
                catch (Exception) { }
                e.Result = filenameAndCallback;
            }
        }

        private static void GetFileStreamFromIsolatedStorage_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            GetFileStreamFromIsolatedStorageRequest filenameAndCallback = e.Result as GetFileStreamFromIsolatedStorageRequest;
            if (filenameAndCallback != null)
            {
                // The callback receives the open stream, and nothing here closes it, so closing it
                // is left to the callback.
                filenameAndCallback.GetFileStreamFromIsolatedStorageDelegate.Invoke(filenameAndCallback.Stream);
            }
        }

        public static void SaveFileStreamToIsolatedStorage(string filename, Stream stream, SaveFileStreamToIsolatedStorageCompletedDelegate callback)
        {
            // Create New Background Thread
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(SaveFileStreamToIsolatedStorage_DoWork);
            // Runs once this save ends: it dequeues the worker, refreshes the quota, reports the
            // outcome and only then starts the next queued operation for the same filename, so the
            // callback runs before any later save or delete of that file begins.
            worker.RunWorkerCompleted += delegate(object sender, RunWorkerCompletedEventArgs args)
            {
                if (processData.ContainsKey(worker))
                {
                    processData.Remove(worker);
                }
                if (processes.ContainsKey(filename))
                {
                    processes[filename].Remove(worker);
                }
                SettingsViewModel.Instance.RefreshQuota();
                // Call the Delegate: the filename once saved, null when nothing was written.
                callback.Invoke(args.Result as string);
                ProcessNextFileAction(filename);
            };

            SaveFileStreamToIsolatedStorageRequest data = new SaveFileStreamToIsolatedStorageRequest()
            {
                Filename = filename,
                Stream = stream
            };
            // A fresh worker is created for each call, so this Add never meets a duplicate key.
            processData.Add(worker, data);
            if (processes.ContainsKey(filename))
            {
                processes[filename].Add(worker);
            }
            else
            {
                processes.Add(filename, new List<BackgroundWorker>() { worker });
            }

            // The new worker is at index 0 only when nothing else is pending for this filename.
            // For example, a first save of "a.txt" gives [w1] and starts w1 at once, while a
            // delete of "a.txt" made before w1 completes gives [w1, w2], and w2 waits until w1's
            // completion handler calls ProcessNextFileAction.
            if (processes[filename].IndexOf(worker) == 0)
            {
                processes[filename][0].RunWorkerAsync(processData[worker]);
            }
        }

        /// <summary>
        /// Per-filename queues of pending save and delete workers, whose first element is the one
        /// running. Keys are never removed, so an emptied list stays in the dictionary.
        /// </summary>
        private static Dictionary<string, List<BackgroundWorker>> processes = new Dictionary<string, List<BackgroundWorker>>();
        /// <summary>
        /// Request for each queued worker, kept until the worker completes so it can be handed to
        /// RunWorkerAsync when the worker reaches the head of its queue.
        /// </summary>
        private static Dictionary<BackgroundWorker, object> processData = new Dictionary<BackgroundWorker, object>();

        /// <summary>
        /// Called from the completion handlers after the finished worker was removed, so index 0 is
        /// now the next waiting operation. An empty or absent list means nothing is left to run.
        /// </summary>
        private static void ProcessNextFileAction(string filename)
        {
            if (processes.ContainsKey(filename) && processes[filename].Count > 0)
            {
                processes[filename][0].RunWorkerAsync(processData[processes[filename][0]]);
            }
        }

        private static void SaveFileStreamToIsolatedStorage_DoWork(object sender, DoWorkEventArgs e)
        {
            SaveFileStreamToIsolatedStorageRequest data = e.Argument as SaveFileStreamToIsolatedStorageRequest;
            // A null stream skips all work: Result stays null and the completion handler passes
            // null to the callback.
            if (data.Stream != null)
            {
                IsolatedStorageFileStream fileStreamWrite = null;
                try
                {
                    if (e.Cancel == false)
                    {
                        // FileMode.Create truncates an existing file, so each save replaces the
                        // whole content, and FileShare.None keeps other opens out while the copy
                        // runs.
                        fileStreamWrite = ApplicationStorage.OpenFile(data.Filename, FileMode.Create, FileAccess.Write, FileShare.None);

                        int readCount = 0;
                        // Copies in chunks of up to 512000 bytes until Read returns 0, and that
                        // last pass writes zero bytes and ends the loop. A 1,200,000-byte source
                        // is read as 512000, 512000 and 176000 bytes, then a fourth read returns
                        // 0.
                        do
                        {
                            if (e.Cancel == true)
                            {
                                break;
                            }
                            byte[] bytes = new byte[512000];
                            readCount = data.Stream.Read(bytes, 0, bytes.Length);
                            fileStreamWrite.Write(bytes, 0, readCount);
                        }
                        while (readCount > 0);
                        // The stream the caller passed in is closed by the save whether the copy
                        // succeeds or fails, so it cannot be reused after the call.
                        data.Stream.Close();
                        fileStreamWrite.Close();
                        // The result is set only when the copy finished, so the callback
                        // receives the filename only when the write succeeded.
                        e.Result = data.Filename;
                    }
                }
                catch (Exception) { }
                finally
                {
                    // Closed here too when the copy threw, so the file is not left locked.
                    data.Stream.Close();
                    if (fileStreamWrite != null)
                    {
                        fileStreamWrite.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Has no callback and swallows every error, so a failed write is silent. It shares the
        /// per-filename queue with stream saves and deletes, so it runs only after earlier ones on
        /// the same filename.
        /// </summary>
        public static void SaveFileContentToIsolatedStorage(string filename, string contents)
        {
            // Create New Background Thread
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(SaveFileContentToIsolatedStorage_DoWork);
            worker.RunWorkerCompleted += delegate(object sender, RunWorkerCompletedEventArgs args)
            {
                if (processData.ContainsKey(worker))
                {
                    processData.Remove(worker);
                }
                if (processes.ContainsKey(filename))
                {
                    processes[filename].Remove(worker);
                }
                SettingsViewModel.Instance.RefreshQuota();
                ProcessNextFileAction(filename);
            };

            SaveFileContentToIsolatedStorageRequest data =
                new SaveFileContentToIsolatedStorageRequest()
                {
                    Filename = filename,
                    Contents = contents
                };
            processData.Add(worker, data);
            if (processes.ContainsKey(filename))
            {
                processes[filename].Add(worker);
            }
            else
            {
                processes.Add(filename, new List<BackgroundWorker>() { worker });
            }

            if (processes[filename].IndexOf(worker) == 0)
            {
                processes[filename][0].RunWorkerAsync(processData[worker]);
            }
        }

        private static void SaveFileContentToIsolatedStorage_DoWork(object sender, DoWorkEventArgs e)
        {
            SaveFileContentToIsolatedStorageRequest data = e.Argument as SaveFileContentToIsolatedStorageRequest;
            try
            {
                if (e.Cancel == false)
                {
                    // FileMode.Create overwrites any existing file, and FileShare.Read lets
                    // readers open the file while it is being written.
                    IsolatedStorageFileStream outputStream = ApplicationStorage.OpenFile(data.Filename, FileMode.Create, FileAccess.Write, FileShare.Read);
                    using (StreamWriter writer = new StreamWriter(outputStream))
                    {
                        // Disposing the writer flushes the text. A null Contents writes nothing
                        // and, after the truncation above, leaves an empty file.
                        writer.Write(data.Contents);
                    }
                    outputStream.Close();
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Queued like the saves, so a delete issued after a save of the same filename runs only
        /// once that save has completed.
        /// </summary>
        public static void DeleteFileFromIsolatedStorage(string filename)
        {
            // Create New Background Thread
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(DeleteFileFromIsolatedStorage_DoWork);
            worker.RunWorkerCompleted += delegate(object sender, RunWorkerCompletedEventArgs args)
            {
                if (processData.ContainsKey(worker))
                {
                    processData.Remove(worker);
                }
                if (processes.ContainsKey(filename))
                {
                    processes[filename].Remove(worker);
                }
                SettingsViewModel.Instance.RefreshQuota();
                ProcessNextFileAction(filename);
            };

            DeleteFileFromIsolatedStorageRequest data =
                new DeleteFileFromIsolatedStorageRequest()
                {
                    Filename = filename
                };
            processData.Add(worker, data);
            if (processes.ContainsKey(filename))
            {
                processes[filename].Add(worker);
            }
            else
            {
                processes.Add(filename, new List<BackgroundWorker>() { worker });
            }

            if (processes[filename].IndexOf(worker) == 0)
            {
                processes[filename][0].RunWorkerAsync(processData[worker]);
            }
        }

        private static void DeleteFileFromIsolatedStorage_DoWork(object sender, DoWorkEventArgs e)
        {
            DeleteFileFromIsolatedStorageRequest data = e.Argument as DeleteFileFromIsolatedStorageRequest;
            try
            {
                // A missing file is a no-op, and any exception from DeleteFile is swallowed.
                if (ApplicationStorage.FileExists(data.Filename))
                {
                    ApplicationStorage.DeleteFile(data.Filename);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Not queued. It lists the files in the given directory and, unlike the file reads, always
        /// reports back through the callback.
        /// </summary>
        public static void GetFileNamesFromIsolatedStorage(string path, GetFileNamesFromIsolatedStorageDelegate callback)
        {
            // Create New Background Thread
            BackgroundWorker workerThread = new BackgroundWorker();
            workerThread.DoWork += new DoWorkEventHandler(GetFileNamesFromIsolatedStorage_DoWork);
            workerThread.RunWorkerCompleted += new RunWorkerCompletedEventHandler(GetFileNamesFromIsolatedStorage_RunWorkerCompleted);
            workerThread.RunWorkerAsync(new GetFileNamesFromIsolatedStorageRequest()
            {
                Path = path,
                GetFileNamesFromIsolatedStorageDelegate = callback
            });
        }

        private static void GetFileNamesFromIsolatedStorage_DoWork(object sender, DoWorkEventArgs e)
        {
            GetFileNamesFromIsolatedStorageRequest directory = e.Argument as GetFileNamesFromIsolatedStorageRequest;
            if (ApplicationStorage.DirectoryExists(directory.Path))
            {
                try
                {
                    // The pattern is the path plus a backslash and an asterisk, so "Images" lists
                    // every file directly inside the Images directory.
                    directory.Filenames = ApplicationStorage.GetFileNames(directory.Path + "\\*");
                }
                catch (Exception) { }
            }
            // Result is set even when the directory is missing or the listing throws, so the
            // completion handler always runs the callback, then with Filenames left unset.
            e.Result = directory;
        }

        private static void GetFileNamesFromIsolatedStorage_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            GetFileNamesFromIsolatedStorageRequest directory = e.Result as GetFileNamesFromIsolatedStorageRequest;
            // The callback must cope with an unset Filenames when the directory did not exist or
            // could not be listed.
            directory.GetFileNamesFromIsolatedStorageDelegate.Invoke(directory.Filenames);
        }
    }
}
