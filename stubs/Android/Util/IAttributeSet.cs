// Stand-in of the Android host (Mono.Android) for the AroundMe app: the attributes of a layout element.
namespace Android.Util
{
	public interface IAttributeSet
	{
		// The value as written in the layout (e.g. "@string/x", "fill_parent"), or null.
		string GetAttributeValue (string namespaceUri, string attribute);
	}
}
