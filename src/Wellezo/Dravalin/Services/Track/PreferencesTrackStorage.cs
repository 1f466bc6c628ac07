/*
 * Keeps track calls in an IPreferences store rather than in files. Each batch id owns a string key
 * of newline-separated "data,type" lines, plus a companion "-count" key. Store appends to the
 * current batch and, once the count reaches MaxCallsPerBatch, drops the oldest line. BeginBatch
 * moves to the next id, wrapping after MaxConcurrentBatches, and EndBatch deletes a finished
 * batch's keys. Init reads the batches back and raises OnTrackCallsLoaded synchronously, and every
 * method works directly on the calling thread.
 */
using System;
using Wellezo.Core.Util;
using Wellezo.Core.ZLogger;

namespace Wellezo.Dravalin.Services.Track
{

    /// <summary>
    /// Store track calls using Unity player preferences. 
    /// </summary>
    public class PreferencesTrackStorage : IDisposable, IBatchedTrackStorage
    {
        private static readonly Logger log = new Logger(typeof(PreferencesTrackStorage));

        private const string PrefsPrefix = "PreferencesTrackStorage-";
        /// <summary>
        /// Holds the highest batch id Store has written to, so Init knows how many batch keys to
        /// scan.
        /// </summary>
        private const string PrefsMaxBatchIdKey = "PreferencesTrackStorage-MaxBatchId";

        public event EventHandler<TrackCallEventArgs> OnTrackCallsLoaded;

        /// <summary>
        /// Gets/sets the max number of calls allowed per batch. If a track call would be made
        /// beyond this limit, the oldest track call is deleted to make room.
        /// </summary>
        public int MaxCallsPerBatch { get; set; }

        private readonly IPreferences prefs;
        private readonly ITrackCallFactory trackCallFactory;
        private readonly BatcherSettings batcherSettings;

        private int currentBatchId;
        private bool disposed;

        public PreferencesTrackStorage(IPreferences prefs, ITrackCallFactory trackCallFactory, BatcherSettings batcherSettings)
        {
            this.prefs = prefs;
            this.trackCallFactory = trackCallFactory;

            currentBatchId = 0;
            this.batcherSettings = batcherSettings;

            MaxCallsPerBatch = 2000;
            SavePreferences = true;
        }

        /// <summary>
        /// When true, Store, EndBatch and Dispose each call prefs.Save after changing keys.
        /// </summary>
        public bool SavePreferences { get; set; } 

        public void Init()
        {
            // Falls back to MaxConcurrentBatches when the key is absent, so every id the rotation
            // can produce is scanned. The loop bound is inclusive, covering ids 0 through that
            // value.
            int maxBatchId = prefs.GetInt(PrefsMaxBatchIdKey, batcherSettings.MaxConcurrentBatches);
            for (int i = 0; i <= maxBatchId; i++)
            {
                string batchCalls = prefs.GetString(PrefsPrefix + i, null);
                if (batchCalls != null)
                {
                    // Splits on the same newline separator that Store inserts. A line with no
                    // comma makes Substring throw and is skipped.
                    string[] lines = batchCalls.Split('\n');
                    foreach (string ln in lines)
                    {
                        try
                        {
                            int sep = ln.LastIndexOf(',');
                            string data = ln.Substring(0, sep);
                            string type = ln.Substring(sep + 1);

                            ITrackCall trackCall = trackCallFactory.FromString(data, type);
                            // Raised directly on the calling thread. The loaded keys are not
                            // removed here.
                            if (OnTrackCallsLoaded != null)
                            {
                                OnTrackCallsLoaded(this, new TrackCallEventArgs(trackCall));
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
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

        protected virtual void Dispose(bool disposing)
        {
            if (disposing && SavePreferences)
            {
                prefs.Save();
            }
        }

        public void Store(ITrackCall trackCall)
        {
            try
            {
                string tagged = trackCall.SerializeData() + "," + trackCall.TrackType;
                // The stored count decides between overwrite and append. Because BeginBatch
                // deletes the count key, a reused id starts again from a fresh string.
                int count = prefs.GetInt(PrefsPrefix + currentBatchId + "-count", 0);
                string log;
                if (count == 0)
                {
                    // The first call of a batch replaces whatever string the key held, discarding
                    // leftovers from an earlier use of this id.
                    prefs.SetString(PrefsPrefix + currentBatchId, tagged);
                }
                else
                {
                    log = prefs.GetString(PrefsPrefix + currentBatchId, string.Empty);
                    if (count >= MaxCallsPerBatch)
                    {
                        // Cuts everything up to and including the first newline, which is the
                        // oldest line, then appends. With MaxCallsPerBatch 2 and "a\nb" stored,
                        // storing c gives "b\nc".
                        log = log.Substring(log.IndexOf('\n') + 1) + '\n' + tagged;
                    }
                    else
                    {
                        log = log + '\n' + tagged;
                    }
                    prefs.SetString(PrefsPrefix + currentBatchId, log);
                }

                count++;
                prefs.SetInt(PrefsPrefix + currentBatchId + "-count", count);

                // Defaults to 0 here, unlike Init's fallback; the stored value only ever
                // increases.
                int maxBatchId = prefs.GetInt(PrefsMaxBatchIdKey, 0);
                if (currentBatchId > maxBatchId)
                {
                    prefs.SetInt(PrefsMaxBatchIdKey, currentBatchId);
                }

                if (SavePreferences)
                {
                    prefs.Save();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns the id being filled and advances currentBatchId, wrapping to 0 past
        /// MaxConcurrentBatches. Only the new id's count key is deleted, so its old calls string
        /// stays until the next Store overwrites it.
        /// </summary>
        public int BeginBatch()
        {
            int batchId = currentBatchId;
            currentBatchId++;

            if (currentBatchId > batcherSettings.MaxConcurrentBatches)
            {
                currentBatchId = 0;
            }

            prefs.DeleteKey(PrefsPrefix + currentBatchId + "-count");
            return batchId;
        }

        public void EndBatch(int batchId)
        {
            try
            {
                // Both keys are removed, so a later Init finds nothing for this id.
                prefs.DeleteKey(PrefsPrefix + batchId);
                prefs.DeleteKey(PrefsPrefix + batchId + "-count");
                if (SavePreferences)
                {
                    prefs.Save();
                }
            }
            catch (Exception)
            {
            }
        }

    }

}
