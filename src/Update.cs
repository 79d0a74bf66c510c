/*
 * Activity shown while the UpdateManager singleton runs a data update. It subscribes to the
 * manager's progress, complete and dialog events and mirrors progress as a spinner or percentage
 * bar. It lets the user cancel and blocks Back while an update runs. On completion or a dialog it
 * unsubscribes all three handlers, then returns Ok, or Canceled when the dialog's OK is pressed.
 */
using System;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Util;
using Dialog = Android.App.Dialog;


namespace AroundMe
{
    [Activity(Label = "Update", Theme="@android:style/Theme.NoTitleBar")]
    public class Update : Activity
    {
        private ProgressBar _progressUndefined;
        private ProgressBar _progressDefined;
        private TextView _tvProgress;
        private LinearLayout _llProgress;
        private ImageView _btnCancel;
        private ImageView _ivLoading;


        private UpdateManager _updateManager;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate (bundle);
			if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat) 
			{
				RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;
			}
			AndroidHelpers.LogDebug("Home", "Starting Update Activity");
			SetContentView(Resource.Layout.UpdateScreen);
			
			// Set after the layout, this replaces the portrait request made above, so the screen
			// ignores the sensor until UpdateComplete restores it.
			RequestedOrientation = Android.Content.PM.ScreenOrientation.Nosensor;
			_llProgress = FindViewById<LinearLayout>(Resource.Id.llProgress);
			_progressDefined = FindViewById<ProgressBar>(Resource.Id.progress_horizontal);
			_progressUndefined = FindViewById<ProgressBar>(Resource.Id.progress_circular);
			_tvProgress = FindViewById<TextView>(Resource.Id.tvProgression);
			_btnCancel = FindViewById<ImageView>(Resource.Id.btnProgressCancel);
			_ivLoading = FindViewById<ImageView>(Resource.Id.ivloading);
			_ivLoading.SetImageResource(Resource.Drawable.launch_screen);

			_updateManager = UpdateManager.GetInstance();
			_updateManager.onUpdateProgressChanged += new UpdateManager.UpdateProgressChanged(UpdateProgress);
			_updateManager.onUpdateComplete += new UpdateManager.UpdateComplete(UpdateComplete);
			_updateManager.onShowDialog += new UpdateManager.ShowDialog(ShowDialog);
			// A check that failed before this screen listened (no network) is made again, so its
			// dialog reaches the user.
			if (_updateManager.DataUpdateStatus == UpdateManager.UpdateStatus.Failed) {
				_updateManager.CheckCacheAge();
			}

			// cancelUpdate runs on a pool thread; the button is disabled first so repeated taps do
			// not queue more cancels, and toasts are posted back to the UI thread.
			_btnCancel.Click += (sender, e) =>  {
				ThreadPool.QueueUserWorkItem((object state) => {
				RunOnUiThread(() => {((ImageView) sender).Enabled = false;});
                bool result = _updateManager.cancelUpdate();
                if (result == true)
                {

                    this.RunOnUiThread(() => { Toast.MakeText(this, "Update cancelled", ToastLength.Short).Show(); });
                    
                }
                else                {
                    
                    this.RunOnUiThread(() => { Toast.MakeText(this, "Could not cancel update", ToastLength.Short).Show(); });
                    
                }
				});
            };

			_llProgress.Visibility = ViewStates.Visible;
			if (AndroidHelpers.GetScreenOrientation() == ScreenOrientation.Landscape) {
				_ivLoading.SetScaleType(ImageView.ScaleType.CenterInside);
			}
		}
		
		/// <summary>
		/// Back is ignored while an update runs, so the user cannot leave without the result being
		/// set.
		/// </summary>
		public override void OnBackPressed ()
		{
			if (!UpdateManager.IsUpdating) {
				base.OnBackPressed();
			}
		}
    
        /// <summary>
        /// Manager events may arrive off the UI thread, so every view change is posted with
        /// RunOnUiThread.
        /// </summary>
        protected void UpdateProgress (object sender, UpdateManager.UpdateProgressChangedEvenArgs e) {
            if (_llProgress.Visibility == ViewStates.Gone || _llProgress.Visibility == ViewStates.Invisible) 
            {
                RunOnUiThread(() => {_llProgress.Visibility = ViewStates.Visible; });
                
            }

            // undetermined progress
            if (e.ProgressPercentage == -1) {
                this.RunOnUiThread(() => {
                    _progressDefined.Visibility = ViewStates.Gone;
                    _progressUndefined.Visibility = ViewStates.Visible;
                    _tvProgress.Text = e.UpdateStageDisplay;
                });
            } else {
                    this.RunOnUiThread(() => 
                                       {
                        _progressDefined.Visibility = ViewStates.Visible;
                        _progressUndefined.Visibility = ViewStates.Gone;
                        _progressDefined.Max = 100;
                        _progressDefined.Progress = (int) e.ProgressPercentage;
                        _tvProgress.Text = e.UpdateStageDisplay;
                    });
                }

            // The cancel button is only toggled between Visible and Invisible; a Gone button is
            // never shown again here.
            if ((e.CanCancel == true) && (_btnCancel.Visibility == ViewStates.Invisible)) 
            {
                RunOnUiThread(() => {_btnCancel.Visibility = ViewStates.Visible; });
                
            }
            else if ((e.CanCancel == false) && (_btnCancel.Visibility == ViewStates.Visible)) 
            {
                RunOnUiThread(() => {_btnCancel.Visibility = ViewStates.Invisible; });
            }

        }

        protected void UpdateComplete(object sender, UpdateManager.UpdateCompleteEventArgs e)
        {
			// The manager is a singleton that outlives this activity, so handlers are removed
			// before finishing to stop it from calling a finished screen.
			_updateManager.onUpdateComplete -= UpdateComplete;
			_updateManager.onUpdateProgressChanged -= UpdateProgress;
			_updateManager.onShowDialog -= ShowDialog;
			Log.Info("Home", "Updatecomplete hit");
			this.RequestedOrientation = Android.Content.PM.ScreenOrientation.Sensor;
				this.SetResult(Result.Ok);
				this.Finish();
			
        }


        /// <summary>
        /// Handlers are removed here too, so no progress update or completion replaces the dialog
        /// once it shows.
        /// </summary>
        protected void ShowDialog(object sender, UpdateManager.ShowDialogEventArgs e)
        {
			_updateManager.onUpdateComplete -= UpdateComplete;
			_updateManager.onUpdateProgressChanged -= UpdateProgress;
			_updateManager.onShowDialog -= ShowDialog;
			AlertDialog.Builder builder = new AlertDialog.Builder(this);
            builder.SetMessage(e.Message);
            if (! string.IsNullOrEmpty(e.Title))
            {
                builder.SetTitle(e.Title);
            }
            // Without QuitOnClick the dialog gets no button and the activity stays open with no
            // result set.
            if (e.QuitOnClick)
            {

                builder.SetPositiveButton(Resource.String.OKText, delegate(object clickSender, DialogClickEventArgs clickE) 
                    {
                    Intent intent = new Intent();
                        // Canceled, unlike the Ok set in UpdateComplete, tells the caller the
                        // update did not finish.
                        this.SetResult(Result.Canceled, intent);
                        this.Finish();
                    });
            }

            this.RunOnUiThread(() => builder.Show());
        }
    }
}
