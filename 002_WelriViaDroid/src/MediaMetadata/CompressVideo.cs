/*
 * Prepares picked videos for storage. PrepareVideoToCompress checks the duration with
 * IsVideoLengthLong and cuts clips longer than 120 s with Trim, which copies samples one by one
 * from a MediaExtractor into a MediaMuxer. The trimmed or original file is then transcoded with
 * For480x360Format into a tick-named .mp4 under DALVIRIAMedia. Failures in the length check, the
 * trim or the transcode come back as the strings "Cant read file", "File error" or "Compress
 * failed" instead of exceptions. Trim deletes its input once the mux succeeds, and the final step
 * deletes whichever file was transcoded, so the caller's original file is consumed.
 * CompressVideoDeflate is a separate path that writes a Deflate copy.
 */
using Android.Media;
using Net.Ypresto.Androidtranscoder.Format;
using System;
using Android.App;
using Android.Content;
using WelriVia.Helpers;
using WelriVia.Interfaces;
using System.Collections.Generic;
using File = System.IO.File;
using Java.Nio;
using System.Threading.Tasks;
using System.IO;
using System.IO.Compression;

[assembly: Xamarin.Forms.Dependency(typeof(WelriVia.Droid.MediaMetadata.CompressVideo))]
namespace WelriVia.Droid.MediaMetadata
{
    /// <summary>
    /// Trims videos longer than two minutes to their first 120 seconds, then transcodes them to
    /// 480x360 H.264 in the DALVIRIAMedia folder.
    /// </summary>
    public class CompressVideo : ICompressVideo
    {
        /// <summary>
        /// Returns the output path on success, so callers must compare the result against the error
        /// strings before treating it as a path.
        /// </summary>
        public async Task<string> PrepareVideoToCompress(string inputPath)
        {
            string path;

            try
            {
                // IsVideoLengthLong throws with the message "Cant read file" for a missing or
                // unreadable file, which the catch below matches.
                if (IsVideoLengthLong(inputPath))
                {
                    // The range 0 to 120000 ms keeps the first two minutes, and the trimmed copy
                    // is written as trimmed_<name> beside the input.
                    path = await Trim(0, 120000, inputPath);

                }
                else
                {
                    path = inputPath;

                }

            }
            catch (Exception e)
            {
                // Only the exact message from IsVideoLengthLong maps to "Cant read file". Other
                // failures, such as a malformed source rethrown by Trim, become "File error".
                if (e.Message == "Cant read file")
                {
                    return "Cant read file";
                }

                return "File error";

            }

            var dalviRiaMedia = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "DALVIRIAMedia");

            if (!Directory.Exists(dalviRiaMedia))
            {

                Directory.CreateDirectory(dalviRiaMedia);
            }

            // The output name is the DateTime.Now.Ticks digits plus ".mp4".
            dalviRiaMedia = Path.Combine(dalviRiaMedia, DateTime.Now.Ticks.ToString() + ".mp4");

            Java.IO.File inputFile = new Java.IO.File(path);

            Java.IO.File outputFile = new Java.IO.File(dalviRiaMedia);

            try
            {
                // No progress listener is passed. The strategy decides the output formats, and the
                // transcoder runs to completion before the next step.
                await Xamarin.MP4Transcoder.Transcoder
                           .For(new For480x360Format()).ConvertAsync(inputFile, outputFile, null);
            }
            catch (Exception e)
            {
                return "Compress failed";
            }

            // Runs only after a successful transcode, and removes either the trimmed copy or the
            // caller's original file.
            File.Delete(inputFile.CanonicalPath);

            return outputFile.CanonicalPath;
        }

        /// <summary>
        /// Copies audio and video samples from startMs to endMs into a new MP4 without re-encoding.
        /// If endMs is zero or less, there is no end limit. A failed mux throws.
        /// </summary>
        public async Task<string> Trim(int startMs, int endMs, string inputPath)
        {
            MediaExtractor extractor = new MediaExtractor();
            extractor.SetDataSource(inputPath);
            int trackCount = extractor.TrackCount;
            string path = GetOutputPath(inputPath);
            MediaMuxer muxer = new MediaMuxer(path, MuxerOutputType.Mpeg4);

            // Maps extractor track numbers to muxer track numbers, because the muxer numbers
            // tracks in AddTrack order. For example, video at 0, subtitles at 1 and audio at 2
            // give {0:0, 2:1}.
            Dictionary<int, int> indexDict = new Dictionary<int, int>(trackCount);

            int maxBufferSize = -1;

            for (int i = 0; i < trackCount; i++)
            {
                MediaFormat format = extractor.GetTrackFormat(i);
                string mime = format.GetString(MediaFormat.KeyMime);

                bool selectCurrentTrack = false;

                // Only audio and video tracks are selected. The extractor yields samples only from
                // selected tracks, so the indexDict lookup in the copy loop finds only keys added
                // here.
                if (mime.StartsWith("audio/"))
                {
                    selectCurrentTrack = true;
                }
                else if (mime.StartsWith("video/"))
                {
                    selectCurrentTrack = true;
                }

                if (selectCurrentTrack)
                {
                    extractor.SelectTrack(i);
                    int dstIndex = muxer.AddTrack(format);
                    indexDict.Add(i, dstIndex);

                    if (format.ContainsKey(MediaFormat.KeyMaxInputSize))
                    {
                        var bufferSize = format.GetInteger(MediaFormat.KeyMaxInputSize);
                        // Keeps the largest declared max input size, so the single shared buffer
                        // fits a sample from any selected track. For example, sizes of 8192 and
                        // 400000 give 400000.
                        maxBufferSize = bufferSize > maxBufferSize ? bufferSize : maxBufferSize;
                    }
                }
            }
            if (maxBufferSize < 0)
            {
                // This fallback is used only when no selected track reports KeyMaxInputSize; it
                // holds a whole video sample.
                maxBufferSize = 1024 * 1024;
            }

            MediaMetadataRetriever meta = new MediaMetadataRetriever();
            meta.SetDataSource(inputPath);
            // The rotation tag is copied as an orientation hint so the output plays the same way
            // up. MediaMuxer accepts the hint only before Start.
            string degrees = meta.ExtractMetadata(MetadataKey.VideoRotation);
            meta.Release();
            if (degrees != null)
            {
                int rotation = int.Parse(degrees);
                if (rotation >= 0)
                {
                    muxer.SetOrientationHint(rotation);
                }
            }

            if (startMs > 0)
            {
                // SeekTo takes microseconds, e.g. a startMs of 5000 becomes 5,000,000. ClosestSync
                // snaps to a sync frame, so the cut can start slightly away from startMs.
                extractor.SeekTo(startMs * 1000, MediaExtractorSeekTo.ClosestSync);
            }

            // The offset stays 0, so each sample is read into the start of the same buffer and
            // written out before the next read overwrites it.
            int offset = 0;
            int trackIndex = -1;
            ByteBuffer dstBuf = ByteBuffer.Allocate(maxBufferSize);
            MediaCodec.BufferInfo bufferInfo = new MediaCodec.BufferInfo();

            try
            {
                muxer.Start();
                // The copy loop runs on a thread-pool thread. It is awaited before Stop, so the
                // muxer is never stopped mid-write.
                await Task.Run(() =>
                {
                    while (true)
                    {
                        bufferInfo.Offset = offset;
                        bufferInfo.Size = extractor.ReadSampleData(dstBuf, offset);

                        // A negative size from ReadSampleData means no samples are left.
                        if (bufferInfo.Size < 0)
                        {
                            bufferInfo.Size = 0;
                            break;
                        }
                        else
                        {
                            bufferInfo.PresentationTimeUs = extractor.SampleTime;
                            // The limit is compared in microseconds, e.g. an endMs of 120000
                            // becomes 120,000,000. A sample exactly at the limit is kept, and the
                            // first sample past it ends the copy for every track.
                            if (endMs > 0 && bufferInfo.PresentationTimeUs > (endMs * 1000))
                            {
                                System.Console.WriteLine("The current sample is over the trim end time.");
                                break;
                            }
                            else
                            {
                                // Sync samples must be flagged as key frames for the muxer. The
                                // extractor's flag type differs from the codec's, so it is
                                // converted here.
                                bufferInfo.Flags = ConvertMediaExtractorSampleFlagsToMediaCodecBufferFlags(extractor.SampleFlags);
                                trackIndex = extractor.SampleTrackIndex;
                                muxer.WriteSampleData(indexDict[trackIndex], dstBuf, bufferInfo);
                                extractor.Advance();
                            }
                        }
                    }
                });

                // Stop finalizes the MP4, and the input is deleted only after that, so a failed
                // mux leaves the source file in place.
                muxer.Stop();

                File.Delete(inputPath);
            }
            catch (Java.Lang.IllegalStateException ise)
            {
                // The source video file is malformed
                System.Console.WriteLine("The source video file is malformed");
                // The exception is rethrown after logging, and PrepareVideoToCompress turns it
                // into "File error".
                throw;
            }
            finally
            {
                // Releasing in finally frees the native extractor and muxer whether the copy
                // succeeded, failed or threw.
                muxer.Release();
                extractor.Release();
            }
            return path;
        }

        // generates the output file that the trimmed media track will be written to.
        // this example just puts a "trimmed_" string in front of the original file name.
        string GetOutputPath(string inputPath)
        {
            // Example: "/data/clip.mp4" gives "/data/trimmed_clip.mp4". An existing file with that
            // name is the muxer's target.
            string fileName = Path.GetFileName(inputPath);
            return Path.Combine(Path.GetDirectoryName(inputPath), "trimmed_" + fileName);
        }

        /// <summary>
        /// Returns true only when the Duration metadata, in milliseconds, exceeds 120 whole
        /// seconds.
        /// </summary>
        public bool IsVideoLengthLong(string url)
        {
            MediaMetadataRetriever retriever = new MediaMetadataRetriever();
            Java.IO.File file = new Java.IO.File(url);
            if (!file.Exists())
            {
                // A missing path can't be read.
                throw new Exception("Cant read file");
            }

            try
            {
                retriever.SetDataSource(file.CanonicalPath);
                string duration = retriever.ExtractMetadata(MetadataKey.Duration);
                var time = Convert.ToInt32(duration);
                // Integer division truncates, so 120999 ms gives 120 s and counts as short, while
                // 121000 ms gives 121 s and counts as long. A missing duration converts to 0 and
                // counts as short.
                var seconds = time / 1000;

                if (seconds > 120)
                {
                    return true;
                }

                return false;

            }
            catch (Exception e)
            {
                // Every retrieval or parse failure is rethrown with the same message, so the
                // caller's string match reports it as "Cant read file".
                throw new Exception("Cant read file");
            }
            finally
            {
                // The retriever is released on every path, including both throws.
                retriever.Release();
            }
        }

        /// <summary>
        /// Maps one extractor flag value to a codec buffer flag. Sync and Encrypted both map to
        /// KeyFrame.
        /// </summary>
        MediaCodecBufferFlags ConvertMediaExtractorSampleFlagsToMediaCodecBufferFlags(MediaExtractorSampleFlags mediaExtractorSampleFlag)
        {
            switch (mediaExtractorSampleFlag)
            {
                case MediaExtractorSampleFlags.None:
                    {
                        return MediaCodecBufferFlags.None;
                    }
                case MediaExtractorSampleFlags.Sync:
                    {
                        return MediaCodecBufferFlags.KeyFrame;
                    }
                case MediaExtractorSampleFlags.Encrypted:
                    {
                        return MediaCodecBufferFlags.KeyFrame;
                    }
            }

            // A combined or other flag value ends here. Thrown inside the copy loop, it passes
            // through Trim's finally and leaves the muxer unstopped.
            throw new NotImplementedException("ConvertMediaExtractorSampleFlagsToMediaCodecBufferFlags");
        }

        /// <summary>
        /// Writes a Deflate-compressed copy next to the input as path + ".cmp". A failed copy
        /// returns "Compress failed".
        /// </summary>
        public async Task<string> CompressVideoDeflate(string path)
        {
            Context context = Application.Context;

            var dalviRiaMedia = context.GetExternalFilesDir(null).Path;

            if (!Directory.Exists(dalviRiaMedia))
            {

                Directory.CreateDirectory(dalviRiaMedia);
            }

            dalviRiaMedia = Path.Combine(dalviRiaMedia, DateTime.Now.Ticks.ToString() + ".cmp");

            FileInfo fileToCompress = new FileInfo(path);
            // The compressed output sits beside the input with ".cmp" appended, e.g. clip.mp4
            // becomes clip.mp4.cmp. Create overwrites any existing file of that name.
            FileInfo cmp = new FileInfo(fileToCompress.FullName + ".cmp");

            // The streams are disposed innermost first, so the DeflateStream flushes its remaining
            // compressed bytes before the file stream closes. This also happens on the early
            // return.
            using (FileStream originalFileStream = fileToCompress.OpenRead())
            using (FileStream compressedFileStream = cmp.Create())
            using (DeflateStream deflateStream = new DeflateStream(compressedFileStream, CompressionMode.Compress))
            {
                try
                {
                    // Only copy failures are caught. Failures while opening the input or creating
                    // the output propagate to the caller.
                    originalFileStream.CopyTo(deflateStream);
                }
                catch (Exception e)
                {
                    return "Compress failed";
                }
            }

            return "Success";
        }

        /// <summary>
        /// Compress video to 480 x 360 (H.264)
        /// </summary>
        public class For480x360Format : Java.Lang.Object, IMediaFormatStrategy
        {
            /**
             * Constant signifying that the output bitrate and sampling rate should the same
             * as the input.
             */
            public static int AUDIO_BITRATE_AS_IS = -1;

            /**
             * Constant signifying that the output audio channel count should be the same
             * as the input.
             */
            public static int AUDIO_CHANNELS_AS_IS = -1;

            static int LONGER_LENGTH = 480;
            static int SHORTER_LENGTH = 360;
            /// <summary>
            /// 120,000,000 microseconds is 120 seconds, written into each output format as its
            /// duration.
            /// </summary>
            static long VIDEO_DURATION = 120000000;
            /// <summary>
            /// 800 × 1000 = 800,000 bits per second.
            /// </summary>
            static int DEFAULT_VIDEO_BITRATE = 800 * 1000;

            /// <summary>
            /// Per-instance targets set by the constructors. An audio value of -1 means "keep as
            /// input".
            /// </summary>
            int mVideoBitrate;
            int mAudioBitrate;
            int mAudioChannels;
            long mVideoDuration;

            /**
             * Default constructor, forcing resolution to 480 x 360.
             * Also sets the bitrate to 800 kbit/s, and the audio to not be changed.
             */
            public For480x360Format()
            {
                mVideoBitrate = DEFAULT_VIDEO_BITRATE;
                mAudioBitrate = AUDIO_BITRATE_AS_IS;
                mAudioChannels = AUDIO_CHANNELS_AS_IS;
                mVideoDuration = VIDEO_DURATION;

            }

            /**
             * Constructor with additional bitrate argument, forcing resolution to 480 x 360.
             * Also sets the audio to not be changed.
             *
             * @param videoBitrate Target video bitrate, in bits per second.
             */
            public For480x360Format(int videoBitrate)
            {
                mVideoBitrate = videoBitrate;
                mAudioBitrate = AUDIO_BITRATE_AS_IS;
                mAudioChannels = AUDIO_CHANNELS_AS_IS;
                mVideoDuration = VIDEO_DURATION;

            }

            /**
             * Constructor with full customization options, forcing resolution to 480 x 360.
             *
             * @param videoBitrate Target video bitrate, in bits per second.
             * @param audioBitrate Target audio bitrate, in bits per second.
             * @param audioChannels Target audio channel count.
             */
            public For480x360Format(int videoBitrate, int audioBitrate, int audioChannels)
            {
                mVideoBitrate = videoBitrate;
                mAudioBitrate = audioBitrate;
                mAudioChannels = audioChannels;
                mVideoDuration = VIDEO_DURATION;

            }

            public MediaFormat CreateAudioOutputFormat(MediaFormat inputFormat)
            {
                // If either audio setting is left at -1, no audio output format is built. The
                // default constructor sets both to -1.
                if (mAudioBitrate == AUDIO_BITRATE_AS_IS || mAudioChannels == AUDIO_CHANNELS_AS_IS)
                    return null;

                // The sample rate is copied from the input, and the output is AAC-LC at the chosen
                // channel count and bitrate.
                MediaFormat format = MediaFormat.CreateAudioFormat("audio/mp4a-latm",
                        inputFormat.GetInteger(MediaFormat.KeySampleRate), mAudioChannels);
                format.SetInteger(MediaFormat.KeyAacProfile, (int)MediaCodecProfileType.Aacobjectlc);
                format.SetInteger(MediaFormat.KeyBitRate, mAudioBitrate);
                return format;
            }

            public MediaFormat CreateVideoOutputFormat(MediaFormat inputFormat)
            {
                var width = inputFormat.GetInteger(MediaFormat.KeyWidth);

                var height = inputFormat.GetInteger(MediaFormat.KeyHeight);

                var times = inputFormat.GetLong(MediaFormat.KeyDurationUs);

                int longer;
                int shorter;
                int outWidth;
                int outHeight;
                // The orientation picks the output shape. For example, 1920x1080 gives longer
                // 1920, shorter 1080 and output 480x360, while 1080x1920 gives 360x480. A square
                // input counts as landscape.
                if (width >= height)
                {
                    longer = width;
                    shorter = height;
                    outWidth = LONGER_LENGTH;
                    outHeight = SHORTER_LENGTH;
                }
                else
                {
                    shorter = width;
                    longer = height;
                    outWidth = SHORTER_LENGTH;
                    outHeight = LONGER_LENGTH;
                }

                // A source whose shorter side is 360 or less, e.g. 640x360, gets no video format.
                if (shorter <= SHORTER_LENGTH)
                {
                    // stub, no transcoding video.
                    return null;
                }

                // The output is H.264 at 480x360 or 360x480, so it is always 4:3 whatever the
                // input's shape.
                MediaFormat format = MediaFormat.CreateVideoFormat("video/avc", outWidth, outHeight);
                format.SetInteger(MediaFormat.KeyBitRate, mVideoBitrate);
                format.SetLong(MediaFormat.KeyDurationUs, mVideoDuration);
                // 25 fps with a key frame every 3 seconds. The surface color format means the
                // encoder takes its input from a Surface, not from byte buffers.
                format.SetInteger(MediaFormat.KeyFrameRate, 25);
                format.SetInteger(MediaFormat.KeyIFrameInterval, 3);
                format.SetInteger(MediaFormat.KeyColorFormat, (int)MediaCodecCapabilities.Formatsurface);
                return format;
            }
        }
    }
}
