/*
 * Wraps a GameObject that draws one vector path with a ShapeMeshBuilder through its own material.
 * The Create factories build the object and its renderer and filter, give it a private material
 * and hand the renderer and the filter the builder's mesh. Each Draw method clears the builder,
 * sets line style and fill, adds a path centred on the local origin, then calls Update to rebuild
 * that mesh, and returns this for chaining. OnDisable frees the tweens, the material and the mesh.
 */
using UnityEngine;
using LyricSpeaker.Graphics;

namespace LyricSpeaker.Motions.Sad
{
	class Shape : MonoBehaviour
	{
		/// <summary>
		/// The property id is looked up once and shared by the color accessors and by Create.
		/// </summary>
		protected static readonly int _COLOR_ID = Shader.PropertyToID("_Color");

		private const ShapeMeshBuilder.LineJoins LINE_JOIN = ShapeMeshBuilder.LineJoins.Miter;

		public Material material;
		public ShapeMeshBuilder builder;
		public bool needsRedraw;

		/// <summary>
		/// Once disabled, the component has no material or builder, and Create is the only code
		/// here that sets them.
		/// </summary>
		protected virtual void OnDisable()
		{
			LeanTween.cancel(gameObject);
			if (material != null)
			{
				GameObject.Destroy(material);
				material = null;
			}
			if (builder.Mesh != null)
			{
				Destroy(builder.Mesh);
			}
			builder = null;
		}

		public static GameObject Create(Transform parent)
		{
			var g = new GameObject();
			// Passing false keeps the new object at its parent's local origin with identity
			// rotation and scale rather than preserving world placement.
			g.transform.SetParent(parent, false);
			// Copying the layer lets the same cameras and culling masks see the child as the
			// parent.
			g.layer = parent.gameObject.layer;
			return g;
		}

		/// <summary>
		/// With no color given, default(Color) is fully transparent black. With no shader given,
		/// the shader is looked up by name.
		/// </summary>
		public static T Create<T>(Transform parent, Color color = default(Color), Shader shader = null) where T : Shape
		{
			if (shader == null)
			{
				shader = Shader.Find("Lyric Speaker/Color");
			}

			// Each shape gets its own material instance, so setting color on one shape leaves the
			// others unchanged.
			var material = new Material(shader);
			material.SetColor(_COLOR_ID, color);

			return Create<T>(parent, material);
		}

		public static T Create<T>(Transform parent, Material material) where T : Shape
		{
			var g = Create(parent);
			g.name = typeof(T).ToString();

			var s = g.AddComponent<T>();
			s.material = material;

			var r = g.AddComponent<MeshRenderer>();
			r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			r.receiveShadows = false;
			// sharedMaterial points at this shape's own material without copying it, so later
			// SetColor calls show immediately.
			r.sharedMaterial = s.material;
			r.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
			r.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;

			s.builder = new ShapeMeshBuilder(null);
			var f = g.AddComponent<MeshFilter>();
			// The filter is assigned the builder's mesh once, and the Draw methods never touch it
			// again, so what they build shows through this same mesh object.
			f.sharedMesh = s.builder.Mesh;

			return s;
		}

		public Color color
		{
			get
			{
				// Color lives only in the material, so reading it costs a material lookup rather
				// than a field read.
				return material.GetColor(_COLOR_ID);
			}

			set
			{
				material.SetColor(_COLOR_ID, value);
			}
		}

		public Shape DrawCircle(float radius, float lineWidth = 2f, bool filled = false)
		{
			builder.Clear();
			builder.LineJoin = LINE_JOIN;
			builder.CircleResolution = 48;
			builder.Filled = filled;
			// LineWidth is set only for outlines; a filled draw leaves whatever width an earlier
			// call set.
			if (!filled ) 
				builder.LineWidth = lineWidth;

			builder.Circle(0, 0, radius);
			builder.Update();
			return this;
		}


		public Shape DrawArc(float radius, float angleBegin, float angleEnd, bool clockwise = true, float lineWidth = 2)
		{
			builder.Clear();
			builder.LineJoin = LINE_JOIN;
			builder.CurveResolution = 8;
			builder.Filled = false;
			builder.LineWidth = lineWidth;

			builder.Arc(0, 0, radius, radius, angleBegin, angleEnd, clockwise);
			builder.Update();
			return this;
		}

		public Shape DrawLine(Vector2 start, Vector2 goal, float lineWidth = 2)
		{
			builder.Clear();
			builder.LineJoin = LINE_JOIN;
			builder.Filled = false;
			builder.LineWidth = lineWidth;
			
			builder.MoveTo(start);
			builder.LineTo(goal);
			builder.Update();
			
			return this;
		}

		public Shape DrawRect(float width, float height, float lineWidth = 2, bool filled = false)
		{
			var hw = width * 0.5f;
			var hh = height * 0.5f;

			builder.Clear();
			builder.LineJoin = LINE_JOIN;
			builder.Filled = filled;
			if (!filled)
				builder.LineWidth = lineWidth;
			// A 100 by 40 rectangle starts at (-50, -20), so it is centred on the origin.
			builder.Rectangle(-hw, -hh, width, height);

			builder.Update();
			return this;
		}

		public Shape DrawSquare(float radius, float lineWidth = 2, bool filled = false)
		{
			builder.Clear();
			builder.LineJoin = LINE_JOIN;
			builder.Filled = filled;
			if (!filled)
				builder.LineWidth = lineWidth;
			// Here radius is half the side, so DrawSquare(100) covers (-100, -100) to (100, 100).
			builder.Rectangle(-radius, -radius, radius * 2, radius * 2);

			builder.Update();
			return this;
		}

		public Shape DrawMorphCircle2Square(float radius, float rate, float lineWidth = 2, bool filled = false)
		{
			builder.Clear();
			builder.LineJoin = LINE_JOIN;
			builder.CurveResolution = 15;
			builder.Filled = filled;
			if (!filled)
				builder.LineWidth = lineWidth;

			const float PI_4 = Mathf.PI / 4;
			const float RATIO = 0.276f;

			// 円と四角形の角点を求める
			float innerRadius = Mathf.Sin(PI_4) * radius;
			float handleLength = RATIO * innerRadius * 2;

			// At radius 100 the square's corners end at ±85, smaller than the circle's bounding
			// box.
			float outerRadius = radius * 0.85f;

			Vector2[] innerPoints = new Vector2[]
			{
				new Vector2(- innerRadius, + innerRadius),
				new Vector2(+ innerRadius, + innerRadius),
				new Vector2(+ innerRadius, - innerRadius),
				new Vector2(- innerRadius, - innerRadius)
			};

			Vector2[] outerPoints = new Vector2[]
			{
				new Vector2(- outerRadius, + outerRadius),
				new Vector2(+ outerRadius, + outerRadius),
				new Vector2(+ outerRadius, - outerRadius),
				new Vector2(- outerRadius, - outerRadius)
			};

			// 端からの補助点を求める（個別の丸になるように）
			Vector2[] innerEdgePoints =
			{
				innerPoints[0] + new Vector2(-handleLength, -handleLength),
				innerPoints[0] + new Vector2(+handleLength, +handleLength),

				innerPoints[1] + new Vector2(-handleLength, +handleLength),
				innerPoints[1] + new Vector2(+handleLength, -handleLength),

				innerPoints[2] + new Vector2(+handleLength, +handleLength),
				innerPoints[2] + new Vector2(-handleLength, -handleLength),

				innerPoints[3] + new Vector2(+handleLength, -handleLength),
				innerPoints[3] + new Vector2(-handleLength, +handleLength),
			};

			// These handles are axis-aligned so each side becomes a straight edge when rate is 1,
			// while the inner handles are diagonal so the sides bow into arcs.
			Vector2[] outerEdgePoints =
			{
				outerPoints[0] + new Vector2(        0, -handleLength),
				outerPoints[0] + new Vector2(+handleLength,         0),

				outerPoints[1] + new Vector2(-handleLength,         0),
				outerPoints[1] + new Vector2(        0, -handleLength),

				outerPoints[2] + new Vector2(        0, +handleLength),
				outerPoints[2] + new Vector2(-handleLength,         0),

				outerPoints[3] + new Vector2(+handleLength,         0),
				outerPoints[3] + new Vector2(        0, +handleLength),
			};

			// 各角点をrateの割合で補完する
			Vector2[] points = new Vector2[4]; // 基本点
			for (int i = 0; i < 4; i++)
			{
				// Vector2.Lerp clamps rate to 0..1, so 0 gives the circle shape and 1 gives the
				// square.
				points[i] = Vector2.Lerp(innerPoints[i], outerPoints[i], rate);
			}

			Vector2[] edgePoints = new Vector2[8]; // 補助点
			for (int i = 0; i < 8; i++)
			{
				edgePoints[i] = Vector2.Lerp(innerEdgePoints[i], outerEdgePoints[i], rate);
			}

			// 各点を結ぶ
			builder.MoveTo(points[0]);
			// Each side runs from one corner through handles 2k+1 and 2k+2 to the next corner. At
			// radius 100 and rate 0 the top runs from (-70.7, 70.7) with handles at y about 109.7,
			// which is an arc. At rate 1 the handles fall on y = 85, which is a straight edge.
			builder.BezierToFast(edgePoints[1].x, edgePoints[1].y, edgePoints[2].x, edgePoints[2].y, points[1].x, points[1].y);
			builder.BezierToFast(edgePoints[3].x, edgePoints[3].y, edgePoints[4].x, edgePoints[4].y, points[2].x, points[2].y);
			builder.BezierToFast(edgePoints[5].x, edgePoints[5].y, edgePoints[6].x, edgePoints[6].y, points[3].x, points[3].y);
			builder.BezierToFast(edgePoints[7].x, edgePoints[7].y, edgePoints[0].x, edgePoints[0].y, points[0].x, points[0].y);

			// Closing the path joins the last segment back to the start, so outlines have no open
			// seam.
			builder.Close();
			builder.Update();

			return this;
		}
	}
}
