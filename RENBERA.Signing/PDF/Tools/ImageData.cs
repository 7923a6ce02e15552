using System;
using System.IO;
using System.IO.Compression;

namespace RENBERA.Signing.PDF.Tools
{
    /// <summary>
    /// Obrázek podpisu: JPEG se předává jak je, PNG se rozbalí na RGB a průhlednost.
    /// </summary>
    internal class ImageData
    {
        public int Width;
        public int Height;
        public bool IsJpeg;
        public byte[] FileData;
        /// <summary>
        /// Pixely RGB (jen PNG).
        /// </summary>
        public byte[] Rgb;
        /// <summary>
        /// Krytí 0-255 na pixel (jen PNG).
        /// </summary>
        public byte[] Alpha;

        public static ImageData Read(byte[] data)
        {
            var img = new ImageData { FileData = data };
            // A JPEG is recognised only by its start-of-image bytes FF D8, and the file bytes are
            // kept as they are in FileData.
            if (data.Length > 3 && data[0] == 0xFF && data[1] == 0xD8)
            {
                img.IsJpeg = true;
                // Each segment is FF, a marker byte and a big-endian length that counts itself but
                // not the two marker bytes, so the next segment starts at i + 2 + len. The loop
                // bound keeps the reads up to i + 8 inside the array.
                for (int i = 2; i + 8 < data.Length;)
                {
                    byte marker = data[i + 1];
                    int len = (data[i + 2] << 8) | data[i + 3];
                    // Start-of-frame markers are C0 to CF except C4, C8 and CC. In a frame header,
                    // height sits at offsets 5-6 and width at 7-8, after the length and the
                    // precision byte.
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        img.Height = (data[i + 5] << 8) | data[i + 6];
                        img.Width = (data[i + 7] << 8) | data[i + 8];
                        return img;
                    }
                    i += 2 + len;
                }
                throw new InvalidDataException("JPEG bez rozměrů.");
            }
            // Only bytes 1-3 of the PNG signature ("PNG") are checked.
            if (data.Length > 8 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                DecodePng(img, data);
                return img;
            }
            throw new NotSupportedException("Podporované obrázky podpisu jsou JPEG a PNG.");
        }

        static int ReadInt(byte[] d, int i)
        {
            return (d[i] << 24) | (d[i + 1] << 16) | (d[i + 2] << 8) | d[i + 3];
        }

        static void DecodePng(ImageData img, byte[] data)
        {
            int bitDepth = 0, colorType = 0;
            byte[] palette = null, trns = null;
            var idat = new MemoryStream();
            // Chunks begin after the 8-byte signature. Each chunk is a 4-byte length, a 4-byte
            // type, the data and a 4-byte CRC, hence the step of 12 + len.
            for (int i = 8; i + 8 <= data.Length;)
            {
                int len = ReadInt(data, i);
                string type = System.Text.Encoding.ASCII.GetString(data, i + 4, 4);
                if (type == "IHDR")
                {
                    img.Width = ReadInt(data, i + 8);
                    img.Height = ReadInt(data, i + 12);
                    bitDepth = data[i + 16];
                    colorType = data[i + 17];
                    // Offset 20 in the chunk is the IHDR interlace byte. Only 8-bit,
                    // non-interlaced rows fit the row loop below.
                    if (bitDepth != 8 || data[i + 20] != 0)
                    {
                        throw new NotSupportedException("Podporované PNG: 8 bitů, bez prokládání.");
                    }
                }
                else if (type == "PLTE")
                {
                    palette = data.AsSpan(i + 8, len).ToArray();
                }
                else if (type == "tRNS")
                {
                    trns = data.AsSpan(i + 8, len).ToArray();
                }
                else if (type == "IDAT")
                {
                    // All IDAT chunks are joined and inflated as one zlib stream.
                    idat.Write(data, i + 8, len);
                }
                i += 12 + len;
            }
            // At 8 bits per sample, bytes per pixel equal the channel count, so the filters below
            // work per byte.
            int channels = colorType switch { 0 => 1, 2 => 3, 3 => 1, 4 => 2, 6 => 4, _ => throw new NotSupportedException() };
            int stride = img.Width * channels;
            var raw = new MemoryStream();
            idat.Position = 0;
            using (var z = new ZLibStream(idat, CompressionMode.Decompress))
            {
                z.CopyTo(raw);
            }
            byte[] src = raw.ToArray();
            var cur = new byte[stride];
            var prev = new byte[stride];
            // The output is always 3 RGB bytes plus 1 alpha byte per pixel, whatever the colour
            // type.
            img.Rgb = new byte[img.Width * img.Height * 3];
            img.Alpha = new byte[img.Width * img.Height];
            for (int y = 0; y < img.Height; y++)
            {
                // Every scanline starts with one filter-type byte, so row y begins at y * (stride
                // + 1).
                int filter = src[y * (stride + 1)];
                Array.Copy(src, y * (stride + 1) + 1, cur, 0, stride);
                for (int x = 0; x < stride; x++)
                {
                    // a is left, b is up and c is up-left. Bytes outside the image count as 0, and
                    // prev is all zeros for the first row.
                    int a = x >= channels ? cur[x - channels] : 0;
                    int b = prev[x];
                    int c = x >= channels ? prev[x - channels] : 0;
                    int p = a + b - c;
                    int pred = filter switch
                    {
                        1 => a,
                        2 => b,
                        3 => (a + b) / 2,
                        4 => Math.Abs(p - a) <= Math.Abs(p - b) && Math.Abs(p - a) <= Math.Abs(p - c) ? a : Math.Abs(p - b) <= Math.Abs(p - c) ? b : c,
                        _ => 0,
                    };
                    // The byte cast wraps modulo 256, as PNG filter reconstruction requires. In
                    // Paeth (filter 4), ties prefer a, then b.
                    cur[x] = (byte)(cur[x] + pred);
                }
                for (int x = 0; x < img.Width; x++)
                {
                    int o = (y * img.Width + x) * 3;
                    byte[] px = cur;
                    int s = x * channels;
                    if (colorType == 3)
                    {
                        // A palette entry is 3 bytes, so index n starts at n * 3.
                        Array.Copy(palette, cur[s] * 3, img.Rgb, o, 3);
                        // Palette indexes past the end of tRNS, or with no tRNS at all, are fully
                        // opaque.
                        img.Alpha[o / 3] = trns != null && cur[s] < trns.Length ? trns[cur[s]] : (byte)255;
                        continue;
                    }
                    bool gray = colorType == 0 || colorType == 4;
                    img.Rgb[o] = px[s];
                    img.Rgb[o + 1] = gray ? px[s] : px[s + 1];
                    img.Rgb[o + 2] = gray ? px[s] : px[s + 2];
                    // Gray+alpha keeps alpha in the 2nd byte and RGBA in the 4th. Gray and RGB
                    // without alpha are opaque.
                    img.Alpha[o / 3] = colorType == 4 ? px[s + 1] : colorType == 6 ? px[s + 3] : (byte)255;
                }
                (prev, cur) = (cur, prev);
            }
        }
    }
}
