// Packs glyph rectangles into a texture of fixed size (skyline, bottom-left), without gaps between them.
using System.Collections.Generic;
using System.Linq;

namespace LyricSpeaker.Text {
    public class RectPacker {
        public interface IRect {
            int x { get; set; }
            int y { get; set; }
            int width { get; set; }
            int height { get; set; }
        }

        // One step of the skyline: the free space above y from x to x + width.
        private struct Segment {
            public int X;
            public int Y;
            public int Width;
        }

        private readonly int _width;
        private readonly int _height;
        private readonly int _maxRects;
        private readonly List<IRect> _rects = new List<IRect>();

        // The rects that fit, with x/y set on the very objects that were added.
        public List<IRect> PackedRectList { get; private set; }

        // maxRects: the most rects placed; further ones are left out like rects that do not fit.
        public RectPacker(int width, int height, int maxRects) {
            _width = width;
            _height = height;
            _maxRects = maxRects;
            PackedRectList = new List<IRect>();
        }

        public void AddRect(IRect rect) {
            _rects.Add(rect);
        }

        public void Compile() {
            // A fresh list on each run, so a list read earlier keeps the previous result.
            PackedRectList = new List<IRect>();
            var skyline = new List<Segment> { new Segment { X = 0, Y = 0, Width = _width } };
            // Tallest first keeps the skyline flat; the sort is stable, so equal rects keep their order.
            foreach (var rect in _rects.OrderByDescending(r => r.height).ThenByDescending(r => r.width)) {
                if (PackedRectList.Count >= _maxRects) {
                    break;
                }
                // Empty rects take 0, 0 without touching the skyline, yet still count toward
                // maxRects.
                if (rect.width <= 0 || rect.height <= 0) {
                    rect.x = 0;
                    rect.y = 0;
                    PackedRectList.Add(rect);
                    continue;
                }
                int index, x, y;
                // A rect that does not fit keeps the x and y it had before.
                if (!FindPosition(skyline, rect.width, rect.height, out index, out x, out y)) {
                    continue;
                }
                rect.x = x;
                rect.y = y;
                Place(skyline, index, x, y + rect.height, rect.width);
                PackedRectList.Add(rect);
            }
        }

        // The place whose top edge (y + height) is lowest, leftmost on ties.
        private bool FindPosition(List<Segment> skyline, int width, int height, out int bestIndex, out int bestX, out int bestY) {
            bestIndex = -1;
            bestX = 0;
            bestY = 0;
            var bestTop = int.MaxValue;
            for (var i = 0; i < skyline.Count; i++) {
                var x = skyline[i].X;
                // Segments are sorted by X, so once one start overflows the right edge every later
                // one does too.
                if (x + width > _width) {
                    break;
                }
                // The segments are contiguous up to the right edge, so they cover [x, x + width).
                var y = 0;
                var covered = 0;
                // The rect rests on the highest step under it: over (0, w 10, y 5) and (10, w 10,
                // y 2), a width of 15 gets y 5.
                for (var j = i; covered < width; j++) {
                    y = System.Math.Max(y, skyline[j].Y);
                    covered += skyline[j].Width;
                }
                if (y + height > _height) {
                    continue;
                }
                if (y + height < bestTop) {
                    bestTop = y + height;
                    bestIndex = i;
                    bestX = x;
                    bestY = y;
                }
            }
            return bestIndex >= 0;
        }

        // Raises the skyline to `top` over [x, x + width), the span starting at segment `index`.
        private void Place(List<Segment> skyline, int index, int x, int top, int width) {
            skyline.Insert(index, new Segment { X = x, Y = top, Width = width });
            var right = x + width;
            var i = index + 1;
            // Segments are sorted by X and contiguous, so the loop can stop at the first one
            // starting at or past the new right edge. Example: placing x 0, width 15 over (0, w
            // 10) and (10, w 10) removes the first and trims the second to (15, w 5).
            while (i < skyline.Count && skyline[i].X < right) {
                var segment = skyline[i];
                var segmentRight = segment.X + segment.Width;
                if (segmentRight <= right) {
                    skyline.RemoveAt(i);
                    continue;
                }
                segment.Width = segmentRight - right;
                segment.X = right;
                skyline[i] = segment;
                break;
            }
            // Merge neighbours of equal height.
            for (i = 0; i + 1 < skyline.Count; ) {
                if (skyline[i].Y == skyline[i + 1].Y) {
                    var merged = skyline[i];
                    merged.Width += skyline[i + 1].Width;
                    skyline[i] = merged;
                    skyline.RemoveAt(i + 1);
                } else {
                    i++;
                }
            }
        }
    }
}
