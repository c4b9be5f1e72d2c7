
/*
 * Abstract base for video sources. Its type converter lets a string in markup become a file-backed
 * source.
 */
using Xamarin.Forms;

namespace WelriVia.CustomViews
{
	[TypeConverter(typeof(VideoSourceConverter))]
	public abstract class VideoSource : Element
	{
		protected VideoSource()
		{

		}

		public static VideoSource FromFile(string file)
			=> new FileVideoSource { File = file };
	}
}
