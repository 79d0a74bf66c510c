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
			Assert.Equal (7, home.Split ('\n').Count (l => l.Contains ("image=drawable/pager_")));
			string second = WebServiceRun.Device (ws, data, "screen");
			Assert.StartsWith ("SCREEN: Home", second.TrimStart ());
		}
	}
}
