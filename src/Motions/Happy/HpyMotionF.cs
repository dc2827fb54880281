/*
 * Fills the screen with copies of the line stacked in rows shaded by row index, spins each
 * character in from above, and slides the whole stack sideways every frame. A random type from 0
 * to 2 sets each row's horizontal offset in HpyMotionFLine (staircase right, aligned, staircase
 * left) and also the scroll direction. Rows begin in the order given by a random ID list.
 * HpyMotionFCharacter moves each character around a circle while an extra vertical offset falls to
 * zero.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using LyricSpeaker.Core;
using LyricSpeaker.Text;
using LyricSpeaker.Utils;
using LyricSpeaker.Motions;

namespace LyricSpeaker.Motions.Happy {
	internal class HpyMotionF : HpySubMotion {

		private List<HpyMotionFLine> _lines;

		private float _speed = 0.5f;

		public HpyMotionF( Happy parent ) : base( parent ) {
			this._typp = HpyMotionType.F;
			this._CreateContainer();

			this._lines = new List<HpyMotionFLine>();
		}

		public override void StartAnimation( LyricEventArgs ev ) {
			// Clears the parent's black-background flag on every start.
			this._parent.IsBgBlack = false;

			Vector2 margin = new Vector2( 0, HpyUtil.ScreenSize().y * 0.05f );
			float width = HpyUtil.ScreenSize().x * 0.6f;
			LyricTextMesh textmp = this.CreateTextFromWidth( ev, width, LyricTextMeshOrigin.Center );
			// Counts the rows that fit the screen height, plus one, measured on a temporary mesh.
			int num = Mathf.FloorToInt( HpyUtil.ScreenSize().y / (textmp.Height + margin.y) ) + 1;
			UnityEngine.Object.Destroy( textmp.gameObject );

			// charaNum * num が 300 を超えるとき、行を1つにする
			if( HpyUtil.CharaNum( textmp ) * num > 300 ) {
				num = 1;
			}

			int type = HpyUtil.Rand( 0, 2 );

			int[] ids = HpyUtil.RandomIDList( num );

			HpyMotionTime time = new HpyMotionTime( Mathf.Min( this._parent.LineTime() * 0.5f, 2.0f ), 0.5f, num );
			for( int i=0; i<num; i++ ) {
				LyricTextMesh mesh = this.CreateTextFromWidth( ev, width, LyricTextMeshOrigin.Center );

				HpyMotionFLine line = new HpyMotionFLine( i, mesh, this._container, this._parent, num, margin, type );
				// Each row's start delay is its random ID times time.delay.
				line.Start( ids[i] * time.delay );
				this._lines.Add( line );
			}

			// Type 0 scrolls right and type 2 always scrolls left; type 1 scrolls left only when
			// HpyUtil.Hit(2) is true.
			if( type == 1 && HpyUtil.Hit( 2 ) ) {
				this._speed *= -1;
			}
			if( type == 2 ) {
				this._speed *= -1;
			}

			float lineW = this._lines[0].mesh.MeshBounds.size.x;
			float margin_ = 0;
			if( type == 0 || type == 2 ) {
				margin_ = HpyUtil.ScreenSize().x * 0.1f;
			}
			// Places the stack according to scroll direction, pushed an extra 10% of screen width
			// for the staircase types 0 and 2.
			if( this._speed < 0 ) {
				this._container.transform.localPosition = new Vector3( HpyUtil.ScreenSize().x * 0.5f - lineW + margin_, HpyUtil.ScreenSize().y * 0.5f, 0 );
			} else {
				this._container.transform.localPosition = new Vector3( -HpyUtil.ScreenSize().x * 0.5f - margin_, HpyUtil.ScreenSize().y * 0.5f, 0 );
			}
		}

		public override void Update() {
			// Moves by _speed units per frame, not per second.
			this._container.transform.Translate( this._speed, 0, 0 );
		}


		public override void Dispose() {
			if( this._lines != null ) {
				foreach( HpyMotionFLine l in this._lines ) {
					l.Dispose();
				}
				this._lines = null;
			}
			base.Dispose();
		}
	}


	internal class HpyMotionFLine {
		
		private Happy _hpy;

		private LyricTextMesh _mesh;
		public LyricTextMesh mesh{ get{ return this._mesh; } }
		
		private GameObject _parent;

		private List<HpyMotionFCharacter> _parts;
		private int _id;
		private int _lineNum;

		private Vector2 _margin;
		private int _type;

		public HpyMotionFLine( int id, LyricTextMesh mesh, GameObject parent, Happy hpy, int lineNum, Vector2 margin, int type ) {
			this._id = id;
			this._mesh = mesh;
			this._parent = parent;
			this._hpy = hpy;
			this._lineNum = lineNum;
			this._margin = margin;
			this._type = type;
		}

		public void Dispose() {
			if( this._parts != null ) {
				foreach( HpyMotionFCharacter p in this._parts ) {
					p.Dispose();
				}
				this._parts = null;
			}

			this._parent = null;

			this._mesh = null;
			this._hpy = null;
		}

		
		public void Start( float delay=0 ) {
			this._mesh.transform.SetParent( this._parent.transform );

			float x = 0;
			switch( this._type ) {
				case 0: {
						float w = this._GetFirstCharaWidth();
						// Type 0 shifts each row right by 0.8 of its first character's width per
						// row index (width 80 and row 3 give 192), type 2 shifts left, and type 1
						// not at all.
						x = w * 0.8f * this._id;

						break;
					}
				case 1: x = 0; break;
				case 2: {
						float w = this._GetFirstCharaWidth();
						x = -w * 0.8f * this._id;

						break;
					}
			}
			
			this._mesh.transform.localPosition = new Vector3( x, -(this._mesh.Height + this._margin.y) * this._id, 0 );

			this._MeshColor();

			this._parts = new List<HpyMotionFCharacter>();
			
			int lo1 = 0;
			// Words start time.delay apart after the row delay, each character adds 0.01 per
			// position within its word, and every run lasts at least 0.7.
			HpyMotionTime time = new HpyMotionTime( Mathf.Min( this._hpy.LineTime() * 0.5f, 2.0f ), 0.5f, HpyUtil.WordNum( this._mesh ) );
			foreach( LyricTextMeshElement mesh in this._mesh ) {
				int lo2 = 0;
				foreach( LyricTextMeshElement chara in mesh ) {
					HpyMotionFCharacter p = new HpyMotionFCharacter( lo2, chara, this._hpy );
					p.Start( Math.Max( time.anm, 0.7f ), delay + lo1 * time.delay );
					this._parts.Add( p );
					lo2++;
				}
				lo1++;
			}
		}


		// 行番号に応じてMeshの色を変える
		private void _MeshColor() {
			// The row index passes through HpyUtil.Map and a sine in degrees, then is mapped again
			// to a grey level. Levels above 0.1 are raised by 0.5 and capped at 0.9, and the
			// middle row, index floor(lineNum / 2), is forced to black, for example row 2 of 5.
			float v = HpyUtil.Map( Mathf.Sin( HpyUtil.Map( this._id, 0f, 180f, 0f, this._lineNum-1 ) * Mathf.Deg2Rad ), 0.9f, 0f, 0f, 1f );
			if( v > 0.1f ) {
				v = Mathf.Min( 0.9f, v + 0.5f );
			}
			if( this._id == Mathf.FloorToInt( this._lineNum * 0.5f ) ) {
				v = 0.0f;
			}
			Color color = new Color( v, v, v );

			HpyUtil.SetColor( this._mesh, color );
		}


		private float _GetFirstCharaWidth() {
			foreach( LyricTextMeshElement mesh in this._mesh ) {
				foreach( LyricTextMeshElement chara in mesh ) {
					return chara.Width;
				}
			}
			// With no characters the width is 0, so the row gets no offset.
			return 0;
		}
	}



	internal class HpyMotionFCharacter {
		
		private int _id;
		
		private LyricTextMeshElement _mesh;

		// アニメーションの中心
		private Vector2 _center;
		// 中心から現在のオブジェクト座標までの距離
		private float _radius;

		private Vector3 _p;

		// 投入位置の調整
		private Vector3 _posOffset;

		public LyricTextMeshElement mesh{ get{ return this._mesh; } }


		
		public HpyMotionFCharacter( int id, LyricTextMeshElement mesh, Happy hpy=null ) {
			this._id = id;
			this._mesh = mesh;
		}

		public void Dispose() {
			if( this._mesh != null ) {
				LeanTween.cancel( this._mesh.gameObject );
				this._mesh = null;
			}
		}


		/// <summary>
		/// The tween runs the angle from 540 degrees past the end angle back to it, the vertical
		/// offset from 1.25 screen heights to 0, and the rotation from 10 to 0 degrees, so a
		/// character drops while turning one and a half times.
		/// </summary>
		public void Start( float time=0, float delay=0 ) {
			float x = this._center.x - this._mesh.transform.localPosition.x;
			float y = this._center.y - this._mesh.transform.localPosition.y;
			this._radius = Mathf.Sqrt( x * x + y * y );

			float deg = Mathf.Atan2( y, x ) * Mathf.Rad2Deg - 90;

			float endDeg = deg + 540;

			this._posOffset = new Vector3( 0, HpyUtil.ScreenSize().y * 1.25f );

			// ベースアニメーション
			this._SetPos( endDeg, 0 );
			LeanTween.value( this._mesh.gameObject, new Vector3( endDeg, this._posOffset.y, 10 ), new Vector3( deg, 0, 0 ), time )
				.setEase( LeanTweenType.easeInOutCubic )
				.setDelay( delay + this._id * 0.01f )
				.setOnUpdate( ( Vector3 v ) => {
					this._OnUpdate( v );
				});
		}
		private void _OnUpdate( Vector3 value ) {
			this._posOffset.y = value.y;
			this._SetPos( value.x, value.z );
		}


		private void _SetPos( float degree=0, float charaDeg=0 ) {
			float radian_ = degree * Mathf.Deg2Rad;

			// Sine drives x and cosine y, so angle 0 is straight above the centre, and _posOffset
			// is added afterwards.
			this._p.x = this._center.x + Mathf.Sin( radian_ ) * this._radius + this._posOffset.x;
			this._p.y = this._center.y + Mathf.Cos( radian_ ) * this._radius + this._posOffset.y;

			this._mesh.transform.localPosition = this._p;
			this._mesh.transform.localRotation = Quaternion.Euler( 0, 0, charaDeg );
		}
	}
}
