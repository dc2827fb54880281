/*
 * Plays a two-line motion across two lyric events. The first event builds a tilted stack of
 * repeated rows, each holding the current line above the next one, spanning about three screen
 * heights and scrolling upward, and reveals every first line. The second event reveals every
 * second line and sweeps six bands across as a wipe. _lines stores each row's two lines in order,
 * so even indices are first lines and odd indices second lines, which _showLine relies on. Each
 * revealed line gives every character a HpyMotionECharacter, which swings it into place along a
 * half circle.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using LyricSpeaker.Core;
using LyricSpeaker.Text;
using LyricSpeaker.Utils;
using LyricSpeaker.Motions;

namespace LyricSpeaker.Motions.Happy {
	internal class HpyMotionE : HpySubMotion {

		private List<HpyMotionELine> _lines;
		
		private GameObject _backContainer;
		private GameObject _frontContainer;

		private GameObject _moveContainer;
		private GameObject _moveContainer2;

		private bool _isBlack = false;


		public HpyMotionE( Happy parent ) : base( parent ) {
			this._typp = HpyMotionType.E;
			this._CreateContainer();
			this._lines = new List<HpyMotionELine>();
			// _isBlack is the inverse of the parent's flag, and the flag is rewritten with its own
			// value, so it stays unchanged for the motion that follows.
			this._isBlack = !this._parent.IsBgBlack;
			this._parent.IsBgBlack = !this._isBlack;

			// Nested containers let two tweens move Y independently: _moveContainer2 drifts slowly
			// while _moveContainer inside it jumps with easing.
			this._moveContainer2 = this._CreateGameObject( this._parent.ID, this._container );
			this._moveContainer = this._CreateGameObject( this._parent.ID, this._moveContainer2 );
		}

		public override void StartAnimation( LyricEventArgs ev ) {
			if( ++this._num == 1 ) {
				// １行目

				this._container.transform.localEulerAngles = new Vector3( 0, 0, 0 );

				// Throwaway meshes, used only to measure the two lines' heights at the target
				// width and destroyed further down.
				LyricTextMesh dmy1 = LyricTextMesh.Create( ev.Element, this._parent.atlas, 100, LyricTextMeshOrigin.Center, this._parent.tracking );
				LyricTextMesh dmy2 = LyricTextMesh.Create( ev.Element.Next, this._parent.atlas, 100, LyricTextMeshOrigin.Center, this._parent.tracking );
				float width = HpyUtil.ScreenSize().x * 0.8f;
				HpyUtil.ResizeLyricMeshFromWidth( dmy1, width );
				HpyUtil.ResizeLyricMeshFromWidth( dmy2, width );
				float size1 = HpyUtil.TextSize( dmy1 ).height;
				float size2 = HpyUtil.TextSize( dmy2 ).height;
				Vector2 margin = new Vector2( 0, HpyUtil.ScreenSize().y * 0.05f );
				float sizeTotal = size1 + margin.y + size2 + margin.y;
				// One row spans both lines plus two margins; with a 1080-high screen, margin 54
				// and heights 100 and 120, sizeTotal is 328 and num is floor(3240 / 328) = 9 rows.
				int num = Mathf.FloorToInt( HpyUtil.ScreenSize().y * 3.0f / sizeTotal );

				// 要素と要素の間の空白を詰めるのと、入場時の座標を調整する
				float xMargin = 0;

				for( int i=0; i<num; i++ ) {
					GameObject g = this._CreateGameObject( this._parent.ID, this._moveContainer );
					g.transform.localPosition = new Vector3( xMargin, -i * sizeTotal, 0 );

					// Each following row starts 15% of the width further right, forming a
					// staircase.
					xMargin += width * 0.15f;

					LyricTextMesh mesh1 = LyricTextMesh.Create( ev.Element, this._parent.atlas, 100, LyricTextMeshOrigin.Center, this._parent.tracking );
					HpyUtil.ResizeLyricMeshFromWidth( mesh1, width );

					mesh1.gameObject.layer = g.layer;
					mesh1.transform.SetParent( g.transform );
					mesh1.transform.localPosition = new Vector3( 0, 0, 0 );

					HpyMotionELine line1 = new HpyMotionELine( i, mesh1, this._moveContainer, this._parent );

					LyricTextMesh mesh2 = LyricTextMesh.Create( ev.Element.Next, this._parent.atlas, 100, LyricTextMeshOrigin.Center, this._parent.tracking );
					HpyUtil.ResizeLyricMeshFromWidth( mesh2, width );

					mesh2.gameObject.layer = g.layer;
					mesh2.transform.SetParent( g.transform );
					mesh2.transform.localPosition = new Vector3( 0, -size1 - margin.y, 0 );

					HpyMotionELine line2 = new HpyMotionELine( i, mesh2, this._moveContainer, this._parent );


					// The first three rows are turned upside down, moved right by one width and
					// moved down by a row less one margin.
					if( i < 3 ) {
						g.transform.localEulerAngles = new Vector3( 0,0, 180.0f );
						g.transform.localPosition = new Vector3( g.transform.localPosition.x + width, g.transform.localPosition.y - sizeTotal + margin.y, g.transform.localPosition.z );
					}

					this._lines.Add( line1 );
					this._lines.Add( line2 );
				}

				if( this._isBlack ) {
					this._BgBlack();
				}

				this._showLine(1);

				UnityEngine.Object.Destroy( dmy1.gameObject );
				UnityEngine.Object.Destroy( dmy2.gameObject );

				// Centre the staircase horizontally using the accumulated offset, and start it
				// three quarters of a screen up.
				this._moveContainer.transform.localPosition = new Vector3( -(xMargin + width) * 0.5f, HpyUtil.ScreenSize().y * 0.75f, 0 );
				this._container.transform.localEulerAngles = new Vector3( 0,0, 15.0f );

				// Requires the next two lyric lines to exist: the drift lasts from this line's
				// start to the start of the line after next, plus 2.
				LeanTween.moveLocalY( this._moveContainer2, HpyUtil.ScreenSize().y * 0.5f, ev.Element.Next.Next.Start - ev.Element.Start + 2 );
				// The eased half-screen jump starts at 95% of LineTime and lasts as long as the
				// next line.
				LeanTween.moveLocalY( this._moveContainer, this._moveContainer.transform.localPosition.y + HpyUtil.ScreenSize().y * 0.5f, (ev.Element.Next.End - ev.Element.Next.Start) * 1.0f ).setEase( LeanTweenType.easeInOutExpo ).setDelay( this._parent.LineTime() * 0.95f );
			} else if( this._num == 2 ) {
				this._showLine(2);
				this._EndAnimation();
			}
		}

		private void _showLine( int key=1 ) {
			// key 1 starts the even entries (first lines) and key 2 the odd ones.
			for( int i=0, max=this._lines.Count; i<max; i++ ) {
				if( ( i % 2 == 0 && key == 1 ) || ( i % 2 != 0 && key == 2 ) ) {
					this._lines[i].Start();
				}
			}
		}

		private void _BgBlack() {
			this._backContainer = this._CreateGameObject( this._parent.backObjID );
			HpyShapeBox _bg = new HpyShapeBox( new Rect( 0,0, HpyUtil.ScreenSize().x, HpyUtil.ScreenSize().y ), this._backContainer );

			foreach( HpyMotionELine m in this._lines ) {
				HpyUtil.SetColor( m.mesh, Color.white );
			}
		}

		private void _EndAnimation() {
			this._frontContainer = this._CreateGameObject( this._parent.frontObjID );
			
			// Six bands form three rows of two, each 1.5 screen widths wide and a third of 1.5
			// screen heights high; on a 1080-high screen the rows are centred at y 540, 0 and
			// -540.
			Rect rect = new Rect( 0,0, HpyUtil.ScreenSize().x * 1.5f, HpyUtil.ScreenSize().y * 1.5f );
			Vector3 center = new Vector3( 0,rect.height * 0.5f, 0 );

			int num = 6;
			float delay = this._parent.LineTime3( 2 ) * 0.8f;

			HpyMotionTime time = new HpyMotionTime( Mathf.Min( this._parent.LineTime3( 2 ) * 0.2f, 0.5f ), 0.5f, num );
			for( int i=0; i<num; i++ ) {
				// Bands take the background colour. Within a row the even band starts one band
				// width to the left and the odd one to the right, and they pass 0.4 and 1 as the
				// last argument.
				HpyShapeBox box = new HpyShapeBox( new Rect( 0,0, rect.width, rect.height/(num/2) ), this._frontContainer, this._isBlack ? HpyShapeColorType.BLACK : HpyShapeColorType.WHITE, HpyOrigin.CENTER, i%2 == 0 ? 0.4f : 1f );
				box.transform.localPosition = new Vector3(
					i%2 == 0 ? -rect.width : rect.width,
					center.y - box.height * Mathf.FloorToInt( i/2 ) - box.height * 0.5f,
					0
				);

				// All bands slide to x 0, beginning at 80% of LineTime3(2) and staggered by
				// time.delay per band.
				LeanTween.moveLocalX( box.gameObject, 0, time.anm ).setDelay( delay + i * time.delay ).setEase( LeanTweenType.easeOutExpo );
			}

			// Copying the container's 15-degree tilt keeps the bands aligned with the text.
			this._frontContainer.transform.localEulerAngles = this._container.transform.localEulerAngles;
		}


		public override void Dispose() {
			// Lines are disposed first so their characters' tweens are cancelled before the
			// containers are destroyed.
			if( this._lines != null ) {
				foreach( HpyMotionELine l in this._lines ) {
					l.Dispose();
				}
				this._lines = null;
			}

			if( this._moveContainer != null ) {
				UnityEngine.Object.Destroy( this._moveContainer );
				this._moveContainer = null;
			}
			if( this._moveContainer2 != null ) {
				UnityEngine.Object.Destroy( this._moveContainer2 );
				this._moveContainer2 = null;
			}

			if( this._backContainer != null ) {
				UnityEngine.Object.Destroy( this._backContainer );
				this._backContainer = null;
			}

			if( this._frontContainer != null ) {
				UnityEngine.Object.Destroy( this._frontContainer );
				this._frontContainer = null;
			}

			base.Dispose();
		}
	}




	/// <summary>
	/// Wraps one text mesh that stays invisible (Alpha 0) until Start. Start shows the mesh and
	/// builds one HpyMotionECharacter per character, numbered in reading order so their delays
	/// stagger along the line, all sharing one pivot from _FirstPos.
	/// </summary>
	internal class HpyMotionELine {
		private Happy _hpy;

		private LyricTextMesh _mesh;
		public LyricTextMesh mesh { get{ return this._mesh; } }

		private List<HpyMotionECharacter> _parts;
		private int _id;

		public HpyMotionELine( int id, LyricTextMesh mesh, GameObject parent, Happy hpy=null ) {
			this._id = id;
			this._mesh = mesh;
			this._hpy = hpy;

			this._mesh.Alpha = 0;
		}

		public void Dispose() {
			if( this._parts != null ) {
				foreach( HpyMotionECharacter p in this._parts ) {
					p.Dispose();
				}
				this._parts = null;
			}
			this._mesh = null;
			this._hpy = null;
		}

		public void Start() {
			this._mesh.Alpha = 1;
			Vector2 pos = this._FirstPos();

			this._parts = new List<HpyMotionECharacter>();
			int total = HpyUtil.CharaNum( this._mesh );

			foreach( LyricTextMeshElement mesh in this._mesh ) {
				foreach( LyricTextMeshElement chara in mesh ) {
					HpyMotionECharacter p = new HpyMotionECharacter( this._id, this._parts.Count, chara, pos, this._hpy, total );
					p.Start();
					this._parts.Add( p );
				}
			}
		}


		// 最初に表示されるオブジェクトの座標を少し移動しておけば、
		// 期待されるアニメーションを表現できる
		private Vector2 _FirstPos() {
			foreach( LyricTextMeshElement mesh in this._mesh ) {
				foreach( LyricTextMeshElement chara in mesh ) {
					// 表示をより調整
					// 値を大きくすると文字が右にジャンプしているように見える
					float lt = 1.1f;	// 1.1f が一番見栄えが良い
					return new Vector2( chara.transform.position.x * lt, chara.transform.position.y * lt );
				}
			}
			return new Vector2();
		}
	}





	/// <summary>
	/// Animates one character. Start takes the distance from the line's pivot to the character as a
	/// radius and tweens an angle from -90 to 90 degrees along a circle of that radius, while the
	/// rotation goes from 180 to 0.
	/// </summary>
	internal class HpyMotionECharacter {

		private Happy _hpy;

		private int _charaId;
		
		private LyricTextMeshElement _mesh;

		// アニメーションの基本位置
		private Vector2 _centerBase;

		// アニメーションの中心
		private Vector2 _center;
		// 中心から現在のオブジェクト座標までの距離
		private float _radius;

		private Vector3 _p;

		private int _total;

		
		public LyricTextMeshElement mesh{ get{ return this._mesh; } }



		
		public HpyMotionECharacter( int lineId, int charaId, LyricTextMeshElement mesh, Vector2 centerBase, Happy hpy, int total ) {
			this._charaId = charaId;
			this._mesh = mesh;
			this._centerBase = centerBase;
			this._hpy = hpy;
			this._total = total;
		}

		public void Dispose() {
			if( this._mesh != null ) {
				LeanTween.cancel( this._mesh.gameObject );
				this._mesh = null;
			}
			this._hpy = null;
		}


		public void Start() {
			float x = this._centerBase.x - this._mesh.transform.position.x;
			float y = this._centerBase.y - this._mesh.transform.position.y;
			this._radius = Mathf.Sqrt( x * x + y * y );
			// The centre sits one radius left of the rest position, so angle 90 (sin 1, cos 0)
			// lands exactly at rest and -90 starts two radii to the left; at angle 0 with radius
			// 50 the character is 50 left of and 50 above its rest.
			this._center = new Vector2( this._mesh.transform.localPosition.x - this._radius, this._mesh.transform.localPosition.y );

			float deg = 90.0f;
			float startDeg = deg - 180;

			HpyMotionTime time = new HpyMotionTime( this._hpy.LineTime3( 2.0f ) * 0.4f, 0.5f, this._total );

			// Hidden until its delayed tween actually starts, so a waiting character does not show
			// at the start point.
			this._mesh.Alpha = 0;
			this._SetPos( startDeg, 0 );
			LeanTween.value( this._mesh.gameObject, new Vector2( startDeg, 180 ), new Vector2( deg, 0 ), time.anm )
				.setEase( LeanTweenType.easeInOutCubic )
				.setDelay( this._charaId * time.delay )
				.setOnStart( () => {
					this._mesh.Alpha = 1;
				})
				.setOnUpdate( (Vector2 v) => {
					this._OnUpdate1( v );
				});
		}
		private void _OnUpdate1( Vector2 value ) {
			this._SetPos( value.x, value.y );
		}


		private void _SetPos( float degPos=0, float defRot=0 ) {
			float radian_ = degPos * Mathf.Deg2Rad;

			this._p.x = this._center.x + Mathf.Sin( radian_ ) * this._radius;
			this._p.y = this._center.y + Mathf.Cos( radian_ ) * this._radius;

			this._mesh.transform.localPosition = this._p;
			this._mesh.transform.localRotation = Quaternion.Euler( 0, 0, defRot );
		}
	}
}
