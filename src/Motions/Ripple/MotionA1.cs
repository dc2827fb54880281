/*
 * Lays out a phrase's words around the screen and animates them with three drifting wave lines and
 * two sets of vibration circles, then destroys itself when the phrase ends. Init works out
 * Duration, loads two animation curves and creates the wave lines. It then calls WordParser, so
 * the lines already exist when WordParser schedules per-word swings on them. WordParser places two
 * to five words and chains their animations by adding up each word's duration as a start delay. In
 * the last part of Duration, the lines, circles and text all slide left and fade.
 */
using System.Collections.Generic;
using LyricSpeaker.Core;
using LyricSpeaker.Text;
using UnityEngine;
using Random = UnityEngine.Random;
using Screen = LyricSpeaker.Graphics.Screen;

namespace LyricSpeaker.Motions.Ripple {
    public class MotionA1 : BaseMotion {
        private LyricTextMesh        _text;
        private AnimationManager     _animationManager;
        /// <summary>
        /// Curve from the A1Wave prefab. It is evaluated to drive each wave line's TimeLine while a
        /// word plays.
        /// </summary>
        private AnimationCurveManager _animationCurveManager;
        /// <summary>
        /// Curve from the FadeIn prefab. It is the easing for each word line's vertical move.
        /// </summary>
        private AnimationCurveManager _animationCurveManager_Word;
        private List<ExtendWord>     _words;
        /// <summary>
        /// Init fills this with three lines. WordParser's per-word calls loop over it, so it must
        /// be filled before WordParser runs.
        /// </summary>
        private List<WaveLine>       _waveLines = new List<WaveLine>();


        /// <summary>
        /// Expects extendTextMeshs to be non-null, because its Words are read at once. The text is
        /// re-parented under this motion and starts fully transparent.
        /// </summary>
        public override void Init( LyricTextMesh text, AnimationManager animationManager, ExtendTextMeshs extendTextMeshs ) {
            _words = extendTextMeshs.Words;
            _text = text;
            _text.gameObject.layer = gameObject.layer;
            _text.Color = Color.white;
            _text.transform.SetParent( transform );
            _text.Color = new Color( 1f, 1f, 1f, 0f );
            // The phrase lasts until the next element starts, or for its own Duration if it is the
            // last element. For example, start 10 and next start 13 give 3 seconds. The next line
            // caps this at 14.
            Duration = text.Element.Next != null ? text.Element.Next.Start - text.Element.Start : text.Element.Duration;
            Duration = Mathf.Min( Duration, 14f );

            var animationCurveObj = Instantiate( Resources.Load( "Motions/Ripple/AnimationCurve_A1Wave" ), Vector3.zero, Quaternion.identity ) as GameObject;
            _animationCurveManager = animationCurveObj.GetComponent<AnimationCurveManager>();
            _animationCurveManager.transform.SetParent( transform );

            var animationCurveObj2 = Instantiate( Resources.Load( "Motions/Ripple/AnimationCurve_FadeIn" ), Vector3.zero, Quaternion.identity ) as GameObject;
            _animationCurveManager_Word = animationCurveObj2.GetComponent<AnimationCurveManager>();
            _animationCurveManager_Word.transform.SetParent( transform );

            for ( var i = 0; i < 3; i++ ) {
                var waveLineObj = new GameObject();
                waveLineObj.name = "wave line";
                waveLineObj.transform.SetParent( transform );
                waveLineObj.layer = gameObject.layer;
                var line = waveLineObj.AddComponent<WaveLine>();
                line.Init();

                // Each line fades in over min(10% of Duration, 2s). For Duration 3 that is 0.3s.
                var fadeInDuration = Mathf.Min( Duration * 0.1f, 2f );
                // A random delay of up to 20% of the fade-in is taken out of the fade length, so
                // every line is fully in by fadeInDuration.
                var fadeIndelay = fadeInDuration * Random.Range( 0f, 0.2f );

                LeanTween.delayedCall( line.gameObject, fadeIndelay, () => {
                    line.FadeIn( fadeInDuration - fadeIndelay );
                } );

                // Fade-out starts at 80% of Duration plus a small jitter and lasts 20% of
                // Duration. During it the line slides a quarter screen width left with an
                // exponential ease-in.
                var fadeOutDelay = fadeInDuration * Random.Range( 0f, 0.2f );
                LeanTween.delayedCall( line.gameObject, Duration * 0.8f + fadeOutDelay, () => {
                    line.FadeOut( Duration * 0.2f );
                    var moves = -Screen.width / 4f;
                    LeanTween.value( line.gameObject, 0f, moves, Duration * 0.2f ).setOnUpdate( x => {
                        line.Translate = new Vector3( x, 0f, 0f );
                    } ).setEase( LeanTweenType.easeInExpo );
                } );

                _waveLines.Add( line );
            }

            // Must come after the wave lines are created, because it schedules swings on
            // _waveLines.
            WordParser();

            // Destroying this object at Duration also removes the text and wave lines parented to
            // it.
            LeanTween.delayedCall( gameObject, Duration, () => {
                Destroy( gameObject );
            } );

            // The exit phase covers the last 15% of Duration. The circles and the text share these
            // timings.
            var easeStart = Duration * 0.85f;
            var easeDuration = Duration * 0.15f;
            // Two vibration circle sets. The first uses a negative distance and a radius in
            // -200..200. The second uses a positive distance and adds 300..600 to its radius.
            for ( var j = 0; j < 2; j++ ) {
                // Used only as the x of the vector argument, the same slot where MotionA2 passes
                // its leftward move speed.
                var height = Random.Range( -0.5f, -1f );
                var radius = Random.Range( -200f, 200f ) + ( j * Random.Range( 300f, 600f ) );
                var distance = Random.Range( 300f, 350f );
                distance = j == 0 ? -distance : distance;
                foreach ( var circle in CircleMesh.CreateVibrationCircles( transform, Duration, radius, distance, new Vector3( height, 0f, 0f ) ) ) {
                    circle.FadeOut( Duration * 0.2f, Duration * 0.8f );
                    // Each update adds the current tween value to MoveVec, so the leftward vector
                    // keeps growing through the exit phase instead of stopping at -5.
                    LeanTween.value( circle.gameObject, 0f, -5f, easeDuration ).setOnUpdate( v => {
                        circle.MoveVec += new Vector3( v, 0f, 0f );
                    } ).setEase( LeanTweenType.easeInQuart ).setDelay( easeStart );
                }
            }



            // The text slides a quarter screen width left over the same exit window as the
            // circles.
            LeanTween.moveX( _text.gameObject, _text.transform.localPosition.x - Screen.width / 4f, easeDuration ).setEase( LeanTweenType.easeInExpo ).setDelay( easeStart );
        }

        /// <summary>
        /// Positions are set only for 2, 3, 4 or 5 words. Other counts keep their existing
        /// positions but still get the animations below.
        /// </summary>
        public void WordParser() {
            var autoTitleWidth = 400f;
            var lineWidth = 500f;
            var lineWidthH2 = 280f;
            var pos = Vector3.zero;

            // left and right leave half of autoTitleWidth as a margin. On a 1920-wide screen they
            // are -760 and 760. In the two-word case, word 0 then lands at x -510..-410 in the
            // upper half and word 1 at 410..510 in the lower half.
            var left = -Screen.width / 2f + autoTitleWidth / 2f;
            var right = Screen.width / 2f - autoTitleWidth / 2f;

            var wordCount = _words.Count;
            switch ( wordCount ) {
                case 2:
                    pos = new Vector3( left + Random.Range( 250f, 350f ), Random.Range( 50f, 100f ), 0f );
                    _words[0].UpdatePosition( pos, lineWidth, lineWidthH2, 60f, MultipleLineStyle.LeftCenterRight );
                    pos = new Vector3( right - Random.Range( 250f, 350f ), -Random.Range( 50f, 100f ), 0f );
                    _words[1].UpdatePosition( pos, lineWidth, lineWidthH2, 60f, MultipleLineStyle.LeftCenterRight );
                    break;
                // Three words: the outer two sit low and are pulled 100..200 in from the edges.
                // The middle one sits high near the centre with narrower 400/200 widths.
                case 3:
                    _words[0].UpdatePosition( new Vector3( left + Random.Range( 100f, 200f ), -Random.Range( 50f, 100f ), 0f ), autoTitleWidth, lineWidthH2, 60f, MultipleLineStyle.LeftCenterRight );
                    _words[1].UpdatePosition( new Vector3( Random.Range( -100f, 100f ), Random.Range( 50f, 100f ), 0f ), 400f, 200f, 60f, MultipleLineStyle.LeftCenterRight );
                    _words[2].UpdatePosition( new Vector3( right - Random.Range( 100f, 200f ), -Random.Range( 50f, 100f ), 0f ), autoTitleWidth, lineWidthH2, 60f, MultipleLineStyle.LeftCenterRight );
                    break;
                // Four words repeat the two-word pattern twice, so words 0 and 2, and words 1 and
                // 3, draw their positions from the same ranges.
                case 4:
                    pos = new Vector3( left + Random.Range( 250f, 350f ), Random.Range( 50f, 100f ), 0f );
                    _words[0].UpdatePosition( pos, lineWidth, lineWidthH2, 60f, MultipleLineStyle.LeftCenterRight );
                    pos = new Vector3( right - Random.Range( 250f, 350f ), -Random.Range( 50f, 100f ), 0f );
                    _words[1].UpdatePosition( pos, lineWidth, lineWidthH2, 60f, MultipleLineStyle.LeftCenterRight );

                    pos = new Vector3( left + Random.Range( 250f, 350f ), Random.Range( 50f, 100f ), 0f );
                    _words[2].UpdatePosition( pos, lineWidth, lineWidthH2, 60f, MultipleLineStyle.LeftCenterRight );
                    pos = new Vector3( right - Random.Range( 250f, 350f ), -Random.Range( 50f, 100f ), 0f );
                    _words[3].UpdatePosition( pos, lineWidth, lineWidthH2, 60f, MultipleLineStyle.LeftCenterRight );
                    break;
                case 5:
                    _words[0].UpdatePosition( new Vector3( left + Random.Range( 100f, 200f ), -Random.Range( 50f, 100f ), 0f ), autoTitleWidth, lineWidthH2, 60f, MultipleLineStyle.LeftCenterRight );
                    // Five words: the first three follow the three-word layout, with the middle
                    // one shifted left by half its width. The last two follow the two-word layout.
                    _words[1].UpdatePosition( new Vector3( Random.Range( -100f, 100f ) - _words[1].Width / 2, Random.Range( 50f, 100f ), 0f ), autoTitleWidth, lineWidthH2, 60f, MultipleLineStyle.LeftCenterRight );
                    _words[2].UpdatePosition( new Vector3( right - Random.Range( 100f, 200f ), -Random.Range( 50f, 100f ), 0f ), autoTitleWidth, lineWidthH2, 60f, MultipleLineStyle.LeftCenterRight );
                    pos = new Vector3( left + Random.Range( 250f, 350f ), Random.Range( 50f, 100f ), 0f );
                    _words[3].UpdatePosition( pos, lineWidth, lineWidthH2, 60f, MultipleLineStyle.LeftCenterRight );
                    pos = new Vector3( right - Random.Range( 250f, 350f ), -Random.Range( 50f, 100f ), 0f );
                    _words[4].UpdatePosition( pos, lineWidth, lineWidthH2, 60f, MultipleLineStyle.LeftCenterRight );
                    break;
            }

            // delay adds up word durations, so each word's animations start at its own offset
            // inside the phrase.
            var delay = 0f;
            foreach ( var word in _words ) {
                var movedistance = Random.Range( 220f, 280f );
                // Words placed above the centre move down and words below move up, by 220..280
                // units.
                movedistance *= word.transform.localPosition.y > 0 ? -1 : 1;

                // Each word lingers past its own duration by 30% of the phrase time left from its
                // start. With Duration 6 and two 2-second words, lineDuration is 2 + 6*0.3 = 3.8
                // for the first word and 2 + 4*0.3 = 3.2 for the second.
                var lineDuration = word.Duration + ( ( Duration - delay ) * 0.3f );
                // For lineDuration 3.8 this gives a 1.9s move, then a 0.76s fade-out starting at
                // 3.04s.
                var moveDuration = Mathf.Min( lineDuration * 0.5f, 2f );
                var fadeOutDuration = Mathf.Min( lineDuration * 0.2f, 2f );
                var fadeOutStart = lineDuration * 0.8f;
                for ( var i = word.Child.Count - 1; i >= 0; i-- ) {
                    var element = word.Child[i];
                    var start = element.transform.localPosition;
                    var waveDelay = Mathf.Min( lineDuration * 0.2f * i, 1f );
                    var waveMoveDistance = element.transform.localPosition.y + movedistance;
                    var end = new Vector3( start.x, waveMoveDistance, start.z );

                    // start and end are captured per line, so each line moves from its laid-out
                    // position along the FadeIn curve.
                    LeanTween.value( element.gameObject, 0f, 1f, moveDuration - waveDelay ).setOnUpdate( v => {
                        element.transform.localPosition = Vector3.Lerp( start, end, _animationCurveManager_Word.GetEvaluate( v ) );
                    } ).setDelay( delay + waveDelay );

                    word.FadeInLine( i, moveDuration - waveDelay, delay + waveDelay, LeanTweenType.easeOutSine );
                    // Fade-outs ignore the stagger, so all lines of a word fade out together.
                    word.FadeOutLine( i, fadeOutDuration, delay + fadeOutStart, LeanTweenType.easeOutCubic );
                }

                // At each word's start, every wave line swings once over just under the word's
                // duration.
                LeanTween.delayedCall( gameObject, delay, () => {
                    foreach ( var line in _waveLines ) {
                        var lineDelay = ( word.Duration * 0.99f ) * Random.Range( 0f, 0.1f );
                        // A line whose TimeLine is past 0.5 when the call fires uses 1 minus the
                        // curve value, so it swings from the other side.
                        var isInverse = line.TimeLine > 0.5f;
                        LeanTween.value( line.gameObject, 0f, 1f, ( word.Duration * 0.99f ) - lineDelay ).setOnUpdate( t => {
                            line.TimeLine = _animationCurveManager.GetEvaluate( t );
                            if ( isInverse ) {
                                line.TimeLine = 1f - line.TimeLine;
                            }
                        } ).setDelay( lineDelay ).setOnStart( () => {
                            line.ChangeAmpHeight();
                        } );
                    }
                } );

                delay += word.Duration;
            }
        }

        /// <summary>
        /// No reaction to word starts or levels; all animation is scheduled up front in Init.
        /// </summary>
        public override void OnWordStart( LyricElement word ) {
        }

        public override void SetLevel( float level ) {
        }
    }
}
