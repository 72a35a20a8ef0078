// Stands in for UnityEngine.Texture, Texture2D (PNG/JPEG decoding via StbImageSharp, a small PNG encoder), Sprite, Material, Shader.
using System;
using System.IO;
using System.IO.Compression;
using StbImageSharp;
namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4, DXT1 = 10 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum FilterMode { Point, Bilinear, Trilinear }

    public class Texture : Object
    {
        internal int w, h;
        public int width => w;
        public int height => h;
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        byte[] rgba; // RGBA rows, bottom row first as in Unity; allocated on first use (transparent black)

        public Texture2D(int width, int height) { w = Math.Max(0, width); h = Math.Max(0, height); name = ""; }
        /// <summary>
        /// The format and mip-chain arguments are ignored, and pixels are always held as RGBA
        /// bytes.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height) { }

        Texture2D() : this(100, 100) { } // for generic blank creation (Activator, nonPublic)
        internal static Texture2D Blank(string name) => new Texture2D(100, 100) { name = name };
        internal byte[] Pixels => rgba ??= new byte[w * h * 4];

        // Decodes PNG or JPEG bytes; the texture takes the image's size. On failure it becomes an 8x8 blank, as Unity's does.
        public bool LoadImage(byte[] data)
        {
            try
            {
                var img = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
                w = img.Width; h = img.Height; rgba = new byte[w * h * 4];
                for (int y = 0; y < h; y++) Array.Copy(img.Data, (h - 1 - y) * w * 4, rgba, y * w * 4, w * 4);
                return true;
            }
            catch (Exception) { w = h = 8; rgba = null; return false; }
        }

        // There is no rendered screen: the captured area reads as opaque white.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var p = Pixels;
            for (int y = destY; y < Math.Min(h, destY + (int)source.height); y++)
                for (int x = destX; x < Math.Min(w, destX + (int)source.width); x++)
                    for (int c = 0; c < 4; c++) p[(y * w + x) * 4 + c] = 255;
        }
        public void SetPixels32(Color32[] colors)
        {
            var p = Pixels;
            for (int i = 0; i < Math.Min(colors.Length, w * h); i++) { p[i * 4] = colors[i].r; p[i * 4 + 1] = colors[i].g; p[i * 4 + 2] = colors[i].b; p[i * 4 + 3] = colors[i].a; }
        }
        /// <summary>
        /// This method is empty because there is no GPU copy to upload to. Unity's Apply sends
        /// pixel changes to the GPU.
        /// </summary>
        public void Apply() { }

        public byte[] EncodeToPNG()
        {
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Fastest, true))
            {
                var p = Pixels;
                for (int y = h - 1; y >= 0; y--) { z.WriteByte(0); z.Write(p, y * w * 4, w * 4); } // PNG rows run top-down
            }
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var ihdr = new byte[13];
            BE(ihdr, 0, w); BE(ihdr, 4, h); ihdr[8] = 8; ihdr[9] = 6; // 8-bit RGBA
            Chunk(png, "IHDR", ihdr); Chunk(png, "IDAT", raw.ToArray()); Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void BE(byte[] b, int o, int v) { b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v; }
        static void Chunk(Stream s, string type, byte[] data)
        {
            var head = new byte[8]; BE(head, 0, data.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            s.Write(head); s.Write(data);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < 8 + data.Length; i++)
            {
                crc ^= i < 8 ? head[i] : data[i - 8];
                for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320u & (uint)-(int)(crc & 1));
            }
            var c = new byte[4]; BE(c, 0, (int)~crc); s.Write(c);
        }
    }

    public static class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data) => tex.LoadImage(data);
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
            new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture != null ? texture.name : "" };
        internal static Sprite Blank(string name) { var t = Texture2D.Blank(name); return new Sprite { texture = t, rect = new Rect(0, 0, t.width, t.height), name = name }; }
    }

    public class Shader : Object
    {
        /// <summary>
        /// This always returns a new Shader with the given name, while Unity's Find returns null
        /// for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
        Material() : this((Shader)null) { }
        internal static Material Blank(string name) => new Material(Shader.Find("Sprites/Default")) { name = name };
        public Material(Material source) { shader = source.shader; color = source.color; name = source.name; }
        public Shader shader { get; set; }
        public Color color { get; set; } = Color.white;
    }
}
