/*
 * A Unity image effect that leaves fading trails. Each rendered frame is blended with the stored
 * past frame through a hidden shader into a private buffer, and that buffer is then copied to the
 * output. Awake must create the material before the first OnRenderImage call. The buffer is
 * rebuilt whenever the source size changes and is released when the component is destroyed.
 */
using UnityEngine;

namespace LyricSpeaker.Motions.Ripple
{
    /// <summary>
    /// カメラを「クリアしない」ようにして残像を作るイメージエフェクト
    /// 前のフレーム (PastFrame) を TrailLevl の割合で残し、その上に新しいフレームを重ねる
    /// カメラの targetTexture は PastFrame と同じ RenderTexture
    /// </summary>
    public class ClearFlagsImageEffect : MonoBehaviour
    {
        public RenderTexture PastFrame;
        [Range(0f, 1f)]
        public float TrailLevl = 0.8f;

        private Material _material;
        private RenderTexture _buffer;

        void Awake()
        {
            _material = new Material(Shader.Find("Hidden/Motions/Ripple/ClearFlags"));
        }

        void OnRenderImage(RenderTexture src, RenderTexture dest)
        {
            // With no past frame there is nothing to blend, so the image passes through unchanged.
            if (PastFrame == null)
            {
                UnityEngine.Graphics.Blit(src, dest);
                return;
            }

            // The buffer is created on first use or when the size changes, with no depth buffer;
            // the old one is released first so its GPU memory does not pile up.
            if (_buffer == null || _buffer.width != src.width || _buffer.height != src.height)
            {
                if (_buffer != null)
                {
                    _buffer.Release();
                }
                _buffer = new RenderTexture(src.width, src.height, 0);
                _buffer.name = "trail buffer";
            }

            // 過去フレーム × TrailLevl + 新しいフレーム
            _material.SetTexture("_PastFrame", PastFrame);
            _material.SetFloat("_TrailLevel", TrailLevl);
            UnityEngine.Graphics.Blit(src, _buffer, _material);
            UnityEngine.Graphics.Blit(_buffer, dest);
        }

        void OnDestroy()
        {
            if (_buffer != null)
            {
                _buffer.Release();
                Destroy(_buffer);
            }
            _buffer = null;
        }
    }
}
