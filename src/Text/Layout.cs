/*
 * Extension methods that arrange a LyricTextMesh's children by changing their local positions.
 * They can shift all children to align the mesh, break the children into rows, search for the row
 * count whose bounds best fit an aspect ratio, or scale rows to a shared width. BreakToLines
 * returns rows as arrays of child indices in order. PackIntoRect, the grouped Align and
 * JustifyAndResize all take that same shape, so each group must hold at least one valid child
 * index. BreakToLines and the grouped Align call UpdateBounds afterwards, so the cached bounds
 * follow the moves.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using LyricSpeaker.Util;

namespace LyricSpeaker.Text
{
    static public class Layout
    {
        /// <summary>
        /// Moves every child by one offset so that the chosen edge or centre of the mesh's visible
        /// bounds lands on the local origin. For example, Right with a visible max.x of 250 gives
        /// dx = -250. Children move as a whole and glyphs stay put relative to their child.
        /// </summary>
        static public void Align(this LyricTextMesh mesh, HorizontalAlign horizontal, VerticalAlign vertical)
        {
            float dx = 0, dy = 0;
            switch (horizontal)
            {
                case HorizontalAlign.Left:
                    dx = -mesh.VisibleGlyphBounds.min.x;
                    break;
                case HorizontalAlign.Center:
                    dx = -mesh.VisibleGlyphBounds.center.x;
                    break;
                case HorizontalAlign.Right:
                    dx = -mesh.VisibleGlyphBounds.max.x;
                    break;
            }
            switch (vertical)
            {
                // Baseline does not read the bounds. It raises everything by the scaled atlas
                // ascender, the same distance glyph layout starts below y = 0.
                case VerticalAlign.Baseline:
                    dy = mesh.FontAtlas.Ascender * mesh.Size;
                    break;
                case VerticalAlign.Top:
                    dy = -mesh.VisibleGlyphBounds.max.y;
                    break;
                case VerticalAlign.Middle:
                    dy = -mesh.VisibleGlyphBounds.center.y;
                    break;
                case VerticalAlign.Bottom:
                    dy = -mesh.VisibleGlyphBounds.min.y;
                    break;
            }
            for (int i=0; i<mesh.ChildCount; ++i)
            {
                var child = mesh[i];
                var pos = child.transform.localPosition;
                pos.x += dx;
                pos.y += dy;
                child.transform.localPosition = pos;
            }
        }

        /// <summary>
        /// For each group of child indices, takes the union of the group's visible bounds in mesh
        /// space and shifts the group horizontally within the mesh's VisibleWidth. The offset is
        /// added to the current x, so groups that start at x = 0, as BreakToLines leaves them, end
        /// up left, centred or right. For example, a VisibleWidth of 300 and a 200-wide group under
        /// Center give dx = 50. Left leaves dx at 0.
        /// </summary>
        static public void Align(this LyricTextMesh mesh, int[][] groupInfo, HorizontalAlign horizontalAlign)
        {
            for (int i = 0; i < groupInfo.Length; ++i)
            {
                var group = groupInfo[i];

                // The union is seeded from the first element rather than from an empty Bounds,
                // which would pull in the origin.
                var elem = mesh[group[0]];
                var groupVisibleBounds = elem.VisibleGlyphBounds;
                // Child bounds are local to the child, so they are offset by its position before
                // being compared in mesh space.
                groupVisibleBounds.center += elem.transform.localPosition;
                for (int j = 1; j < group.Length; ++j)
                {
                    elem = mesh[group[j]];
                    var bounds = elem.VisibleGlyphBounds;
                    bounds.center += elem.transform.localPosition;

                    groupVisibleBounds.Encapsulate(bounds);
                }

                var dx = 0f;
                switch (horizontalAlign)
                {
                    case HorizontalAlign.Center:
                        dx = (mesh.VisibleWidth - groupVisibleBounds.size.x) * 0.5f;
                        break;
                    case HorizontalAlign.Right:
                        dx = mesh.VisibleWidth - groupVisibleBounds.size.x;
                        break;
                }

                for (int j = 0; j < group.Length; ++j)
                {
                    elem = mesh[group[j]];
                    var pos = elem.transform.localPosition;
                    pos.x += dx;
                    elem.transform.localPosition = pos;
                }
            }
            // Refreshes cached bounds so that VisibleWidth and the other bounds reflect the moved
            // groups.
            mesh.UpdateBounds();
        }

        /// <summary>
        /// Lays the children out in rows and returns each row's child indices in order. With no
        /// more children than rows, each child gets its own row, lineHeight apart, so fewer than
        /// numLines groups can come back. Otherwise children flow left to right against a per-row
        /// target width of OriginalWidth / numLines. A NaN lineHeight means the atlas line height
        /// scaled by Size.
        /// </summary>
        static public int[][] BreakToLines(this LyricTextMesh mesh, int numLines, float lineHeight = float.NaN)
        {
            var lines = new List<List<int>>();
            var currentLine = new List<int>();
            lines.Add(currentLine);

            if (float.IsNaN(lineHeight))
            {
                lineHeight = mesh.FontAtlas.LineHeight * mesh.Size;
            }

            if (mesh.ChildCount <= numLines)
            {
                // Child 0 is not moved and opens the first row. Each later child has the top-left
                // of its bounds moved to (0, -lineHeight * i).
                currentLine.Add(0);
                for (int i = 1; i < mesh.ChildCount; ++i)
                {
                    var pos = mesh[i].GlyphBounds.GetOrigin(LyricTextMeshOrigin.TopLeft);
                    mesh[i].transform.localPosition = new Vector3
                    {
                        x = -pos.x,
                        y = -lineHeight * i - pos.y
                    };
                    currentLine = new List<int>();
                    currentLine.Add(i);
                    lines.Add(currentLine);
                }
            }
            else
            {
                // Example: OriginalWidth 300 and numLines 3 give a target of 100. Five children
                // each 60 wide give rows [0,1], [2,3] and [4]. Child 1 overshoots by only 20,
                // under half its width, and child 2 then finds the row already at 120.
                var targetWidth = mesh.OriginalWidth / numLines;
                // The first row sits one scaled atlas line height below zero whatever lineHeight
                // is passed; lineHeight only spaces the later rows.
                var currentPos = new Vector3(0, -mesh.FontAtlas.LineHeight * mesh.Size, 0);
                var currentBounds = new Bounds();
                for (int i = 0; i < mesh.ChildCount; ++i)
                {
                    var child = mesh[i];
                    var breakHere = false;
                    var visibleBounds = child.VisibleGlyphBounds;
                    // Moves the child's visible bounds so that their min corner sits at the pen
                    // position.
                    visibleBounds.center -= visibleBounds.min;
                    visibleBounds.center += currentPos;
                    // With one row left no break is tested, so the last row takes every remaining
                    // child.
                    if (numLines > 1)
                    {
                        if (currentBounds.size.x >= targetWidth)
                        {
                            breakHere = true;
                        }
                        else
                        {
                            currentBounds.Encapsulate(visibleBounds);
                            // A child that pushes the row past the target by more than half its
                            // own width starts the next row instead. For example, target 100, a
                            // row at 60 and a 90-wide child give 150 - 100 = 50, which is over 45,
                            // so it breaks.
                            if (currentBounds.size.x - targetWidth > visibleBounds.size.x * 0.5f)
                            {
                                breakHere = true;
                            }
                        }
                    }

                    if (breakHere)
                    {
                        // The breaking child is moved to x = 0, one lineHeight lower, and its
                        // bounds become the new row's starting bounds.
                        var pos = visibleBounds.center;
                        pos.x -= visibleBounds.min.x;
                        pos.y -= lineHeight;
                        visibleBounds.center = pos;

                        currentBounds = visibleBounds;
                        currentPos.x = 0;
                        currentPos.y -= lineHeight;
                        currentLine = new List<int>();
                        lines.Add(currentLine);
                        // Counting down stops further breaks once one row remains; targetWidth is
                        // not recomputed.
                        --numLines;
                    }

                    // The child is placed at the point of its bounds chosen by the mesh's Origin,
                    // while the pen advances by the child's full Width.
                    child.transform.localPosition = visibleBounds.GetOrigin(mesh.Origin);
                    currentPos.x += child.Width;
                    
                    currentLine.Add(i);
                }
            }

            mesh.UpdateBounds();

            int[][] groups = new int[lines.Count][];
            for (int i = 0; i < lines.Count; ++i)
            {
                groups[i] = lines[i].ToArray();
            }
            return groups;
        }

        /// <summary>
        /// Runs BreakToLines for every row count from 2 to ChildCount and keeps the count whose
        /// visible width / height is closest to targetAspectRatio. The current bounds, before any
        /// trial, score row count 1. Ties keep the smaller count. With fewer than two children it
        /// returns null and changes nothing.
        /// </summary>
        static public int[][] PackIntoRect(this LyricTextMesh mesh, float targetAspectRatio, HorizontalAlign horizontalAlign = HorizontalAlign.Left, float lineHeight = float.NaN)
        {
            if (mesh.ChildCount < 2)
            {
                return null;
            }

            int[][] result = null;
            var bounds = mesh.VisibleGlyphBounds;
            // The score is |w / h / target - 1|. For example, one row 800 wide and 100 high
            // against target 2 scores |8 / 2 - 1| = 3. Two rows 400 by 200 score 0, so 2 wins.
            var minDiff = Mathf.Abs(bounds.size.x / bounds.size.y / targetAspectRatio - 1);
            var diff = minDiff;
            var optimalLines = 1;
            for (int i = 2; i <= mesh.ChildCount; ++i)
            {
                result = BreakToLines(mesh, i, lineHeight);
                bounds = mesh.VisibleGlyphBounds;
                diff = Mathf.Abs(bounds.size.x / bounds.size.y / targetAspectRatio - 1);
                if (diff < minDiff)
                {
                    minDiff = diff;
                    optimalLines = i;
                }
            }
            // The last trial already left the ChildCount layout in place, so only a different
            // winner needs another run.
            if (optimalLines != mesh.ChildCount)
            {
                result = BreakToLines(mesh, optimalLines, lineHeight);
            }
            if (result != null)
            {
                Align(mesh, result, horizontalAlign);
            }
            return result;
        }

        /// <summary>
        /// Puts each group on its own row starting at x = 0 and scales every row so its width
        /// matches the widest row. Rows are stacked downward by lineHeight times that row's scale.
        /// Returns (widest width, total height, 1). A NaN lineHeight means ascender minus
        /// descender, scaled by Size.
        /// </summary>
        static public Vector3 JustifyAndResize(this LyricTextMesh mesh, int[][] groupInfo, float lineHeight = float.NaN)
        {
            if (float.IsNaN(lineHeight))
            {
                lineHeight = (mesh.FontAtlas.Ascender - mesh.FontAtlas.Descender) * mesh.Size;
            }

            var visibleGlyphBounds = new List<Bounds>();
            var visibleLineWidths = new List<float>();
            for (int i = 0; i < groupInfo.Length; ++i)
            {
                var group = groupInfo[i];
                var width = 0f;
                // Tracks the row's vertical extent from mesh bounds; its top is later used to hang
                // the scaled row from currentY.
                var vBounds = new Bounds(mesh[group[0]].transform.localPosition, Vector3.zero);
                for (int j = 0; j < group.Length; ++j)
                {
                    var elem = mesh[group[j]];
                    // A row's width sums the advance widths but takes the last element's visible
                    // width, so the trailing advance is not counted.
                    width += (j == group.Length - 1 ? elem.VisibleWidth : elem.Width);
                    var bounds = elem.MeshBounds;
                    var center = bounds.center;
                    center.x += elem.transform.localPosition.x;
                    bounds.center = center;
                    vBounds.Encapsulate(bounds);
                }
                visibleLineWidths.Add(width);
                visibleGlyphBounds.Add(vBounds);
            }

            var maxWidth = visibleLineWidths.Max();
            var currentY = 0f;
            for (int i = 0; i < groupInfo.Length; ++i)
            {
                var group = groupInfo[i];
                var currentX = 0f;
                // For example, rows 200 and 100 wide give the second row a scale of 2, doubling
                // its element scale, its advances and its line spacing.
                var scale = maxWidth / visibleLineWidths[i];
                for (int j = 0; j < group.Length; ++j)
                {
                    var elem = mesh[groupInfo[i][j]];
                    var pos = elem.transform.localPosition;
                    pos.x = currentX;
                    pos.y = currentY - visibleGlyphBounds[i].max.y * scale;
                    elem.transform.localPosition = pos;
                    // Multiplies the existing scale, so repeated calls compound.
                    elem.transform.localScale *= scale;
                    currentX += elem.Width * scale;
                }
                currentY -= lineHeight * scale;
            }
            return new Vector3(maxWidth, -currentY, 1);
        }
    }
}
