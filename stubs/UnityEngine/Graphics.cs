// Stand-in for UnityEngine's Graphics (Unity is not part of this build): Blit copies texel data, nothing is rendered.
namespace UnityEngine {
    public static class Graphics {
        public static void Blit(Texture source, RenderTexture dest) {
            Blit(source, dest, null);
        }

        // No shader runs: the material is ignored and the source's texels are copied as they are when both textures
        // have the same size and texel layout. A null destination is the screen, where nothing is kept.
        public static void Blit(Texture source, RenderTexture dest, Material mat) {
            if (source == null || dest == null) {
                return;
            }
            // Unity scales between sizes, but here mismatched textures leave the destination
            // unchanged.
            if (source.width != dest.width || source.height != dest.height || source.BytesPerPixel != dest.BytesPerPixel) {
                return;
            }
            dest.Create();
            dest.TexelData = source.TexelData == null ? null : (byte[])source.TexelData.Clone();
        }
    }

    // Stand-in for UnityEngine's GL: Clear sets the active render texture's texels to the colour (8 bits a channel).
    public static class GL {
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) {
            var target = RenderTexture.active;
            if (!clearColor || target == null) {
                return;
            }
            if (backgroundColor == Color.clear) {
                target.TexelData = null;
                return;
            }
            var texel = new[] { backgroundColor.r, backgroundColor.g, backgroundColor.b, backgroundColor.a };
            var data = new byte[target.ByteSize];
            for (int i = 0; i < data.Length; i++) {
                data[i] = (byte)Mathf.RoundToInt(Mathf.Clamp01(texel[i % 4]) * 255f);
            }
            target.TexelData = data;
        }
    }
}
