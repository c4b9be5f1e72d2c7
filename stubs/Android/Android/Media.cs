// Plain stand-in of the Android host: Android.Media. There are no codecs here: the extractor hands
// a file on in chunks as one track, the muxer writes them back as they came, and the retriever
// reads only an MP4's duration and gives a small blank image for a frame.
using System;
using System.Collections.Generic;
using System.IO;
using Android.Graphics;
using Java.Nio;

namespace Android.Media
{
    public enum MuxerOutputType
    {
        Mpeg4 = 0,
        Webm = 1,
        ThreeGpp = 2,
    }

    public enum MediaExtractorSeekTo
    {
        PreviousSync = 0,
        NextSync = 1,
        ClosestSync = 2,
    }

    [Flags]
    public enum MediaExtractorSampleFlags
    {
        None = 0,
        Sync = 1,
        Encrypted = 2,
    }

    [Flags]
    public enum MediaCodecBufferFlags
    {
        None = 0,
        KeyFrame = 1,
        CodecConfig = 2,
        EndOfStream = 4,
    }

    public enum MediaCodecProfileType
    {
        Aacobjectlc = 2,
    }

    public enum MediaCodecCapabilities
    {
        Formatsurface = 0x7F000789,
    }

    public enum MetadataKey
    {
        Duration = 9,
        VideoWidth = 18,
        VideoHeight = 19,
        VideoRotation = 24,
    }

    public class MediaFormat : Java.Lang.Object
    {
        public const string KeyMime = "mime";
        public const string KeyMaxInputSize = "max-input-size";
        public const string KeySampleRate = "sample-rate";
        public const string KeyChannelCount = "channel-count";
        public const string KeyAacProfile = "aac-profile";
        public const string KeyBitRate = "bitrate";
        public const string KeyWidth = "width";
        public const string KeyHeight = "height";
        public const string KeyDurationUs = "durationUs";
        public const string KeyFrameRate = "frame-rate";
        public const string KeyIFrameInterval = "i-frame-interval";
        public const string KeyColorFormat = "color-format";

        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public static MediaFormat CreateAudioFormat(string mime, int sampleRate, int channelCount)
        {
            var format = new MediaFormat();
            format.SetString(KeyMime, mime);
            format.SetInteger(KeySampleRate, sampleRate);
            format.SetInteger(KeyChannelCount, channelCount);
            return format;
        }

        public static MediaFormat CreateVideoFormat(string mime, int width, int height)
        {
            var format = new MediaFormat();
            format.SetString(KeyMime, mime);
            format.SetInteger(KeyWidth, width);
            format.SetInteger(KeyHeight, height);
            return format;
        }

        public bool ContainsKey(string name) => _values.ContainsKey(name);

        public string GetString(string name) => _values.TryGetValue(name, out var v) ? v as string : null;

        public int GetInteger(string name) => _values.TryGetValue(name, out var v)
            ? Convert.ToInt32(v)
            : throw new Java.Lang.RuntimeException("No value for " + name);

        public long GetLong(string name) => _values.TryGetValue(name, out var v)
            ? Convert.ToInt64(v)
            : throw new Java.Lang.RuntimeException("No value for " + name);

        public void SetString(string name, string value) => _values[name] = value;

        public void SetInteger(string name, int value) => _values[name] = value;

        public void SetLong(string name, long value) => _values[name] = value;
    }

    public class MediaCodec : Java.Lang.Object
    {
        public sealed class BufferInfo : Java.Lang.Object
        {
            public int Offset { get; set; }
            public int Size { get; set; }
            public long PresentationTimeUs { get; set; }
            public MediaCodecBufferFlags Flags { get; set; }
        }
    }

    // Hands the file on as a single track in chunks of the reader's buffer, all at time 0.
    public class MediaExtractor : Java.Lang.Object
    {
        byte[] _data;
        int _position;
        int _lastRead;
        bool _selected;

        public void SetDataSource(string path)
        {
            if (!File.Exists(path))
                throw new Java.IO.IOException("Failed to instantiate extractor.");
            _data = File.ReadAllBytes(path);
            _position = 0;
        }

        public int TrackCount => _data == null ? 0 : 1;

        public MediaFormat GetTrackFormat(int index)
        {
            var format = new MediaFormat();
            // The MIME type is always video/avc whatever the file holds, where Android reads the
            // MIME type and the other keys from the container's track.
            format.SetString(MediaFormat.KeyMime, "video/avc");
            format.SetInteger(MediaFormat.KeyMaxInputSize, 64 * 1024);
            var durationMs = Mp4.DurationMs(_data);
            if (durationMs != null)
                format.SetLong(MediaFormat.KeyDurationUs, durationMs.Value * 1000);
            return format;
        }

        public void SelectTrack(int index) => _selected = true;

        /// <summary>
        /// The body is empty, so the read position stays where it is, unlike Android, which moves
        /// the extractor to a sync sample near timeUs.
        /// </summary>
        public void SeekTo(long timeUs, MediaExtractorSeekTo mode)
        {
        }

        /// <summary>
        /// This copies raw file bytes to fill the buffer from offset, where Android copies exactly
        /// one encoded sample of the selected track.
        /// </summary>
        public int ReadSampleData(ByteBuffer byteBuf, int offset)
        {
            if (!_selected || _position >= _data.Length)
            {
                _lastRead = 0;
                return -1;
            }
            var count = Math.Min(byteBuf.Capacity() - offset, _data.Length - _position);
            Array.Copy(_data, _position, byteBuf.Array, offset, count);
            _lastRead = count;
            return count;
        }

        /// <summary>
        /// This is always 0, unlike Android, which gives the current sample's time in microseconds,
        /// or -1 when no sample is left.
        /// </summary>
        public long SampleTime => 0;

        public int SampleTrackIndex => 0;

        public MediaExtractorSampleFlags SampleFlags => _position == 0 ? MediaExtractorSampleFlags.Sync : MediaExtractorSampleFlags.None;

        public bool Advance()
        {
            _position += _lastRead;
            _lastRead = 0;
            return _position < _data.Length;
        }

        public void Release()
        {
            _data = null;
        }
    }

    // Writes the samples it is given into the output file, in order.
    public class MediaMuxer : Java.Lang.Object
    {
        readonly string _path;
        FileStream _output;
        int _tracks;
        bool _started;

        public MediaMuxer(string path, MuxerOutputType format)
        {
            _path = path;
            _output = new FileStream(path, FileMode.Create, FileAccess.Write);
        }

        public int AddTrack(MediaFormat format)
        {
            if (_started)
                throw new Java.Lang.IllegalStateException("Muxer is already started");
            return _tracks++;
        }

        /// <summary>
        /// The hint is ignored here, while Android records the rotation in the output file.
        /// </summary>
        public void SetOrientationHint(int degrees)
        {
        }

        public void Start()
        {
            if (_tracks == 0)
                throw new Java.Lang.IllegalStateException("Failed to start the muxer");
            _started = true;
        }

        /// <summary>
        /// The track index and the time and flags in bufferInfo are ignored, and the bytes go
        /// straight to the file with no MP4 container around them, which Android would write.
        /// </summary>
        public void WriteSampleData(int trackIndex, ByteBuffer byteBuf, MediaCodec.BufferInfo bufferInfo)
        {
            if (!_started)
                throw new Java.Lang.IllegalStateException("Can't write, muxer is not started");
            _output.Write(byteBuf.Array, bufferInfo.Offset, bufferInfo.Size);
        }

        public void Stop()
        {
            if (!_started)
                throw new Java.Lang.IllegalStateException("Can't stop due to wrong state.");
            _started = false;
            _output.Flush();
        }

        public void Release()
        {
            _output?.Dispose();
            _output = null;
        }
    }

    public class MediaMetadataRetriever : Java.Lang.Object
    {
        byte[] _data;

        public void SetDataSource(string path)
        {
            if (!File.Exists(path))
                throw new Java.Lang.IllegalArgumentException("The file does not exist: " + path);
            var data = File.ReadAllBytes(path);
            if (data.Length == 0)
                throw new Java.Lang.RuntimeException("setDataSource failed: status = 0x80000000");
            _data = data;
        }

        public string ExtractMetadata(MetadataKey keyCode)
        {
            if (_data == null)
                throw new Java.Lang.IllegalStateException("No data source");
            var durationMs = Mp4.DurationMs(_data);
            switch (keyCode)
            {
                case MetadataKey.Duration:
                    return durationMs?.ToString();
                // The rotation is always "0" once a movie header is found, where Android reads the
                // rotation stored in the file; width and height give null here, though Android
                // reports them for a video.
                case MetadataKey.VideoRotation:
                    return durationMs == null ? null : "0";
                default:
                    return null;
            }
        }

        // Frames are not decoded here: every frame is a small blank image.
        public Bitmap GetFrameAtTime(long timeUs)
        {
            if (_data == null)
                throw new Java.Lang.IllegalStateException("No data source");
            return new Bitmap(ImageBytes.BlankPng(8, 8), 8, 8);
        }

        public void Release()
        {
            _data = null;
        }
    }

    public class ExifInterface : Java.Lang.Object
    {
        public const string TagOrientation = "Orientation";

        public ExifInterface(string filename)
        {
            if (!File.Exists(filename))
                throw new Java.IO.IOException("The file does not exist: " + filename);
        }

        // EXIF tags are not read here: each attribute has its default value.
        public int GetAttributeInt(string tag, int defaultValue) => defaultValue;

        /// <summary>
        /// This is always null, where Android gives the tag's value as read from the file.
        /// </summary>
        public string GetAttribute(string tag) => null;
    }

    static class Mp4
    {
        // The movie header's duration in ms, or null when there is none.
        public static long? DurationMs(byte[] d)
        {
            if (d == null)
                return null;
            for (var i = 4; i + 4 < d.Length; i++)
            {
                if (d[i] != 'm' || d[i + 1] != 'v' || d[i + 2] != 'h' || d[i + 3] != 'd')
                    continue;
                var p = i + 4;
                if (p + 32 > d.Length)
                    return null;
                var version = d[p];
                long timescale, duration;
                if (version == 1)
                {
                    timescale = U32(d, p + 20);
                    duration = (U32(d, p + 24) << 32) | U32(d, p + 28);
                }
                else
                {
                    timescale = U32(d, p + 12);
                    duration = U32(d, p + 16);
                }
                return timescale == 0 ? (long?)null : duration * 1000 / timescale;
            }
            return null;
        }

        static long U32(byte[] b, int i) => ((long)b[i] << 24) | ((long)b[i + 1] << 16) | ((long)b[i + 2] << 8) | b[i + 3];
    }
}
