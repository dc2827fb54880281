// Stand-in for UnityEngine's Texture, Texture2D and RenderTexture (Unity is not part of this build): sizes, settings and texel bytes kept as data, nothing is drawn.
namespace UnityEngine {
    public enum TextureFormat {
        Alpha8 = 1,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5
    }

    public enum RenderTextureFormat {
        ARGB32 = 0,
        Depth = 1,
        ARGBHalf = 2,
        Default = 7,
        DefaultHDR = 9
    }

    public enum FilterMode {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2
    }

    public enum TextureWrapMode {
        Repeat = 0,
        Clamp = 1,
        Mirror = 2,
        MirrorOnce = 3
    }

    public abstract class Texture : Object {
        private readonly int _width;
        private readonly int _height;

        // Level-0 texel bytes, row after row from the bottom; null while nothing was written (all zero).
        internal byte[] TexelData;

        protected Texture(int width, int height) {
            _width = width;
            _height = height;
        }

        public int width {
            get { return _width; }
        }

        public int height {
            get { return _height; }
        }

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;

        internal abstract int BytesPerPixel { get; }

        internal int ByteSize {
            get { return _width * _height * BytesPerPixel; }
        }
    }

    public sealed class Texture2D : Texture {
        private readonly TextureFormat _format;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : base(width, height) {
            _format = textureFormat;
        }

        public TextureFormat format {
            get { return _format; }
        }

        internal override int BytesPerPixel {
            get {
                switch (_format) {
                    case TextureFormat.Alpha8: return 1;
                    case TextureFormat.RGB24: return 3;
                    default: return 4;
                }
            }
        }

        // Keeps the level-0 texels of the data (mip levels that may follow are not kept).
        public void LoadRawTextureData(byte[] data) {
            if (data == null || data.Length < ByteSize) {
                throw new UnityException("LoadRawTextureData: not enough data provided (will result in overread).");
            }
            var texels = new byte[ByteSize];
            System.Array.Copy(data, texels, texels.Length);
            TexelData = texels;
        }

        // Uploads to the GPU in Unity; the data here is already in place.
        public void Apply() {
        }
    }

    public sealed class RenderTexture : Texture {
        private readonly int _depth;
        private readonly RenderTextureFormat _format;
        private bool _created;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : base(width, height) {
            _depth = depth;
            _format = format;
        }

        public static RenderTexture active { get; set; }

        public int depth {
            get { return _depth; }
        }

        public RenderTextureFormat format {
            get { return _format; }
        }

        public int antiAliasing { get; set; } = 1;

        internal override int BytesPerPixel {
            get { return _format == RenderTextureFormat.ARGBHalf || _format == RenderTextureFormat.DefaultHDR ? 8 : 4; }
        }

        public bool Create() {
            _created = true;
            return true;
        }

        public bool IsCreated() {
            return _created;
        }

        // Frees the texels; Unity creates the texture again when it is next used.
        public void Release() {
            _created = false;
            TexelData = null;
        }

        public void DiscardContents() {
            TexelData = null;
        }
    }
}
