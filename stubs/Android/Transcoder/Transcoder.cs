// Plain stand-in of the MP4 transcoder binding (Net.Ypresto.Androidtranscoder, Xamarin.MP4Transcoder).
// There are no codecs here: a conversion copies the input file to the output file.
using System;
using System.IO;
using System.Threading.Tasks;
using Android.Media;

namespace Net.Ypresto.Androidtranscoder.Format
{
    public interface IMediaFormatStrategy
    {
        MediaFormat CreateVideoOutputFormat(MediaFormat inputFormat);

        MediaFormat CreateAudioOutputFormat(MediaFormat inputFormat);
    }
}

namespace Xamarin.MP4Transcoder
{
    public sealed class Transcoder
    {
        readonly Net.Ypresto.Androidtranscoder.Format.IMediaFormatStrategy _strategy;

        Transcoder(Net.Ypresto.Androidtranscoder.Format.IMediaFormatStrategy strategy)
        {
            _strategy = strategy;
        }

        public static Transcoder For(Net.Ypresto.Androidtranscoder.Format.IMediaFormatStrategy strategy) => new Transcoder(strategy);

        // Completes when the output is written; progress, if given, gets 0 to 1.
        public Task ConvertAsync(Java.IO.File inputFile, Java.IO.File outputFile, Action<double> onProgress)
        {
            return Task.Run(() =>
            {
                onProgress?.Invoke(0);
                File.Copy(inputFile.CanonicalPath, outputFile.CanonicalPath, true);
                onProgress?.Invoke(1);
            });
        }
    }
}
