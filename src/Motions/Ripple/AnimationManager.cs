/*
 * Builds groups of ripple circles through the CircleMesh factories, places them, and starts their
 * motions on BaseCircle. Random circles get a shape and a quadrant that cycle from one circle to
 * the next, then loop a spread motion with staggered start delays. Aligned layouts place lines,
 * squares and rectangles of circles and start a repeating pulse on each group after a short
 * stagger. The only state kept between calls is the index of the last aligned layout, so two
 * consecutive calls never give the same layout. IntroA2 and SinWave objects are created as
 * children on this object's layer and returned for the caller to drive further.
 */
using System.Collections.Generic;
using LyricSpeaker.Graphics;
using UnityEngine;

namespace LyricSpeaker.Motions.Ripple
{
    public class AnimationManager : MonoBehaviour
    {
        /// <summary>
        /// Rebuilt on every AlignedRippleAnimation call with six direction vectors, each with a z
        /// of 1.
        /// </summary>
        private Dictionary<STARTPOS_KEY, Vector3> startPosArea;
        /// <summary>
        /// Index, from 0 to 2, of the layout chosen by the previous AlignedRippleAnimation call; it
        /// starts at 0, so the first call never picks layout 0.
        /// </summary>
        private int _currentAlignedRippleAnimation;
        public void Init()
        {
            
        }

        public void Start()
        {
            // Renames the GameObject when Unity starts this component, replacing the name it was
            // created with.
            name = "Animationmanager";
        }

        public List<BaseCircle> CreateRandomCircles(Transform parent, int num = 4)
        {
            List<BaseCircle> ret = new List<BaseCircle>();

            // The int overload of Random.Range excludes its upper bound, so both indices start at
            // 0 to 3. Each then advances by one per circle, so with the default of four circles
            // every shape and every quadrant appears exactly once; starting at 2 and 1 gives
            // shapes 2, 3, 0, 1 with areas 1, 2, 3, 0.
            int animationType = Random.Range(0, 4);
            int area = Random.Range(0, 4);

            for (int i = 0; i < num; i++)
            {
                BaseCircle c = null;
                // Radius from 30 to 260, passed to the factory with alpha fixed at 1.
                float size = Random.Range(30f, 260f);                
                switch (animationType)
                {
                    case 0:
                        c = CircleMesh.CreateFillCircle(parent, size, 1f);
                        break;
                    case 1:
                        c = CircleMesh.CreateLineCircleMsh(parent, size, 1f);
                        break;
                    case 2:
                        c = CircleMesh.CreateFillDotCircle(parent, size, 1f);
                        break;
                    case 3:
                        c = CircleMesh.CreateLineDotCircle(parent, size, 1f);
                        break;
                }

                switch (area)
                {
                    case 0:
                        c.Area = RandomStartPosArea.LeftBottom;
                        break;
                    case 1:
                        c.Area = RandomStartPosArea.LeftTop;
                        break;
                    case 2:
                        c.Area = RandomStartPosArea.RightBottom;
                        break;
                    case 3:
                        c.Area = RandomStartPosArea.RightTop;
                        break;
                }

                // Starts fully shrunk, so nothing shows until a motion scales it up.
                c.Scale = 0;

                animationType += 1;
                animationType %= 4;

                area += 1;
                area %= 4;


                
                ret.Add(c);
            }

            return ret;
        }

        /// <summary>
        /// Creates circles with CreateRandomCircles and starts a looping spread motion on each,
        /// spreading their start delays over the window from 0 to delay.
        /// </summary>
        public List<BaseCircle> CreateRandomSreadCircles(Transform parent, int circleNum, float duration, float delay)
        {
            List<BaseCircle> circles = CreateRandomCircles(parent, circleNum);

            // The first circle waits a random fraction of delay.
            float circleDelay= delay * Random.Range(0f, 1f);
            
            foreach(var c in circles)
            {          
                c.StartSpreadMotion(duration, circleDelay);

                // Set after the motion starts; BaseCircle reads this flag only when a cycle ends,
                // so the first cycle already sees it.
                c.IsAnimationLoop = true;

                // The step is delay / (count - 1) with a jitter of up to ±10%, wrapped modulo
                // delay, so start times cycle around the window. With delay 1, four circles and a
                // start of 0.5, the circles get about 0.5, 0.83, 0.17 and 0.5. Each circle
                // receives the value from before its own step is added.
                circleDelay += (delay/(circles.Count -1f)) * Random.Range(0.9f, 1.1f);
                circleDelay %= delay;
            }
            return circles;
        }

        public IntroA2 CreateIntroA2(float duration = 2f)
        {
            // The child is parented here and given this manager's layer before IntroA2 is added
            // and initialised.
            var go = new GameObject("BounceFlyingCircles");
            go.transform.SetParent(this.transform);
            go.layer = this.gameObject.layer;
            
            var introA2 = go.AddComponent<IntroA2>();
            introA2.Init();

            return introA2;
        }

        /// <summary>
        /// Picks one of three fixed layouts, each made of a LARGE line, a square of four, a
        /// rectangle of six and a SMALL line, and returns all of their circles in one list. The
        /// four groups begin pulsing 0.05, 0.1, 0.15 and 0.2 s after the call, so they set off one
        /// after another. With the defaults each pulse lasts 0.45 s and repeats every 0.95 s.
        /// </summary>
        public List<BaseCircle> AlignedRippleAnimation(float duration = 1f, float delay = 0.5f)
        {
            startPosArea = new Dictionary<STARTPOS_KEY, Vector3>();
            startPosArea.Add(STARTPOS_KEY.LEFTUP, new Vector3(-1, 1, 1));
            startPosArea.Add(STARTPOS_KEY.LEFTDOWN, new Vector3(-1, -1, 1));
            startPosArea.Add(STARTPOS_KEY.RIGHTUP, new Vector3(1, 1, 1));
            startPosArea.Add(STARTPOS_KEY.RIGHTDOWN, new Vector3(1, -1, 1));
            startPosArea.Add(STARTPOS_KEY.LEFTCENTER, new Vector3(-1, 0, 1));
            startPosArea.Add(STARTPOS_KEY.RIGHTCENTER, new Vector3(1, 0, 1));

            List<BaseCircle> circles = new List<BaseCircle>();

            int animationType = Random.Range(0, 3);

            // Rolls again until the layout differs from the one chosen by the previous call.
            while (_currentAlignedRippleAnimation == animationType)
            {
                animationType = Random.Range(0, 3);
            }

            
            if (animationType == 0)
            {
                // Horizontal row of five filled dotted circles at y 250, with x from -600 to 0 in
                // steps of 150; because x is negative, MoveVec is (0.15, 0, 0).
                var LargeVerticalDotLine = CreateLineAlignedCircle(AligneLineType.LARGE, RECT_DIRECTION.HORIZONTAL, new Vector3(-300f, 250f, 0), 1f, 0.5f);
                foreach (var c in LargeVerticalDotLine)
                {
                    // Every circle in this group starts its 1.15× pulse 0.05 s after the call,
                    // ahead of the other three groups.
                    LeanTween.delayedCall(c.gameObject, 0.05f, () =>
                    {
                        c.StartViblationMotion(1.15f, duration, delay);
                    });
                }
                circles.AddRange(LargeVerticalDotLine);

                // Square centred at (-400, -200); both coordinates are negative, so MoveVec starts
                // as (0.15, 0.15) before one axis is randomly zeroed.
                var fillSquareDotLine = CreateSquareAlignedCircles(new Vector3(-400f, -200, 0), 1f, 0.5f);
                foreach (var c in fillSquareDotLine)
                {
                    LeanTween.delayedCall(c.gameObject, 0.1f, () =>
                    {
                        c.StartViblationMotion(1.15f, duration, delay);
                    });
                }
                circles.AddRange(fillSquareDotLine);

                // Six small filled circles in rows at y -230 and 30 and columns at x 150, 400 and
                // 650; MoveVec is (-0.15, 0, 0) because x is positive.
                var fiveRectangle = CreateRectAlignedCircle(RECT_DIRECTION.HORIZONTAL, new Vector3(400f, -100f), 1f, 0.5f);

                foreach (var c in fiveRectangle)
                {
                    LeanTween.delayedCall(c.gameObject, 0.15f, () =>
                    {
                        c.StartViblationMotion(1.15f, duration, delay);
                    });
                }
                circles.AddRange(fiveRectangle);

                // Three outlined dotted circles of radius 110 at x 0, 350 and 700 on y -150.
                var SmallVerticalDotLine = CreateLineAlignedCircle(AligneLineType.SMALL, RECT_DIRECTION.HORIZONTAL, new Vector3(350f, -150, 0), 1f, 0.5f);

                foreach (var c in SmallVerticalDotLine)
                {
                    LeanTween.delayedCall(c.gameObject, 0.2f, () =>
                    {
                        c.StartViblationMotion(1.15f, duration, delay);
                    });
                }
                circles.AddRange(SmallVerticalDotLine);
            }
            
            if (animationType == 1)
            {
                // Vertical column of five at x -600, with y from -340 to 340 in steps of 170. A y
                // of 0 is not below zero, so MoveVec is (0, -0.15, 0).
                var LargeVerticalDotLine = CreateLineAlignedCircle(AligneLineType.LARGE, RECT_DIRECTION.VERTICAL, new Vector3(-600f, 0, 0), 1f, 0.5f);

                foreach (var c in LargeVerticalDotLine)
                {
                    LeanTween.delayedCall(c.gameObject, 0.05f, () =>
                    {
                        c.StartViblationMotion(1.15f, duration, delay);
                    });
                }
                circles.AddRange(LargeVerticalDotLine);


                // Square centred at (0, -250); an x of 0 counts as non-negative, so the starting
                // vector is (-0.15, 0.15).
                var fillSquareDotLine =
                    CreateSquareAlignedCircles(new Vector3(0, -250f, 0), 1f, 0.5f);

                foreach (var c in fillSquareDotLine)
                {
                    LeanTween.delayedCall(c.gameObject, 0.1f, () =>
                    {
                        c.StartViblationMotion(1.15f, duration, delay);
                    });
                }
                circles.AddRange(fillSquareDotLine);


                // Vertical rectangle with columns at x 330 and 570 and rows at y -300, -100 and
                // 100; MoveVec is (0, 0.15, 0).
                var fiveRectangle = CreateRectAlignedCircle(RECT_DIRECTION.VERTICAL, new Vector3(450f, -100f), 1f, 0.5f);

                foreach (var c in fiveRectangle)
                {
                    LeanTween.delayedCall(c.gameObject, 0.15f, () =>
                    {
                        c.StartViblationMotion(1.15f, duration, delay);
                    });
                }
                circles.AddRange(fiveRectangle);
                
                
                // Row of three at y 200 and x -150, 200 and 550, with MoveVec (-0.15, 0, 0).
                var SmallVerticalDotLine = CreateLineAlignedCircle(AligneLineType.SMALL, RECT_DIRECTION.HORIZONTAL, new Vector3(200f, 200f, 0), 1f, 0.5f);

                foreach (var c in SmallVerticalDotLine)
                {
                    LeanTween.delayedCall(c.gameObject, 0.2f, () =>
                    {
                        c.StartViblationMotion(1.15f, duration, delay);
                    });
                }
                circles.AddRange(SmallVerticalDotLine);
            }

            if (animationType == 2)
            {
                // Row of five at y -230 with x from 50 to 650, MoveVec (-0.15, 0, 0).
                var LargeVerticalDotLine = CreateLineAlignedCircle(AligneLineType.LARGE, RECT_DIRECTION.HORIZONTAL, new Vector3(350f, -230f, 0), 1f, 0.5f);

                foreach (var c in LargeVerticalDotLine)
                {
                    LeanTween.delayedCall(c.gameObject, 0.05f, () =>
                    {
                        c.StartViblationMotion(1.15f, duration, delay);
                    });
                }
                circles.AddRange(LargeVerticalDotLine);


                // Square centred at (400, 200); the starting vector is (-0.15, -0.15) before one
                // axis is dropped.
                var fillSquareDotLine =
                    CreateSquareAlignedCircles(new Vector3(400f, 200f, 0), 1f, 0.5f);

                foreach (var c in fillSquareDotLine)
                {
                    LeanTween.delayedCall(c.gameObject, 0.1f, () =>
                    {
                        c.StartViblationMotion(1.15f, duration, delay);
                    });
                }
                circles.AddRange(fillSquareDotLine);
                
                
                // Rectangle with columns at x -800, -550 and -300 and rows at y 20 and 280;
                // MoveVec is (0.15, 0, 0).
                var fiveRectangle = CreateRectAlignedCircle(RECT_DIRECTION.HORIZONTAL, new Vector3(-550f, 150f), 1f, 0.5f);

                foreach (var c in fiveRectangle)
                {
                    LeanTween.delayedCall(c.gameObject, 0.15f, () =>
                    {
                        c.StartViblationMotion(1.15f, duration, delay);
                    });
                }
                circles.AddRange(fiveRectangle);
                
                
                // Vertical pair at x -200, at y -250 and 150 (400 apart), with MoveVec (0, 0.15,
                // 0).
                var SmallVerticalDotLine = CreateLineAlignedCircle(AligneLineType.SMALL, RECT_DIRECTION.VERTICAL, new Vector3(-200f, -50f, 0), 1f, 0.5f);

                foreach (var c in SmallVerticalDotLine)
                {
                    LeanTween.delayedCall(c.gameObject, 0.2f, () =>
                    {
                        c.StartViblationMotion(1.15f, duration, delay);
                    });
                }
                circles.AddRange(SmallVerticalDotLine);
            }

            
            // Stored only after building, so the next call's re-roll excludes this layout.
            _currentAlignedRippleAnimation = animationType;
            
            return circles;
        }

        /// <summary>
        /// Places four outlined dotted circles of radius 60 at the corners of a square around
        /// startPos. The half side r is an int from 170 to 269, halved, so it ranges from 85 to
        /// 134.5.
        /// </summary>
        public List<BaseCircle> CreateSquareAlignedCircles(Vector3 startPos, float dulation, float delay)
        {
            List<BaseCircle> circles = new List<BaseCircle>();
            float offsetMoveVec = 0.15f;
            // Each axis points back toward zero: a negative coordinate gives +0.15, and zero or
            // positive gives -0.15.
            var moveVec = new Vector3(startPos.x < 0 ? offsetMoveVec : -offsetMoveVec,
                startPos.y < 0 ? offsetMoveVec : -offsetMoveVec, 0);

            // A coin flip keeps only the vertical drift or only the horizontal drift.
            if (Random.Range(0, 2) == 0)
            {
                moveVec = new Vector3(0, moveVec.y);
            }
            else
            {
                moveVec = new Vector3(moveVec.x, 0);
            }

            for (int i = 0; i < 4; i++)
            {
                var c = CircleMesh.CreateLineDotCircle(this.transform, 60, 1f);
                c.IsAnimationLoop = true;
                circles.Add(c);
                c.MoveVec = moveVec;
            }

            float r = Random.Range(170, 270) / 2f;

            // The order is bottom-left, top-left, bottom-right, top-right relative to startPos.
            circles[0].transform.localPosition = new Vector3(-r, -r) + startPos;
            circles[1].transform.localPosition = new Vector3(-r, r) + startPos;
            circles[2].transform.localPosition = new Vector3(r, -r) + startPos;
            circles[3].transform.localPosition = new Vector3(r, r) + startPos;

            return circles;
        }

        /// <summary>
        /// Lays circles evenly along one axis, centred on startPos. LARGE gives five filled dotted
        /// circles of radius 45, spaced 170 apart vertically or 150 apart horizontally. SMALL gives
        /// outlined dotted circles of radius 110: two spaced 400 apart vertically, or three spaced
        /// 350 apart horizontally.
        /// </summary>
        public List<BaseCircle> CreateLineAlignedCircle(AligneLineType type, RECT_DIRECTION direction, Vector3 startPos, float dulation, float delay)
        {
            bool isVertical = (direction == RECT_DIRECTION.VERTICAL);
            
            List<BaseCircle> circles = new List<BaseCircle>();

            float r;
            int num;
            float size;
            if (type == AligneLineType.LARGE)
            {
                num = 5;
                r = isVertical ? 170 : 150;

                size = 45;
            }
            else
            {
                num = isVertical ? 2 : 3;
                r = isVertical ? 400 : 350;

                size = 110;
            }

            float offsetMoveVec = 0.15f;
            Vector3 moveVec = new Vector3(startPos.x < 0 ? offsetMoveVec : -offsetMoveVec,
                startPos.y < 0 ? offsetMoveVec : -offsetMoveVec, 0);
            
            // Keeps only the drift along the line's own axis.
            moveVec = isVertical ? new Vector3(0, moveVec.y) : new Vector3(moveVec.x, 0);

            
            for (int i = 0; i < num; i++)
            {
                BaseCircle c;
                if (type == AligneLineType.LARGE)
                {
                    c = CircleMesh.CreateFillDotCircle(this.transform, size, 1f);
                }
                else
                {
                    c = CircleMesh.CreateLineDotCircle(this.transform, size, 1f);
                }

                if (!isVertical)
                {
                    // The offset i*r - r*(num-1)/2 centres the row, and r is a float, so nothing
                    // is truncated. Five circles at 150 give -300, -150, 0, 150 and 300; two at
                    // 400 give -200 and 200.
                    c.transform.localPosition = new Vector3(i * r - r * (num - 1) / 2, 0) + startPos;
                }
                else
                {
                    c.transform.localPosition = new Vector3(0, i * r - r * (num - 1) / 2) + startPos;
                }

                c.MoveVec = moveVec;
                c.IsAnimationLoop = true;
                circles.Add(c);
            }

            return circles;
        }

        /// <summary>
        /// Places six filled circles of radius 10 on the long edges of a rectangle around startPos.
        /// Horizontal is three columns by two rows at ±250 and ±130; vertical is two columns by
        /// three rows at ±120 and ±200.
        /// </summary>
        public List<BaseCircle> CreateRectAlignedCircle(RECT_DIRECTION rectDirection, Vector3 startPos, float dulation, float delay)
        {
            List<BaseCircle> circles = new List<BaseCircle>();

            bool isVertical = (rectDirection == RECT_DIRECTION.VERTICAL);
            float offsetMoveVec = 0.15f;
            
            //移動方向ベクトル
            var moveVec = new Vector3(startPos.x < 0 ? offsetMoveVec : -offsetMoveVec,
                startPos.y < 0 ? offsetMoveVec : -offsetMoveVec, 0);

            // Drift runs along the axis that holds three circles.
            moveVec = isVertical ? new Vector3(0, moveVec.y) : new Vector3(moveVec.x, 0);
            for (int i = 0; i < 6; i++)
            {
                var c = CircleMesh.CreateFillCircle(this.transform, 10, 1f);
                c.IsAnimationLoop = true;
                c.MoveVec = moveVec;
                circles.Add(c);
            }

            var size_x = isVertical ? 120f : 250f;
            var size_y = isVertical ? 200f : 130f;

            if (!isVertical)
            {
                // Indices 0 to 2 form the bottom row from left to right, and 3 to 5 form the top
                // row.
                circles[0].transform.localPosition = new Vector3(-size_x, -size_y) + startPos;
                circles[1].transform.localPosition = new Vector3(0, -size_y) + startPos;
                circles[2].transform.localPosition = new Vector3(size_x, -size_y) + startPos;
                circles[3].transform.localPosition = new Vector3(-size_x, size_y) + startPos;
                circles[4].transform.localPosition = new Vector3(0, size_y) + startPos;
                circles[5].transform.localPosition = new Vector3(size_x, size_y) + startPos;
            }
            else
            {
                // Indices 0 to 2 form the left column from bottom to top, and 3 to 5 form the
                // right column.
                circles[0].transform.localPosition = new Vector3(-size_x, -size_y) + startPos;
                circles[1].transform.localPosition = new Vector3(-size_x, 0) + startPos;
                circles[2].transform.localPosition = new Vector3(-size_x, size_y) + startPos;
                circles[3].transform.localPosition = new Vector3(size_x, -size_y) + startPos;
                circles[4].transform.localPosition = new Vector3(size_x, 0) + startPos;
                circles[5].transform.localPosition = new Vector3(size_x, size_y) + startPos;
            }

            return circles;
        }

        /// <summary>
        /// Creates an unnamed child with a SinWave component, puts it on this object's layer and
        /// calls Init only after parenting.
        /// </summary>
        private SinWave CreateSinWave()
        {
            var waveObj = new GameObject();
            var sinWave = waveObj.AddComponent<SinWave>();
            sinWave.gameObject.layer = this.gameObject.layer;
            sinWave.transform.SetParent(this.transform);
            sinWave.Init();

            return sinWave;
        }
        
        /// <summary>
        /// The fade-in starts at once. The wave animation starts at 90% of the fade-in, and the
        /// fade-out starts after that animation's duration; the defaults give starts at 0.27 s and
        /// 4.27 s.
        /// </summary>
        public SinWave SinWaveAnimation(float fadeinDuration = 0.3f, float duration = 4f, float fadeoutDuration = 1f)
        {
            var sinWave = CreateSinWave();
            
            sinWave.FadeIn(fadeinDuration, 0);
            sinWave.StartAnimation(duration, fadeinDuration * 0.9f);
            sinWave.FadeOut(fadeoutDuration, fadeinDuration * 0.9f + duration);


            return sinWave;
        }
    }
}
