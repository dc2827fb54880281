/*
 * Base class for the Tough motions. The owning layer assigns lyric data, layer, default camera and
 * font, calls Init, and then routes line and word events to the empty virtual hooks that
 * subclasses override. Helper methods create children on the motion's layer.
 */
using LyricSpeaker.Core;
using LyricSpeaker.Text;
using UnityEngine;

namespace LyricSpeaker.Motions.Tough
{
	class BaseMotion : MonoBehaviour
	{
		#region Properties

		public LyricData LyricData { get; set; }
		public int Layer { get; set; }
		public Camera DefaultCamera { get; set; }
		public SDFFontSubsetAtlas Font { get; set; }

		#endregion

		#region Methods

		protected GameObject NewGameObject(string name = "GameObject")
		{
			var obj = new GameObject(name) { layer = this.Layer };
			obj.transform.SetParent(this.transform, false);
			return obj;
		}

		/// <summary>
		/// The camera clears only depth and draws only this motion's layer, after the default
		/// camera and into the same target texture, so its output is layered over the main view.
		/// </summary>
		protected Camera NewCamera(float nearClipPlane, float farClipPlane)
		{
			var cam = this.NewGameObject("Camera").AddComponent<Camera>();
			cam.clearFlags = CameraClearFlags.Depth;
			cam.cullingMask = 1 << this.Layer;
			cam.fieldOfView = 40;
			cam.nearClipPlane = nearClipPlane;
			cam.farClipPlane = farClipPlane;
			cam.depth = this.DefaultCamera.depth + 1;
			cam.allowHDR = false;
			cam.targetTexture = this.DefaultCamera.targetTexture;
			return cam;
		}

		public virtual void Init()
		{
			
		}

		public virtual void OnLineStart(LyricElement el)
		{
			
		}

		public virtual void OnWordStart(LyricElement el)
		{
			
		}

		public virtual void OnLineEnd(LyricElement el)
		{
			
		}

		public virtual void Cleanup()
		{
			
		}

		/// <summary>
		/// Tough compares this runtime class name to decide when to clear an overlay.
		/// </summary>
		public string TypeName => this.GetType().Name;

		#endregion
	}
}
