// Stand-in of the Android host (Mono.Android) for the AroundMe app: a file path.
namespace Java.IO
{
	public class File : Java.Lang.Object
	{
		public File (string path)
		{
			Path = path;
		}

		public string Path { get; private set; }
		public string AbsolutePath { get { return System.IO.Path.GetFullPath (Path); } }
	}
}
