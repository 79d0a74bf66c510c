/*
 * Wraps one GET request to a named remote method using WebClient. The constructor builds the
 * address from WebserviceUrl plus the method name, with a query string that starts with the two
 * credentials. StartOperation begins the asynchronous download, and progress is forwarded through
 * OnWebServiceProgressChanged on thread-pool threads. The first completion is stored in
 * RecievedData and passed to OnWebserviceOperationComplete.
 */
using System;
using System.Net;
using System.Threading;
using Android.Util;

namespace AroundMe
{
	
	public class WebService
	{
	        private int _webClientProgress = 0;
        private int _lastLoggedWebClientProgress = 0;
        
		public WebService (string name, string niceName, string parameters)
		{
			Name = name;
			NiceName = niceName;
			// With parameters "AreaId=3" the query becomes Client1=U&Client2=P&AreaId=3, where U
			// and P are the two constants; a null or empty string adds nothing.
			AllParameters = string.Format("Client1={0}&Client2={1}{2}", Constants.WebserviceUsername, Constants.WebservicePassword, (string.IsNullOrEmpty(parameters) ? string.Empty : string.Format("&{0}", parameters)));
			ServiceUri =  string.Format("{0}{1}", Constants.WebserviceUrl, name);
		}
		
		public bool Complete { get; protected set;}
		public string Name {get; set;}
		public string NiceName {get; set;}
		public string ServiceUri {get; set;}
		public string AllParameters {get; set;}
		public bool OperationHasCompleted {get; set;}
		public WebClient wc {get; set;}
		public DownloadDataCompletedEventArgs RecievedData {get; set;}
		
	    /// <summary>
	    /// Handlers are attached on every call, so calling this twice on the same client attaches
	    /// them twice. Progress subscribers get an immediate call with null arguments as a start
	    /// signal.
	    /// </summary>
	    public void StartOperation()
		{
            if(wc == null)
            {
                 wc = new WebClient();
            }
            wc.DownloadProgressChanged += OnDownloadProgressChanged;
            wc.DownloadDataCompleted += OnDownloadComplete;
            wc.DownloadDataAsync(new Uri(string.Format("{0}?{1}", ServiceUri, AllParameters)));
            if (OnWebServiceProgressChanged != null)
            {
                ThreadPool.QueueUserWorkItem(state => OnWebServiceProgressChanged(this, null));
            }
            Log.Debug("Webservice", string.Format("Starting get :{0}", NiceName));
   
		}
		
		        /// <summary>
		        /// Cancels and disposes the client, ignoring any exception from either step.
		        /// </summary>
		        public void CancelOperation()
        {
            if (wc != null)
            {
                try
                {
                    wc.CancelAsync();
                    wc.Dispose();
                }
                catch { }
            }
            
        }

        public event WebServiceOperationComplete OnWebserviceOperationComplete;
        public event WebServiceProgressChanged OnWebServiceProgressChanged;
        public void OnDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            _webClientProgress = e.ProgressPercentage;
            if (OnWebServiceProgressChanged != null)
            {
                ThreadPool.QueueUserWorkItem(state => OnWebServiceProgressChanged(this, e));
            }
        }
        /// <summary>
        /// Only the first completion is handled: once RecievedData is set, later calls do nothing.
        /// Failed requests are stored too, so consumers must check e.Error. The completion event is
        /// raised without a null check, so a handler must be attached before StartOperation.
        /// </summary>
        public void OnDownloadComplete(object sender, DownloadDataCompletedEventArgs e)
        { 

            wc.DownloadDataCompleted -=  OnDownloadComplete;
            AndroidHelpers.LogDebug("Webservice", string.Format("Repsonse recieved a :{0}", NiceName));
            if (RecievedData == null)
            {
                if (e.Error == null)
                {
                    AndroidHelpers.LogDebug("Webservice",string.Format("Repsonse recieved b:{0}", NiceName));
                }
                else
                {
                    AndroidHelpers.LogDebug("Webservice", string.Format("Repsonse Error : {0} : {1}", NiceName, e.Error.Message));
                }
                
                RecievedData = e;
                wc.Dispose();
                OnWebserviceOperationComplete(this, RecievedData);
            }
            
        }
        /// <summary>
        /// Returns true when the stored percentage differs from the last one recorded, and records
        /// it; with no client it always returns true.
        /// </summary>
        private bool CheckProgressChanged()
        {
            if (wc != null)
            {
                if (_webClientProgress == _lastLoggedWebClientProgress)
                {
                    return false;
                }
                else
                {
                    _lastLoggedWebClientProgress = _webClientProgress;
                    return true;
                }
            }
            else
            {
                return true;
            }
        }
        public delegate void WebServiceOperationComplete(object sender, DownloadDataCompletedEventArgs e);
        public delegate void WebServiceProgressChanged(object sender, DownloadProgressChangedEventArgs e);
		
	}
}
