/*
 * Wraps an instantiated circle prefab and drives its material: every look setting lives in a
 * property, and InitStyle copies them all to shader parameters. The setters change only the
 * properties. Update calls InitStyle every frame, so a change shows on the next frame. Init must
 * run first, because it creates the prefab child and the material that every other member writes
 * to. FadeOut either tweens alpha to zero and destroys the object or, when EnableForceRemove is
 * off, only flags StandByDestroy for subclass code to act on.
 */
using System;
using LyricSpeaker.Graphics;
using UnityEngine;

namespace LyricSpeaker.Motions.Ripple
{
    public class LineCircle : MonoBehaviour
    {
        /// <summary>
        /// The instantiated prefab child; subclasses read it to copy the layer.
        /// </summary>
        protected GameObject LineCircleObj { get; private set; }

        /// <summary>
        /// Taken from Renderer.material, which Unity gives as a per-renderer instance, so writes
        /// here change only this circle.
        /// </summary>
        public Material LineCircleMaterial { get; set; }

        public float Alpha { get; set; }

        public Vector3 BaseScale { get; set; }

        public bool IsLoop { get; set; }

        public float Duration { get; set; }

        public float Delay { get; set; }

        public Color FillColor { get; set; }

        public Color LineColor { get; set; }

        public Color CenterDotColor { get; set; }

        /// <summary>
        /// IsFill, IsLine, IsCenterDot and IsMask hold 0 or 1 as ints because they reach the shader
        /// through SetInt.
        /// </summary>
        public int IsFill { get; set; }

        public float CenterDotRadiustRadius { get; set; }

        public int IsLine { get; set; }

        public int IsCenterDot { get; set; }

        public float CenterDotRadius { get; set; }

        public float LineWidth { get; set; }

        /// <summary>
        /// StandByDestroy marks a circle for later removal by subclass code. EnableForceRemove
        /// decides in FadeOut whether to destroy by tween or set this flag.
        /// </summary>
        public bool StandByDestroy { get; set; }

        public bool EnableForceRemove { get; set; }

        public float Radius { get; set; }

        public int IsMask { get; set; }

        public float ScaleX { get; set; }

        public float ScaleY { get; set; }

        public float Angle { get; set; }

        public Color MaskColor { get; set; }

        public virtual void Init()
        {
            FillColor = new Color(1, 1, 1, 1);
            LineColor = new Color(1, 1, 1, 1);
            CenterDotColor = new Color(1, 1, 1, 1);
            Alpha = 1;
            // Defaults are opaque white, looping, and removable by FadeOut's tween.
            IsLoop = true;
            EnableForceRemove = true;
            StandByDestroy = false;

            var prefab = Resources.Load("Motions/Ripple/Circle");

            // The prefab is created at the world origin, and SetParent keeps that world position,
            // so the child's local position depends on where this object is.
            LineCircleObj = (GameObject)Instantiate(prefab, new Vector3(0, 0, 0), Quaternion.identity);

            LineCircleMaterial = LineCircleObj.GetComponent<Renderer>().material;
            LineCircleObj.transform.SetParent(transform);
            // The prefab child gets a scale of 2000 on each axis; subclasses overwrite BaseScale
            // for their own transform.
            BaseScale = new Vector3(2000, 2000, 2000);
            LineCircleObj.transform.localScale = BaseScale;
            LineCircleObj.gameObject.layer = this.gameObject.layer;


            IsMask = 0;

            // This first push runs before Angle, ScaleX and ScaleY get their defaults, so it sends
            // 0 for both scales; the next Update sends 1.
            InitStyle();

            Angle = 0;
            ScaleX = 1;
            ScaleY = 1;
        }

        /// <summary>
        /// Sends every property to the material in one pass; this is the only place the shader sees
        /// changes, and it needs the material created in Init.
        /// </summary>
        public virtual void InitStyle()
        {
            LineCircleMaterial.SetFloat("_LineWidth", 0.005f);
            LineCircleMaterial.SetFloat("_Alpha", Alpha);
            LineCircleMaterial.SetInt("_IsFill", IsFill);
            LineCircleMaterial.SetInt("_IsLine", IsLine);
            LineCircleMaterial.SetInt("_IsCenterDot", IsCenterDot);
            LineCircleMaterial.SetFloat("_CenterDotRadius", CenterDotRadius);
            LineCircleMaterial.SetColor("_FillColor", FillColor);
            LineCircleMaterial.SetColor("_LineColor", LineColor);
            LineCircleMaterial.SetColor("_CenterDotColor", CenterDotColor);
            LineCircleMaterial.SetFloat("_Radius", Radius);
            LineCircleMaterial.SetFloat("_LineWidth", LineWidth);
            LineCircleMaterial.SetInt("_IsMask", IsMask);
            LineCircleMaterial.SetFloat("_ScaleX", ScaleX);
            LineCircleMaterial.SetFloat("_ScaleY", ScaleY);
            LineCircleMaterial.SetFloat("_Angle", Angle);
            LineCircleMaterial.SetColor("_MaskColor", MaskColor);
        }


        public virtual void SetSenterDotRadius(float rad)
        {
            CenterDotRadius = rad;
        }

        public virtual void Fill(bool ifFill)
        {
            IsFill = ifFill ? 1 : 0;
        }

        public virtual void Line(bool isLine)
        {
            IsLine = isLine ? 1 : 0;
        }


        public void SetMskColor(Color color)
        {
            MaskColor = color;
        }

        /// <summary>
        /// Masking zeroes the fill alpha and unmasking sets it to 1, replacing any alpha set
        /// earlier through SetFillColor.
        /// </summary>
        public void SetIsMask(bool isMask)
        {
            IsMask = isMask ? 1 : 0;

            if (isMask)
            {
                FillColor = new Color(FillColor.r, FillColor.g, FillColor.b, 0);
            }
            else
            {
                FillColor = new Color(FillColor.r, FillColor.g, FillColor.b, 1);
            }
        }

        public virtual void CenterDot(bool isCenterDot)
        {
            IsCenterDot = isCenterDot ? 1 : 0;
        }


        public virtual void SetAlpha(float alpha)
        {
            Alpha = alpha;
        }

        public virtual void SetScale(float x, float y)
        {
            ScaleX = x;
            ScaleY = y;
        }

        public virtual void SetAngle(float angle)
        {
            Angle = angle;
        }

        public virtual void SetCenterDotRadius(float radius)
        {
            CenterDotRadius = radius;
        }

        public virtual void SetCenterDotColor(Color color)
        {
            CenterDotColor = color;
        }

        public virtual void SetFillColor(Color color)
        {
            FillColor = color;
        }

        public virtual void SetLineColor(Color color)
        {
            LineColor = color;
        }

        public virtual void setRadius(float radius)
        {
            Radius = radius;
        }

        public virtual void SetLineWidth(float lineWidth)
        {
            LineWidth = lineWidth;
        }

        /// <summary>
        /// Resends all properties each frame so setter changes and tweened Alpha reach the shader.
        /// </summary>
        public void Update()
        {
            InitStyle();
        }


        /// <summary>
        /// With EnableForceRemove set, alpha is tweened from 1 regardless of its current value and
        /// the GameObject is destroyed at the end. Otherwise only StandByDestroy is set, leaving
        /// removal to subclass Update code.
        /// </summary>
        public virtual void FadeOut(float duration = 0.5f, float delay = 0)
        {
            // Exceptions while setting up the tween are logged and not rethrown, so callers that
            // loop over lists of circles carry on to the rest.
            try
            {
                if (EnableForceRemove)
                {
                    LeanTween.value(gameObject, 1.0f, 0.0f, duration)
                        .setOnUpdate(a =>
                        {
                            this.Alpha = a;
                            this.InitStyle();
                        })
                        .setDelay(delay)
                        .setOnComplete(() =>
                        {
                            Destroy(gameObject);
                        });
                }
                else
                {
                    this.StandByDestroy = true;
                }
            }
            catch (Exception ex)
            {
                Debug.Log(ex);
            }
        }
    }
}
