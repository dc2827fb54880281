/*
 * Builds copies of one lyric element's text mesh under this object and can lay them out edge to
 * edge as a wallpaper. Create stores the element and atlas that every later Clone and Tile call
 * reuses, so it comes first.
 */
using UnityEngine;
using LyricSpeaker.Graphics;
using LyricSpeaker.Text;
using LyricSpeaker.Core;
using System.Collections.Generic;
using Screen = LyricSpeaker.Graphics.Screen;

namespace LyricSpeaker.Motions.Sad {
	public
	class MeshCloner : MonoBehaviour {
		private LyricElement source;
		private SDFFontSubsetAtlas atlas;

		private void OnDestroy() {
			source = null;
			atlas = null;
		}

		public LyricTextMesh[] Tile(bool isWhite) {
			var list = new List<LyricTextMesh> ();
			
			var half_width = Screen.width / 2 * 1.4f;
			var half_height = Screen.height / 2 * 1.4f;
			
			// Fills 1.4 times the screen around the origin, e.g. x from -1344 to 1344 on a
			// 1920-wide screen; x advances by each clone's visible width, y by the row's last
			// clone height.
			for (var y = -half_height; y < half_height; ) {
				var height = 0f;
				for (var x = -half_width; x < half_width; ) {
					var text = Clone (isWhite);
					text.transform.SetParent(transform);
					text.transform.Translate (x, y, 0f);
					x += text.VisibleWidth;
					height = text.VisibleHeight;
					
					list.Add (text);
					// A zero-width clone would never advance x, so tiling stops there.
					if (text.VisibleWidth <= 0f) {
						return list.ToArray ();
					}
				}
				y += height;
			}
			
			return list.ToArray ();
		}

		public LyricTextMesh Clone(bool isWhite) {
			var clone = LyricTextMesh.Create (source, atlas, 100f, LyricTextMeshOrigin.TopLeft, 0f);
			clone.gameObject.layer = gameObject.layer;
			clone.transform.SetParent(transform, false);
			if (isWhite) {
				clone.Color = Color.white;
			}
			return clone;
		}

		public static MeshCloner Create(LyricElement source, SDFFontSubsetAtlas atlas, Transform parent) {
			var obj = new GameObject (source.Data + "(Cloner)");
			obj.transform.SetParent (parent);
			obj.layer = parent.gameObject.layer;

			var cloner = obj.AddComponent<MeshCloner> ();
			cloner.source = source;
			cloner.atlas = atlas;
			return cloner;
		}
	}
}
