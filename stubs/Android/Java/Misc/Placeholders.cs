// Stand-in of the Android host (Mono.Android) for the AroundMe app: namespaces the app imports but uses nothing from.
namespace Java.Security
{
	public abstract class MessageDigest : Java.Lang.Object
	{
	}
}

namespace Java.Text
{
	public abstract class Format : Java.Lang.Object
	{
	}
}

namespace Java.Util.Concurrent
{
	public interface IExecutor
	{
	}
}

namespace Android.Telephony
{
	public class TelephonyManager : Java.Lang.Object
	{
	}
}

namespace Android.Text
{
	public interface IEditable
	{
	}
}
