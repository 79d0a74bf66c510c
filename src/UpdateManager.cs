/*
 * Brings the local repository up to date from XML web services and reports progress and completion
 * through events. CheckCacheAge uses a stored lastUpdated time and empty tables to decide whether
 * an update is due. GetWebServiceXml then steps a status machine through configuration, changed
 * entry and event ids, and a chain of downloads in which each completed call, via
 * WebServiceComplete, starts the next. When every result buffer is filled, ProcessPrimaryData
 * parses them on a thread-pool thread and stores entities through InsertUpdateEntities.
 * ProcessDataCleanUp then saves the timestamp, refreshes cached images and raises
 * onUpdateComplete. Status, counters, buffers and WebService fields live on the single instance,
 * guarded by _dataLocker.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Text;
using System.Net;

using System.Threading;

using Android.Util;
using Android.App;
using Android.Content;
using Android.Preferences;

namespace AroundMe
{

    /// <summary>
    /// One instance, obtained through GetInstance, holds all update state. Its fields are reused
    /// from one update to the next, so ResetDataItemCompleteCounters and ClearUpdateVariables put
    /// them back to a starting state before each run.
    /// </summary>
    public class UpdateManager
    {
        private string _logTag = "MD-UpdateManager";

        /// <summary>
        /// Chosen in the GetEntryAges step. FirstLoad and FullUpdate make the Process methods empty
        /// their tables before writing, while PartialUpdate keeps existing rows. FirstLoad also
        /// turns a final failure or a cancel into a dialog instead of an onUpdateComplete event.
        /// </summary>
        private UpdateType _updateType;
        /// <summary>
        /// The current step. RefreshUpdateStatus derives it from the counters and GetWebServiceXml
        /// acts on it. WebServiceComplete ignores every callback while it is Failed or
        /// CancellingUpdate.
        /// </summary>
        private UpdateStatus _updateStatus;

        /// <summary>
        /// -1 means the changed entry ids are not known yet, which makes RefreshUpdateStatus choose
        /// GetEntryAges once configuration is stored. CheckEntriesToUpdate sets the real count, a
        /// full update sets 1 so the primary download starts, and cleanup sets 0.
        /// </summary>
        private int _entriesToUpdateCount;
        /// <summary>
        /// 0 until updateConfigurationCache has stored the configuration, then 1.
        /// </summary>
        private int _configItemsComplete;
        /// <summary>
        /// Number of primary results received in this run. Only whether it is zero matters:
        /// RefreshUpdateStatus moves to GetPrimaryData only while nothing has arrived, and after
        /// that the GettingPrimaryData case keeps the chain going.
        /// </summary>
        private int _primaryDataItemsComplete;
        private int _secondaryDataItemsComplete;
        private int _tertiaryDataItemsComplete;

        /// <summary>
        /// Ids of entries changed since the last update, parsed in CheckEntriesToUpdate; an empty
        /// response leaves it empty.
        /// </summary>
        private List<string> _entryIdsToUpdate;
        /// <summary>
        /// Event ids changed since the last update, or the single value "all" on a full update.
        /// They are joined with commas into each event request.
        /// </summary>
        private List<string> _newEventIds;
        /// <summary>
        /// Stamp written into the ExpirationDate of the areas, filters, filter subs, entries and
        /// sliders of one run. InsertUpdateEntities later deletes rows whose stamp differs, which
        /// removes items the server no longer sends.
        /// </summary>
        private DateTime _expirationDate;
        /// <summary>
        /// Comma-joined form of _entryIdsToUpdate, or "all" on a full update; sent as the IDs or
        /// EntryIDs parameter of the entry requests.
        /// </summary>
        private string _entryIdsToUpdateStr;

        /// <summary>
        /// Failures counted across all calls of one update; WebServiceComplete retries while it is
        /// below 4.
        /// </summary>
        private int _webserviceFails = 0;

        /// <summary>
        /// Raw response bytes, one buffer per web service. A null buffer means that response has
        /// not arrived, which both PrimaryDataDownloadComplete and the GettingPrimaryData case rely
        /// on. The Process methods or ClearUpdateVariables set each buffer back to null.
        /// </summary>
        private byte[] _entryIdResult;
        private byte[] _areaResult;
        private byte[] _townResult;
        private byte[] _filterResult;
        private byte[] _entryResult;
        private byte[] _filterSubResult;
        private byte[] _homeSliderResult;
        private byte[] _entryFilterSubResult;
        private byte[] _entryAreaResult;
        private byte[] _entryImageResult;
        
        /// <summary>
        /// The deleted-id and event buffers take part in the completion check like the entry
        /// buffers, except _eventIdsResult, which only feeds CheckEventsToUpdate.
        /// </summary>
        private byte[] _entriesToDeleteResult;
        private byte[] _eventIdsResult;
        private byte[] _eventResult;
        private byte[] _eventDatesResult;
        private byte[] _eventFilterSubsResult;
        private byte[] _eventDetailResult;
        private byte[] _eventsToDeleteResult;

        /// <summary>
        /// Time of the last successful update, read from shared preferences. It is also the base of
        /// every UpdatedAfter and DeletedAfter parameter.
        /// </summary>
        private DateTime _lastUpdated;
        /// <summary>
        /// Minutes since _lastUpdated. It is computed in the GetEntryAges step and only written to
        /// the log.
        /// </summary>
        private double _cacheAgeInMinutes;

        /// <summary>
        /// One WebService per endpoint. A non-null field means that call has been started in this
        /// update, so the GettingPrimaryData case will not start it again. ClearUpdateVariables
        /// cancels and clears them all.
        /// </summary>
        private WebService _configurationWebService;
        private WebService _entryDateWebService;
        private WebService _areaWebService;
        private WebService _townWebService;
        private WebService _filterWebService;
        private WebService _entryWebService;
        private WebService _filterSubWebService;
        private WebService _homeSliderWebService;
        private WebService _entryFilterSubWebService;
        private WebService _areaEntriesWebService;
        private WebService _entryImagesWebService;

        /// <summary>
        /// In a partial update the event id request starts together with the entry id request. The
        /// other event requests join the primary chain.
        /// </summary>
        private WebService _eventIdsWebService;
        private WebService _eventWebService;
        private WebService _eventDatesWebService;
        private WebService _eventFilterSubsWebService;
        private WebService _eventDetailWebService;

        private WebService _eventsToDeleteWebService;
        private WebService _entriesToDeleteWebService;

        /// <summary>
        /// Pending progress entries, one per stage name; the first entry is the one reported to
        /// listeners. Guarded by _updateLocker.
        /// </summary>
        private List<UpdateProgressChangedEvenArgs> updateProgresses = new List<UpdateProgressChangedEvenArgs>();

        /// <summary>
        /// Raised from UpdateProgress and UpdateStageComplete, carrying the stage at the head of
        /// updateProgresses.
        /// </summary>
        public event UpdateProgressChanged onUpdateProgressChanged;
        /// <summary>
        /// Raised when an update ends, is skipped or is cancelled, with Success telling which.
        /// After ProcessPrimaryData it is raised on the thread-pool thread that did the processing.
        /// </summary>
        public event UpdateComplete onUpdateComplete;
        /// <summary>
        /// Raised for the no-network, first-load failure and first-load cancel dialogs.
        /// </summary>
        public event ShowDialog onShowDialog;

        /// <summary>
        /// Supplies CurrentConfiguration, whose LoadAllDate, MediaURl and ImageUrl the steps below
        /// read.
        /// </summary>
        private DataProvider _dp;

        /// <summary>
        /// Lazily created single instance; see GetInstance.
        /// </summary>
        private static UpdateManager _updateManager;

        /// <summary>
        /// Guards the status machine. GetWebServiceXml, WebServiceComplete and cancelUpdate lock
        /// it. A monitor lock is re-entrant, so the calls to GetWebServiceXml made from inside
        /// WebServiceComplete on the same thread do not block.
        /// </summary>
        private static object _dataLocker = new Object();
        /// <summary>
        /// Serialises the final check in CheckEntriesToUpdate and CheckEventsToUpdate, so whichever
        /// of the two id lookups finishes second is the one that moves the update on.
        /// </summary>
        private static object _webserviceLocker = new Object();
        private static object _webServiceLocker = new Object();
        /// <summary>
        /// Set once the event id or entry id response has been parsed. Both must be true before a
        /// partial update continues, and both are reset at the start of each update.
        /// </summary>
        private static bool _eventUpdateComplete = false;
        private static bool _entryUpdateComplete = false;
        /// <summary>
        /// Guards updateProgresses in UpdateProgress and UpdateStageComplete.
        /// </summary>
        private static volatile object _updateLocker = new Object();


        /// <summary>
        /// Namespace of most response elements. Entry and home slider responses are read with
        /// _nsblank, and event details with plain unqualified names.
        /// </summary>
        private XNamespace _ns = "http://webservices.provider.example/dmsWebservices";
        private XNamespace _nsblank = "";
        
        /// <summary>
        /// Status of Data Update.
        /// </summary>
        public UpdateStatus DataUpdateStatus
        {
            get { return _updateStatus; }
            // Setting this from outside changes which branch CheckCacheAge and GetWebServiceXml
            // take next. CheckCacheAge starts only from ReadyForUpdate, UpdateComplete, Failed or
            // NoUpdateNeeded.
            set { _updateStatus = value; }
        }

        /// <summary>
        /// Indicates whether an update is in progress.
        /// </summary>
        public static bool IsUpdating { get; set; }

        /// <summary>
        /// Protected, so instances come from GetInstance. It takes the shared DataProvider, used
        /// for the current configuration.
        /// </summary>
        protected UpdateManager()
        {
            _dp = DataProvider.GetInstance();
        }

        /// <summary>
        /// Singleton method. Return an instance of the UpdateManager.
        /// </summary>
        /// <returns>Instance of UpdateManager.</returns>
        public static UpdateManager GetInstance()
        {
            // Created on the first call. Later calls return the same object, so all callers share
            // one update state and one set of event subscribers.
            if (_updateManager == null)
            {
                _updateManager = new UpdateManager();
            }
            return _updateManager;
        }

        /// <summary>
        /// Checks the cache age and performs an update if the data is old
        /// </summary>
        public void CheckCacheAge()
        {
            Android.Util.Log.Info(_logTag, "Checking Cache Age");
            // Set before the status check, so it is true from here on even when an update is
            // already running and the call returns without doing anything.
            IsUpdating = true;

            // Only resting states start a new check. While an update is in any other step the call
            // does nothing further, so a second check cannot start over the same fields.
            if (_updateStatus == UpdateStatus.ReadyForUpdate
                   || _updateStatus == UpdateStatus.UpdateComplete
                   || _updateStatus == UpdateStatus.Failed
                   || _updateStatus == UpdateStatus.NoUpdateNeeded)
            {
                _updateStatus = UpdateStatus.CheckingCacheAge;
                ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context);
                // A missing preference gives the old default date, so a first run counts as
                // expired. A value TryParse cannot read leaves DateTime.MinValue, which also
                // counts as expired. ProcessDataCleanUp writes the value with
                // DateTime.Now.ToString(), and both sides use the current culture's format.
                DateTime.TryParse(prefs.GetString("lastUpdated", "2001/01/01"), out _lastUpdated);
                Android.Util.Log.Info(_logTag, "LastUpdated Retrieved");
                
                //update if the data is empty, or if the cache age is more than 24 hours old
                if (CheckForEmptyData() || DateTime.Now.Subtract(_lastUpdated).TotalMinutes > Constants.maxCacheAge)
                {
                    // Reached when local data is empty or the cache age in minutes exceeds
                    // Constants.maxCacheAge; for example, a last update 30 hours ago gives 1800
                    // minutes for that comparison.
                    if (AndroidHelpers.CanConnectToNetwork())
                    {
                        Android.Util.Log.Info(_logTag, "Cache expired, starting update");
                        _updateStatus = UpdateStatus.GetConfiguration;
                        // The order matters. Counters are reset and leftover services and buffers
                        // cleared before GetWebServiceXml runs, because its GettingPrimaryData
                        // case only starts calls whose field and buffer are both null.
                        ResetDataItemCompleteCounters();
                        ClearUpdateVariables();
                        // Starts the configuration request. The rest of the update continues from
                        // WebServiceComplete callbacks.
                        GetWebServiceXml();
                    }
                    else
                    {
                        Android.Util.Log.Info(_logTag, "Update Required, no network");
                        _updateStatus = UpdateStatus.Failed;
                        // The no-network dialog appears only when there is no local data.
                        // Otherwise the app stays on its existing cache, and the check ends as a
                        // failed update.
                        if(CheckForEmptyData())
                        {
                            AlertNoNetwork();
                        }
                        else
                        {
                            // With local data, the check ends through ProcessDataCleanUp(false).
                            // lastUpdated is not rewritten, so the next check still sees an
                            // expired cache and tries again.
                            ProcessDataCleanUp(false);
                        }
                    }
                }
                else
                {
                    //There is nothing to update
                    Android.Util.Log.Info(_logTag, "Cache not expired, no update needed");
                    // Even without an update, images referenced by the stored data are cached, and
                    // cached files no longer referenced are removed.
                    CacheImages();
                    _updateStatus = UpdateStatus.NoUpdateNeeded;
                    IsUpdating = false;
                    // Subscribers get Success true with an empty error, the same as after a
                    // completed update.
                    if (onUpdateComplete != null)
                    {
                        UpdateCompleteEventArgs updateArgs = new UpdateCompleteEventArgs(true, string.Empty);
                        onUpdateComplete(this, updateArgs);
                    }
                }
            }
        }

        /// <summary>
        /// Method to reset the update variables.
        /// </summary>
        private void ResetDataItemCompleteCounters()
        {
            // New stamp for this run. Every row written with it survives the expired-row delete in
            // InsertUpdateEntities.
            _expirationDate = DateTime.Now;
            // -1 marks the entry ids as unknown, which sends RefreshUpdateStatus to GetEntryAges
            // once configuration has been stored.
            _entriesToUpdateCount = -1;
            _webserviceFails = 0;
            // Both id lookups must report again before a partial update can move on.
            _entryUpdateComplete = false;
            _eventUpdateComplete = false;
            _configItemsComplete = 0;
            _primaryDataItemsComplete = 0;
            _secondaryDataItemsComplete = 0;
            _tertiaryDataItemsComplete = 0;
        }

        /// <summary>
        /// Derives the next step from the counters, checked in order; if none matches, the status
        /// is left as it is. Traced through a full update: no config item gives GetConfiguration.
        /// One item with count -1 gives GetEntryAges. Count 1 with no primary result gives
        /// GetPrimaryData. Once all fifteen buffers are set while GettingPrimaryData, the result is
        /// ProcessData.
        /// </summary>
        private void RefreshUpdateStatus()
        {
            if (_configItemsComplete == 0)
            {
                _updateStatus = UpdateStatus.GetConfiguration;
            }
            else if (_configItemsComplete == 1 && _entriesToUpdateCount == -1)
            {
                _updateStatus = UpdateStatus.GetEntryAges;
            }
            else if ((_entriesToUpdateCount > 0 || _newEventIds.Count > 0) && _primaryDataItemsComplete == 0)
            {
                _updateStatus = UpdateStatus.GetPrimaryData;
            }
            else if (PrimaryDataDownloadComplete() && _updateStatus == UpdateStatus.GettingPrimaryData)
            {
                _updateStatus = UpdateStatus.ProcessData;
            }
        }

        /// <summary>
        /// True only when all fifteen primary buffers hold a response. The entry id and event id
        /// buffers are not part of this check.
        /// </summary>
        protected bool PrimaryDataDownloadComplete()
        {
            if (_areaResult == null)
            {
                return false;
            }
            if (_townResult == null)
            {
                return false;
            }
            if (_filterResult == null)
            {
                return false;
            }
            if (_filterSubResult == null)
            {
                return false;
            }
            if (_entryResult == null)
            {
                return false;
            }
            if (_entryImageResult == null)
            {
                return false;
            }
            if (_entryFilterSubResult == null)
            {
                return false;
            }
            if (_entryAreaResult == null)
            {
                return false;
            }
            if (_homeSliderResult == null)
            {
                return false;
            }
            if (_entriesToDeleteResult == null)
            {
                return false;
            }
            if (_eventResult == null)
            {
                return false;
            }
            if (_eventDatesResult == null)
            {
                return false;
            }
            if (_eventFilterSubsResult == null)
            {
                return false;
            }
            if (_eventsToDeleteResult == null)
            {
                return false;
            }
            if (_eventDetailResult == null)
            {
                return false;
            }


            return true;
        }

        /// <summary>
        /// True as soon as any of the ten checked tables has no rows. That makes CheckCacheAge
        /// update regardless of age and GetEntryAges choose FirstLoad. Area, EntryDetail,
        /// EventDates and the entry and slider link tables are not checked.
        /// </summary>
        protected bool CheckForEmptyData()
        {
            if (Repository.Count<Configuration>() <= 0)
            {
                return true;
            }
            if (Repository.Count<Town>() <= 0)
            {
                    return true;
            }
            if (Repository.Count<Entry>() <= 0)
            {
                return true;
            }
            if (Repository.Count<Filter>() <= 0)
            {
                return true;
            }
            if (Repository.Count<FilterSub>() <= 0)
            {
                return true;
            }
            if (Repository.Count<HomeSlider>() <= 0)
            {
                return true;
            }
            if (Repository.Count<EntryImage>() <= 0)
            {
                return true;
            }
            if (Repository.Count<Event>() <= 0)
            {
                return true;
            }
            if (Repository.Count<Event_FilterSub>() <= 0)
            {
                return true;
            }
            if (Repository.Count<EventDetail>() <= 0)
            {
                return true;
            }



            return false;
        }

        /// <summary>
        /// Performs the action of the current step and returns. It is called again from each web
        /// service callback, so each call starts the requests of one step, or at most one request
        /// of the GettingPrimaryData chain. A Failed status makes it do nothing, which stops the
        /// chain after the fourth failed call or a cancel.
        /// </summary>
        private void GetWebServiceXml()
        {
            if (_updateStatus != UpdateStatus.Failed)
            {
                // The status first follows the counters, so a call made right after a result
                // arrived moves on to the next step.
                RefreshUpdateStatus();

                // Shares _dataLocker with WebServiceComplete and cancelUpdate, so neither can
                // change the status between the switch reading it and the case writing it.
                lock (_dataLocker)
                {
                    switch (_updateStatus)
                    {
                        
                        //in priority order for application functional availablility
                        case UpdateStatus.GetConfiguration:
                            _configurationWebService = new WebService(Constants.webServiceAppConfig, Constants.webServiceAppConfigNice, "");
                            _configurationWebService.OnWebserviceOperationComplete += WebServiceComplete;
                            _configurationWebService.OnWebServiceProgressChanged += WebServiceProgressChanged;
                            _configurationWebService.StartOperation();
                            _updateStatus = UpdateStatus.GettingConfiguration;
                            break;
                        case UpdateStatus.GetEntryAges:
                            _cacheAgeInMinutes = DateTime.Now.Subtract(_lastUpdated).TotalMinutes;
                            // How far LoadAllDate lies after the last update, in minutes. Below 1
                            // a partial update is enough. For example, lastUpdated 10:00 with
                            // LoadAllDate 09:00 gives -60 and a partial update, while LoadAllDate
                            // 10:05 gives 5 and forces a full reload. Empty local data also forces
                            // a full load.
                            double _lastLoadDateAgeMinutes = _dp.CurrentConfiguration.LoadAllDate.Subtract(_lastUpdated).TotalMinutes;
                            Android.Util.Log.Info(_logTag, string.Format("Last update date: {0}, Load all date: {1}, Minutes since last load date: {2}",
                                                                            _lastUpdated.ToShortDateString(),
                                                                            _dp.CurrentConfiguration.LoadAllDate.ToShortDateString(),
                                                                            _cacheAgeInMinutes));
                            if (_lastLoadDateAgeMinutes < 1  && !CheckForEmptyData())
                            {
                                // Both id requests ask for changes since the last update minus
                                // Constants.webServiceUpdateOffsetByMinutes, written with the "u"
                                // sortable pattern, so their window overlaps the previous run by
                                // that many minutes. They run together and meet again in
                                // CheckEntriesToUpdate and CheckEventsToUpdate.
                                _entryDateWebService = new WebService(Constants.webServiceEntryIds, Constants.webServiceEntryIdsNice, string.Format("UpdatedAfter={0}", _lastUpdated.AddMinutes(-Constants.webServiceUpdateOffsetByMinutes).ToString("u")));
                                _entryDateWebService.OnWebserviceOperationComplete += WebServiceComplete;
                                _entryDateWebService.OnWebServiceProgressChanged += WebServiceProgressChanged;
                                _entryDateWebService.StartOperation();
                                _updateType = UpdateType.PartialUpdate;
                                _updateStatus = UpdateStatus.GettingEntryAges;

                                _eventIdsWebService = new WebService(Constants.webServiceEventsIds, Constants.webServiceEventsIdsNice, string.Format("UpdatedAfter={0}", _lastUpdated.AddMinutes(-Constants.webServiceUpdateOffsetByMinutes).ToString("u")));
                                _eventIdsWebService.OnWebserviceOperationComplete += WebServiceComplete;
                                _eventIdsWebService.OnWebServiceProgressChanged += WebServiceProgressChanged;
                                _eventIdsWebService.StartOperation();
                            }
                            else
                            {
                                                               
                                // Empty local data means FirstLoad, which changes how failures and
                                // cancels are shown; otherwise the update is a FullUpdate. Both
                                // make the Process methods delete existing rows before writing.
                                if (CheckForEmptyData())
                                {
                                    _updateType = UpdateType.FirstLoad;
                                }
                                else
                                {
                                    _updateType = UpdateType.FullUpdate;
                                }
                                AndroidHelpers.LogDebug(_logTag, "Full update required.");
                                // Count 1 and the "all" values make RefreshUpdateStatus choose
                                // GetPrimaryData in the recursive call below, and make the entry
                                // and event requests ask for everything.
                                _entriesToUpdateCount = 1;
                                _updateStatus = UpdateStatus.GetPrimaryData;
                                _entryIdsToUpdateStr = "all";
                                _newEventIds = new List<string> { "all" };
                                // Same-thread re-entry: the _dataLocker already held is entered
                                // again rather than blocking.
                                GetWebServiceXml();
                            }

                            break;
                        case UpdateStatus.GetPrimaryData:
                            // Areas and towns start together. Each of their callbacks then starts
                            // one more request, so roughly two requests are in flight at a time
                            // from here on.
                            AndroidHelpers.LogDebug(_logTag, "Getting Primary Data");
                            //home data
                            _areaWebService = new WebService(Constants.webServiceAreas, Constants.webServiceAreasNice, string.Empty);
                            _areaWebService.OnWebserviceOperationComplete += WebServiceComplete;
                            _areaWebService.OnWebServiceProgressChanged += WebServiceProgressChanged;
                            _areaWebService.StartOperation();

                            //map data
                            _townWebService = new WebService(Constants.webServiceTowns, Constants.webServiceTownsNice, string.Empty);
                            _townWebService.OnWebserviceOperationComplete += WebServiceComplete;
                            _townWebService.OnWebServiceProgressChanged += WebServiceProgressChanged;
                            _townWebService.StartOperation();
                            // From now on every call lands in the GettingPrimaryData case until
                            // all buffers are filled.
                            _updateStatus = UpdateStatus.GettingPrimaryData;
                            break;
                        case UpdateStatus.GettingPrimaryData:
                            // Each block starts the first request in this order whose field and
                            // buffer are both null, then breaks out of the switch, so one call
                            // starts at most one request. The order is filters, entries, filter
                            // subs, home sliders, entry filter subs, entry areas, entry images,
                            // deleted entries, events, event dates, event filter subs, event
                            // details, deleted events. Once all have started, a call starts
                            // nothing until RefreshUpdateStatus switches to ProcessData.
                            try
                            {
                                if (_filterWebService == null
                                    && _filterResult == null)
                                {
                                    // Filters and filter subs send the service version instead of
                                    // ids, so they are not limited by the changed-id lists.
                                    _filterWebService = new WebService(Constants.webServiceFilters, Constants.webServiceFiltersNice, string.Format("Version={0}", Constants.WebserviceVersion));
                                    _filterWebService.OnWebserviceOperationComplete += WebServiceComplete;
                                    _filterWebService.OnWebServiceProgressChanged += WebServiceProgressChanged;
                                    _filterWebService.StartOperation();
                                    break;
                                }

                                if (_entryWebService == null
                                    && _entryResult == null)
                                {
                                    // Entries, entry filter subs, entry areas and entry images are
                                    // limited to the changed ids, or "all" on a full update.
                                    _entryWebService = new WebService(Constants.webServiceEntries, Constants.webServiceEntriesNice, string.Format("IDs={0}", _entryIdsToUpdateStr));
                                    _entryWebService.OnWebserviceOperationComplete += WebServiceComplete;
                                    _entryWebService.OnWebServiceProgressChanged += WebServiceProgressChanged;
                                    _entryWebService.StartOperation();
                                    break;
                                }

                                if (_filterSubWebService == null
                                            && _filterSubResult == null)
                                {
                                    _filterSubWebService = new WebService(Constants.webServiceFilterSubs, Constants.webServiceFilterSubsNice, string.Format("Version={0}", Constants.WebserviceVersion));
                                    _filterSubWebService.OnWebserviceOperationComplete += WebServiceComplete;
                                    _filterSubWebService.OnWebServiceProgressChanged += WebServiceProgressChanged;
                                    _filterSubWebService.StartOperation();
                                    break;
                                }
                                if (_homeSliderWebService == null
                                    && _homeSliderResult == null)
                                {
                                    // Sliders send Device=1 together with the version.
                                    _homeSliderWebService = new WebService(Constants.webServiceHomeSliders, Constants.webServiceHomeSlidersNice, string.Format("Device=1&Version={0}", Constants.WebserviceVersion));
                                    _homeSliderWebService.OnWebserviceOperationComplete += WebServiceComplete;
                                    _homeSliderWebService.OnWebServiceProgressChanged += WebServiceProgressChanged;
                                    _homeSliderWebService.StartOperation();
                                    break;
                                }

                                if (_entryFilterSubWebService == null
                                            && _entryFilterSubResult == null)
                                {
                                    _entryFilterSubWebService = new WebService(Constants.webServiceEntryFilterSubs, Constants.webServiceEntryFilterSubsNice, string.Format("EntryIDs={0}", _entryIdsToUpdateStr));
                                    _entryFilterSubWebService.OnWebserviceOperationComplete += WebServiceComplete;
                                    _entryFilterSubWebService.OnWebServiceProgressChanged += WebServiceProgressChanged;
                                    _entryFilterSubWebService.StartOperation();
                                    break;
                                }

                                if (_areaEntriesWebService == null
                                            && _entryAreaResult == null)
                                {
                                    _areaEntriesWebService = new WebService(Constants.webServiceAreaEntries, Constants.webServiceAreaEntriesNice, string.Format("IDs={0}", _entryIdsToUpdateStr));
                                    _areaEntriesWebService.OnWebserviceOperationComplete += WebServiceComplete;
                                    _areaEntriesWebService.OnWebServiceProgressChanged += WebServiceProgressChanged;
                                    _areaEntriesWebService.StartOperation();
                                    break;
                                }
                                if (_entryImagesWebService == null
                                    && _entryImageResult == null)
                                {
                                    _entryImagesWebService = new WebService(Constants.webServiceEntryImages, Constants.webServiceEntryImagesNice, string.Format("EntryIDs={0}", _entryIdsToUpdateStr));
                                    _entryImagesWebService.OnWebserviceOperationComplete += WebServiceComplete;
                                    _entryImagesWebService.OnWebServiceProgressChanged += WebServiceProgressChanged;
                                    _entryImagesWebService.StartOperation();
                                    break;
                                }

                                if (_entriesToDeleteWebService == null
                                    && _entriesToDeleteResult == null)
                                {
                                    // Deleted ids use the same overlapping window as the id
                                    // requests.
                                    _entriesToDeleteWebService = new WebService(Constants.webServiceDeletedEntryIds, Constants.webServiceDeletedEntryIdsNice, string.Format("DeletedAfter={0}", _lastUpdated.AddMinutes(-Constants.webServiceUpdateOffsetByMinutes).ToString("u")));
                                    _entriesToDeleteWebService.OnWebserviceOperationComplete += WebServiceComplete;
                                    _entriesToDeleteWebService.OnWebServiceProgressChanged += WebServiceProgressChanged;
                                    _entriesToDeleteWebService.StartOperation();
                                    break;
                                }
                                if (_eventWebService == null 
                                    && _eventResult == null)
                                {
                                    // On a full update the joined event id list is just "all".
                                    _eventWebService = new WebService(Constants.webServiceEvents, Constants.webServiceEventsNice, string.Format("IDs={0}&UpdatedAfter=0",string.Join(",", _newEventIds)));
                                    _eventWebService.OnWebserviceOperationComplete += WebServiceComplete;
                                    _eventWebService.OnWebServiceProgressChanged += WebServiceProgressChanged;
                                    _eventWebService.StartOperation();
                                    break;
                                }
                                if (_eventDatesWebService == null
                                    && _eventDatesResult == null)
                                {
                                    _eventDatesWebService = new WebService(Constants.webServiceEventsDates, Constants.webServiceEventsDatesNice, string.Format("EventIDs={0}", string.Join(",", _newEventIds)));
                                    _eventDatesWebService.OnWebserviceOperationComplete += WebServiceComplete;
                                    _eventDatesWebService.OnWebServiceProgressChanged += WebServiceProgressChanged;
                                    _eventDatesWebService.StartOperation();
                                    break;
                                }
                                if (_eventFilterSubsWebService == null
                                    && _eventFilterSubsResult == null)
                                {
                                    _eventFilterSubsWebService = new WebService(Constants.webServiceEventsFilterSubs, Constants.webServiceEventsFilterSubsNice, string.Format("EventIDs={0}", string.Join(",", _newEventIds)));
                                    _eventFilterSubsWebService.OnWebserviceOperationComplete += WebServiceComplete;
                                    _eventFilterSubsWebService.OnWebServiceProgressChanged += WebServiceProgressChanged;
                                    _eventFilterSubsWebService.StartOperation();
                                    break;
                                }
                                if (_eventDetailWebService == null
                                    && _eventDetailResult == null)
                                {
                                    _eventDetailWebService = new WebService(Constants.webServiceEventDetail, Constants.webServiceEventDetailNice, string.Format("EventIDs={0}", string.Join(",", _newEventIds)));
                                    _eventDetailWebService.OnWebserviceOperationComplete += WebServiceComplete;
                                    _eventDetailWebService.OnWebServiceProgressChanged += WebServiceProgressChanged;
                                    _eventDetailWebService.StartOperation();
                                    break;
                                }
                                if (_eventsToDeleteWebService == null
                                    && _eventsToDeleteResult == null)
                                {
                                    _eventsToDeleteWebService = new WebService(Constants.webServiceEventsToDelete, Constants.webServiceEventsToDelete, string.Format("DeletedAfter={0}", _lastUpdated.AddMinutes(-Constants.webServiceUpdateOffsetByMinutes).ToString("u")));
                                    _eventsToDeleteWebService.OnWebserviceOperationComplete += WebServiceComplete;
                                    _eventsToDeleteWebService.OnWebServiceProgressChanged += WebServiceProgressChanged;
                                    _eventsToDeleteWebService.StartOperation();
                                    break;
                                }

                            }
                            catch (Exception e) 
                            {
                                // A failure while starting a request is logged with its stack
                                // trace, then surfaces as a new exception without the first one's
                                // message. It reaches whoever called GetWebServiceXml, which may
                                // be a web service callback.
                                Log.Error(_logTag, e.StackTrace);
                                
                                throw new Exception("Exception trapped");
                            }
                            break;
                        case UpdateStatus.ProcessData:
                            AndroidHelpers.LogDebug(_logTag, "Process Data Hit");
                            Android.Util.Log.Info(_logTag, "Starting Process Data");
                            _updateStatus = UpdateStatus.ProcessingData;
                            // Parsing and database writes run on a thread-pool thread outside
                            // _dataLocker. The ProcessingData status keeps later calls from
                            // queueing the work again, and cancelUpdate no longer accepts a
                            // cancel.
                            ThreadPool.QueueUserWorkItem((state) => {
                                ProcessPrimaryData();
                            });
                            break;
                    }
                }
                AndroidHelpers.LogDebug(_logTag, "End of get xml hit");
            }
        }

        //Webservice call back methods.
        public void WebServiceComplete(object sender, System.Net.DownloadDataCompletedEventArgs e)
        {
            // Callback for every WebService, run under _dataLocker. A cancelled download fails the
            // update and an error is retried. A null result re-runs GetWebServiceXml without
            // storing anything. Any other result is stored in the buffer that matches the service
            // Name before the next step starts.
            lock (_dataLocker)
            {
                AndroidHelpers.LogDebug(_logTag, string.Format("webservice {0} returned.", ((WebService)sender).NiceName));
                // Late callbacks after a cancel or failure are dropped, including ones raised by
                // the CancelOperation calls in ClearUpdateVariables.
                if (_updateStatus != UpdateStatus.CancellingUpdate
                    && _updateStatus != UpdateStatus.Failed)
                {
                    // A cancelled download marks the update Failed, which makes GetWebServiceXml
                    // and all later callbacks do nothing.
                    if (e.Cancelled)
                    {
                        _updateStatus = UpdateStatus.Failed;
                    }
                    else if (e.Error != null)
                    {
                        // For example, filters failing twice and entries failing twice add up to
                        // four failures, and the fourth ends the update although neither call
                        // failed four times.
                        _webserviceFails++;
                        // One web service may fail three times and the failed call is started again
                        // each time. The fourth failure ends the update. The counter is reset once
                        // per update, not for each call or stage.
                        if (_webserviceFails < 4)
                        {
                            ((WebService)sender).RecievedData = null;
                            ((WebService)sender).wc = null;
                            ((WebService)sender).StartOperation();
                        }
                        else
                        {
                            _updateStatus = UpdateStatus.Failed;
                            // Assigning null here only clears the local parameter; the matching
                            // WebService field keeps its object.
                            sender = null;
                            // On first load there is no data to fall back on, so a dialog is
                            // shown. Otherwise cleanup runs with success false and the existing
                            // data stays in place.
                            if (_updateType == UpdateType.FirstLoad)
                            {//first load, no data failure
                                ShowDialogEventArgs diEv = new ShowDialogEventArgs(Android.App.Application.Context.Resources.GetString(Resource.String.error_title),
                                                                                   Android.App.Application.Context.Resources.GetString(Resource.String.data_start_network_failed),
                                                                                   true);
                                onShowDialog(this, diEv);

                            }
                            else
                            {//update failed
                                ProcessDataCleanUp(false);
                            }
                        }
                    }
                    else if (e.Result == null)
                    {
                        // A null result stores no buffer and does not restart this call;
                        // GetWebServiceXml carries on with the current step.
                        Log.Error(_logTag, string.Format("webservice {0} returned null.", ((WebService)sender).NiceName));
                        sender = null;
                        GetWebServiceXml();
                    }
                    else
                    {
                        // The stage's progress entry is removed before the result is handled, so
                        // listeners move on to the next pending stage.
                        UpdateStageComplete(((WebService)sender).Name);
                        switch (((WebService)sender).Name)
                        {
                            case Constants.webServiceAppConfig:
                                // Configuration moves the update on from inside
                                // updateConfigurationCache.
                                updateConfigurationCache(e.Result);
                                break;
                            case Constants.webServiceEntryIds:
                                _entryIdResult = e.Result;
                                // Entry and event id results do not count as primary items.
                                // CheckEntriesToUpdate and CheckEventsToUpdate decide when to
                                // continue.
                                CheckEntriesToUpdate();
                                sender = null;
                                break;
                            case Constants.webServiceAreas:
                                // Every primary result stores its buffer, counts one item and asks
                                // GetWebServiceXml for the next request. That call may instead be
                                // the switch to ProcessData.
                                _areaResult = e.Result;
                                _primaryDataItemsComplete++;
                                sender = null;
                                GetWebServiceXml();
                                break;
                            case Constants.webServiceTowns:
                                _townResult = e.Result;
                                _primaryDataItemsComplete++;
                                sender = null;
                                GetWebServiceXml();
                                break;
                            case Constants.webServiceFilters:
                                _filterResult = e.Result;
                                _primaryDataItemsComplete++;
                                sender = null;
                                GetWebServiceXml();
                                break;
                            case Constants.webServiceEntries:
                                _entryResult = e.Result;
                                _primaryDataItemsComplete++;
                                sender = null;
                                GetWebServiceXml();
                                break;
                            case Constants.webServiceFilterSubs:
                                _filterSubResult = e.Result;
                                _primaryDataItemsComplete++;
                                sender = null;
                                GetWebServiceXml();
                                break;
                            case Constants.webServiceHomeSliders:
                                _homeSliderResult = e.Result;
                                _primaryDataItemsComplete++;
                                sender = null;
                                GetWebServiceXml();
                                break;
                            case Constants.webServiceAreaEntries:
                                _entryAreaResult = e.Result;
                                _primaryDataItemsComplete++;
                                sender = null;
                                GetWebServiceXml();
                                break;
                            case Constants.webServiceEntryFilterSubs:
                                _entryFilterSubResult = e.Result;
                                _primaryDataItemsComplete++;
                                sender = null;
                                GetWebServiceXml();
                                break;
                            case Constants.webServiceEntryImages:
                                _entryImageResult = e.Result;
                                _primaryDataItemsComplete++;
                                sender = null;
                                GetWebServiceXml();
                                break;
                            case Constants.webServiceDeletedEntryIds:
                                _entriesToDeleteResult = e.Result;
                                _primaryDataItemsComplete++;
                                sender = null;
                                GetWebServiceXml();
                                break;

                            case Constants.webServiceEventsIds:
                                _eventIdsResult = e.Result;
                                sender = null;
                                CheckEventsToUpdate();
                                break;
                            case Constants.webServiceEvents:
                                _eventResult = e.Result;
                                _primaryDataItemsComplete++;
                                sender = null;
                                GetWebServiceXml();
                                break;
                            case Constants.webServiceEventsDates:
                                _eventDatesResult = e.Result;
                                _primaryDataItemsComplete++;
                                sender = null;
                                GetWebServiceXml();
                                break;
                            case Constants.webServiceEventsFilterSubs:
                                _eventFilterSubsResult = e.Result;
                                _primaryDataItemsComplete++;
                                sender = null;
                                GetWebServiceXml();
                                break;
                            case Constants.webServiceEventsToDelete:
                                _eventsToDeleteResult = e.Result;
                                _primaryDataItemsComplete++;
                                sender = null;
                                GetWebServiceXml();
                                break;
                            case Constants.webServiceEventDetail:
                                _eventDetailResult = e.Result;
                                _primaryDataItemsComplete++;
                                sender = null;
                                GetWebServiceXml();
                                break;
                        }
                    }
                }
            }
        }
        //Webservice call back methods.

        #region process primary data
        public bool cancelUpdate()
        {
            // Cancels only before ProcessData. Once parsing is queued on the thread pool this
            // returns false and the update runs to its end; it returns true when a cancel took
            // place.
            lock (_dataLocker)
            {
                if (_updateStatus == UpdateStatus.CheckingCacheAge
                    || _updateStatus == UpdateStatus.GetConfiguration
                    || _updateStatus == UpdateStatus.GettingConfiguration
                    || _updateStatus == UpdateStatus.GetEntryAges
                    || _updateStatus == UpdateStatus.GettingEntryAges
                    || _updateStatus == UpdateStatus.GetPrimaryData
                    || _updateStatus == UpdateStatus.GettingPrimaryData)
                {
                    
                    // CancellingUpdate is set before the services are cancelled, so any completion
                    // raised by CancelOperation is ignored by WebServiceComplete instead of
                    // starting more work.
                    _updateStatus = UpdateStatus.CancellingUpdate;
                    ClearUpdateVariables();
                    //set update status to failed, cancel still leaves app in "search" mode like a failure.
                    _updateStatus = UpdateStatus.Failed;
                    IsUpdating = false;
                    // First load has nothing to show, so a dialog replaces the completion event.
                    // Otherwise subscribers get Success false.
                    if (_updateType == UpdateType.FirstLoad)
                    {//first load, no data failure
                        ShowDialogEventArgs diEv = new ShowDialogEventArgs(Android.App.Application.Context.Resources.GetString(Resource.String.cancel_title),
                                                                             Android.App.Application.Context.Resources.GetString(Resource.String.cancel_body),
                                                                             true);
                        onShowDialog(this, diEv);

                    }
                    else if (onUpdateComplete != null)
                    {
                        UpdateCompleteEventArgs updateArgs = new UpdateCompleteEventArgs(false, string.Empty);
                        onUpdateComplete(this, updateArgs);
                    }
                    AndroidHelpers.LogDebug(_logTag, "Update Cancelled");
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Parses the configuration response into the current Configuration, or a new one, stores
        /// it, and moves the update to GetEntryAges. Missing colour elements fall back to fixed hex
        /// defaults, and a missing RadiusMiles to 8.
        /// </summary>
        protected void updateConfigurationCache(byte[] result) 
        {
            if (result != null)
            {
                Configuration config = _dp.CurrentConfiguration;
                if (config == null)
                {
                    config = new Configuration();
                }

                XDocument xmlDocument = GetXDocumentFromBytes(result);
                config.BottomBarColour = GetXElementValueString(xmlDocument.Root.Element(_ns + "BottomBarColour"), "333333");
                config.TopBarColour = GetXElementValueString(xmlDocument.Root.Element(_ns + "TopBarColour"), "333333");
                config.TopBarTextColour = GetXElementValueString(xmlDocument.Root.Element(_ns + "TopBarTextColour"), "ffffff");
                config.ButtonColour = GetXElementValueString(xmlDocument.Root.Element(_ns + "ButtonColour"), "333333");
                config.ButtonPressedColour = GetXElementValueString(xmlDocument.Root.Element(_ns + "ButtonPressedColour"), "666666");
                config.CenterLatitude = GetXElementValueFloat(xmlDocument.Root.Element(_ns + "CentreLat"));
                config.CenterLongitude = GetXElementValueFloat(xmlDocument.Root.Element(_ns + "CentreLng"));
                config.CenterRadiusMiles = GetXElementValueInt(xmlDocument.Root.Element(_ns + "RadiusMiles"), 8);
                config.ImageUrl = GetXElementValueString(xmlDocument.Root.Element(_ns + "ImageURL"));
                config.MediaURl = GetXElementValueString(xmlDocument.Root.Element(_ns + "MediaURL"));
                // Logo, loading and pin shadow addresses are MediaURL with the relative path
                // appended. For example, MediaURL "m/" and LogoURL "logo.png" give "m/logo.png"; a
                // missing element contributes an empty string.
                config.LogoUrl = string.Format("{0}{1}",GetXElementValueString(xmlDocument.Root.Element(_ns + "MediaURL")),GetXElementValueString(xmlDocument.Root.Element(_ns + "LogoURL")));
                config.LoadingUrl = string.Format("{0}{1}",GetXElementValueString(xmlDocument.Root.Element(_ns + "MediaURL")),GetXElementValueString(xmlDocument.Root.Element(_ns + "LoadingURL")));
                config.PinShadowUrl = string.Format("{0}{1}",GetXElementValueString(xmlDocument.Root.Element(_ns + "MediaURL")),GetXElementValueString(xmlDocument.Root.Element(_ns + "PinShadowURL")));
                // LoadAllDate later decides between a partial and a full update. A missing element
                // gives DateTime.MinValue, which always yields a partial update when local data
                // exists.
                config.LoadAllDate = GetXElementValueDate(xmlDocument.Root.Element(_ns + "LoadAllDate"));
                config.LoadAreasDate = GetXElementValueDate(xmlDocument.Root.Element(_ns + "LoadAreasDate"));
                config.LoadFiltersDate = GetXElementValueDate(xmlDocument.Root.Element(_ns + "LoadFiltersDate"));
                config.LoadTownsDate = GetXElementValueDate(xmlDocument.Root.Element(_ns + "LoadTownsDate"));

                // The first stored configuration gets the fixed Id "0"; later runs update that
                // row.
                if (_dp.CurrentConfiguration == null)
                {
                    config.Id = "0";
                    Repository.InsertItem<Configuration>(config);
                }
                else
                {
                    Repository.UpdateItem<Configuration>(config);
                }

                // Set before GetWebServiceXml because the GetEntryAges step reads
                // CurrentConfiguration.LoadAllDate.
                _dp.CurrentConfiguration = config;
                _configItemsComplete = 1;
                // RefreshUpdateStatus agrees with this status, because _configItemsComplete is now
                // 1 and the entry count is still -1.
                _updateStatus = UpdateStatus.GetEntryAges;
                GetWebServiceXml();
            }
        }

        /// <summary>
        /// Parses the changed entry ids and records their count and joined form. If the event id
        /// lookup has also finished, it then either ends the update or starts the primary download.
        /// </summary>
        protected void CheckEntriesToUpdate()
        {
            AndroidHelpers.LogDebug(_logTag, "Checking Items to update a");
            if (_entryIdResult != null)
            {
                AndroidHelpers.LogDebug(_logTag, "Checking Items to update b");
                // A response without a ListOf element leaves the list empty, so the count becomes
                // 0.
                _entryIdsToUpdate = new List<string>();
                List<string> entriesToUpdate = new List<string>();

                XDocument xmlDocument = GetXDocumentFromBytes(_entryIdResult);
                // The buffer is released right after parsing.
                _entryIdResult = null;
                if (xmlDocument.Root.Element(_ns + "ListOf") != null)
                {
                    _entryIdsToUpdate = (from xe in xmlDocument.Root.Element(_ns + "ListOf").Descendants(_ns + "dmsXAppBasicEntry")
                                         select GetXElementValueString(xe.Element(_ns + "Id"))
                                        ).ToList<string>();
                }

                _entriesToUpdateCount = _entryIdsToUpdate.Count;
                // Joined by GetStringFromList with a comma separator, for the IDs and EntryIDs
                // request parameters.
                _entryIdsToUpdateStr = _entryIdsToUpdate.GetStringFromList<string>(",");
                AndroidHelpers.LogDebug(_logTag, string.Format("Items to update: {0}", _entriesToUpdateCount));
                // The flag is set before taking _webserviceLocker. Whichever of this method and
                // CheckEventsToUpdate finishes second sees both flags true.
                _entryUpdateComplete = true;
                lock (_webserviceLocker)
                {
                    if (_entryUpdateComplete && _eventUpdateComplete)
                    {
                        // When nothing changed on either side, the update ends as a success and
                        // saves a new lastUpdated with no further request. If only one side
                        // changed, everything still continues: for example, 0 changed entries and
                        // 2 changed events go on into the primary download.
                        if (_entriesToUpdateCount == 0 && _newEventIds.Count == 0)
                        {
                            ProcessDataCleanUp(true);
                        }
                        else
                        {
                            // RefreshUpdateStatus turns this into GetPrimaryData, because the
                            // count or the event list is non-zero and no primary item has arrived.
                            GetWebServiceXml();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Counterpart of CheckEntriesToUpdate for event ids. It replaces _newEventIds, sets its
        /// flag and runs the same check, so either method can be the one that moves the update on.
        /// </summary>
        protected void CheckEventsToUpdate()
        {
            XDocument xmlDocument = GetXDocumentFromBytes(_eventIdsResult);
            _newEventIds = new List<string>();
            // A response without ListOf yields no ids, as for the entries.
            if (xmlDocument.Root.Element(_ns + "ListOf") != null)
            {
                foreach (XElement xe in xmlDocument.Root.Element(_ns + "ListOf").Descendants(_ns + "dmsXAppBasicEvent"))
                {
                    string eventId = GetXElementValueString(xe.Element(_ns + "Id"));
                    _newEventIds.Add(eventId);
                }
            }
            _eventUpdateComplete = true;
            lock (_webserviceLocker)
            {
                if (_entryUpdateComplete && _eventUpdateComplete)
                {
                    if (_entriesToUpdateCount == 0 && _newEventIds.Count == 0)
                    {
                        ProcessDataCleanUp(true);
                    }
                    else
                    {
                        GetWebServiceXml();
                    }
                }
            }
        }

        /// <summary>
        /// Runs the parsers in a fixed order on a thread-pool thread, and the order carries
        /// dependencies. Areas are stored before entry areas, and filter subs before sliders and
        /// entry filter subs, because those link steps keep only ids already in the repository.
        /// Deletions run after the inserts. It ends with ProcessDataCleanUp(true), so
        /// onUpdateComplete is raised on this worker thread.
        /// </summary>
        public void ProcessPrimaryData()
        {
            ProcessAreas();
            ProcessTowns();
            ProcessFilters();
            ProcessEntries();
            ProcessFilterSubs();
            ProcessHomeSliders();
            ProcessEntryFilterSubs();
            ProcessEntryAreas();
            ProcessEntryImages();
            ProcessEntryDeletions();

            ProcessEvents();
            ProcessEventFilterSubs();
            ProcessEventDetail();
            ProcessEventDeletions();

            ProcessDataCleanUp(true);
        }

        /// <summary>
        /// Full and first loads empty the table first. In every update type the expired-row delete
        /// then removes areas missing from this response, because each parsed area carries this
        /// run's _expirationDate. Without a ListOf element nothing is written or deleted beyond the
        /// full-load wipe.
        /// </summary>
        protected void ProcessAreas()
        {
            
            Android.Util.Log.Info(_logTag, string.Format("Starting Process Areas : {0}", _areaResult.Length));
            List<Area> areas = new List<Area>();
            if (_updateType == UpdateType.FirstLoad
                || _updateType == UpdateType.FullUpdate)
            {
                Repository.Delete<Area>();
            }
            XDocument xmlDocument = GetXDocumentFromBytes(_areaResult);
            _areaResult = null;
            if (xmlDocument.Root.Element(_ns + "ListOf") != null)
            {
                areas = (from x in xmlDocument.Root.Element(_ns + "ListOf").Descendants(_ns + "dmsXAppArea")
                                             where x != null
                                             select new Area
                                             {
                                                 Id = GetXElementValueString(x.Element(_ns + "ID")),
                                                 Name = GetXElementValueString(x.Element(_ns + "Name")),
                                                 Priority = GetXElementValueInt(x.Element(_ns + "Priority"), 0),
                                                 ExpirationDate = _expirationDate  //to help remove deleted areas
                                             }).ToList();
                xmlDocument = null;
                InsertUpdateEntities<Area>(areas, "ProcessAreas", "Updating area information", true);

            }
            Android.Util.Log.Info(_logTag, "Completed Process Areas");
        }

        /// <summary>
        /// Towns are always replaced completely, whatever the update type, and are written without
        /// the expired-row delete because the table was just emptied.
        /// </summary>
        protected void ProcessTowns()
        {
            Android.Util.Log.Info(_logTag, string.Format("Starting Process Towns {0}",_townResult.Length));
            Repository.Delete<Town>();
            List<Town> towns = new List<Town>();
            XDocument xmlDocument = GetXDocumentFromBytes(_townResult);
            _townResult = null;
                towns = (from x in xmlDocument.Root.Element(_ns + "ListOf").Descendants(_ns + "dmsXAppTown")
                                             where x != null
                                             select new Town
                                             {
                                                 Id = GetXElementValueString(x.Element(_ns + "ID")),
                                                 Name = GetXElementValueString(x.Element(_ns + "Name")),
                                                 Longitude = GetXElementValueFloat(x.Element(_ns + "Longitude")),
                                                 Latitude = GetXElementValueFloat(x.Element(_ns + "Latitude"))
                                             }).ToList();
                InsertUpdateEntities<Town>(towns, "ProcessTowns", "Updating town information",false);

            Android.Util.Log.Info(_logTag, "Completed Process Towns");
        }

        /// <summary>
        /// Same scheme as areas: wipe on full or first load, then upsert with the run stamp and
        /// delete filters that lack it. The buffer is released only after the insert.
        /// </summary>
        protected void ProcessFilters()
        {
            Android.Util.Log.Info(_logTag, string.Format("Starting Process Filters {0}",_filterResult.Length));
            if (_updateType == UpdateType.FirstLoad
                || _updateType == UpdateType.FullUpdate)
            {
                Repository.Delete<Filter>();
            }

            XDocument xmlDocument = GetXDocumentFromBytes(_filterResult);
            List<Filter> filters = new List<Filter>();
            filters = (from x in xmlDocument.Root.Element(_ns + "ListOf").Descendants(_ns + "dmsXAppFilter")
                       where x != null
                       select new Filter
                       {
                           Id = GetXElementValueString(x.Element(_ns + "ID")),
                           Name = GetXElementValueString(x.Element(_ns + "Name")),
                           Priority = GetXElementValueInt(x.Element(_ns + "Priority"), 0),
                           ExpirationDate = _expirationDate  //to help remove deleted areas
                       }).ToList();
            InsertUpdateEntities<Filter>(filters, "ProcessFilters", "Updating filter information", true);

            _filterResult = null;
            Android.Util.Log.Info(_logTag, "Completed Process Filters");
        }

        /// <summary>
        /// Parses full entries, read without a namespace, into Entry and EntryDetail rows sharing
        /// the same Id. Both are upserted without the expired-row delete, so a partial update only
        /// touches the downloaded entries.
        /// </summary>
        protected void ProcessEntries()
        {
            Android.Util.Log.Info(_logTag, string.Format("Starting Process Entries and Details {0}",_entryResult.Length));
            // Favourite ids are read before a full load wipes the table, then reapplied to
            // matching incoming entries. For example, a stored favourite 42 that comes back with
            // Id 42 is written with Favourite true.
            IList<string> favourites = Repository.GetIdsWhere<Entry>(e => e.Favourite == true);

            if (_updateType == UpdateType.FirstLoad
                || _updateType == UpdateType.FullUpdate)
            {
                Repository.Delete<Entry>();
            }

            XDocument xmlDocument = GetXDocumentFromBytes(_entryResult);
            _entryResult = null;
            List<Entry> entries = new List<Entry>();
            List<EntryDetail> entryDetails = new List<EntryDetail>();

            foreach (XElement x in xmlDocument.Root.Element(_nsblank + "ListOf").Descendants(_nsblank + "dmsXAppFullEntry").Where(x => x != null))
            {
                entries.Add(new Entry
                {
                    Id = GetXElementValueString(x.Element(_nsblank + "Id")),
                    Name = GetXElementValueString(x.Element(_nsblank + "Name")),
                    Longitude = GetXElementValueFloat(x.Element(_nsblank + "Longitude")),
                    Latitude = GetXElementValueFloat(x.Element(_nsblank + "Latitude")),
                    Updated = GetXElementValueDate(x.Element(_nsblank + "LastUpdate")),
                    ShortNotes = GetXElementValueString(x.Element(_nsblank + "ShortNotes")),
                    ExpirationDate = _expirationDate,//to help remove deleted areas
                    Favourite = favourites.Contains(GetXElementValueString(x.Element(_nsblank + "Id")))
                });
            }

            // The same elements are read a second time for the detail rows.
            entryDetails = (from x in xmlDocument.Root.Element(_nsblank + "ListOf").Descendants(_nsblank + "dmsXAppFullEntry")
                            where x != null
                            select new EntryDetail
                            {
                                Id = GetXElementValueString(x.Element(_nsblank + "Id")),
                                Text = GetXElementValueString(x.Element(_nsblank + "Details")),
                                BookUrl = GetXElementValueString(x.Element(_nsblank + "BookURL")),
                                WebUrl = GetXElementValueString(x.Element(_nsblank + "WebURL")),
                                Phone = GetXElementValueString(x.Element(_nsblank + "Phone")),
                                ExpirationDate = _expirationDate//to help remove deleted areas
                            }).ToList();

            InsertUpdateEntities<Entry>(entries, "ProcessEntries", "Updating entry information", false);
            InsertUpdateEntities<EntryDetail>(entryDetails, "ProcessEntriesDetails", "Updating entry details", false);

            Android.Util.Log.Info(_logTag, "Completed Process Entries and Details");

        }

        /// <summary>
        /// Parses filter subs and prefixes non-empty pin and blob paths with the configured
        /// MediaURl. An empty path stays empty, so CacheImages skips it. Rows are upserted with the
        /// expired-row delete.
        /// </summary>
        protected void ProcessFilterSubs()
        {
            List<FilterSub> filterSubs = new List<FilterSub>();
            Android.Util.Log.Info(_logTag, string.Format("Starting Process FilterSubs", _filterSubResult.Length));
            if (_updateType == UpdateType.FirstLoad
                || _updateType == UpdateType.FullUpdate)
            {
                Repository.Delete<FilterSub>();
            }

            XDocument xmlDocument = GetXDocumentFromBytes(_filterSubResult);
            _filterSubResult = null;
            filterSubs = (from x in xmlDocument.Root.Element(_ns + "ListOf").Descendants(_ns + "dmsXAppFilterSub")
                          where x != null
                          select new FilterSub
                          {
                              Id = GetXElementValueString(x.Element(_ns + "ID")),
                              Name = GetXElementValueString(x.Element(_ns + "Name")),
                              FilterId = GetXElementValueString(x.Element(_ns + "FilterID")),
                              Priority = GetXElementValueInt(x.Element(_ns + "Priority"), 0),
                              pinUrl = !string.IsNullOrEmpty(GetXElementValueString(x.Element(_ns + "PinURL"))) ? string.Format("{0}{1}", _dp.CurrentConfiguration.MediaURl, GetXElementValueString(x.Element(_ns + "PinURL"))) : string.Empty,
                              BlobUrl = !string.IsNullOrEmpty(GetXElementValueString(x.Element(_ns + "BlobURL"))) ? string.Format("{0}{1}", _dp.CurrentConfiguration.MediaURl, GetXElementValueString(x.Element(_ns + "BlobURL"))) : string.Empty,
                              ExpirationDate = _expirationDate//to help remove deleted areas
                          }).ToList();
            foreach (var d in filterSubs)
            {

                Log.Info("FS ID: ", d.Id);
            }
            InsertUpdateEntities<FilterSub>(filterSubs, "ProcessFilterSubs", "Updating filtersub information", true);
            Android.Util.Log.Info(_logTag, "Completed Process FilterSubs");
        }

        /// <summary>
        /// Parses sliders and their filter sub links and drops cached images whose slider image
        /// date changed. It then stores sliders with the expired-row delete and the links by
        /// upsert. Filter subs must already be stored, because links to unknown filter sub ids are
        /// dropped.
        /// </summary>
        protected void ProcessHomeSliders()
        {
            Android.Util.Log.Info(_logTag, string.Format("Starting Process HomeSliderbs", _homeSliderResult.Length));
            
            // Read after ProcessFilterSubs has written this run's filter subs.
            List<FilterSub> filterSubs = Repository.GetAllOrdered<FilterSub, int>(e => e.Priority).ToList();
            List<HomeSlider> homeSliders = new List<HomeSlider>();
            XDocument xmlDocument = GetXDocumentFromBytes(_homeSliderResult);
            homeSliders = (from x in xmlDocument.Root.Element(_nsblank + "ListOf").Descendants(_nsblank + "dmsXAppHomeSlider")
                           where x != null
                           select new HomeSlider
                           {
                               // Priority goes through int.Parse, so each slider must carry an
                               // integer Priority; the other fields fall back to empty, MinValue,
                               // -1 or false. Type decides the location: "T", in any case, puts
                               // LocationID into TownId, "R" puts it into AreaId, and anything
                               // else leaves both empty.
                               Id = GetXElementValueString(x.Element(_nsblank + "Id")),
                               SliderTitle = GetXElementValueString(x.Element(_nsblank + "SliderTitle")),
                               Priority = int.Parse(GetXElementValueString(x.Element(_nsblank + "Priority"))),
                               Url = !string.IsNullOrEmpty(GetXElementValueString(x.Element(_nsblank + "URL"))) ? string.Format("{0}{1}", _dp.CurrentConfiguration.MediaURl, GetXElementValueString(x.Element(_nsblank + "URL"))) : string.Empty,
                               Type = GetXElementValueString(x.Element(_nsblank + "Type")),
                               AboutUrl = GetXElementValueString(x.Element(_nsblank + "AboutURL")),
                               AboutImageUrl = !string.IsNullOrEmpty(GetXElementValueString(x.Element(_nsblank + "AboutImageURL"))) ? string.Format("{0}{1}", _dp.CurrentConfiguration.MediaURl, GetXElementValueString(x.Element(_nsblank + "AboutImageURL"))) : string.Empty,
                               AboutText = GetXElementValueString(x.Element(_nsblank + "AboutText")),
                               Updated = GetXElementValueDate(x.Element(_nsblank + "ImageLastUpdate")),
                               Miles = GetXElementValueInt(x.Element(_nsblank + "Miles"), -1),
                               ExpirationDate = _expirationDate,
                               TownId = GetXElementValueString(x.Element(_nsblank + "Type")).ToUpper() == "T" ? GetXElementValueString(x.Element(_nsblank + "LocationID")) : string.Empty,
                               AreaId = GetXElementValueString(x.Element(_nsblank + "Type")).ToUpper() == "R" ? GetXElementValueString(x.Element(_nsblank + "LocationID")) : string.Empty,
                               ShowStats = GetXElementValueBool(x.Element(_nsblank + "ShowStats"), false),
                               ExtraText = GetXElementValueString(x.Element(_nsblank + "ExtraText"))
                           }).ToList();

            //Add homeslider filters
            string[] filterSubIds = filterSubs.Select(fs => fs.Id).ToArray<string>();
            List<HomeSlider_FilterSub> hsFilterSubs = new List<HomeSlider_FilterSub>();
            foreach (XElement x in xmlDocument.Root.Element(_nsblank + "ListOf").Descendants(_nsblank + "dmsXAppHomeSlider").Where(x => x != null) )
            {
                // SubFilterIDs is a comma list. Each id found among the stored filter subs becomes
                // a link with Id slider_filtersub, so slider 7 and filter sub 12 give 7_12.
                // Unknown ids and an empty list add nothing.
                string subFilterIds = GetXElementValueString(x.Element(_nsblank + "SubFilterIDs"));
                string homeSliderId = GetXElementValueString(x.Element(_nsblank + "Id"));
                if(!string.IsNullOrEmpty(subFilterIds)){
                    foreach (var filterSubId in subFilterIds.Split(','))
                    {
                        if (filterSubIds.Contains(filterSubId))
                        {
                            hsFilterSubs.Add(new HomeSlider_FilterSub()
                            {
                                Id = string.Format("{0}_{1}", homeSliderId, filterSubId),
                                HomeSliderId = homeSliderId,
                                FilterSubId = filterSubId
                            });
                        }
                    }
                }
            }

            // Compared before the table is wiped. For a slider whose ImageLastUpdate differs from
            // the stored one, the cached file of the stored Url is deleted, so CacheImages
            // downloads the image again.
            IList<HomeSlider> cachedHomeSliders = Repository.GetAllOrdered<HomeSlider, int>(e => e.Priority);
            List<string> thumbsToRemove = new List<string>();
            foreach (HomeSlider ch in cachedHomeSliders)
            {
                foreach (HomeSlider h in homeSliders)
                {
                    if (ch.Id == h.Id)
                    {
                        if (ch.Updated != h.Updated)
                        {
                            thumbsToRemove.Add(ImageManager.Instance.CachedName(ch.Url));
                        }
                    }
                }
            }

            ImageManager.Instance.DeleteFilesFromCache(thumbsToRemove);
            if (_updateType == UpdateType.FirstLoad
                || _updateType == UpdateType.FullUpdate)
            {
                Repository.Delete<HomeSlider>();
            }
            InsertUpdateEntities<HomeSlider>(homeSliders, "ProcessHomeSliders", "Updating HomeSlider information", true);
            InsertUpdateEntities<HomeSlider_FilterSub>(hsFilterSubs, "ProcessHomeSlidersFilters", "Updating HomeSlider Filters", false);

            _homeSliderResult = null;
            Android.Util.Log.Info(_logTag, "Completed Process HomeSliders");
        }

        /// <summary>
        /// Stores events and their dates. An event is kept only if at least one downloaded date
        /// refers to it.
        /// </summary>
        protected void ProcessEvents()
        {
            XDocument xmlEventsDocument = GetXDocumentFromBytes(_eventResult);
            List<Event> events = new List<Event>();
            if (xmlEventsDocument.Root.Element(_ns + "ListOf") != null)
            {
                events = (from x in xmlEventsDocument.Root.Element(_ns + "ListOf").Descendants(_ns + "dmsXAppFullEvent")
                           where x != null
                           select new Event
                           {
                               Id = GetXElementValueString(x.Element(_ns + "Id")),  
                               Name = GetXElementValueString(x.Element(_ns + "Name")),
                               LastUpdate = GetXElementValueDate(x.Element(_ns + "LastUpdate")),
                               ShortNotes = GetXElementValueString(x.Element(_ns + "ShortNotes")),
                               BookURL = GetXElementValueString(x.Element(_ns + "BookURL")),
                               WebURL = GetXElementValueString(x.Element(_ns + "WebURL")),
                               Phone = GetXElementValueString(x.Element(_ns + "Phone")),
                               Email = GetXElementValueString(x.Element(_ns + "Email")),
                               EntryID = GetXElementValueString(x.Element(_ns + "EntryID"))

                           }).ToList();
            }

            XDocument xmlEventDatesDocument = GetXDocumentFromBytes(_eventDatesResult);
            List<EventDates> eventDates = new List<EventDates>();
            // Dates sit under dmsXAppEventDates/EventDates, and each date's event id is read from
            // the EventId element two levels up.
            if (xmlEventDatesDocument.Root.Element(_ns + "ListOf") != null)
            {
                eventDates = (from x in xmlEventDatesDocument.Root.Element(_ns + "ListOf").Descendants(_ns + "dmsXAppEventDates").Elements(_ns + "EventDates").Descendants(_ns + "dmsXAppEventDate")
                               where x != null
                               select new EventDates
                               {
                                   // Each date row gets the event id plus a fresh Guid as its key,
                                   // so two dates of the same event never collide. An incoming
                                   // date never matches a stored one by id, so the stored dates of
                                   // each downloaded event are deleted before the insert.
                                   Id = GetXElementValueString(x.Parent.Parent.Element(_ns + "EventId")) + System.Guid.NewGuid().ToString(),
                                   EventId = GetXElementValueString(x.Parent.Parent.Element(_ns + "EventId")),
                                   EventStart = GetXElementValueDate(x.Element(_ns + "EventStart")),
                                   EventEnd = GetXElementValueDate(x.Element(_ns + "EventEnd")),
                                   EventTimes = GetXElementValueString(x.Element(_ns + "EventTimes"))

                               }).ToList();
            }
            foreach (var d in events)
            {
                Log.Info("EVENT ID: ", d.Id);
            }
            //EXTRA EVENTID CHECK
            List<Event> onlyValidEvents = new List<Event>();
            // The join yields the same Event object once per matching date, and Distinct removes
            // the repeats because they are the same instances. For example, an event with three
            // dates appears three times and is stored once, while an event with no dates is not
            // stored.
            onlyValidEvents = (from x in events
                               join y in eventDates on x.Id equals y.EventId
                               select x).ToList();
            onlyValidEvents = onlyValidEvents.Distinct().ToList();
            InsertUpdateEntities<Event>(onlyValidEvents, "ProcessEvents", "Updating Events Calendar", false);
            foreach (string eventId in eventDates.Select(d => d.EventId).Distinct())
            {
                Repository.NonQuery("Delete from EventDates where EventId = ?", eventId);
            }
            InsertUpdateEntities<EventDates>(eventDates, "ProcessEvents", "Updating Calendar Dates", false);
        }

        /// <summary>
        /// Stores event detail sections, read with unqualified names. Stored sections sharing
        /// EventId and SectionId with a downloaded one are deleted first, so each downloaded
        /// section replaces its old row, while sections missing from the response remain. For
        /// example, section 2 of event 9 is replaced when it arrives again, but section 3 stays.
        /// </summary>
        public void ProcessEventDetail()
        {
            List<EventDetail> eventdetails = new List<EventDetail>();
            XDocument xmlevdetailsDocument = GetXDocumentFromBytes(_eventDetailResult);
            if (xmlevdetailsDocument.Root.Element("ListOf") != null)
            {
                eventdetails = (from x in xmlevdetailsDocument.Root.Element("ListOf").Descendants("dmsXAppEventDetails").Elements("Details").Descendants("dmsXAppEventDetail")
                                where x != null
                                select new EventDetail
                                {
                                    
                                    // As with event dates, the Id is the event id plus a new Guid,
                                    // which is why old rows are matched by EventId and SectionId
                                    // rather than by Id.
                                    Id = GetXElementValueString(x.Parent.Parent.Element("EventId")) + System.Guid.NewGuid().ToString(),
                                    EventId = GetXElementValueString(x.Parent.Parent.Element("EventId")),
                                    Priority = GetXElementValueString(x.Element("Priority")),
                                    SectionId = GetXElementValueString(x.Element("SectionID")),
                                    SectionName = GetXElementValueString(x.Element("SectionName")),
                                    SectionDetail = GetXElementValueString(x.Element("SectionDetail"))

                                }).ToList();
            }
            IList<EventDetail> cachedevdetails = Repository.GetAll<EventDetail>();

            IList<EventDetail> deletedetails = (from x in cachedevdetails
                                                join y in eventdetails on new {EventId = x.EventId, SectionId = x.SectionId} equals new {EventId = y.EventId, SectionId = y.SectionId}
                                                select x).ToList();

            foreach (var e in deletedetails)
            {
                Repository.DeleteById<EventDetail>(e.Id);
                Log.Info("Deleted old details section for event:", string.Format("{0} {1}", e.EventId, e.SectionName));
            }

            InsertUpdateEntities<EventDetail>(eventdetails, "ProcessEventDetail", "Updating Event Details", false);
        }

        /// <summary>
        /// Builds one event-to-filter-sub link per int under FilterSubIds and upserts them; stored
        /// links are not deleted here. The Id is the event id with the filter sub id appended, so
        /// event 12 with filter sub 3 gives "123".
        /// </summary>
        public void ProcessEventFilterSubs()
        {
            
            List<Event_FilterSub>  event_filtersubs = new List<Event_FilterSub>();
            XDocument xmlevfsDocument = GetXDocumentFromBytes(_eventFilterSubsResult);
            if (xmlevfsDocument.Root.Element(_ns + "ListOf") != null)
            {
                event_filtersubs = (from x in xmlevfsDocument.Root.Element(_ns + "ListOf").Descendants(_ns + "dmsXAppEventFilterSubs")
                                    from fs in x.Element(_ns + "FilterSubIds").Elements(_ns + "int")
                                    where x != null
                                    select new Event_FilterSub
                                    {
                                        // Each int under FilterSubIds gives one link row.
                                        Id = GetXElementValueString(x.Element(_ns + "EventId")) + GetXElementValueString(fs),
                                        EventId = GetXElementValueString(x.Element(_ns + "EventId")),
                                        FilterSubId = GetXElementValueString(fs)

                                    }).ToList();
            }
            foreach (var d in event_filtersubs)
            {
                Log.Info("EV_FS WEB DATA: ", "EventID: " + d.EventId + " FsID: " + d.FilterSubId);
            }
            InsertUpdateEntities<Event_FilterSub>(event_filtersubs, "ProcessEventFilterSubs", "Updating Event Sub Filters", false);
        }

        /// <summary>
        /// Rebuilds the filter sub links of each downloaded entry. Its stored links are deleted
        /// inside a transaction, then new links to filter subs already in the repository are
        /// upserted. In a partial update, entries missing from the response keep their links.
        /// </summary>
        protected void ProcessEntryFilterSubs()
        {
            Android.Util.Log.Info(_logTag, string.Format("Starting Process EntryFilterSubs", _entryFilterSubResult.Length));
            if (_updateType == UpdateType.FirstLoad
                || _updateType == UpdateType.FullUpdate)
            {
                Repository.Delete<Entry_FilterSub>();
            }

            XDocument xmlDocument = GetXDocumentFromBytes(_entryFilterSubResult);
            _entryFilterSubResult = null;
            // Read after ProcessFilterSubs stored this run's filter subs; links to any other id
            // are dropped.
            string[] filterSubIds = Repository.GetAll<FilterSub>().Select(fs => fs.Id).ToArray<string>();
            List<Entry_FilterSub> entryFilterSubs = new List<Entry_FilterSub>();

            Repository.BeginDbTransaction();
            // Within one transaction, each entry's old links are deleted before its new ones are
            // collected. The inserts happen after the commit, through InsertUpdateEntities.
            foreach (XElement x in xmlDocument.Root.Element(_ns + "ListOf").Descendants(_ns + "dmsXAppEntryFilterSubs"))
            {
                string _entryId = GetXElementValueString(x.Element(_ns + "EntryId"));
                Repository.NonQuery("Delete from Entry_FilterSub where EntryId =?", _entryId);
                foreach (XElement fs in x.Element(_ns + "FilterSubIds").Descendants(_ns + "int"))
                {
                    string _filterSubId = GetXElementValueString(fs);
                    if (filterSubIds.Contains(_filterSubId))
                    {
                        // The Id is entry_filtersub, so entry 42 with filter sub 7 gives 42_7.
                        entryFilterSubs.Add(new Entry_FilterSub
                        {
                            Id = string.Format("{0}_{1}", _entryId, _filterSubId),
                            EntryId = _entryId,
                            FilterSubId = _filterSubId
                        });
                    }
                }

            }
            Repository.CommitDbTransaction();

            InsertUpdateEntities<Entry_FilterSub>(entryFilterSubs, "ProcessEntryFilterSubs", "Updating Entry Associations", false);
            Android.Util.Log.Info(_logTag, "Completed Process EntryFilterSubs");

        }

        /// <summary>
        /// Same scheme as the entry filter subs, checked against stored areas. It is skipped
        /// entirely when the response has no ListOf.
        /// </summary>
        protected void ProcessEntryAreas()
        {
            Android.Util.Log.Info(_logTag, string.Format("Starting Process EntryAreas", _entryAreaResult.Length));
            if (_updateType == UpdateType.FirstLoad
                || _updateType == UpdateType.FullUpdate)
            {
                Repository.Delete<Entry_Area>();
            }

            XDocument xmlDocument = GetXDocumentFromBytes(_entryAreaResult);
            _entryAreaResult = null;
            if (xmlDocument.Root.Element(_ns + "ListOf") != null)
            {
                // Areas stored by ProcessAreas earlier in this run.
                string[] areaIds = Repository.GetAll<Area>().Select(a => a.Id).ToArray<string>();
                List<Entry_Area> entryAreas = new List<Entry_Area>();
                Repository.BeginDbTransaction();
                foreach (XElement x in xmlDocument.Root.Element(_ns + "ListOf").Descendants(_ns + "dmsXAppEntryAreas"))
                {
                    string _entryId = GetXElementValueString(x.Element(_ns + "EntryId"));
                    Repository.NonQuery("Delete from Entry_Area where EntryId =?", _entryId);
                    foreach (XElement a in x.Element(_ns + "AreaIds").Descendants(_ns + "int"))
                    {
                        string _areaId = GetXElementValueString(a);
                        if (areaIds.Contains(_areaId))
                        {
                            entryAreas.Add(new Entry_Area
                            {
                                Id = string.Format("{0}_{1}", _entryId, _areaId),
                                EntryId = _entryId,
                                AreaId = _areaId
                            });
                        }
                    }
                }
                Repository.CommitDbTransaction();

                InsertUpdateEntities<Entry_Area>(entryAreas, "ProcessEntryAreas", "Updating Entry Areas", false);
            }
            
            Android.Util.Log.Info(_logTag, "Completed Process EntryAreas");
        }

        /// <summary>
        /// Replaces the images of each downloaded entry. Its old rows are deleted in a transaction
        /// and the new rows are upserted afterwards. Both Id and Url are the configured ImageUrl
        /// with the relative URL appended.
        /// </summary>
        protected void ProcessEntryImages()
        {
            Android.Util.Log.Info(_logTag, string.Format("Starting Process EntryImages", _entryImageResult.Length));
            if (_updateType == UpdateType.FirstLoad
                || _updateType == UpdateType.FullUpdate)
            {
                Repository.Delete<EntryImage>();
            }

            XDocument xmlDocument = GetXDocumentFromBytes(_entryImageResult);
            _entryImageResult = null;
            List<EntryImage> entryImages = new List<EntryImage>();
            Repository.BeginDbTransaction();
            foreach (XElement x in xmlDocument.Root.Element(_ns + "ListOf").Descendants(_ns + "dmsXAppEntryImages"))
            {
                string _entryId = GetXElementValueString(x.Element(_ns + "EntryId"));
                Repository.NonQuery("Delete from EntryImage where EntryId =?", _entryId);
                foreach (XElement i in x.Element(_ns + "Images").Descendants(_ns + "dmsXAppEntryImage"))
                {
                    // Images without a URL are skipped. FileType is stored as sent and later
                    // decides caching: "B" files are downloaded and kept, "D" files are kept but
                    // not fetched.
                    if (!string.IsNullOrEmpty(GetXElementValueString(i.Element(_ns + "URL")))
                        )
                    {
                        entryImages.Add(new EntryImage
                        {
                            Id = string.Format("{0}{1}", _dp.CurrentConfiguration.ImageUrl, GetXElementValueString(i.Element(_ns + "URL"))),
                            EntryId = _entryId,
                            Url = string.Format("{0}{1}", _dp.CurrentConfiguration.ImageUrl, GetXElementValueString(i.Element(_ns + "URL"))),
                            Priority = GetXElementValueInt(i.Element(_ns + "Priority"), 0),
                            FileType = GetXElementValueString(i.Element(_ns + "FileType"))
                        });
                    }
                }
            }
            Repository.CommitDbTransaction();
            InsertUpdateEntities<EntryImage>(entryImages, "ProcessEntryImages", "Updating Entry Images", false);
            
            Android.Util.Log.Info(_logTag, "Completed Process EntryImages");
        }

        /// <summary>
        /// Deletes, in one transaction, the entries the server reports as deleted since the last
        /// update minus the offset. A failed delete is logged and the rest continue. A response
        /// without ListOf or with no ids deletes nothing.
        /// </summary>
        protected void ProcessEntryDeletions()
        {
            XDocument xmlDocument = GetXDocumentFromBytes(_entriesToDeleteResult);
            if (xmlDocument.Root.Element(_ns + "ListOf") != null)
            {
                List<string> entryIdsToDelete = (from xe in xmlDocument.Root.Element(_ns + "ListOf").Descendants(_ns + "dmsXAppDeletedEntry")
                                                 select GetXElementValueString(xe.Element(_ns + "Id"))
                                         ).ToList<string>();

                if (entryIdsToDelete.Count > 0)
                {
                    Repository.BeginDbTransaction();
                    foreach (string entryId in entryIdsToDelete)
                    {
                        try
                        {
                            Repository.DeleteById<Entry>(entryId);
                        }
                        catch
                        {
                            Log.Error(_logTag, string.Format("failed to delete entry: {0}", entryId));
                        }
                    }
                    Repository.CommitDbTransaction();
                }
            }
        }

        /// <summary>
        /// Event counterpart of ProcessEntryDeletions, run last so an event deleted on the server
        /// is removed even if it was just written.
        /// </summary>
        protected void ProcessEventDeletions()
        {
            XDocument xmlDocument = GetXDocumentFromBytes(_eventsToDeleteResult);
            if (xmlDocument.Root.Element(_ns + "ListOf") != null)
            {
                List<string> eventIdsToDelete = (from xe in xmlDocument.Root.Element(_ns + "ListOf").Descendants(_ns + "dmsXAppDeletedEvent")
                                                 select GetXElementValueString(xe.Element(_ns + "Id"))
                                         ).ToList<string>();

                if (eventIdsToDelete.Count > 0)
                {
                    Repository.BeginDbTransaction();
                    foreach (string eventId in eventIdsToDelete)
                    {
                        try
                        {
                            Repository.DeleteById<Event>(eventId);
                        }
                        catch
                        {
                            Log.Error(_logTag, string.Format("failed to delete event: {0}", eventId));
                        }
                    }
                    Repository.CommitDbTransaction();
                }
            }
        }

        /// <summary>
        /// Ends every update path except the first-load dialogs. Success saves the current time as
        /// lastUpdated and sets UpdateComplete. Failure leaves the preference and the status as the
        /// caller set them, so the next check tries again. Both paths cache images, cancel and
        /// clear the services and buffers, clear IsUpdating and raise onUpdateComplete.
        /// </summary>
        protected void ProcessDataCleanUp(bool success)
        {
            if (success)
            {
                ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context);
                ISharedPreferencesEditor edit = prefs.Edit();
                edit.PutString("lastUpdated", System.DateTime.Now.ToString());
                // Commit writes synchronously, so the value is stored before completion is
                // reported.
                edit.Commit();
                prefs.Dispose();
                edit.Dispose();
                _updateStatus = UpdateStatus.UpdateComplete;
            }
            // Zeroed so no later step reuses this run's count; ResetDataItemCompleteCounters sets
            // -1 at the next start.
            _entriesToUpdateCount = 0;
            CacheImages();
            ClearUpdateVariables();
            IsUpdating = false;
            if (onUpdateComplete != null)
            {
                UpdateCompleteEventArgs updateArgs = new UpdateCompleteEventArgs(success, string.Empty);
                onUpdateComplete(this, updateArgs);
            }
        }

        /// <summary>
        /// Cancels every started web service and nulls all service fields and response buffers. The
        /// nulling matters for the next update, since GetWebServiceXml starts a primary request
        /// only when both its field and its buffer are null. The entry id buffer is not among them;
        /// CheckEntriesToUpdate clears it after parsing.
        /// </summary>
        protected void ClearUpdateVariables()
        {
            if (_configurationWebService != null)
            {
                _configurationWebService.CancelOperation();
            }
            if (_entryDateWebService != null)
            {
                _entryDateWebService.CancelOperation();
            }
            if (_areaWebService != null)
            {
                _areaWebService.CancelOperation();
            }
            if (_townWebService != null)
            {
                _townWebService.CancelOperation();
            }
            if (_filterWebService != null)
            {
                _filterWebService.CancelOperation();
            }
            if (_entryWebService != null)
            {
                _entryWebService.CancelOperation();
            }
            if (_filterSubWebService != null)
            {
                _filterSubWebService.CancelOperation();
            }
            if (_homeSliderWebService != null)
            {
                _homeSliderWebService.CancelOperation();
            }
            if (_entryFilterSubWebService != null)
            {
                _entryFilterSubWebService.CancelOperation();
            }
            if (_areaEntriesWebService != null)
            {
                _areaEntriesWebService.CancelOperation();
            }
            if (_entryImagesWebService != null)
            {
                _entryImagesWebService.CancelOperation();
            }
            if (_entriesToDeleteWebService != null)
            {
                _entriesToDeleteWebService.CancelOperation();
            }

            if (_entriesToDeleteWebService != null)
            {
                _entriesToDeleteWebService.CancelOperation();
            }
            if (_eventWebService != null)
            {
                _eventWebService.CancelOperation();
            }
            if (_eventIdsWebService != null)
            {
                _eventIdsWebService.CancelOperation();
            }
            if (_eventDatesWebService != null)
            {
                _eventDatesWebService.CancelOperation();
            }
            if (_eventFilterSubsWebService != null)
            {
                _eventFilterSubsWebService.CancelOperation();
            }
            if (_eventDetailWebService != null)
            {
                _eventDetailWebService.CancelOperation();
            }
            if (_eventsToDeleteWebService != null)
            {
                _eventsToDeleteWebService.CancelOperation();
            }

            _configurationWebService = null;
            _entryDateWebService = null;
            _areaWebService = null;
            _townWebService = null;
            _filterWebService = null;
            _entryWebService = null;
            _filterSubWebService = null;
            _homeSliderWebService = null;
            _entryFilterSubWebService = null;
            _areaEntriesWebService = null;
            _entryImagesWebService = null;
            _entriesToDeleteWebService = null;
            _eventWebService = null;
            _eventIdsWebService = null;
            _eventDatesWebService = null;
            _eventFilterSubsWebService = null;
            _eventDetailWebService = null;
            _eventsToDeleteWebService = null;
            _areaResult = null;
            _townResult = null;
            _filterResult = null;
            _entryResult = null;
            _filterSubResult = null;
            _homeSliderResult = null;
            _entryFilterSubResult = null;
            _entryAreaResult = null;
            _entryImageResult = null;
            _entriesToDeleteResult = null;
            _eventResult = null;
            _eventIdsResult = null;
            _eventDatesResult = null;
            _eventFilterSubsResult = null;
            _eventDetailResult = null;
            _eventsToDeleteResult = null;
            // Asks the runtime to collect now, after the large buffers have been released.
            GC.Collect();

        }

        /// <summary>
        /// Downloads the images the stored data references and deletes cached files no longer
        /// referenced. The keep list holds the logo, filter sub pins and blobs, slider images and
        /// entry images of type B, plus type D entry images, which are kept but not fetched here.
        /// Only images whose cached name is missing are downloaded, in reverse collection order, so
        /// entry images come first and the logo last.
        /// </summary>
        protected void CacheImages()
        {
            Log.Info(_logTag, "Caching Images");
            IList<FilterSub> filterSubs = Repository.GetAllOrdered<FilterSub, string>(e => e.Name);
            IList<HomeSlider> homeSliders = Repository.GetAllOrdered<HomeSlider, int>(e => e.Priority);
            // Reloads the configuration so LogoUrl reflects what this update stored.
            _dp.PopulateConfiguration();
            IList<EntryImage> entryImages = Repository.QueryDb<EntryImage>("Select * from entryimage where entryimage.url <> '' AND entryimage.filetype = 'B'", string.Empty);
            List<string> imagesToCache = new List<string>();
            if (!string.IsNullOrEmpty(_dp.CurrentConfiguration.LogoUrl))
            {
                imagesToCache.Add(_dp.CurrentConfiguration.LogoUrl);
            }

            foreach (FilterSub fs in filterSubs)
            {

                if (!string.IsNullOrEmpty(fs.pinUrl))
                {
                    imagesToCache.Add(fs.pinUrl);
                }
                if (!string.IsNullOrEmpty(fs.BlobUrl))
                {
                    imagesToCache.Add(fs.BlobUrl);
                }
            }
            filterSubs = null;
            foreach (HomeSlider hs in homeSliders)
            {
                if (!string.IsNullOrEmpty(hs.Url))
                {
                    imagesToCache.Add(hs.Url);
                }
            }
            homeSliders = null;

            foreach (EntryImage i in entryImages)
            {
                if (!string.IsNullOrEmpty(i.Url) && i.FileType == "B")
                {
                    imagesToCache.Add(i.Url);
                }
            }
            entryImages = null;

            // Cached names are read before the downloads; images are compared by CachedName, not
            // by URL.
            IEnumerable<string> cachedUrls = ImageManager.Instance.CachedImageNames;
            List<string> newImagesToCache = imagesToCache.Where(i => !cachedUrls.Contains(ImageManager.Instance.CachedName(i))).Reverse().ToList();
            Log.Info(_logTag, "Images to cache :" + newImagesToCache.Count);
            newImagesToCache.ForEach(i => ImageManager.Instance.CacheImage(i));
                
                

            IEnumerable<string> toCache = Repository.Where<EntryImage>(i => i.Url != "" && i.FileType == "D").Select(i => i.Url);
            imagesToCache.AddRange(toCache);
            IEnumerable<string> cachedFileNames = imagesToCache.Select(url => ImageManager.Instance.CachedName(url)).ToList();
            // For example, if the cache holds a, b and c and the keep list maps to a and c, only b
            // is deleted.
            IEnumerable<string> cachedImagesToDelete = cachedUrls.Except(cachedFileNames);
            ImageManager.Instance.DeleteFilesFromCache(cachedImagesToDelete);
            
        }


        #endregion

        /// <summary>
        /// Inserts / Updates entities 
        /// </summary>
        /// <typeparam name="T">Repository Entity Type</typeparam>
        /// <param name="entities">List of entities to be stored</param>
        /// <param name="processStageName">Process name to update progress Event</param>
        /// <param name="processStageDisplay">Display name to update progress Event</param>
        /// <param name="deleteExpiredEntities">bool - delete expiring entites</param>
        protected void InsertUpdateEntities<T>(List<T> entities, string processStageName, string processStageDisplay,bool deleteExpiredEntities) 
            where T:class, IEntity , new()
        {
            // Stored ids are read once; each entity is then updated if its id exists and inserted
            // otherwise, all in one transaction. A failing item is logged and skipped. Any other
            // exception, including a null list, rolls the transaction back and is only logged.
            // With deleteExpiredEntities, rows of the table named like T whose expirationdate
            // differs from this run's stamp are deleted after the commit, and errors there are
            // ignored.
            try
            {

                if (entities == null)
                {
                    throw new ArgumentNullException("entities list");
                }
                AndroidHelpers.LogDebug(_logTag, string.Format("started insert, count: {0}", entities.Count.ToString()));
                UpdateProgressChangedEvenArgs progressArgs = new UpdateProgressChangedEvenArgs(processStageName, processStageDisplay, 0, false);
                AndroidHelpers.LogDebug(_logTag, " insert getting ids");
                IList<string> existingIds = Repository.GetIds<T>();
                int entitiesCount = entities.Count;
                int insertCount = 0;
                Repository.BeginDbTransaction();
                foreach (T e in entities)
                {
                    try
                    {
                        if (existingIds.Contains(e.Id))
                        {
                            Repository.UpdateItem<T>(e);
                        }
                        else
                        {
                            Repository.InsertItem<T>(e);
                        }
                    }
                    catch
                    {
                        Log.Error(_logTag, string.Format("Failed to insert {0}, Id: {1}, thread {2} , {3}", typeof(T).ToString(), e.Id, Thread.CurrentThread.ManagedThreadId, Java.Lang.Thread.CurrentThread().Id));
                    }
                    insertCount++;
                    // Progress goes out at every tenth item and at the last one, in whole percent:
                    // 25 items report 40, 80 and 100. An empty list never enters the loop, so the
                    // division never runs with zero.
                    if (insertCount % 10 == 0 || insertCount == entitiesCount)
                    {
                        progressArgs.ProgressPercentage = insertCount * 100 / entitiesCount;
                        UpdateProgress(progressArgs);
                    }
                }
                Repository.CommitDbTransaction();
                AndroidHelpers.LogDebug(_logTag, "completed insert");
                AndroidHelpers.LogDebug(_logTag, "starting delete");
                if(deleteExpiredEntities)
                {
                    try
                    {
                        string sql = string.Format("delete from {0} where expirationdate <> ?", typeof(T).Name);
                        Repository.NonQuery(sql, new object[]{_expirationDate});
                    }
                    catch { }
                }
                AndroidHelpers.LogDebug(_logTag, "completed delete");
                // Removes this stage's progress entry so listeners move on to the next stage.
                UpdateStageComplete(processStageName);
            }
            catch (Exception e)
            {
                Log.Error(_logTag, string.Format("Insert exception caught - {0}", e.Message));
                Repository.RollBackDbTransaction();
            }
        }

        /// <summary>
        /// Decodes the response bytes as UTF-8.
        /// </summary>
        public string GetStringFromBytes(byte[] bytes)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            return encoding.GetString(bytes);
        }

        /// <summary>
        /// Loads the whole response into memory; a malformed document throws from XDocument.Load.
        /// </summary>
        public XDocument GetXDocumentFromBytes(byte[] bytes)
        {
            StringReader reader = new StringReader(GetStringFromBytes(bytes));
            return XDocument.Load(reader);
        }

        /// <summary>
        /// A missing element gives an empty string, so callers can test the result with
        /// IsNullOrEmpty.
        /// </summary>
        public string GetXElementValueString(XElement node)
        {
            if (node != null) { return node.Value; }
            return string.Empty;
        }

        public string GetXElementValueString(XElement node, string defaultValue)
        {
            if (node != null) { return node.Value; }
            return defaultValue;
        }

        /// <summary>
        /// A missing element gives defaultValue, but a present one that does not parse gives 0,
        /// because TryParse sets result to 0 on failure. For example, RadiusMiles "abc" yields 0,
        /// while no RadiusMiles element yields 8.
        /// </summary>
        public int GetXElementValueInt(XElement node, int defaultValue)
        {
            int result = defaultValue;
            if (node != null)
            {
                int.TryParse(node.Value, out result);
            }

            return result;
        }

        /// <summary>
        /// Missing or unreadable dates give DateTime.MinValue; parsing uses the current culture.
        /// </summary>
        public DateTime GetXElementValueDate(XElement node)
        {
            DateTime result = DateTime.MinValue;
            if (node != null)
            {
                DateTime.TryParse(node.Value, out result);
            }
            return result;
        }

        /// <summary>
        /// The invariant culture keeps the decimal point fixed, so "51.5" reads as 51.5 on any
        /// device locale. Missing or unreadable values give 0.
        /// </summary>
        public float GetXElementValueFloat(XElement node)
        {
            float result = 0;
            if (node != null)
            {
                float.TryParse(node.Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out result);
            }
            return result;
        }

        /// <summary>
        /// Accepts "true" or "false" in any letter case. A missing element gives defaultValue,
        /// while an unreadable one gives false.
        /// </summary>
        public bool GetXElementValueBool(XElement node, bool defaultValue)
        {
            bool result = defaultValue;
            if (node != null)
            {
                bool.TryParse(node.Value, out result);
            }
            return result;
        }

        public delegate void UpdateProgressChanged(object sender, UpdateProgressChangedEvenArgs e);
        /// <summary>
        /// Exposing updates of the progress of methods to show on screen.
        /// </summary>
        public void UpdateProgress(UpdateProgressChangedEvenArgs e)
        {
           // Keeps one entry per stage but reports the first entry of the list, not the stage that
           // changed. A new stage with non-zero progress first drops finished (100 percent)
           // entries; a known stage only has its percentage updated. For example, with filters at
           // 30 and towns at 50, moving towns to 70 still reports filters at 30. Listeners get a
           // copy of the head entry, and errors are logged and swallowed.
           lock (_updateLocker)
            {
                try
                {
                    //Update progresses
                    int itemIndex = updateProgresses.FindIndex(fe => fe.UpdateStageName == e.UpdateStageName);
                    if (itemIndex == -1)
                    {
                        //remove if 100
                        if (e.ProgressPercentage != 0)
                        {
                            foreach(UpdateProgressChangedEvenArgs up in updateProgresses.Where(up => up.ProgressPercentage == 100).ToList())
                            {
                                updateProgresses.Remove(up);
                            }
                        }
                        //add or update
                        updateProgresses.Add(e);
                    }
                    else
                    {
                        updateProgresses[itemIndex].ProgressPercentage = e.ProgressPercentage;
                    }

                    //if there are more progress item to display available, display them
                    if (onUpdateProgressChanged != null && updateProgresses.Count > 0)
                    {
                        UpdateProgressChangedEvenArgs upstate = new UpdateProgressChangedEvenArgs(updateProgresses[0].UpdateStageName, updateProgresses[0].UpdateStageDisplay, updateProgresses[0].ProgressPercentage, updateProgresses[0].CanCancel);
                        onUpdateProgressChanged(this, upstate);
                    }
                }
                catch (Exception)
                {
                    Log.Error(_logTag, "Error updating progress");
                }
            }
        }

        public void UpdateStageComplete(string updateStageName)
        {
            // Removes the finished stage. If others remain, the new head is reported; otherwise
            // the removed entry is reported at 100 percent. An unknown stage name does nothing.
            lock (_updateLocker)
            {
                try
                {
                    //Update progresses
                    UpdateProgressChangedEvenArgs removeItem = updateProgresses.Find(fe => fe.UpdateStageName == updateStageName);
                    if (removeItem != null)
                    {
                        updateProgresses.Remove(removeItem);
                        if (updateProgresses.Count > 0 && onUpdateProgressChanged != null)
                        {
                            UpdateProgressChangedEvenArgs upstate = new UpdateProgressChangedEvenArgs(updateProgresses[0].UpdateStageName, updateProgresses[0].UpdateStageDisplay, updateProgresses[0].ProgressPercentage, updateProgresses[0].CanCancel);
                            onUpdateProgressChanged(this, upstate);
                        }
                        else if (onUpdateProgressChanged != null)
                        {
                            removeItem.ProgressPercentage = 100;
                            onUpdateProgressChanged(this, removeItem);
                        }
                    }
                }
                catch (Exception)
                {
                    Log.Error(_logTag, "Error updating progress stage complete");
                }
            }
        }

        public void WebServiceProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Download progress becomes a stage keyed by the service Name, with NiceName as
            // display text and CanCancel true. Nothing is recorded when no listener is attached,
            // and a null argument counts as 0 percent.
            if (onUpdateProgressChanged != null)
            {
                int progressPercentage = 0;
                if (e != null)
                {
                    progressPercentage = e.ProgressPercentage;
                }
                UpdateProgressChangedEvenArgs args = new UpdateProgressChangedEvenArgs(((WebService)sender).Name, ((WebService)sender).NiceName, progressPercentage, true);
                UpdateProgress(args);
            }

        }

        public delegate void UpdateComplete(object sender, UpdateCompleteEventArgs e);

        /// <summary>
        /// Steps of an update. Get values mean the next GetWebServiceXml call should start
        /// requests, and Getting values mean they are in flight while the counters decide what
        /// follows. ReadyForUpdate is the initial value, being the first member, and CheckCacheAge
        /// starts a new check only from it, UpdateComplete, Failed or NoUpdateNeeded.
        /// </summary>
        public enum UpdateStatus
        {
            ReadyForUpdate,
            CheckingCacheAge,
            GetConfiguration,
            GettingConfiguration,
            GetEntryAges,
            GettingEntryAges,
            GetPrimaryData,
            GettingPrimaryData,
            ProcessData,
            ProcessingData,
            UpdateComplete,
            Failed,
            NoUpdateNeeded,
            CancellingUpdate
        }

        /// <summary>
        /// Progress of one stage. UpdateStageName is the key used to merge and remove entries in
        /// updateProgresses, and UpdateStageDisplay is the text for the user. CanCancel is true for
        /// download stages and false for the database stages of InsertUpdateEntities.
        /// </summary>
        public class UpdateProgressChangedEvenArgs : EventArgs
        {
            public UpdateProgressChangedEvenArgs(string updateStageName, string updateStageDisplay, float progressPercentage, bool canCancel)
            {
                UpdateStageName = updateStageName;
                UpdateStageDisplay = updateStageDisplay;
                ProgressPercentage = progressPercentage;
                CanCancel = canCancel;
            }

            public string UpdateStageName { get; set; }
            public string UpdateStageDisplay { get; set; }
            public float ProgressPercentage { get; set; }
            public bool CanCancel { get; set; }
        }

        /// <summary>
        /// Every caller in this class passes an empty string as Error.
        /// </summary>
        public class UpdateCompleteEventArgs : EventArgs
        {
            public UpdateCompleteEventArgs(bool success, string error)
            {
                Success = success;
                Error = error;
            }

            public bool Success { get; set; }
            public string Error { get; set; }
        }

        public delegate void ShowDialog(object sender, ShowDialogEventArgs e);

        /// <summary>
        /// Every caller in this class passes QuitOnClick true.
        /// </summary>
        public class ShowDialogEventArgs : EventArgs
        {
            public ShowDialogEventArgs(string title, string message, bool quitOnClick)
            {
                Title = title;
                Message = message;
                QuitOnClick = quitOnClick;
            }

            public string Title { get; set; }
            public string Message { get; set; }
            public bool QuitOnClick { get; set; }
        }

        /// <summary>
        /// Raised only when a subscriber exists; title and body come from string resources.
        /// </summary>
        private void AlertNoNetwork()
        {
            if (onShowDialog != null)
            {
                ShowDialogEventArgs diEv = new ShowDialogEventArgs(Android.App.Application.Context.Resources.GetString(Resource.String.pop_notconnected_title),
                                                                   Android.App.Application.Context.Resources.GetString(Resource.String.pop_notconnected_body),
                                                                   true);
                onShowDialog(this, diEv);
            }
        }

        /// <summary>
        /// How an update treats stored data. FirstLoad and FullUpdate delete tables before writing,
        /// while PartialUpdate merges changed rows. FirstLoad also marks that there is nothing to
        /// fall back on when the update fails or is cancelled.
        /// </summary>
        private enum UpdateType
        {
            FirstLoad,
            FullUpdate,
            PartialUpdate
        }


    }


}
