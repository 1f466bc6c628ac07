/*
 * Persists track calls as text files, one file per batch id, under a "trackCalls" subdirectory of
 * the given path. All file work is handed to fileIODispatcher instead of being done on the
 * caller's thread. Init first queues loading of leftover files, then queues opening of batch file
 * 0. Each recovered call is raised through OnTrackCallsLoaded on the main-thread dispatcher, and
 * each loaded file is deleted. Store queues one line for the current batch file; BeginBatch
 * rotates to the next id and returns the id it left, and EndBatch later deletes that id's file.
 * Failures are caught and ignored throughout.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using Wellezo.Core.Util;
using Wellezo.Core.ZLogger;

namespace Wellezo.Dravalin.Services.Track
{
    /// <summary>
    /// Stores track calls in files for future track calls.
    ///
    /// This class is thread safe.
    /// </summary>
    public class FileTrackStorage : IDisposable, IBatchedTrackStorage
    {
        private static readonly Logger log = new Logger(typeof(FileTrackStorage));

        /// <summary>
        /// Subdirectory appended to the constructor's path; every batch file is created and looked
        /// for here.
        /// </summary>
        private const string trackCallsPath = "trackCalls";

        /// <summary>
        /// Raised once per call recovered from disk in LoadTracks, always through
        /// mainThreadDispatcher rather than on the file thread.
        /// </summary>
        public event EventHandler<TrackCallEventArgs> OnTrackCallsLoaded;

        private readonly IThreadDispatcher mainThreadDispatcher;
        private readonly ITrackCallFactory trackCallFactory;
        
        private readonly SingleThreadDispatcher fileIODispatcher;
        private readonly BatcherSettings batcherSettings;
        
        private readonly string path;
        /// <summary>
        /// Writer for the current batch file. It is used only by work queued on fileIODispatcher,
        /// and by the final close in Dispose after that dispatcher has been waited on.
        /// </summary>
        private StreamWriter currentStream;
        /// <summary>
        /// Set when opening the batch file or writing to it throws. While it is true, WriteCall
        /// drops calls until a later successful OpenStream clears it.
        /// </summary>
        private bool disableCallsForBatch;
        /// <summary>
        /// Number of calls given to Store whose WriteCall has not yet run. It is raised on the
        /// caller's thread and lowered on the file thread, hence Interlocked.
        /// </summary>
        private int queued;
                
        private bool disposed = false;
        private bool initialized = false;
        /// <summary>
        /// Id of the batch that new calls go to, from 0 to MaxConcurrentBatches inclusive. Only
        /// BeginBatch changes it, on the calling thread.
        /// </summary>
        private int currentBatchId;

        public FileTrackStorage(IThreadDispatcher mainThreadDispatcher, ITrackCallFactory trackCallFactory, string path,
            BatcherSettings batcherSettings)
        {
            this.mainThreadDispatcher = mainThreadDispatcher;
            this.trackCallFactory = trackCallFactory;

            this.batcherSettings = batcherSettings;
            this.fileIODispatcher = new SingleThreadDispatcher(int.MaxValue);

            this.path = Path.Combine(path, trackCallsPath);
        }

        public int QueuedCount { get { return queued; } }

        public void Init()
        {
            initialized = true;
            // Loading is queued before file 0 is opened. A new StreamWriter would overwrite a
            // leftover TrackCalls0.txt, so that file is read and deleted first.
            fileIODispatcher.Invoke(LoadTracks);
            fileIODispatcher.Invoke(() => OpenStream(0));
        }

        public void Store(ITrackCall trackCall)
        {
            // The counter rises before the write is queued, so QueuedCount includes calls still
            // waiting. WriteCall lowers it even when the write fails or is skipped.
            Interlocked.Increment(ref queued);
            fileIODispatcher.Invoke(() => WriteCall(trackCall));
        }

        /// <summary>
        /// Returns the id being filled and queues a switch to the next one. With
        /// MaxConcurrentBatches 2, successive calls return 0, 1, 2, 0 while the writer moves to 1,
        /// 2, 0, 1. The returned id is what EndBatch should later receive.
        /// </summary>
        public int BeginBatch()
        {
            int batchId = currentBatchId;

            currentBatchId++;
            if (currentBatchId > batcherSettings.MaxConcurrentBatches)
            {
                currentBatchId = 0;
            }
            
            int newBatchId = currentBatchId;
            // Copied to a local so the lambda captures this value rather than the field, which
            // another BeginBatch may change before the switch runs.
            fileIODispatcher.Invoke(() => SwitchToNewBatch(newBatchId));
            
            return batchId;
        }

        public void EndBatch(int batchId)
        {
            // Deletion is queued on the same dispatcher as writes and batch switches instead of
            // being done on the calling thread.
            fileIODispatcher.Invoke(() => DeleteBatch(batchId));
        }

        public void Dispose()
        {
            if (!disposed)
            {
                Dispose(true);
                GC.SuppressFinalize(this);
                disposed = true;
            }
        }

        /// <summary>
        /// The dispatcher is waited on before the stream is closed, so queued writes are not run
        /// against a closed writer. Any exception during shutdown is ignored.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    fileIODispatcher.Dispose();
                    fileIODispatcher.WaitToFinish();

                    if (currentStream != null)
                    {
                        currentStream.Close();
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Runs on the file thread. It reads every file whose name starts with TrackCalls and keeps
        /// only its last MaxQueuedJobs lines. Each line is parsed through the factory, and the file
        /// is deleted once read. A line that fails to parse is skipped; a file that fails to open
        /// or read is left on disk.
        /// </summary>
        private void LoadTracks()
        {
            if (Directory.Exists(path))
            {
                int queueSize = batcherSettings.MaxQueuedJobs;
                Queue<string> lines = new Queue<string>();

                string[] fileNames = Directory.GetFiles(path);
                foreach (string file in fileNames)
                {
                    if (!Path.GetFileName(file).StartsWith("TrackCalls", StringComparison.Ordinal))
                        continue;
                    lines.Clear();

                    int loaded = 0;
                    int total = 0;

                    try
                    {
                        using (StreamReader inputStream = new StreamReader(file))
                        {
                            int discarted = 0;
                            string line;

                            while ((line = inputStream.ReadLine()) != null)
                            {
                                total++;
                                if (lines.Count >= queueSize)
                                {
                                    lines.Dequeue();
                                    discarted++;
                                }
                                lines.Enqueue(line);
                            }

                            foreach (string ln in lines)
                            {
                                try
                                {
                                    // The type follows the last comma, so commas inside the
                                    // serialized data are kept. A line without a comma gives sep
                                    // -1, Substring throws, and the line is skipped.
                                    int sep = ln.LastIndexOf(',');
                                    string data = ln.Substring(0, sep);
                                    string type = ln.Substring(sep + 1);

                                    ITrackCall trackCall = trackCallFactory.FromString(data, type);
                                    loaded++;
                                    // trackCall is declared inside the loop, so each queued
                                    // handler captures its own call.
                                    mainThreadDispatcher.Invoke(() =>
                                    {
                                        if (OnTrackCallsLoaded != null)
                                        {
                                            OnTrackCallsLoaded(this, new TrackCallEventArgs(trackCall));
                                        }
                                    });
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                        // Reached only if reading the whole file succeeded.
                        File.Delete(file);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        private void DeleteBatch(int batchId)
        {
            try
            {
                // Uses the same name pattern as OpenStream, e.g. batch 2 is TrackCalls2.txt.
                string tracksFile = Path.Combine(path, "TrackCalls" + batchId + ".txt");
                if (File.Exists(tracksFile))
                {
                    File.Delete(tracksFile);
                }
            } catch (Exception)
            {
                
            }
        }

        private void SwitchToNewBatch(int newBatchId)
        {
            // dispose of the current stream
            try
            {
                if (currentStream != null)
                {
                    currentStream.Close();
                }
            } catch(Exception)
            {
            }

            OpenStream(newBatchId);
        }

        private void OpenStream(int batchId)
        {
            try
            {
                Directory.CreateDirectory(path);
                // Cleared first so that if the constructor throws, currentStream is null rather
                // than the previous, already-closed writer.
                currentStream = null;
                currentStream = new StreamWriter(Path.Combine(path, "TrackCalls" + batchId + ".txt"));
                // Each line reaches the file as it is written, rather than only when the writer is
                // closed.
                currentStream.AutoFlush = true;
                disableCallsForBatch = false;
            } catch(Exception)
            {
                disableCallsForBatch = true;
            }
        }

        private void WriteCall(ITrackCall trackCall)
        {
            try
            {
                if (!disableCallsForBatch)
                {
                    // Each call becomes one line: serialized data, a comma, then the track type.
                    // This is the format LoadTracks splits back apart.
                    currentStream.Write(trackCall.SerializeData());
                    currentStream.Write(',');
                    currentStream.WriteLine(trackCall.TrackType);
                }
            } catch(Exception)
            {
                disableCallsForBatch = true;
                mainThreadDispatcher.Invoke(() => { });
            }

            Interlocked.Decrement(ref queued);
        }

    }
}
