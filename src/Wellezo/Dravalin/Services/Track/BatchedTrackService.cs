/*
 * Wraps an ITrackService so that tracking calls are queued and sent later in batches through the
 * wrapped service's LogMulti. Each Log method builds its call with the wrapped service's factory,
 * passes it to AddTrackCall and returns one shared, already-completed success task. AddTrackCall
 * sends calls the priority predicate accepts to a high-priority batcher and storage, and all other
 * calls to a normal pair. Three sliding time windows give flood control: calls queued, batches
 * sent and calls sent. Excess calls are dropped at queue time or canceled in the before-batch
 * hook, and both cases are reported through OnCallDropped. When a batcher fires, SendTrackBatch
 * checks network and auth, brackets the send with BeginBatch and EndBatch on the matching storage,
 * and reports a retry kind back to the batcher.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Wellezo.Core.Net;
using Wellezo.Core.Util;
using Wellezo.Core.Tasks;
using Wellezo.Dravalin.Services.Common;

namespace Wellezo.Dravalin.Services.Track
{
    public class BatchedTrackService : IBatchedTrackService, ITrackService
    {
        /// <summary>
        /// Raised before the flood checks in HandleOnBeforeBatch. Jobs a subscriber cancels here
        /// are skipped when the calls-sent limit is counted, so they use none of that allowance.
        /// </summary>
        public event EventHandler<CancelableTrackBatchEventArgs> OnBeforeSend;
        /// <summary>
        /// Raised from two places: by AddTrackCall when the calls-queued limit rejects a call, and
        /// by HandleOnJobDropped when a batcher drops a job. Nothing is raised if no handler is
        /// attached.
        /// </summary>
        public event EventHandler<TrackCallDroppedEventArgs> OnCallDropped;
        /// <summary>
        /// Raised only after LogMulti completes without fault or cancellation and with a result
        /// that IsRetryableResult does not mark for retry.
        /// </summary>
        public event EventHandler<TrackBatchEventArgs> OnAfterSent;
        /// <summary>
        /// Raised after a loaded call has been passed back to AddTrackCall. It is raised even when
        /// flood control dropped that call.
        /// </summary>
        public event EventHandler<TrackCallEventArgs> OnTrackCallLoaded;

		private readonly ITrackService trackService;
        private readonly IServiceClient serviceClient;
        private readonly IBatchedTrackStorage normalPriorityStorage;
        private readonly IBatchedTrackStorage highPriorityStorage;
        private readonly Batcher<ITrackCall> batcher;
        private readonly Batcher<ITrackCall> highPriorityBatcher;
        private readonly INetStatus netStatus;
        /// <summary>
        /// Never null after construction: a null argument is replaced by a predicate that returns
        /// false, which routes every call to the normal-priority batcher.
        /// </summary>
        private readonly Predicate<ITrackCall> checkHighPriority;
        private readonly BatchedTrackSettings batchedTrackSettings;
        /// <summary>
        /// Each flood queue is paired with the count field below it. That field holds the running
        /// sum of the items' Count values, so the current total can be checked without walking the
        /// queue.
        /// </summary>
        private Queue<FloodWindowItem> batchFloodWindow = new Queue<FloodWindowItem>();
        private Queue<FloodWindowItem> callSentFloodWindow = new Queue<FloodWindowItem>();
        private Queue<FloodWindowItem> callQueuedFloodWindow = new Queue<FloodWindowItem>();
        /// <summary>
        /// One completed task shared by every Log method. Its success result does not reflect
        /// whether the call was later sent or dropped.
        /// </summary>
        private Task<Result> successTask;
        private int batchFloodWindowCount;
        private int callSentFloodWindowCount;
        private int callQueuedFloodWindowCount;

        public BatchedTrackService(ITrackService trackService, IServiceClient serviceClient, INetStatus netStatus, IHeartBeat heartBeat, BatchedTrackSettings batchedTrackSettings, IBatchedTrackStorage normalPriorityStorage, IBatchedTrackStorage highPriorityStorage, Predicate<ITrackCall> checkHighPriority)
        {
            this.netStatus = netStatus;
            this.trackService = trackService;
            this.serviceClient = serviceClient;
            this.normalPriorityStorage = normalPriorityStorage;
            this.highPriorityStorage = highPriorityStorage;
            // Each lambda binds its batcher to the storage of the same priority. SendTrackBatch
            // can then bracket the send with the right storage, and OnAfterSent can tell the
            // priority by comparing that storage.
            this.batcher = new Batcher<ITrackCall>(heartBeat, (trackCalls, callback) => SendTrackBatch(trackCalls, callback, this.normalPriorityStorage), batchedTrackSettings.NormalPrioritySettings);
            this.highPriorityBatcher = new Batcher<ITrackCall>(heartBeat, (trackCalls, callback) => SendTrackBatch(trackCalls, callback, this.highPriorityStorage), batchedTrackSettings.HighPrioritySettings);
            this.batchedTrackSettings = batchedTrackSettings;
            // Created once here and handed out by every Log method rather than built per call.
            this.successTask = AutoComplete();

            // A null predicate becomes one that always returns false, so AddTrackCall can call
            // checkHighPriority without a null check.
            if (checkHighPriority == null)
            {
                checkHighPriority = (ITrackCall track) => { return false; };
            }

            this.checkHighPriority = checkHighPriority;

            // Both batchers share the same handlers. The handlers tell the two apart by comparing
            // the sender with highPriorityBatcher.
            this.batcher.OnBeforeBatch += HandleOnBeforeBatch;
            this.batcher.OnJobDropped += HandleOnJobDropped;

            this.highPriorityBatcher.OnBeforeBatch += HandleOnBeforeBatch;
            this.highPriorityBatcher.OnJobDropped += HandleOnJobDropped;

            // Handlers are attached before Init, so calls that Init loads are not missed; they are
            // stored again, as the file storage deletes what it loads.
            this.normalPriorityStorage.OnTrackCallsLoaded += HandleTrackCallsLoaded;
            this.highPriorityStorage.OnTrackCallsLoaded += HandleTrackCallsLoaded;
            // Init runs last because loaded calls pass through AddTrackCall. That path reads
            // batchedTrackSettings, checkHighPriority and both batchers, and all of them are set
            // above.
            this.normalPriorityStorage.Init();
            this.highPriorityStorage.Init();
        }

        /// <summary>
        /// Re-queues a call read from storage through the normal path. It is therefore subject to
        /// the calls-queued flood limit and routed by the current priority predicate.
        /// </summary>
        void HandleTrackCallsLoaded(object sender, TrackCallEventArgs e)
        {
            this.AddTrackCall(e.TrackCall, true);

            if(this.OnTrackCallLoaded != null)
            {
                this.OnTrackCallLoaded(this, e);
            }
        }

        /// <summary>
        /// Both sends still go through HandleOnBeforeBatch and SendTrackBatch, so flood limits and
        /// the network and auth check apply to them too.
        /// </summary>
        public void SendImmediately()
        {
            // Order is important.  High priority first.
            this.highPriorityBatcher.SendBatchImmediately();
            this.batcher.SendBatchImmediately();
        }

        public ITrackCallFactory GetTrackCallFactory()
        {
            return this.trackService.GetTrackCallFactory();
        }

        /// <summary>
        /// Every Log method follows this pattern: build the call with the wrapped service's
        /// factory, queue it with AddTrackCall, and return the shared successTask without waiting
        /// for any network result.
        /// </summary>
        public Task<Result> LogCount(string counter, int? value = default(int?), Taxonomy taxonomy = null, string attribute = null, bool? sampleByUser = default(bool?), double? sampleRate = default(double?))
        {
            ITrackCall call = this.trackService.GetTrackCallFactory().CreateCountTrack(counter, value, taxonomy, attribute, sampleByUser, sampleRate);
                AddTrackCall(call);
            return successTask;
        }

        /// <summary>
        /// Each call is queued one at a time through AddTrackCall, and true is recorded for each. A
        /// call that flood control drops is still reported as true, and the result list is as long
        /// as the input.
        /// </summary>
        public Task<TrackMultiResult> LogMulti(IEnumerable<ITrackCall> trackCalls)
        {
            List<bool> result = new List<bool>();

            foreach (var track in trackCalls)
            {
                this.AddTrackCall(track);
                result.Add(true);
            }

            return Task.FromResult(new TrackMultiResult(result));
        }

        public Task<TrackMultiResult> LogMultiCount(IEnumerable<ITrackCall> trackCalls)
        {
            // Counts get no separate handling and take the same path as any batch of calls.
            return LogMulti(trackCalls);
        }

        public Task<Result> LogCountDetail(string[] stringValues = null, int[] numberValues = null, bool? sampleByUser = default(bool?), double? sampleRate = default(double?))
        {
            ITrackCall call = this.trackService.GetTrackCallFactory().CreateCountDetailTrack(stringValues, numberValues, sampleByUser, sampleRate);
                AddTrackCall(call);
            return successTask;
        }

        public Task<Result> LogPerf(PerfMetric metric, int? value = default(int?), Taxonomy taxonomy = null, bool? sampleByUser = default(bool?), double? sampleRate = default(double?))
        {
            ITrackCall call = this.trackService.GetTrackCallFactory().CreatePerfTrack(metric, value, taxonomy, sampleByUser, sampleRate);
                AddTrackCall(call);
            return successTask;
        }


        public Task<Result> LogLanguage(string language, int? value1 = default(int?), int? value2 = default(int?), Taxonomy taxonomy = null, bool? isChanged = default(bool?))
        {
            ITrackCall call = this.trackService.GetTrackCallFactory().CreateLanguageTrack(language, value1, value2, taxonomy, isChanged);
                AddTrackCall(call);
            return successTask;
        }

        public Task<Result> LogNumFriends(NumFriendsMetric metric, int numFriends, string experimentName = null)
        {
            ITrackCall call = this.trackService.GetTrackCallFactory().CreateNumFriendsTrack(metric, numFriends, experimentName);
                AddTrackCall(call);
            return successTask;
        }

        public Task<Result> LogDemographic(int age, string firstName, string lastName, string userName, Gender gender, string email, string locale, string timezone, int? ageMax = default(int?), int? ageMin = default(int?), DateTime? birthdate = default(DateTime?), string city = null, string state = null, string country = null, string zip = null, string ip = null, string ipCountry = null, string phone = null, string pictureUrl = null, bool? emailStatus = default(bool?), string education = null)
        {
            ITrackCall call = this.trackService.GetTrackCallFactory().CreateDemographicTrack(age, firstName, lastName, userName, gender, email, locale, timezone, ageMax, ageMin, birthdate, city, state, country, zip, ip, ipCountry, phone, pictureUrl, emailStatus, education);
                AddTrackCall(call);
            return successTask;
        }

		public Task<Result> LogAuth(string authFlow = null, DateTime? authTime = default(DateTime?), string ip = null, bool? ssoStatus = default(bool?), Snuid? connectedSnUid = default(Snuid?), Snid? connectedSnid = default(Snid?), Zid? connectedZid = default(Zid?), string sessionId = null)
        {
            ITrackCall call = this.trackService.GetTrackCallFactory().CreateAuthTrack(authFlow, authTime, ip, ssoStatus, connectedSnUid, connectedSnid, connectedZid, sessionId);
            AddTrackCall(call);
            return successTask;
        }

        public Task<Result> LogVisit(bool? isActive = default(bool?), Taxonomy taxonomy = null, string channel = null, Zid? fromZid = default(Zid?), Snid? fromSnid = default(Snid?), DateTime? fromTs = default(DateTime?), int? externalSendId = default(int?))
        {
            ITrackCall call = this.trackService.GetTrackCallFactory().CreateVisitTrack(isActive, taxonomy, channel, fromZid, fromSnid, fromTs, externalSendId);
                AddTrackCall(call);
            return successTask;
        }

        public Task<Result> LogSession(DateTime startTs, DateTime endTs, DateTime? activeTime = default(DateTime?), Taxonomy taxonomy = null, string attribute1 = null)
        {
            ITrackCall call = this.trackService.GetTrackCallFactory().CreateSessionTrack(startTs, endTs, activeTime, taxonomy, attribute1);
                AddTrackCall(call);
            return successTask;
        }

        public Task<Result> LogInstall(string channel, string sendKey = null, Taxonomy taxonomy = null, int? externalSendId = default(int?))
        {
            ITrackCall call = this.trackService.GetTrackCallFactory().CreateInstallTrack(channel, sendKey, taxonomy, externalSendId);
                AddTrackCall(call);
            return successTask;
        }

        public Task<Result> LogInstallSendKey(string sendKey, int? externalSendId = default(int?))
        {
            ITrackCall call = this.trackService.GetTrackCallFactory().CreateInstallSendKeyTrack(sendKey, externalSendId);
                AddTrackCall(call);
            return successTask;
        }

        public Task<Result> LogPreInstall(Taxonomy taxonomy = null)
        {
            ITrackCall call = this.trackService.GetTrackCallFactory().CreatePreInstallTrack(taxonomy);
                AddTrackCall(call);
            return successTask;
        }
        public Task<Result> LogPreinstallSendkey(string sendKey, int? externalSendId = default(int?))
        {
            ITrackCall call = this.trackService.GetTrackCallFactory().CreatePreinstallSendkeyTrack(sendKey, externalSendId);
                AddTrackCall(call);
            return successTask;
        }

        public Task<Result> LogUninstall()
        {
            ITrackCall call = this.trackService.GetTrackCallFactory().CreateUninstallTrack();
                AddTrackCall(call);
            return successTask;
        }

        public Task<Result> LogAssociate(string attribute, string value1, Taxonomy taxonomy = null, long? value2 = default(long?), long? value3 = default(long?), string value4 = null)
        {
            ITrackCall call = this.trackService.GetTrackCallFactory().CreateAssociateTrack(attribute, value1, taxonomy, value2, value3, value4);
                AddTrackCall(call);
            return successTask;
        }

        public Task<Result> LogSocialNetworkTransition(Snid priorSnid, Zid priorZid)
        {
            ITrackCall call = this.trackService.GetTrackCallFactory().CreateSocialNetworkTransitionTrack(priorSnid, priorZid);
                AddTrackCall(call);
            return successTask;
        }

        public Task<Result> LogMilestone(string milestone, string value)
        {
            ITrackCall call = this.trackService.GetTrackCallFactory().CreateMilestoneTrack(milestone, value);
                AddTrackCall(call);
            return successTask;
        }

		public Task<Result> LogLevel(int level)
        {
            ITrackCall call = this.trackService.GetTrackCallFactory().CreateLevelTrack(level);
                AddTrackCall(call);
            return successTask;
        }

        /// <summary>
        /// The send-key, deferred-track and analytics-flow methods below are forwarded directly to
        /// the wrapped service. They are not batched, stored or flood-controlled.
        /// </summary>
        public Task<SendKeyResult> BuildSendKey(string channel, Taxonomy taxonomy = null, int? externalSendId = default(int?), ClientId? fromClientId = default(ClientId?), ClientId? toClientId = default(ClientId?), int? toGameId = default(int?), Snid? toSnid = default(Snid?), Zid? toZid = default(Zid?))
        {
            return trackService.BuildSendKey(channel, taxonomy, externalSendId, fromClientId, toClientId, toGameId, toSnid, toZid);
        }

        public Task<SendKeyResult> RebuildSendKey(string sendKeyOld, string overrideChannel = null, Taxonomy overrideTaxonomy = null, int? overrideExternalSendId = default(int?), string overrideKey1 = null, string overrideKey2 = null, string overrideKey3 = null, string overrideKey4 = null, string overrideKey5 = null, bool? setNewSendTime = default(bool?), ClientId? overrideFromClientId = default(ClientId?), ClientId? overrideToClientId = default(ClientId?), int? overrideToGameId = default(int?), Snid? overrideToSnid = default(Snid?), Zid? overrideToZid = default(Zid?))
        {
            return trackService.RebuildSendKey(sendKeyOld, overrideChannel, overrideTaxonomy, overrideExternalSendId, overrideKey1, overrideKey2, overrideKey3, overrideKey4, overrideKey5, setNewSendTime, overrideFromClientId, overrideToClientId, overrideToGameId, overrideToSnid, overrideToZid);
        }

        public Task<Result> LogMessageSendKey(string sendKey, string status, Zid[] toZidList = null)
        {
            ITrackCall call = this.trackService.GetTrackCallFactory().CreateMessageSendKeyTrack(sendKey, status, toZidList);
                AddTrackCall(call);
            return successTask;
        }

        public Task<Result> LogMessage(Zid[] toZidList, string channel, string sendKey = null, string overrideKey1 = null, string overrideKey2 = null, string overrideKey3 = null, string overrideKey4 = null, string overrideKey5 = null, DateTime? overrideFromTime = default(DateTime?), int? overrideExternalSendId = default(int?), Taxonomy overrideTaxonomy = null, ClientId? overrideToClientId = default(ClientId?), int? overrideToGameId = default(int?), Snid? overrideToSnid = default(Snid?), string status = null)
        {
            ITrackCall call = this.trackService.GetTrackCallFactory().CreateMessageTrack(toZidList, channel, sendKey, overrideKey1, overrideKey2, overrideKey3, overrideKey4, overrideKey5, overrideFromTime, overrideExternalSendId, overrideTaxonomy, overrideToClientId, overrideToGameId, overrideToSnid, status);
                AddTrackCall(call);
            return successTask;
        }

        public Task<Result> LogMessageClickSendKey(string sendKey, string clickType1 = null, string clickType2 = null, string clickType3 = null, Snid? sendPrimarySnid = default(Snid?), Zid? sendPrimaryZid = default(Zid?))
        {
            ITrackCall call = this.trackService.GetTrackCallFactory().CreateMessageClickSendKeyTrack(sendKey, clickType1, clickType2, clickType3, sendPrimarySnid, sendPrimaryZid);
                AddTrackCall(call);
            return successTask;
        }

        public Task<Result> LogMessageClick(string sendKey = null, string overrideChannel = null, string overrideKey1 = null, string overrideKey2 = null, string overrideKey3 = null, string overrideKey4 = null, string overrideKey5 = null, string clickType1 = null, string clickType2 = null, string clickType3 = null, Taxonomy overrideTaxonomy = null, int? overrideExternalSendId = default(int?), Snid? overrideFromSnid = default(Snid?), Zid? overrideFromZid = default(Zid?), Snid? sendPrimarySnid = default(Snid?), Zid? sendPrimaryZid = default(Zid?))
        {
            ITrackCall call = this.trackService.GetTrackCallFactory().CreateMessageClickTrack(sendKey, overrideChannel, overrideKey1, overrideKey2, overrideKey3, overrideKey4, overrideKey5, clickType1, clickType2, clickType3, overrideTaxonomy, overrideExternalSendId, overrideFromSnid, overrideFromZid, sendPrimarySnid, sendPrimaryZid);
            AddTrackCall(call);
            return successTask;
        }

        public Task<Result> LogSocial(string action, Zid[] targetZidList, Taxonomy taxonomy = null, string actionObject = null, int? amount = default(int?), string attribute1 = null, bool? sampleByUser = default(bool?), double? sampleRate = default(double?), ClientId? targetClientId = default(ClientId?), int? targetGameId = default(int?), Snid? targetSnid = default(Snid?))
        {
            ITrackCall call = this.trackService.GetTrackCallFactory().CreateSocialTrack(action, targetZidList, taxonomy, actionObject, amount, attribute1, sampleByUser, sampleRate, targetClientId, targetGameId, targetSnid);
                AddTrackCall(call);
            return successTask;
        }

        public Task<Result> LogGoodsPurchase(string goodsName, GoodsType goodsType, GoodsSubtype goodsSubtype, Taxonomy taxonomy = null, int? amount1 = default(int?), int? totalAmount = default(int?), string currency1 = null, string currency2 = null, string currency3 = null, string currency4 = null, string currencyFlow = null, int? value1 = default(int?), int? value2 = default(int?), int? value3 = default(int?), int? value4 = default(int?), int? paidAmount = default(int?), int? paidBalance = default(int?), int? freeAmount = default(int?), int? freeBalance = default(int?), double? sampleRate = default(double?), string itemCode = null, string imageUrl = null)
        {
            ITrackCall call = this.trackService.GetTrackCallFactory().CreateGoodsPurchaseTrack(goodsName, goodsType, goodsSubtype, taxonomy, amount1, totalAmount, currency1, currency2, currency3, currency4, currencyFlow, value1, value2, value3, value4, paidAmount, paidBalance, freeAmount, freeBalance, sampleRate, itemCode, imageUrl);
                AddTrackCall(call);
            return successTask;
        }

        public Task<Result> LogGoodsUse(string goodsName, GoodsType goodsType, GoodsSubtype goodsSubtype, Taxonomy taxonomy = null, int? amount1 = default(int?), int? totalAmount = default(int?), string currency1 = null, string currency2 = null, string currency3 = null, string currency4 = null, string currencyFlow = null, int? value1 = default(int?), int? value2 = default(int?), int? value3 = default(int?), int? value4 = default(int?), int? paidAmount = default(int?), int? paidBalance = default(int?), int? freeAmount = default(int?), int? freeBalance = default(int?), double? sampleRate = default(double?), string useType = null)
        {
            ITrackCall call = this.trackService.GetTrackCallFactory().CreateGoodsUseTrack(goodsName, goodsType, goodsSubtype, taxonomy, amount1, totalAmount, currency1, currency2, currency3, currency4, currencyFlow, value1, value2, value3, value4, paidAmount, paidBalance, freeAmount, freeBalance, sampleRate, useType);
                AddTrackCall(call);
            return successTask;
        }

        public Task<Result> LogEconomy(int amount1, string currency1, Taxonomy taxonomy = null, string currency2 = null, string currency3 = null, string currency4 = null, string currencyFlow = null, int? amount2 = default(int?), int? amount3 = default(int?), int? amount4 = default(int?), int? totalAmount = default(int?))
        {
            ITrackCall call = this.trackService.GetTrackCallFactory().CreateEconomyTrack(amount1, currency1, taxonomy, currency2, currency3, currency4, currencyFlow, amount2, amount3, amount4, totalAmount);
                AddTrackCall(call);
            return successTask;
        }

        public Task<Result> LogPayment(int amount1, string currency1, Provider provider, string transId = null, string status = null, string kingdom = null, string phylum = null, int? amount2 = default(int?))
        {
            ITrackCall call = this.trackService.GetTrackCallFactory().CreatePaymentTrack(amount1, currency1, provider, transId, status, kingdom, phylum, amount2);
                AddTrackCall(call);
            return successTask;
        }

        public Task<Result> LogUserAgent(string userAgent, string browser = null, string version = null, string os = null, string locale = null)
        {
            ITrackCall call = this.trackService.GetTrackCallFactory().CreateUserAgentTrack(userAgent, browser, version, os, locale);
                AddTrackCall(call);
            return successTask;
        }

        public Task<DeferredTrackResult> InitDeferredTrack(int batchUpdateFrequency, int batchFlushFrequency)
        {
            return trackService.InitDeferredTrack(batchUpdateFrequency, batchFlushFrequency);
        }

        public Task<Result> SetDeferredTrack(string batchKey, IEnumerable<ITrackCall> trackCalls)
        {
            return trackService.SetDeferredTrack(batchKey, trackCalls);
        }

        public Task<AnalyticsFlowResult> GetAnalyticsFlow(string appId)
        {
            return trackService.GetAnalyticsFlow(appId);
        }

        public Task<AnalyticsFlowResult> GetSandboxAndAnalyticsFlow(string appId)
        {
            return trackService.GetSandboxAndAnalyticsFlow(appId);
        }

        /// <summary>
        /// Records count events in the given window and returns how many exceed max within
        /// FloodTimeInMilliseconds. For example, with max 10, a window total of 8 and count 5, an
        /// item of 2 is queued, the total becomes 10 and 3 is returned. The caller drops or cancels
        /// that many.
        /// </summary>
        private int CheckFloodControl(int count, Queue<FloodWindowItem> floodWindow, ref int floodWindowCount, int max)
        {
            // A zero or negative flood time turns off all three limits at once: nothing is
            // recorded and nothing is rejected.
            if (batchedTrackSettings.FloodTimeInMilliseconds <= 0)
            {
                return 0;
            }

            // A max of zero or less means this window has no limit. The count is still queued and
            // added to the total, but expired items are not pruned on this path.
            if (max > 0)
            {
                RemoveOldFloodItems(floodWindow, ref floodWindowCount);
                if (floodWindowCount + count > max)
                {
                    // Only the part that fits under max is recorded. When the window is already at
                    // max, nothing is queued and the whole count is returned as excess.
                    if (floodWindowCount < max)
                    {
                        floodWindow.Enqueue(new FloodWindowItem(max - floodWindowCount, DateTime.UtcNow));
                    }

                    int result = floodWindowCount + count - max;
                    floodWindowCount = max;
                    return result;
                }
            }

            floodWindow.Enqueue(new FloodWindowItem(count, DateTime.UtcNow));
            floodWindowCount += count;

            return 0;
        }

        /// <summary>
        /// Removes expired items from the front of the queue and subtracts their counts from the
        /// running total. This relies on items being queued in timestamp order.
        /// </summary>
        private void RemoveOldFloodItems(Queue<FloodWindowItem> floodWindow, ref int floodWindowCount)
        {
            int toRemove = 0;
            DateTime earliest = DateTime.UtcNow - TimeSpan.FromMilliseconds(batchedTrackSettings.FloodTimeInMilliseconds);

            foreach (FloodWindowItem item in floodWindow)
            {
                if (item.Timestamp < earliest)
                {
                    toRemove++;
                    floodWindowCount -= item.Count;
                }
                else
                {
                    // assume other entries further along the queue are only going
                    // to be larger timestamps so don't bother checking.
                    break;
                }
            }

            // Dequeuing happens after the loop because changing a Queue while a foreach walks it
            // throws InvalidOperationException.
            for (int i = 0; i < toRemove; ++i)
            {
                floodWindow.Dequeue();
            }
        }

        /// <summary>
        /// Checks the calls-queued limit with a count of one per call. If the call is accepted, it
        /// is added to the batcher chosen by the predicate. When store is true, it is also
        /// persisted to that batcher's storage.
        /// </summary>
        private void AddTrackCall(ITrackCall call, bool store = true)
        {
            if (CheckFloodControl(1, callQueuedFloodWindow, ref callQueuedFloodWindowCount, batchedTrackSettings.MaxCallsQueuedBeforeFlood) == 0)
            {
                if (checkHighPriority(call))
                {
                    this.highPriorityBatcher.Add(call);
                    if (store)
                    {
                        this.highPriorityStorage.Store(call);
                    }
                }
                else
                {
                    this.batcher.Add(call);
                    if (store)
                    {
                        this.normalPriorityStorage.Store(call);
                    }
                }
            }
            else if (this.OnCallDropped != null)
            {
                // The predicate is evaluated again here only to fill in the priority flag of the
                // dropped-call event.
                this.OnCallDropped(this, new TrackCallDroppedEventArgs(call, checkHighPriority(call), TrackCallDroppedCause.CallsQueuedMaxFloodControl, null));
            }
        }

        /// <summary>
        /// The callback a batcher passes when it fires a batch. Offline or unauthenticated sends
        /// return UncountedRetry without touching storage. Otherwise the calls go out through the
        /// wrapped service's LogMulti, and the result is turned into a retry type for the batcher.
        /// </summary>
        private void SendTrackBatch(IEnumerable<ITrackCall> trackCalls, Action<BatchRetryType> callback, IBatchedTrackStorage trackStorage)
        {
            if (!this.netStatus.IsOnline || !this.serviceClient.HasUserAuth)
            {
                // No network or user auth - it is up to the application to either keep the service alive or
                // keep the application alive until network/auth is returned.
                callback(BatchRetryType.UncountedRetry);
                return;
            }

            // The batch id returned here links this send to the storage. The same id is handed
            // back to EndBatch when the send finishes.
            int batchId = trackStorage.BeginBatch();

            this.trackService.LogMulti(trackCalls).Callback(task => 
            {
                // EndBatch runs before the callback whatever the outcome, so every BeginBatch is
                // closed on success, fault, cancellation and retry alike.
                trackStorage.EndBatch(batchId);

                // The || short-circuit matters: task.Result is read only when the task neither
                // faulted nor was canceled. Reading Result on a faulted task would throw.
                if (task.IsFaulted || task.IsCanceled || IsRetryableResult(task.Result))
                {
                    callback(BatchRetryType.CountedRetry);
                }
                else
                {
                    // A failed result that IsRetryableResult does not mark for retry also reaches
                    // this branch, so it is reported as None and raises OnAfterSent like a
                    // success.
                    callback(BatchRetryType.None);
                    
                    if(this.OnAfterSent != null)
                    {
                        // The priority flag comes from which storage the batch was bound to in the
                        // constructor lambdas.
                        this.OnAfterSent(this, new TrackBatchEventArgs(trackCalls, trackStorage == highPriorityStorage));
                    }
                }
            });
        }

        /// <summary>
        /// Builds the shared success result once. DiscardErrors is called on it before it is
        /// wrapped in a completed task.
        /// </summary>
        static Task<Result> AutoComplete()
        {
            Result result = Result.Success();
            result.DiscardErrors();
            return Task.FromResult(result);
        }

        /// <summary>
        /// A successful result is never retried. For a failed one, the result's own IsRetryable
        /// flag decides.
        /// </summary>
        private bool IsRetryableResult(TrackMultiResult result)
        {
            if (result.IsSuccessful)
            {
                return false;
            }

            return result.IsRetryable;
        }

        /// <summary>
        /// Runs just before a batcher sends a batch. Subscribers to OnBeforeSend may cancel jobs
        /// first. Then the batches-sent limit is checked; if it passes, the calls-sent limit trims
        /// the remaining jobs.
        /// </summary>
        private void HandleOnBeforeBatch(object sender, JobBatchEventArgs<ITrackCall> eventArgs)
        {
            if (this.OnBeforeSend != null)
            {
                this.OnBeforeSend(this, new CancelableTrackBatchEventArgs(eventArgs.Jobs, sender == highPriorityBatcher));
            }

            // Each batch counts as one event. If the batch is over the limit, every job not
            // already canceled is canceled, and the calls-sent window is neither checked nor
            // updated.
            if (CheckFloodControl(1, batchFloodWindow, ref batchFloodWindowCount, batchedTrackSettings.MaxBatchesSentBeforeFlood) > 0)
            {
                foreach (var job in eventArgs.Jobs)
                {
                    if (!job.IsCanceled)
                    {
                        job.IsCanceled = true;
                        // These reason strings must match the cases in HandleOnJobDropped, or the
                        // drop is reported as a plain cancel carrying this text as its reason.
                        job.CancelReason = "BatchesSentMaxFloodControl";
                    }
                }
            }
            else
            {
                // Only jobs still live after OnBeforeSend are counted. If every job was canceled,
                // the count is zero and CheckFloodControl returns zero, so nothing more is
                // canceled.
                int totalJobCount = 0;

                foreach (var job in eventArgs.Jobs)
                {
                    if (!job.IsCanceled)
                    {
                        totalJobCount++;
                    }
                }

                // The first uncanceled jobs are kept up to the allowance, and the rest are
                // canceled. For example, with 7 live jobs, a window total of 45 and max 50, 2 are
                // returned: the first 5 jobs are kept and the last 2 are canceled.
                int callsToCancel = CheckFloodControl(totalJobCount, callSentFloodWindow, ref callSentFloodWindowCount, batchedTrackSettings.MaxCallsSentBeforeFlood);

                if (callsToCancel > 0)
                {
                    int callsSkippedCount = totalJobCount - callsToCancel;

                    foreach (var job in eventArgs.Jobs)
                    {
                        if (!job.IsCanceled)
                        {
                            if (callsSkippedCount == 0)
                            {
                                job.IsCanceled = true;
                                job.CancelReason = "CallsSentMaxFloodControl";
                                callsToCancel--;
                            }
                            else
                            {
                                callsSkippedCount--;
                            }
                        }

                        // The loop stops as soon as the required number of jobs has been canceled.
                        if (callsToCancel == 0)
                        {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Translates a batcher's drop cause into a TrackCallDroppedCause. Cancels carrying the
        /// flood-control reason strings become their own causes. Other cancels keep their reason
        /// text. An unknown cause is reported as Canceled with the reason "unknown".
        /// </summary>
        private void HandleOnJobDropped(object sender, JobDroppedEventArgs<ITrackCall> eventArgs)
        {
            if (this.OnCallDropped != null)
            {
                TrackCallDroppedCause cause;
                string reason = null;

                switch (eventArgs.Cause)
                {
                    case JobDroppedCause.Canceled:
                        switch (eventArgs.CancelReason)
                        {
                            case "CallsSentMaxFloodControl":
                                cause = TrackCallDroppedCause.CallsSentMaxFloodControl;
                                break;
                            case "BatchesSentMaxFloodControl":
                                cause = TrackCallDroppedCause.BatchesSentMaxFloodControl;
                                break;
                            // Cancels from OnBeforeSend subscribers or other sources land here,
                            // and their reason text is passed on unchanged.
                            default:
                                cause = TrackCallDroppedCause.Canceled;
                                reason = eventArgs.CancelReason;
                                break;
                        }
                        break;
                    case JobDroppedCause.MaxRetriesReached:
                        cause = TrackCallDroppedCause.MaxRetriesReached;
                        break;
                    case JobDroppedCause.QueueSizeExceeded:
                        cause = TrackCallDroppedCause.QueueSizeExceeded;
                        break;
                    default:
                        cause = TrackCallDroppedCause.Canceled;
                        reason = "unknown";
                        break;
                }

                // Priority is taken from which batcher raised the event.
                this.OnCallDropped(this, new TrackCallDroppedEventArgs(eventArgs.Job, sender == highPriorityBatcher, cause, reason));
            }
        }

        /// <summary>
        /// One entry in a flood window: how many events were recorded and when. Entries are queued
        /// with DateTime.UtcNow, so RemoveOldFloodItems can stop at the first entry that is still
        /// inside the window.
        /// </summary>
        private struct FloodWindowItem
        {
            public FloodWindowItem(int count, DateTime timestamp)
                : this()
            {
                Count = count;
                Timestamp = timestamp;
            }

            public int Count { get; private set; }
            public DateTime Timestamp { get; private set; }
        }
    }
}
