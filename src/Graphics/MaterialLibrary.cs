/*
 * Builds materials for the project's shaders and sets the stencil reference each one draws
 * against. SetMask writes _Stencil and picks the compare function: mask 0 passes always, and any
 * other value passes only where the stencil buffer equals it. The color and invert materials take
 * their mask through SetMask. CreateMask sets only _Stencil and takes a fresh id from a shared
 * counter when none is given.
 */
using System;
using UnityEngine;

namespace LyricSpeaker.Graphics
{
    public static class MaskMaterialExtension
    {
        public static void SetMask(this Material material, int mask)
        {
            material.SetFloat("_Stencil", mask);
            material.SetFloat("_StencilComp", (mask == 0 ? (float) UnityEngine.Rendering.CompareFunction.Always : (float) UnityEngine.Rendering.CompareFunction.Equal));
        }

        public static int GetMask(this Material material)
        {
            try
            {
                // Any exception from the read is reported as mask 0, the value SetMask treats as
                // no stencil test.
                return (int)material.GetFloat("_Stencil");
            }
            catch (Exception)
            {
                return 0;
            }
        }
    }

    public static class MaterialLibrary
    {
        private static int _nextMaskId = 1;

        public static int GetNextMaskId()
        {
            var next = _nextMaskId;
            // The counter wraps after 255, so ids stay in 1..255 and 0 is never handed out. For
            // example, when the counter holds 255 the call returns 255 and the counter resets to
            // 1.
            if (++_nextMaskId > 255)
            {
                _nextMaskId = 1;
            }
            return next;
        }

        public static Material CreateColor(Color color, int mask = 0)
        {
            Material material = new Material(Shader.Find("Lyric Speaker/Color"));
            material.SetColor("_Color", color);
            material.SetMask(mask);
            
            return material;
        }

        public static Material CreateInvert(int mask = 0)
        {
            var material = new Material(Shader.Find("Lyric Speaker/Blend Invert"));
            material.SetMask(mask);

            return material;
        }

        public static Material CreateMask(int mask = -1)
        {
            // -1 means take the next counter id. An explicit 0 is kept as 0.
            if (mask == -1)
            {
                mask = GetNextMaskId();
            }
            var material = new Material(Shader.Find("Lyric Speaker/Mask"));
            // Only the reference value is written here, so _StencilComp stays at whatever the
            // shader defines.
            material.SetFloat("_Stencil", mask);

            return material;
        }

        public static Matrix4x4 CreateGradationMatrix(Vector3 start, Vector3 end)
        {
            var result = Matrix4x4.identity;
            var angle = Mathf.Atan2(end.y - start.y, end.x - start.x);
            var length = Vector3.Distance(start, end);
            // Places a unit x axis from start to end, rotating only about z and scaling by the
            // full 3D distance. The inverse then maps start to the origin and end to (1,0,0). For
            // example, start (0,0) and end (0,10) give a 90° rotation and a scale of 10.
            result.SetTRS(start, Quaternion.Euler(0f, 0f, angle * Mathf.Rad2Deg), Vector3.one * length);

            return result.inverse;
        }
    }
}
