// Generates the blank placeholder art (png/gif/ico/bin) that stands in for the missing image resources.
// Build and run: mcs -r:System.Drawing MakePlaceholders.cs && mono MakePlaceholders.exe <outdir> Name.ext:WxH ...
// A .gif gets 8 frames (a dot going round), so animated images animate; a .bin gets WxH zero bytes... unless
// W is 0, then it is empty.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

public static class MakePlaceholders
{
    public static void Main(string[] args)
    {
        var outDir = args[0];
        Directory.CreateDirectory(outDir);
        for (var i = 1; i < args.Length; i++)
        {
            var parts = args[i].Split(':');
            var name = parts[0];
            var size = parts[1].Split('x');
            int w = int.Parse(size[0]), h = int.Parse(size[1]);
            var path = Path.Combine(outDir, name);
            switch (Path.GetExtension(name).ToLowerInvariant())
            {
                case ".png":
                    using (var bmp = MakeBitmap(w, h))
                    {
                        bmp.Save(path, ImageFormat.Png);
                    }
                    break;
                case ".gif":
                    File.WriteAllBytes(path, MakeGif(w, h, 8));
                    break;
                case ".ico":
                    File.WriteAllBytes(path, MakeIco(w, h));
                    break;
                default:
                    File.WriteAllBytes(path, new byte[0]);
                    break;
            }
        }
    }

    private static Bitmap MakeBitmap(int w, int h)
    {
        var bmp = new Bitmap(w, h, PixelFormat.Format32bppArgb);
        using (var g = Graphics.FromImage(bmp))
        {
            g.Clear(Color.FromArgb(255, 225, 225, 225));
            using (var pen = new Pen(Color.FromArgb(255, 160, 160, 160)))
            {
                g.DrawRectangle(pen, 0, 0, w - 1, h - 1);
            }
        }
        return bmp;
    }

    private static byte[] MakeIco(int w, int h)
    {
        var ms = new MemoryStream();
        var bw = new BinaryWriter(ms);
        var maskStride = ((w + 31) / 32) * 4;
        var dataSize = 40 + w * h * 4 + maskStride * h;
        bw.Write((short)0); bw.Write((short)1); bw.Write((short)1);
        bw.Write((byte)(w >= 256 ? 0 : w)); bw.Write((byte)(h >= 256 ? 0 : h)); bw.Write((byte)0); bw.Write((byte)0);
        bw.Write((short)1); bw.Write((short)32); bw.Write(dataSize); bw.Write(22);
        bw.Write(40); bw.Write(w); bw.Write(h * 2); bw.Write((short)1); bw.Write((short)32); bw.Write(0); bw.Write(w * h * 4);
        bw.Write(0); bw.Write(0); bw.Write(0); bw.Write(0);
        using (var bmp = MakeBitmap(w, h))
        {
            for (var y = h - 1; y >= 0; y--)
            {
                for (var x = 0; x < w; x++)
                {
                    var c = bmp.GetPixel(x, y);
                    bw.Write(c.B); bw.Write(c.G); bw.Write(c.R); bw.Write(c.A);
                }
            }
        }
        bw.Write(new byte[maskStride * h]);
        bw.Flush();
        return ms.ToArray();
    }

    // GIF89a, 2 colours (0 transparent, 1 grey); LZW kept at 3-bit codes by a clear code before every 2 pixels.
    private static byte[] MakeGif(int w, int h, int frames)
    {
        var ms = new MemoryStream();
        var bw = new BinaryWriter(ms);
        bw.Write(System.Text.Encoding.ASCII.GetBytes("GIF89a"));
        bw.Write((short)w); bw.Write((short)h); bw.Write((byte)0x80); bw.Write((byte)0); bw.Write((byte)0);
        bw.Write(new byte[] { 255, 255, 255, 110, 110, 110 });
        bw.Write(new byte[] { 0x21, 0xFF, 11 });
        bw.Write(System.Text.Encoding.ASCII.GetBytes("NETSCAPE2.0"));
        bw.Write(new byte[] { 3, 1, 0, 0, 0 });
        double r = Math.Min(w, h) / 2.0 - 2.5, cx = w / 2.0 - 0.5, cy = h / 2.0 - 0.5;
        for (var f = 0; f < frames; f++)
        {
            var angle = 2 * Math.PI * f / frames;
            double dx = cx + r * Math.Cos(angle), dy = cy + r * Math.Sin(angle);
            var pixels = new byte[w * h];
            for (var y = 0; y < h; y++)
            {
                for (var x = 0; x < w; x++)
                {
                    var d = Math.Sqrt((x - dx) * (x - dx) + (y - dy) * (y - dy));
                    pixels[y * w + x] = (byte)(d <= 2.0 ? 1 : 0);
                }
            }
            bw.Write(new byte[] { 0x21, 0xF9, 4, (2 << 2) | 1, 10, 0, 0, 0 });
            bw.Write((byte)0x2C); bw.Write((short)0); bw.Write((short)0); bw.Write((short)w); bw.Write((short)h); bw.Write((byte)0);
            bw.Write((byte)2);
            var codes = new List<int>();
            for (var i = 0; i < pixels.Length; i += 2)
            {
                codes.Add(4);
                codes.Add(pixels[i]);
                if (i + 1 < pixels.Length)
                {
                    codes.Add(pixels[i + 1]);
                }
            }
            codes.Add(5);
            var data = new List<byte>();
            int acc = 0, bits = 0;
            foreach (var code in codes)
            {
                acc |= code << bits;
                bits += 3;
                while (bits >= 8)
                {
                    data.Add((byte)(acc & 0xFF));
                    acc >>= 8;
                    bits -= 8;
                }
            }
            if (bits > 0)
            {
                data.Add((byte)acc);
            }
            for (var i = 0; i < data.Count; i += 255)
            {
                var n = Math.Min(255, data.Count - i);
                bw.Write((byte)n);
                bw.Write(data.GetRange(i, n).ToArray());
            }
            bw.Write((byte)0);
        }
        bw.Write((byte)0x3B);
        bw.Flush();
        return ms.ToArray();
    }
}
