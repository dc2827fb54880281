/*
 * Draws one horizontal sine wave with a LineRenderer and rebuilds its points every frame. Init
 * randomises the phase, amplitude, width and grey level and creates the renderer. Callers fade
 * Color with FadeIn and FadeOut, shift the line with Translate, and drive TimeLine to swing the
 * wave between inverted, flat at 0.5, and full amplitude.
 */
using UnityEngine;

namespace LyricSpeaker.Motions.Ripple {
    public class WaveLine : MonoBehaviour {
        public bool DebugMode = false;
        public int DebugSegment = 20;
        public int Segment = 30;
        private float _maxWaveWidth = 2400f;

        private LineRenderer _debugLine;
        private LineRenderer _line;

        public float Scale = 2f;
        public Vector3 Translate = Vector3.zero;
        public Color Color = new Color(1f, 1f, 1f, 0f);

        public float OffsetPeriod;
        public float AmpHeight = 200f;
        public float _ampHeight = 200f;

        public Material Material;
        public float OffsetPoint;
        public float Pow;

        private float _white;

        public float TimeLine;

        public void Init() {
            // Grey level between 0.5 and 0.95, applied to all three colour channels.
            _white = Random.Range( 0.95f, 0.5f );

            OffsetPeriod = Random.Range( 0f, Mathf.PI * 4f );
            AmpHeight    = Random.Range( 50f, 230f );
            // The current and target amplitude start equal, so the first frames do not ease.
            _ampHeight   = AmpHeight;

            // Replaces the 2400 default with a total width of 4000..6000 units.
            _maxWaveWidth = Random.Range( 4000f, 6000f );

            // An integer from 2 to 5. Only the debug line uses it; the main line is 3 wide.
            int lineWidth = Random.Range( 2, 6 );

            GameObject lineObj;
            if ( DebugMode ) {
                lineObj = new GameObject();
                lineObj.transform.SetParent( transform );
                lineObj.layer = gameObject.layer;
                _debugLine = lineObj.AddComponent<LineRenderer>();
                _debugLine.startWidth = lineWidth;
                _debugLine.endWidth = lineWidth;
                _debugLine.positionCount = DebugSegment;
                _debugLine.material = Resources.Load( "Motions/Ripple/SimpleColorMat" ) as Material;
                _debugLine.name = "debug line";
            }

            lineObj = new GameObject();
            lineObj.transform.SetParent( transform );
            lineObj.layer = gameObject.layer;
            _line = lineObj.AddComponent<LineRenderer>();
            _line.startWidth = 3f;
            _line.endWidth = 3f;
            _line.name = "line";
            _line.positionCount = Segment;
            _line.material = Resources.Load( "Motions/Ripple/SimpleColorMat" ) as Material;

            // Material refers to the renderer's own material instance, which Update recolours.
            Material = _line.material;
        }

        public void FadeIn( float duration ) {
            // Fades alpha from 0 to a random 0.3..0.9.
            LeanTween.value( gameObject, 0f, Random.Range( 0.3f, 0.9f ), duration ).setOnUpdate( a => { Color = new Color( _white, _white, _white, a ); } );
        }

        public void FadeOut( float duration ) {
            // Starts from the current alpha.
            LeanTween.value( gameObject, Color.a, 0f, duration ).setOnUpdate( a => { Color = new Color( _white, _white, _white, a ); } );
        }

        public void ChangeAmpHeight() {
            // Only sets the target; Update eases _ampHeight toward it.
            AmpHeight = Random.Range( 50f, 200f );
        }

        public void Update() {
            // Exponential easing: each frame closes 10% of the gap. For example, 200 moving toward
            // 100 goes 190, 181, and so on.
            _ampHeight += ( AmpHeight - _ampHeight ) * 0.1f;

            var th = 0f;
            OffsetPeriod += 0.001f;
            var position = new Vector3[Segment];

            // Points span -_maxWaveWidth/2 to +_maxWaveWidth/2. This needs Segment to be at least
            // 2.
            var lineSpace = _maxWaveWidth / ( position.Length - 1 );
            for ( var i = 0; i < position.Length; i++ ) {
                th = 1f / position.Length * i;
                // The phase term advances PI*Scale along the line, so Scale 2 draws one full sine
                // period. The GetAmp envelope uses th in 0..1 shifted by OffsetPeriod. z is fixed
                // at 10, and Translate is added last.
                position[i] = new Vector3( ( -_maxWaveWidth / 2 ) + lineSpace * i, Mathf.Sin( Mathf.PI * Scale / ( position.Length - 1 ) * i + OffsetPeriod ) * GetAmp( th + OffsetPeriod ), 10 ) + Translate;
            }

            // Color is pushed to the material every frame, which is how the fade tweens take
            // effect.
            _line.material.SetColor( "_Color", Color );

            _line.SetPositions( position );

            // The debug line plots a separate shape built from Pow and OffsetPoint, drawn with
            // zero alpha.
            if ( DebugMode ) {
                var segment = new Vector3[DebugSegment];

                lineSpace = _maxWaveWidth / ( segment.Length - 1 );

                th = 0f;
                for ( var i = 0; i < segment.Length; i++ ) {
                    th = 1f / segment.Length * i + Mathf.Abs( Mathf.Sin( OffsetPeriod ) );
                    var y = Mathf.Pow( Mathf.Abs( Mathf.Sin( OffsetPoint + th * Mathf.PI ) ), Pow ) * AmpHeight;
                    var x = ( -_maxWaveWidth / 2 ) + lineSpace * i;
                    var z = 0f;
                    segment[i] = new Vector3( x, y, z );
                }

                _debugLine.material.SetColor( "_Color", new Color( 1f, 0.5f, 1f, 0f ) );

                _debugLine.SetPositions( segment );
            }
        }

        public float GetAmp( float th ) {
            // TimeLine 0 gives full inverted amplitude, 0.5 gives a flat line and 1 gives full
            // upright amplitude. For example, _ampHeight 200 and TimeLine 0.75 give 100.
            var amp = Mathf.Lerp( -_ampHeight, _ampHeight, TimeLine );
            return Mathf.Sin( ( th * Mathf.PI ) + OffsetPeriod ) * Mathf.Sin( th ) * amp * 2f;
        }
    }
}
