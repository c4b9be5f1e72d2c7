// Plain stand-in of the Android host: Android.Graphics and its Drawables. Nothing is decoded or
// drawn: a Bitmap keeps the bytes of the image it was read from.
using System;
using System.IO;
using System.IO.Compression;

namespace Android.Graphics
{
    public struct Color
    {
        public Color(byte r, byte g, byte b, byte a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public Color(int r, int g, int b, int a) : this((byte)r, (byte)g, (byte)b, (byte)a)
        {
        }

        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public int ToArgb() => (A << 24) | (R << 16) | (G << 8) | B;

        public override string ToString() => $"Color [A={A}, R={R}, G={G}, B={B}]";
    }

    public class Paint : Java.Lang.Object
    {
        public Color Color { get; set; }

        public float StrokeWidth { get; set; }

        public Style CurrentStyle { get; private set; } = Style.Fill;

        public void SetStyle(Style style) => CurrentStyle = style;

        public sealed class Style : Java.Lang.Object
        {
            Style(string name)
            {
                Name = name;
            }

            public string Name { get; }

            public static Style Fill { get; } = new Style("FILL");
            public static Style Stroke { get; } = new Style("STROKE");
            public static Style FillAndStroke { get; } = new Style("FILL_AND_STROKE");

            public override string ToString() => Name;
        }
    }

    public class RectF : Java.Lang.Object
    {
        public RectF() { }

        public RectF(float left, float top, float right, float bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public float Left { get; set; }
        public float Top { get; set; }
        public float Right { get; set; }
        public float Bottom { get; set; }
    }

    public class Matrix : Java.Lang.Object
    {
        internal float Rotation { get; private set; }

        /// <summary>
        /// Only the angle is kept, unlike Android's Matrix, which composes the full transform.
        /// CreateBitmap reads nothing but this angle.
        /// </summary>
        public bool PostRotate(float degrees)
        {
            Rotation = (Rotation + degrees) % 360f;
            return true;
        }
    }

    public sealed class Bitmap : Java.Lang.Object
    {
        internal Bitmap(byte[] bytes, int width, int height)
        {
            Bytes = bytes;
            Width = width;
            Height = height;
        }

        // The encoded image this bitmap stands for.
        internal byte[] Bytes { get; }

        public int Width { get; }

        public int Height { get; }

        bool _recycled;

        // Writes the image's bytes as they are; format and quality change nothing here.
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            // There is no quality check here, unlike Android, which throws for a quality outside 0
            // to 100. The recycled check does match Android.
            if (_recycled)
                throw new Java.Lang.IllegalStateException("Can't compress a recycled bitmap");
            stream.Write(Bytes, 0, Bytes.Length);
            return true;
        }

        // A device frees the pixels here; a recycled bitmap can't be used again.
        public void Recycle() => _recycled = true;

        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
        {
            // Ignores x, y and filter and keeps the source's bytes. Only a turn of 90 or 270
            // degrees swaps the size, so a 45-degree turn keeps width and height, whereas Android
            // grows the bitmap to the rotated bounds. Example: Rotation 270 gives 270 % 180 = 90,
            // so the size is swapped; 180 gives 0, so it is unchanged.
            var quarterTurn = m != null && Math.Abs(m.Rotation % 180f) == 90f;
            return quarterTurn ? new Bitmap(source.Bytes, height, width) : new Bitmap(source.Bytes, width, height);
        }

        /// <summary>
        /// Only the reported size changes, so Compress on the result still writes the source's
        /// whole encoded image. Android would encode the scaled pixels.
        /// </summary>
        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
            => new Bitmap(src.Bytes, dstWidth, dstHeight);

        public sealed class CompressFormat : Java.Lang.Object
        {
            CompressFormat(string name)
            {
                Name = name;
            }

            public string Name { get; }

            public static CompressFormat Jpeg { get; } = new CompressFormat("JPEG");
            public static CompressFormat Png { get; } = new CompressFormat("PNG");
            public static CompressFormat Webp { get; } = new CompressFormat("WEBP");

            public override string ToString() => Name;
        }
    }

    public static class BitmapFactory
    {
        // Null when the file is missing or its bytes are not a known image format.
        public static Bitmap DecodeFile(string pathName)
        {
            if (!File.Exists(pathName))
                return null;
            return DecodeByteArray(File.ReadAllBytes(pathName), 0, (int)new FileInfo(pathName).Length);
        }

        public static Bitmap DecodeStream(Stream stream)
        {
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                var bytes = copy.ToArray();
                return DecodeByteArray(bytes, 0, bytes.Length);
            }
        }

        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            var bytes = new byte[length];
            Array.Copy(data, offset, bytes, 0, length);
            // Only the header is read, so bytes with a valid header but broken image data still
            // give a bitmap here. Android's decoder would return null for them.
            if (!ImageBytes.TryGetSize(bytes, out var width, out var height))
                return null;
            return new Bitmap(bytes, width, height);
        }
    }

    // Reads an image's size from its header, and makes small blank PNGs.
    static class ImageBytes
    {
        public static bool TryGetSize(byte[] b, out int width, out int height)
        {
            width = height = 0;
            if (b.Length >= 24 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G')
            {
                width = BigEndian(b, 16);
                height = BigEndian(b, 20);
                return true;
            }
            if (b.Length >= 10 && b[0] == 'G' && b[1] == 'I' && b[2] == 'F')
            {
                width = b[6] | (b[7] << 8);
                height = b[8] | (b[9] << 8);
                return true;
            }
            if (b.Length >= 26 && b[0] == 'B' && b[1] == 'M')
            {
                width = BitConverter.ToInt32(b, 18);
                height = Math.Abs(BitConverter.ToInt32(b, 22));
                return true;
            }
            if (b.Length >= 12 && b[0] == 'R' && b[1] == 'I' && b[2] == 'F' && b[3] == 'F'
                && b[8] == 'W' && b[9] == 'E' && b[10] == 'B' && b[11] == 'P')
            {
                // A WebP always reports 1 by 1 here, and so does a JPEG without a frame marker.
                // Android reports their real size.
                width = height = 1;
                return true;
            }
            if (b.Length >= 4 && b[0] == 0xFF && b[1] == 0xD8)
            {
                // JPEG: walk the segments to a start-of-frame marker.
                var i = 2;
                while (i + 9 < b.Length)
                {
                    if (b[i] != 0xFF)
                    {
                        i++;
                        continue;
                    }
                    var marker = b[i + 1];
                    if (marker == 0xFF)
                    {
                        i++;
                        continue;
                    }
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        height = (b[i + 5] << 8) | b[i + 6];
                        width = (b[i + 7] << 8) | b[i + 8];
                        return true;
                    }
                    if (marker == 0xD8 || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7))
                    {
                        i += 2;
                        continue;
                    }
                    i += 2 + ((b[i + 2] << 8) | b[i + 3]);
                }
                width = height = 1;
                return true;
            }
            return false;
        }

        // A white RGB PNG of the given size.
        public static byte[] BlankPng(int width, int height)
        {
            var raw = new byte[height * (1 + width * 3)];
            for (var y = 0; y < height; y++)
            {
                var row = y * (1 + width * 3);
                raw[row] = 0;
                for (var x = 1; x <= width * 3; x++)
                    raw[row + x] = 0xFF;
            }
            byte[] idat;
            using (var ms = new MemoryStream())
            {
                using (var z = new ZLibStream(ms, CompressionLevel.Optimal, true))
                    z.Write(raw, 0, raw.Length);
                idat = ms.ToArray();
            }

            var ihdr = new byte[13];
            WriteBigEndian(ihdr, 0, width);
            WriteBigEndian(ihdr, 4, height);
            ihdr[8] = 8;  // bit depth
            ihdr[9] = 2;  // truecolour

            using (var png = new MemoryStream())
            {
                png.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
                WriteChunk(png, "IHDR", ihdr);
                WriteChunk(png, "IDAT", idat);
                WriteChunk(png, "IEND", new byte[0]);
                return png.ToArray();
            }
        }

        static void WriteChunk(Stream s, string type, byte[] data)
        {
            var head = new byte[8];
            WriteBigEndian(head, 0, data.Length);
            for (var i = 0; i < 4; i++)
                head[4 + i] = (byte)type[i];
            s.Write(head, 0, 8);
            s.Write(data, 0, data.Length);
            var crcInput = new byte[4 + data.Length];
            Array.Copy(head, 4, crcInput, 0, 4);
            Array.Copy(data, 0, crcInput, 4, data.Length);
            var crc = new byte[4];
            WriteBigEndian(crc, 0, (int)Crc32(crcInput));
            s.Write(crc, 0, 4);
        }

        static uint Crc32(byte[] data)
        {
            var crc = 0xFFFFFFFFu;
            foreach (var d in data)
            {
                crc ^= d;
                for (var k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return ~crc;
        }

        static int BigEndian(byte[] b, int i) => (b[i] << 24) | (b[i + 1] << 16) | (b[i + 2] << 8) | b[i + 3];

        static void WriteBigEndian(byte[] b, int i, int v)
        {
            b[i] = (byte)(v >> 24);
            b[i + 1] = (byte)(v >> 16);
            b[i + 2] = (byte)(v >> 8);
            b[i + 3] = (byte)v;
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
    }

    public class ShapeDrawable : Drawable
    {
        public ShapeDrawable(Shapes.Shape s)
        {
            Shape = s;
        }

        public Shapes.Shape Shape { get; }

        public Paint Paint { get; } = new Paint();
    }
}

namespace Android.Graphics.Drawables.Shapes
{
    public class Shape : Java.Lang.Object
    {
    }

    public class RoundRectShape : Shape
    {
        /// <summary>
        /// Takes the radii arrays as they are, unlike Android, which throws when outerRadii or
        /// innerRadii has fewer than 8 values.
        /// </summary>
        public RoundRectShape(float[] outerRadii, RectF inset, float[] innerRadii)
        {
            OuterRadii = outerRadii;
            Inset = inset;
            InnerRadii = innerRadii;
        }

        public float[] OuterRadii { get; }
        public RectF Inset { get; }
        public float[] InnerRadii { get; }
    }
}
