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
            if (source.width != dest.width || source.height != dest.height || source.BytesPerPixel != dest.BytesPerPixel) {
                return;
            }
            dest.Create();
            dest.TexelData = source.TexelData == null ? null : (byte[])source.TexelData.Clone();
        }
    }
}
