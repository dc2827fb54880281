/*
 * Shows the line twice, with both copies handled by HpyMotionGLine: every copy but the last is
 * resized to twice the screen width and the last to 70% of it. Each frame Update forwards to every
 * line, Dispose disposes them, and starting clears the parent's black-background flag.
 */
using System.Collections.Generic;
using UnityEngine;

using LyricSpeaker.Core;
using LyricSpeaker.Text;
using LyricSpeaker.Utils;
using LyricSpeaker.Motions;

namespace LyricSpeaker.Motions.Happy {
	internal class HpyMotionG : HpySubMotion {
		
		private List<HpyMotionGLine> _lines;

		public HpyMotionG( Happy parent ) : base( parent ) {
			this._typp = HpyMotionType.G;
			this._CreateContainer();

			this._lines = new List<HpyMotionGLine>();
		}

		public override void StartAnimation( LyricEventArgs ev ) {
			this._parent.IsBgBlack = false;

			int num = 2;

			for( int i=0; i<num; i++ ) {
				LyricTextMesh text = this.CreateText( ev, LyricTextMeshOrigin.TopLeft, 100 );
				float w = i == num-1 ? HpyUtil.ScreenSize().x * 0.7f : HpyUtil.ScreenSize().x * 2f;
				HpyUtil.ResizeLyricMeshFromWidth( text, w );

				HpyMotionGLine l = new HpyMotionGLine( i, text, this._container, this._parent, num );
				l.Start();
				this._lines.Add( l );
			}
		}

		public override void Update() {
			// Once Dispose has cleared the list, Update does nothing.
			if( this._lines != null ) {
				foreach( HpyMotionGLine l in this._lines ) {
					l.Update();
				}
			}
		}

		public override void Dispose() {
			if( this._lines != null ) {
				foreach( HpyMotionGLine l in this._lines ) {
					l.Dispose();
				}
				this._lines = null;
			}
			base.Dispose();
		}
	}
}
