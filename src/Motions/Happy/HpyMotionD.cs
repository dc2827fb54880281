/*
 * Shows the current lyric line as one centred block scaled to fill the screen, whose characters
 * fly in along the depth axis with random delays. The constructor sets the background: it keeps
 * the parent's flag when the parent's current motion type is E and inverts it otherwise, then
 * writes the result back to the parent. On a black background a full-screen box goes into the back
 * layer, the text turns white, and each character later flies out past its rest depth. Update
 * zooms the container in on black and out on white.
 */
using System;
using UnityEngine;

using LyricSpeaker.Core;
using LyricSpeaker.Text;
using LyricSpeaker.Utils;
using LyricSpeaker.Motions;

namespace LyricSpeaker.Motions.Happy {
	internal class HpyMotionD : HpySubMotion {

		private GameObject _backContainer;
		private bool _isBgBlack;

		private HpyShapeBox _bg;

		private float _scale = 1.0f;

		public HpyMotionD(Happy parent) : base(parent) {
			this._typp = HpyMotionType.D;
			this._CreateContainer();
			if( this._parent.nowMotionType == HpyMotionType.E ) {
				this._isBgBlack = this._parent.IsBgBlack;
			} else {
				this._isBgBlack = !this._parent.IsBgBlack;
			}
			this._parent.IsBgBlack = this._isBgBlack;
		}

		public override void StartAnimation( LyricEventArgs ev ) {

			LyricTextMesh text = this.CreateText( ev, LyricTextMeshOrigin.TopLeft, 100 );
			text.transform.SetParent( this._container.transform );

			Rect box = new Rect( 0, 0, text.Width, text.Height );
			// Packing width is 120 for Japanese lyrics and 108 otherwise; when PackIntoRect
			// returns null the box keeps the unpacked text size.
			float pacWidth = this._parent.lyricData.Language == "ja" ? 120 : 108;
			int[][] lay = Layout.PackIntoRect( text, 2, HorizontalAlign.Center, pacWidth );
			if( lay != null ) {
				box.width = Mathf.Abs( Layout.JustifyAndResize( text, lay, pacWidth ).x );
				LyricTextMeshElement t = text[text.ChildCount - 1];
				// With a top-left origin, later rows sit at negative y, so the height is the
				// magnitude of the last element's offset plus its scaled height.
				box.height = Mathf.Abs( t.transform.localPosition.y ) + t.Height * t.transform.localScale.y;
			}
			text.transform.localPosition = new Vector3( -text.MeshBounds.center.x, box.height * 0.5f, 0 );

			// Fit the height to 75% of the screen, or to 90% of the width when the block is too
			// wide: on a 1920x1080 screen a 600x200 box first gets 4.05, whose 2430 width is at
			// least 1728, so the scale becomes 2.88.
			this._scale = HpyUtil.ScreenSize().y * 0.75f / box.height;
			if( box.width * this._scale >= HpyUtil.ScreenSize().x * 0.9f ) {
				this._scale = HpyUtil.ScreenSize().x * 0.9f / box.width;
			}
			this._container.transform.localScale = new Vector3( this._scale, this._scale, 1 );

			this._SetCharaAnimation( text );
			if( this._isBgBlack ) {
				this._BgBlack( text );
			}
		}

		private void _SetCharaAnimation( LyricTextMesh text ) {
			foreach( LyricTextMeshElement mesh in text ) {
				foreach( LyricTextMeshElement element in mesh ) {
					Vector3 pos = element.transform.localPosition;
					float motionTime = this._parent.nowLine.Duration * 0.5f;
					float delay1 = UnityEngine.Random.Range( 0.0f, this._parent.nowLine.Duration * 0.1f );
					float delay2 = this._parent.LineTime() * 0.7f + UnityEngine.Random.Range( 0.0f, this._parent.LineTime() * 0.1f );

					// Black: each character starts one far-clip distance behind its rest depth and
					// eases in over a quarter of the line duration after a random delay of up to
					// 10%. After about 70% of LineTime it moves the same distance past its rest
					// depth. White: it starts in front and only eases in.
					if( this._isBgBlack ) {
						element.transform.localPosition = new Vector3( pos.x, pos.y, pos.z + this._parent.Camera.farClipPlane );
						LeanTween.moveLocalZ( element.gameObject, pos.z, motionTime * 0.5f ).setEase( LeanTweenType.easeInOutExpo ).setDelay( delay1 );
						LeanTween.moveLocalZ( element.gameObject, pos.z - this._parent.Camera.farClipPlane, motionTime ).setEase( LeanTweenType.easeInOutExpo ).setDelay( delay2 );
					} else {
						element.transform.localPosition = new Vector3( pos.x, pos.y, pos.z - this._parent.Camera.farClipPlane );
						LeanTween.moveLocalZ( element.gameObject, pos.z, motionTime * 0.5f ).setEase( LeanTweenType.easeOutExpo ).setDelay( delay1 );
					}
				}
			}
		}

		private void _BgBlack( LyricTextMesh text ) {
			this._backContainer = this._CreateGameObject( this._parent.backObjID );
			this._bg = new HpyShapeBox( new Rect( 0,0, HpyUtil.ScreenSize().x, HpyUtil.ScreenSize().y ), this._backContainer );

			HpyUtil.SetColor( text, Color.white );
		}

		public override void Update() {
			// Scaling by deltaTime makes the zoom 0.08 per second regardless of frame rate.
			float add = 0.08f * Time.deltaTime;
			if( !this._isBgBlack ) {
				add *= -1;
			}
			this._scale += add;
			this._container.transform.localScale = new Vector3( this._scale, this._scale, 1 );
		}

		public Rect _ResizeMesh( LyricTextMeshElement mesh, float width ) {
			float scale = width / mesh.Width;
			mesh.transform.localScale = new Vector3( scale, scale, 1 );
			return new Rect( 0, 0, width, mesh.Height * scale );
		}
		
		public float _WordWidth( LyricTextMesh text ) {
			float sl = 9999f;
			foreach( LyricTextMeshElement mesh in text ) {
				if( mesh.Width < sl ) {
					sl = mesh.Width;
				}
			}
			return Mathf.Min( sl, HpyUtil.ScreenSize().x * 0.8f );
		}

		public override void Dispose() {
			if( this._bg != null ) {
				this._bg.Dispose();
				this._bg = null;
			}
			if( this._backContainer != null ) {
				UnityEngine.Object.Destroy( this._backContainer );
				this._backContainer = null;
			}
			base.Dispose();
		}
	}
}
