/*
 * Turns a non-blank string from markup into a file video source through VideoSource.FromFile.
 * Null, empty or whitespace strings throw instead.
 */
using System;

using Xamarin.Forms;

namespace WelriVia.CustomViews
{
	public class VideoSourceConverter : TypeConverter
	{
		public override object ConvertFromInvariantString(string value)
		{
			if (!string.IsNullOrWhiteSpace(value))
				return VideoSource.FromFile(value);
			throw new InvalidOperationException("Cannot convert null or whitespace to ImageSource");
		}
	}
}
