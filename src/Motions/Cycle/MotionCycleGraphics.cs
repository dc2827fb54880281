/*
 * Static helpers that create the cycle motion's visual pieces as named child objects of a given
 * transform, calling Init on each of them except the dash line before returning it. Two helpers
 * turn animation curves to and from a nested-list form. DebugLogAnimationCurve prints a curve as a
 * C# list literal whose rows hold tangent mode, time, value, in tangent and out tangent, the same
 * order CreateAnimationCurve reads, so a curve tuned in the inspector can be pasted back into
 * code. The remaining helpers build a quad mask and a shape mesh with their own materials.
 */
using UnityEngine;
using System.Collections.Generic;
namespace LyricSpeaker.Motions.Cycle
{
    public static class MotionCycleGraphics
    {
        /// <summary>
        /// Unlike the other factories, this does not call Init; the caller must call DashLine.Init
        /// with start and end before the line is drawn or updated.
        /// </summary>
        public static DashLine CreateDashLine(Transform parent)
        {
            return Constants.CreateGameObject(parent, "line").AddComponent<DashLine>();
        }

        public static LineCircle CreateLineCircle (Transform parent)
        {
            var lineCircle = Constants.CreateGameObject(parent, "line").AddComponent<LineCircle>();
            lineCircle.Init();

            return lineCircle;
        }

        public static RainPrimitive CreateRainPrimitive(Transform parent)
        {
            var rainPrimitiv = Constants.CreateGameObject(parent, "rain primitive").AddComponent<RainPrimitive>();
            rainPrimitiv.Init();

            return rainPrimitiv;
        }

        public static IntroA CreateIntroA(Transform parent)
        {
            var rainPrimitiv = Constants.CreateGameObject(parent, "introA").AddComponent<IntroA>();
            rainPrimitiv.Init(4);

            return rainPrimitiv;
        }

        public static IntroB CreateIntroB(Transform parent)
        {
            var rainPrimitiv = Constants.CreateGameObject(parent, "introB").AddComponent<IntroB>();
            rainPrimitiv.Init();

            return rainPrimitiv;
        }

        public static IntroManager CreateIntroManager(Transform parent)
        {
            var introManager = Constants.CreateGameObject(parent, "Intro Manager").AddComponent<IntroManager>();
            introManager.Init();

            return introManager;
        }

        public static RectPrimitive CreateRectPrimitive(Transform parent, AnimationCurve animationCurve)
        {
            var meshRect = Constants.CreateGameObject(parent, "rect primitive").AddComponent<RectPrimitive>();
            meshRect.Init(animationCurve);

            return meshRect;
        }

        /// <summary>
        /// Each keyframe becomes one inner list, and each number gets an "f" suffix so the output
        /// reads as float literals.
        /// </summary>
        public static void DebugLogAnimationCurve(AnimationCurve curve, string name){
            string str =  name;
            str += "\n";
			str += "new List<List<float>>{";
            int i = 0;
            foreach(Keyframe keyframe in curve.keys){
                str += "\n";
                str += "new List<float>{";
                str += keyframe.tangentMode + "f," + keyframe.time + "f," + keyframe.value + "f,"
                + keyframe.inTangent + "f," + keyframe.outTangent + "f";
                str += "},";
                i++;
            }

            str += "}";

            Debug.Log(str);
        }

        // 0tangentmode 1time 2value 3intang 4outtang
		/// values  {ease</tangentMode>, time</time>, value</value>, inTangent</inTangent>, outTangent</outtTangent>}
		public static AnimationCurve CreateAnimationCurve(List<List<float>> values = null)
		{
			// Adds one keyframe per inner list, reading indices 0 to 4, so each list needs at
			// least five numbers.
			AnimationCurve animationCurve = new AnimationCurve();
			
			// With no argument the curve has keys (0,0) and (1,1), both with tangents of 1: a
			// straight ramp from 0 to 1.
			if(values == null){
				values = new List<List<float>>();
				values.Add(new List<float>{0f,0f,0f,1f,1f});
				values.Add(new List<float>{0f,1f,1f,1f,1f});
			}

			foreach(List<float> keyframeValues in values){
				Keyframe keyframe = new Keyframe();
				// The tangent mode is rounded up to an int, so 0.2 becomes 1.
				keyframe.tangentMode = (int)Mathf.Ceil(keyframeValues[0]);
				keyframe.time = keyframeValues[1];
				keyframe.value = keyframeValues[2];
				keyframe.inTangent = keyframeValues[3];
				keyframe.outTangent = keyframeValues[4];

				// AddKey inserts by time, so the lists may come in any order; a key at a time
				// already on the curve is not added.
				animationCurve.AddKey(keyframe);
			}
			return animationCurve;
		}

        public static PrimitiveLine CreatePrimitiveLine(Transform parent)
        {
            PrimitiveLine ret = Constants.CreateGameObject(parent, "primitiv line")
            .AddComponent<PrimitiveLine>();

            ret.Init();

            return ret;
        }

        public static PrimitiveDashLine CreatePrimitiveDashLine(Transform parent)
        {
            PrimitiveDashLine ret = Constants.CreateGameObject(parent, "primitive dash line")
            .AddComponent<PrimitiveDashLine >();

            ret.Init();

            return ret;
        }

        public static GridHelper CreateGridHelper(Transform parent)
        {
            GridHelper ret = Constants.CreateGameObject(parent, "primitiv line")
            .AddComponent<GridHelper>();

            ret.Init();

            return ret;
        }

        public static Circle CreateCircleMesh(Transform parent)
        {
            Circle ret = Constants.CreateGameObject(parent, "circle")
            .AddComponent<Circle>();
            ret.Init();

            return ret;
        }

        /// <summary>
        /// Makes a built-in quad on the parent's layer, named "quads" and drawn with the
        /// AlphaGradation shader tinted opaque black. It is stretched to 1 by 200 and placed one
        /// unit toward negative z in local space.
        /// </summary>
        public static GameObject CreateAlphaGradationMask(Transform parent)
        {
            GameObject quad = GameObject.CreatePrimitive(PrimitiveType.Quad);
            // SetParent keeps the world transform, so the local scale and position set below
            // decide the final placement.
            quad.transform.SetParent(parent);
            // Copying the parent's layer makes the quad visible to the same camera culling as its
            // parent.
            quad.layer = parent.gameObject.layer;
            quad.name = "quads";

            Material m = new Material(Shader.Find("Lyric Speaker/Cycle/AlphaGradation"));
            m.SetColor("_Color", new Color(0f, 0f,0f,1.0f));
            quad.GetComponent<MeshRenderer>().material = m;
            quad.transform.localScale = new Vector3(1, 200);
            quad.transform.localPosition = new Vector3(0, 0, -1);

            return quad;
        }

        /// <summary>
        /// The material defaults to one using the "Lyric Speaker/Color" shader; the result is only
        /// renamed and is not given a parent.
        /// </summary>
        public static LyricSpeaker.Graphics.ShapeMesh CreateShapeMesh(string goName = "ShapeMesh", Material material = null)
        {
            if (material == null)
            {
                material = new Material(Shader.Find("Lyric Speaker/Color"));
            }
            var ret = LyricSpeaker.Graphics.ShapeMesh.Create(material);
            ret.gameObject.name = goName;
            return ret;
        }
    }
}
