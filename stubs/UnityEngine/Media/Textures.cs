// Stand-in for the Unity engine (UnityEngine): textures holding real RGBA pixels (row 0 at the bottom), PNG/JPEG decoding and PNG encoding through SkiaSharp; only the members the project calls.
using System;
using SkiaSharp;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGB24 = 3,
        RGBA32 = 4,
    }

    public partial class Texture : Object
    {
        internal int Width;
        internal int Height;

        // RGBA bytes, 4 per pixel, rows bottom-up; null while the texture holds no pixels.
        internal byte[] Pixels;

        public int width => Width;

        public int height => Height;

        internal static void CopyScaled(Texture source, Texture target)
        {
            if (source?.Pixels == null || target == null || target.Width <= 0 || target.Height <= 0)
            {
                return;
            }
            var pixels = new byte[target.Width * target.Height * 4];
            for (int y = 0; y < target.Height; y++)
            {
                int sy = Math.Min(source.Height - 1, y * source.Height / target.Height);
                for (int x = 0; x < target.Width; x++)
                {
                    int sx = Math.Min(source.Width - 1, x * source.Width / target.Width);
                    Buffer.BlockCopy(source.Pixels, (sy * source.Width + sx) * 4, pixels, (y * target.Width + x) * 4, 4);
                }
            }
            target.Pixels = pixels;
        }
    }

    public partial class Texture2D : Texture
    {
        public TextureFormat format { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        /// <summary>
        /// The mipChain argument is ignored: this stub keeps a single pixel level, where Unity
        /// builds a mip chain when it is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            Width = width;
            Height = height;
            format = textureFormat;
            Pixels = new byte[width * height * 4];
            if (textureFormat == TextureFormat.RGB24)
            {
                for (int i = 3; i < Pixels.Length; i += 4)
                {
                    Pixels[i] = 255;
                }
            }
        }

        /// <summary>
        /// Coordinates outside the texture are dropped here, where Unity clamps or repeats them by
        /// the texture's wrap mode.
        /// </summary>
        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= Width || y >= Height)
            {
                return;
            }
            int i = (y * Width + x) * 4;
            Pixels[i] = ToByte(color.r);
            Pixels[i + 1] = ToByte(color.g);
            Pixels[i + 2] = ToByte(color.b);
            Pixels[i + 3] = format == TextureFormat.RGB24 ? (byte)255 : ToByte(color.a);
        }

        /// <summary>
        /// Empty here, where Unity uploads the changed pixels to the GPU; SetPixel already writes
        /// the bytes that encoding reads.
        /// </summary>
        public void Apply()
        {
        }

        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return false;
            }
            using var codec = SKCodec.Create(new SKMemoryStream(data));
            if (codec == null)
            {
                return false;
            }
            var info = new SKImageInfo(codec.Info.Width, codec.Info.Height, SKColorType.Rgba8888, SKAlphaType.Unpremul);
            using var bitmap = new SKBitmap(info);
            var result = codec.GetPixels(info, bitmap.GetPixels());
            if (result != SKCodecResult.Success && result != SKCodecResult.IncompleteInput)
            {
                return false;
            }
            format = codec.EncodedFormat == SKEncodedImageFormat.Jpeg ? TextureFormat.RGB24 : TextureFormat.RGBA32;
            Width = info.Width;
            Height = info.Height;
            Pixels = FlipRows(bitmap.GetPixelSpan().ToArray(), Width, Height);
            return true;
        }

        public byte[] EncodeToPNG() => Encode(SKEncodedImageFormat.Png, 100);

        public byte[] EncodeToJPG(int quality = 75) => Encode(SKEncodedImageFormat.Jpeg, quality);

        internal byte[] Encode(SKEncodedImageFormat imageFormat, int quality)
        {
            var info = new SKImageInfo(Width, Height, SKColorType.Rgba8888, SKAlphaType.Unpremul);
            var rows = FlipRows(Pixels, Width, Height);
            var handle = System.Runtime.InteropServices.GCHandle.Alloc(rows, System.Runtime.InteropServices.GCHandleType.Pinned);
            try
            {
                using var pinned = new SKPixmap(info, handle.AddrOfPinnedObject());
                using var encoded = pinned.Encode(imageFormat, quality);
                return encoded?.ToArray();
            }
            finally
            {
                handle.Free();
            }
        }

        internal static byte[] FlipRows(byte[] source, int width, int height)
        {
            var target = new byte[width * height * 4];
            int stride = width * 4;
            for (int y = 0; y < height; y++)
            {
                Buffer.BlockCopy(source, y * stride, target, (height - 1 - y) * stride, stride);
            }
            return target;
        }

        private static byte ToByte(float value) => (byte)Math.Round(Math.Clamp(value, 0f, 1f) * 255f);
    }

    public partial class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            Width = width;
            Height = height;
        }

        /// <summary>
        /// Unity may hand back a pooled texture; this stub always allocates a new one and ignores
        /// the depth argument.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer) => new RenderTexture(width, height, depthBuffer);

        public static void ReleaseTemporary(RenderTexture temp) => temp?.Release();

        public void Release() => Pixels = null;
    }
}
