/*
 * Runs the app's first-start download through device sessions and checks what the user sees. A
 * download shows the Update screen and then Home, and a cancel closes the app. A failed download
 * ends in the error dialog, and no network gives the no-connection dialog; OK on either closes the
 * app. Each test starts from a new data folder.
 */
using Xunit;

namespace AroundMe.Tests
{
	public class UpdateJobsTests
	{
		[Fact]
		public void FirstDownloadShowsOneSlidePerHomeSlideThenASecondStartGoesStraightHome ()
		{
			using var ws = new WebServiceRun (200);
			string data = WebServiceRun.NewDataFolder ();
			string first = WebServiceRun.Device (ws, data, "screen", "wait", "screen");
			Assert.Contains ("SCREEN: Update", first);
			string home = first.Substring (first.LastIndexOf ("SCREEN: Home"));
			// Home shows one pager image for each home slide, seven in the downloaded data.
			Assert.Equal (7, home.Split ('\n').Count (l => l.Contains ("image=drawable/pager_")));
			string second = WebServiceRun.Device (ws, data, "screen");
			// A second run in the same folder opens straight on Home.
			Assert.StartsWith ("SCREEN: Home", second.TrimStart ());
		}

		[Fact]
		public void CancellingTheFirstDownloadClosesTheAppAndTheNextStartDownloadsAgain ()
		{
			using var ws = new WebServiceRun (800);
			string data = WebServiceRun.NewDataFolder ();
			// Cancel is tapped 1.5 s in, before the download has finished.
			string run = WebServiceRun.Device (ws, data, "wait 1.5", "tap btnProgressCancel", "wait 3", "dialog ok");
			Assert.Contains ("TOAST: Update cancelled", run);
			Assert.Contains ("DIALOG: Download cancelled", run);
			Assert.EndsWith ("APP: finished", run.Trim ());
			// Nothing was kept, so the next start shows the Update screen again.
			Assert.Contains ("SCREEN: Update", WebServiceRun.Device (ws, data, "wait 1", "screen"));
		}

		[Fact]
		public void AnUnreachableWebServiceEndsInTheErrorDialogWhoseOkClosesTheApp ()
		{
			string run = WebServiceRun.Device (null, WebServiceRun.NewDataFolder (), "wait 30", "dialog ok");
			Assert.Contains ("DIALOG: Error | The app data could not be downloaded", run);
			Assert.EndsWith ("APP: finished", run.Trim ());
		}

		[Fact]
		public void NoNetworkOnFirstStartShowsTheNotConnectedDialogWhoseOkClosesTheApp ()
		{
			// The text added to the folder argument closes its quoted value and passes one more
			// option that turns the network off.
			string run = WebServiceRun.Device (null, WebServiceRun.NewDataFolder () + "\" --network \"off", "wait 5", "dialog ok");
			Assert.Contains ("DIALOG: No connection", run);
			Assert.EndsWith ("APP: finished", run.Trim ());
		}
	}
}
