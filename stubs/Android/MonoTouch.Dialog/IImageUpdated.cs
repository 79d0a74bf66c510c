// Stand-in of MonoTouch.Dialog's image-loader callback interface, for the AroundMe app.
namespace MonoTouch.Dialog.Utilities
{
	public interface IImageUpdated
	{
		void UpdatedImage (System.Uri uri);
	}
}
