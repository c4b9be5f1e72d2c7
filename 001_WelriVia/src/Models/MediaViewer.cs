using System;
using Xamarin.Forms;

namespace WelriVia.Models
{
    /// <summary>
    /// Media viewer for the photos
    /// </summary>
    public class MediaViewer
    {
        #region
        /// <summary>
        /// Gets or sets the source.
        /// </summary>
        /// <value>The source.</value>
        public ImageSource Source { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="T:WelriVia.Models.MediaViewer"/> is video.
        /// </summary>
        /// <value><c>true</c> if is video; otherwise, <c>false</c>.</value>
        public bool IsVideo { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="T:WelriVia.Models.MediaViewer"/> is audio.
        /// </summary>
        /// <value><c>true</c> if is audio; otherwise, <c>false</c>.</value>
        public bool IsAudio { get; set; }

        /// <summary>
        /// Gets or sets the video path.
        /// </summary>
        /// <value>The video path.</value>
        public string VideoPath { get; set; }

        /// <summary>
        /// Gets or sets the index of viedo.
        /// </summary>
        /// <value>The index.</value>
        public int Index { get; set; }


        /// <summary>
        /// Gets or sets the height of the thumb.
        /// </summary>
        /// <value>The height of the thumb.</value>
        public int ThumbHeightRequest { get; set; }

        #endregion
    }
}
