// Stands in for mgGif (MG.GIF): decodes a GIF's frames (via StbImageSharp) into Texture2Ds.
using System;
using System.Collections.Generic;
using System.IO;
using StbImageSharp;
using UnityEngine;

namespace MG.GIF
{
    public class Decoder : IDisposable
    {
        public ushort Width;
        public ushort Height;
        IEnumerator<AnimatedFrameResult> frames;

        public Decoder(byte[] data)
        {
            frames = ImageResult.AnimatedGifFramesFromStream(new MemoryStream(data), ColorComponents.RedGreenBlueAlpha).GetEnumerator();
        }

        // The next frame composed onto the full canvas, or null after the last.
        public Image NextImage()
        {
            if (frames == null || !frames.MoveNext()) return null;
            var f = frames.Current;
            Width = (ushort)f.Width;
            Height = (ushort)f.Height;
            var px = new Color32[f.Width * f.Height];
            for (int y = 0; y < f.Height; y++)          // GIF rows run top-down, Unity's bottom-up
                for (int x = 0; x < f.Width; x++)
                {
                    int s = ((f.Height - 1 - y) * f.Width + x) * 4;
                    px[y * f.Width + x] = new Color32(f.Data[s], f.Data[s + 1], f.Data[s + 2], f.Data[s + 3]);
                }
            return new Image { Width = f.Width, Height = f.Height, Delay = f.DelayInMs, Pixels = px };
        }

        public void Dispose()
        {
            frames?.Dispose();
            frames = null;
        }
    }

    public class Image
    {
        public int Width;
        public int Height;
        public int Delay; // milliseconds
        internal Color32[] Pixels;

        public Texture2D CreateTexture()
        {
            var tex = new Texture2D(Width, Height);
            tex.SetPixels32(Pixels);
            tex.Apply();
            return tex;
        }
    }
}
