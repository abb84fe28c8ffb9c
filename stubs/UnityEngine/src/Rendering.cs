// Stand-in for the Unity engine, written from this tree's callers: cameras, canvases, renderers,
// sprites, textures and scriptable objects. Nothing is drawn; sizes and placement are real.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    /// <summary>An asset object made in code rather than placed in the scene.</summary>
    public class ScriptableObject : Object
    {
        /// <summary>A new asset object of the type.</summary>
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }

    /// <summary>An orthographic camera looking at the plane; world units map to screen pixels by its size.</summary>
    public sealed class Camera : Behaviour
    {
        [SerializeField] private float orthographicSizeValue = 5f;

        /// <summary>The first enabled camera on an active object.</summary>
        public static Camera main
        {
            get
            {
                foreach (GameObject gameObject in EngineLoop.AllGameObjects())
                {
                    if (!gameObject.activeInHierarchy) continue;
                    Camera camera = gameObject.GetComponent<Camera>();
                    if (camera != null && camera.enabled) return camera;
                }
                return null;
            }
        }

        /// <summary>Half the view's height in world units.</summary>
        public float orthographicSize { get => orthographicSizeValue; set => orthographicSizeValue = value; }

        /// <summary>Width over height.</summary>
        public float aspect => (float)Screen.width / Screen.height;

        /// <summary>The part of the screen the camera draws to: all of it.</summary>
        public Rect pixelRect => new Rect(0f, 0f, Screen.width, Screen.height);

        private float WorldPerPixel => 2f * orthographicSizeValue / Screen.height;

        /// <summary>The world point under a screen point; z is the distance in front of the camera.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 at = transform.position;
            return new Vector3(at.x + (position.x - Screen.width / 2f) * WorldPerPixel,
                at.y + (position.y - Screen.height / 2f) * WorldPerPixel, at.z + position.z);
        }

        /// <summary>The screen point of a world point; z is its distance in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 at = transform.position;
            return new Vector3(Screen.width / 2f + (position.x - at.x) / WorldPerPixel,
                Screen.height / 2f + (position.y - at.y) / WorldPerPixel, position.z - at.z);
        }
    }

    /// <summary>How a canvas is placed.</summary>
    public enum RenderMode
    {
        /// <summary>Over the screen, in pixels.</summary>
        ScreenSpaceOverlay = 0,
        /// <summary>In the world.</summary>
        WorldSpace = 2,
    }

    /// <summary>The root of an interface; a root canvas covers the screen.</summary>
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        [SerializeField] private RenderMode renderModeValue = RenderMode.ScreenSpaceOverlay;
        [SerializeField] private int sortingOrderValue;
        [SerializeField] private float scaleFactorValue = 1f;

        /// <summary>How the canvas is placed.</summary>
        public RenderMode renderMode { get => renderModeValue; set => renderModeValue = value; }

        /// <summary>The order among canvases; higher is drawn over lower.</summary>
        public int sortingOrder { get => sortingOrderValue; set => sortingOrderValue = value; }

        /// <summary>Screen pixels per canvas unit of a root canvas; it scales the canvas's transform.</summary>
        public float scaleFactor
        {
            get => scaleFactorValue;
            set
            {
                scaleFactorValue = value;
                if (transform.parent == null) transform.localScale = new Vector3(value, value, value);
            }
        }

        /// <summary>The outermost canvas this one is in.</summary>
        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform at = transform.parent; at != null; at = at.parent)
                {
                    Canvas outer = at.GetComponent<Canvas>();
                    if (outer != null) root = outer;
                }
                return root;
            }
        }
    }

    /// <summary>A component that would draw something.</summary>
    public class Renderer : Component
    {
        [SerializeField] private int sortingOrderValue;

        /// <summary>The order among renderers; higher is drawn over lower.</summary>
        public int sortingOrder { get => sortingOrderValue; set => sortingOrderValue = value; }

        /// <summary>The box it would cover in the world.</summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    /// <summary>Would draw a sprite at its transform.</summary>
    public sealed class SpriteRenderer : Renderer
    {
        [SerializeField] private Sprite spriteValue;
        [SerializeField] private Color colorValue = Color.white;
        [SerializeField] private bool flipXValue;

        /// <summary>The sprite drawn.</summary>
        public Sprite sprite { get => spriteValue; set => spriteValue = value; }

        /// <summary>The tint.</summary>
        public Color color { get => colorValue; set => colorValue = value; }

        /// <summary>Whether the sprite is mirrored left to right.</summary>
        public bool flipX { get => flipXValue; set => flipXValue = value; }

        /// <summary>The sprite's box in the world, from its size, pivot and the transform's scale.</summary>
        public override Bounds bounds
        {
            get
            {
                if (spriteValue == null) return base.bounds;
                Vector3 scale = transform.lossyScale;
                Bounds local = spriteValue.bounds;
                Vector3 center = local.center;
                if (flipXValue) center.x = -center.x;
                Vector3 size = local.size;
                return new Bounds(transform.position + Vector3.Scale(center, scale),
                    new Vector3(Math.Abs(size.x * scale.x), Math.Abs(size.y * scale.y), Math.Abs(size.z * scale.z)));
            }
        }
    }

    /// <summary>A part of a texture shown as an image.</summary>
    public sealed class Sprite : Object
    {
        private Texture2D textureValue;
        private Rect rectValue;
        private Vector2 pivotValue;
        private float pixelsPerUnitValue;

        private Sprite()
        {
        }

        /// <summary>A sprite of the texture's rectangle; the pivot is a fraction of the rectangle.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            return new Sprite
            {
                textureValue = texture,
                rectValue = rect,
                pivotValue = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                pixelsPerUnitValue = pixelsPerUnit,
            };
        }

        /// <summary>The texture the sprite is cut from.</summary>
        public Texture2D texture => textureValue;

        /// <summary>The sprite's rectangle in the texture, in pixels.</summary>
        public Rect rect => rectValue;

        /// <summary>The sprite's box in world units around its pivot.</summary>
        public Bounds bounds
        {
            get
            {
                var size = new Vector3(rectValue.width / pixelsPerUnitValue, rectValue.height / pixelsPerUnitValue, 0f);
                var center = new Vector3((rectValue.width / 2f - pivotValue.x) / pixelsPerUnitValue,
                    (rectValue.height / 2f - pivotValue.y) / pixelsPerUnitValue, 0f);
                return new Bounds(center, size);
            }
        }
    }

    /// <summary>How a texture's pixels are stored.</summary>
    public enum TextureFormat
    {
        /// <summary>Four bytes a pixel.</summary>
        RGBA32 = 4,
    }

    /// <summary>How a texture is sampled between pixels.</summary>
    public enum FilterMode
    {
        /// <summary>Nearest pixel.</summary>
        Point = 0,
        /// <summary>Blended.</summary>
        Bilinear = 1,
    }

    /// <summary>How a texture is sampled past its edges.</summary>
    public enum TextureWrapMode
    {
        /// <summary>Repeated.</summary>
        Repeat = 0,
        /// <summary>The edge pixel.</summary>
        Clamp = 1,
    }

    /// <summary>An image in memory.</summary>
    public class Texture : Object
    {
        /// <summary>Width in pixels.</summary>
        public virtual int width { get; protected set; }

        /// <summary>Height in pixels.</summary>
        public virtual int height { get; protected set; }

        /// <summary>Bytes the live textures hold.</summary>
        internal static long liveBytes;

        /// <summary>Bytes the textures in memory take.</summary>
        public static ulong currentTextureMemory => (ulong)Math.Max(0L, liveBytes);

        /// <summary>Bytes the textures would take at full quality: the same here.</summary>
        public static ulong desiredTextureMemory => currentTextureMemory;

        /// <summary>How it is sampled between pixels.</summary>
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        /// <summary>How it is sampled past its edges.</summary>
        public TextureWrapMode wrapMode { get; set; }
    }

    /// <summary>A two-dimensional image whose pixels can be read and written.</summary>
    public sealed class Texture2D : Texture
    {
        private readonly Color[] pixels;

        /// <summary>A blank (transparent) image.</summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[Math.Max(0, width * height)];
            liveBytes += 4L * pixels.Length;
        }

        /// <summary>The texture was destroyed: its bytes are free.</summary>
        internal void Release() => liveBytes -= 4L * pixels.Length;

        private int Index(int x, int y)
        {
            if (wrapMode == TextureWrapMode.Repeat)
            {
                x = ((x % width) + width) % width;
                y = ((y % height) + height) % height;
            }
            else
            {
                x = Mathf.Clamp(x, 0, width - 1);
                y = Mathf.Clamp(y, 0, height - 1);
            }
            return y * width + x;
        }

        /// <summary>Sets one pixel; rows run bottom to top.</summary>
        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= width || y >= height) return;
            pixels[y * width + x] = color;
        }

        /// <summary>One pixel; rows run bottom to top.</summary>
        public Color GetPixel(int x, int y) => pixels.Length == 0 ? Color.clear : pixels[Index(x, y)];

        /// <summary>Sets every pixel, row by row from the bottom.</summary>
        public void SetPixels(Color[] colors) => Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length));

        /// <summary>Sets every pixel, row by row from the bottom.</summary>
        public void SetPixels32(Color32[] colors)
        {
            int count = Math.Min(colors.Length, pixels.Length);
            for (int i = 0; i < count; i++) pixels[i] = colors[i];
        }

        /// <summary>Would upload the pixels for drawing; nothing is drawn here.</summary>
        public void Apply()
        {
        }

        /// <summary>Would upload the pixels for drawing; nothing is drawn here.</summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
        }

        /// <summary>The image as a PNG file.</summary>
        internal byte[] EncodePng()
        {
            var raw = new MemoryStream();
            for (int y = height - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < width; x++)
                {
                    Color32 c = pixels[y * width + x];
                    raw.WriteByte(c.r); raw.WriteByte(c.g); raw.WriteByte(c.b); raw.WriteByte(c.a);
                }
            }
            var packed = new MemoryStream();
            using (var zlib = new ZLibStream(packed, CompressionLevel.Fastest, true)) raw.WriteTo(zlib);
            var file = new MemoryStream();
            file.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var header = new List<byte>();
            header.AddRange(BigEndian(width));
            header.AddRange(BigEndian(height));
            header.AddRange(new byte[] { 8, 6, 0, 0, 0 });
            Chunk(file, "IHDR", header.ToArray());
            Chunk(file, "IDAT", packed.ToArray());
            Chunk(file, "IEND", Array.Empty<byte>());
            return file.ToArray();
        }

        private static byte[] BigEndian(int value)
            => new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };

        private static void Chunk(Stream file, string type, byte[] data)
        {
            file.Write(BigEndian(data.Length));
            byte[] body = new byte[4 + data.Length];
            for (int i = 0; i < 4; i++) body[i] = (byte)type[i];
            Array.Copy(data, 0, body, 4, data.Length);
            file.Write(body);
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in body)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            file.Write(BigEndian((int)~crc));
        }
    }
}
