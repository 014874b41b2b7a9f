/*
 * Arranges the line and character children of a LyricTextMesh by moving their local positions.
 * BreakToLines regroups characters into a requested number of rows and returns the child indices
 * on each row. PackIntoRect calls it for every row count, keeps the count whose aspect ratio is
 * closest to a target, then aligns each row with the index-array Align. JustifyAndResize takes
 * such row groups and scales each row so all of them match the longest row's length. BreakToLines
 * and the index-array Align finish with mesh.UpdateBounds, so the next step measures the new
 * positions.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using LyricSpeaker.Util;

namespace LyricSpeaker.Text {
    public static class Layout {
        /// <summary>
        /// Moves the whole text so that the chosen edge or center of its visible glyph bounds lands
        /// on the mesh's local origin, by adding one offset to every line element. Baseline instead
        /// sets y to the scaled font ascender, which comes from the font and not from the bounds.
        /// Enum values without a case leave that axis unchanged. Nothing here calls UpdateBounds.
        /// </summary>
        public static void Align(this LyricTextMesh mesh, HorizontalAlign horizontal, VerticalAlign vertical) {
            float xOffset = 0;
            float yOffset = 0;
            switch (horizontal) {
                case HorizontalAlign.Left:
                    // Left: for example, a visible x range of 3..13 gives an offset of -3, which
                    // moves the left edge to x = 0.
                    xOffset = -mesh.VisibleGlyphBounds.min.x;
                    break;
                case HorizontalAlign.Center:
                    xOffset = -mesh.VisibleGlyphBounds.center.x;
                    break;
                case HorizontalAlign.Right:
                    xOffset = -mesh.VisibleGlyphBounds.max.x;
                    break;
            }
            switch (vertical) {
                case VerticalAlign.Baseline:
                    yOffset = mesh.FontAtlas.Ascender * mesh.Size;
                    break;
                case VerticalAlign.Top:
                    yOffset = -mesh.VisibleGlyphBounds.max.y;
                    break;
                case VerticalAlign.Middle:
                    yOffset = -mesh.VisibleGlyphBounds.center.y;
                    break;
                case VerticalAlign.Bottom:
                    yOffset = -mesh.VisibleGlyphBounds.min.y;
                    break;
            }
            for (int i = 0; i < mesh.ChildCount; i++) {
                LyricTextMeshElement element = mesh[i];
                var pos = element.transform.localPosition;
                pos.x += xOffset;
                pos.y += yOffset;
                element.transform.localPosition = pos;
            }
        }
        /// <summary>
        /// Shifts each row (a group of child indices as returned by BreakToLines) sideways within
        /// the mesh's visible width. A row's extent is the union of its elements' visible glyph
        /// bounds, each moved by that element's local position. Left adds nothing, so rows keep
        /// their current x. The other cases add the unused width, whole or halved, to the current
        /// positions.
        /// </summary>
        public static void Align(LyricTextMesh mesh, int[][] groupInfo, HorizontalAlign horizontalAlign) {
            for (int i = 0; i < groupInfo.Length; i++) {
                int[] info = groupInfo[i];
                LyricTextMeshElement element = mesh[info[0]];
                var bounds = element.VisibleGlyphBounds;
                bounds.center += element.transform.localPosition;
                for (int j = 1; j < info.Length; j++) {
                    element = mesh[info[j]];
                    var elementBounds = element.VisibleGlyphBounds;
                    elementBounds.center += element.transform.localPosition;
                    bounds.Encapsulate(elementBounds);
                }

                float xOffset = 0;
                switch (horizontalAlign) {
                    case HorizontalAlign.Center:
                        // For example, a visible width of 10 and a row 6 wide give an offset of 2.
                        xOffset = (mesh.VisibleWidth - bounds.size.x) / 2;
                        break;
                    case HorizontalAlign.Right:
                        xOffset = mesh.VisibleWidth - bounds.size.x;
                        break;
                }

                for (int j = 0; j < info.Length; j++) {
                    element = mesh[info[j]];
                    var pos = element.transform.localPosition;
                    pos.x += xOffset;
                    element.transform.localPosition = pos;
                }
            }
            // Positions have changed, so the per-line and whole-mesh bounds are rebuilt.
            mesh.UpdateBounds();
        }
        /// <summary>
        /// Places the mesh's children on up to numLines rows and returns, for each row, the indices
        /// of the children on it. A NaN lineHeight means the atlas line height scaled by Size.
        /// </summary>
        public static int[][] BreakToLines(LyricTextMesh mesh, int numLines, float lineHeight = float.NaN) {
            var chLines = new List<List<int>>();
            var currentLine = new List<int>();
            chLines.Add(currentLine);

            if (float.IsNaN(lineHeight)) {
                lineHeight = mesh.FontAtlas.LineHeight * mesh.Size;
            }

            // With no more children than rows, each child gets its own row. Child 0 is left where
            // it is, and child i is moved so its top-left glyph corner sits at x = 0, y =
            // -lineHeight * i.
            if (mesh.ChildCount <= numLines) {
                currentLine.Add(0);
                for (int i = 1; i < mesh.ChildCount; i++) {
                    var origin = mesh[i].GlyphBounds.GetOrigin(LyricTextMeshOrigin.TopLeft);
                    mesh[i].transform.localPosition =
                        new Vector3(-origin.x, -lineHeight * i - origin.y, 0);
                    currentLine = new List<int>();
                    currentLine.Add(i);
                    chLines.Add(currentLine);
                }
            } else {
                // Otherwise a greedy pass runs. Each row aims at an equal share of the original
                // width, and the first row starts one scaled atlas line height below zero.
                float lineWidth = mesh.OriginalWidth / numLines;
                var pos = new Vector3(0, -mesh.FontAtlas.LineHeight * mesh.Size, 0);
                var acc = new Bounds();
                for (int i = 0; i < mesh.ChildCount; i++) {
                    var ch = mesh[i];
                    bool isLineBroke = false;
                    // The child's visible bounds are moved so their minimum corner sits at the pen
                    // position.
                    var bounds = ch.VisibleGlyphBounds;
                    bounds.center -= bounds.min;
                    bounds.center += pos;
                    // A row breaks before this child if the row is already at least lineWidth
                    // wide, or if adding the child overshoots lineWidth by more than half the
                    // child's width. For example, with lineWidth 5 and children 2 wide, the third
                    // child makes the row 6 wide, an overshoot of 1 that is not more than 1, so it
                    // stays. The fourth then breaks because 6 >= 5.
                    if (numLines > 1) {
                        if (acc.size.x >= lineWidth) {
                            isLineBroke = true;
                        } else {
                            acc.Encapsulate(bounds);
                            if (acc.size.x - lineWidth > bounds.size.x / 2) {
                                isLineBroke = true;
                            }
                        }
                    }
                    // A break moves the child to x = 0 one row lower, restarts the row accumulator
                    // with it and decrements numLines. Once numLines reaches 1, the check is
                    // skipped and all remaining children stay on the last row.
                    if (isLineBroke) {
                        var center = bounds.center;
                        center.x -= bounds.min.x;
                        center.y -= lineHeight;
                        bounds.center = center;
                        acc = bounds;
                        pos.x = 0;
                        pos.y -= lineHeight;
                        currentLine = new List<int>();
                        chLines.Add(currentLine);
                        numLines--;
                    }
                    // The child is placed at the point of its shifted bounds selected by the mesh
                    // origin, and the pen advances by the child's full width.
                    ch.transform.localPosition = bounds.GetOrigin(mesh.Origin);
                    pos.x += ch.Width;
                    currentLine.Add(i);
                }
            }

            // Bounds are refreshed before returning, so callers such as PackIntoRect can measure
            // the new layout.
            mesh.UpdateBounds();
            var groupInfo = new int[chLines.Count][];
            for (int i = 0; i < chLines.Count; i++) {
                groupInfo[i] = chLines[i].ToArray();
            }

            return groupInfo;
        }
        /// <summary>
        /// Tries every row count from 2 up to the number of children and scores each by |aspect /
        /// target - 1| of the visible bounds, keeping the lowest. A tie keeps the smaller count.
        /// For example, with a target of 2, an aspect of 4 scores 1 and an aspect of 1 scores 0.5.
        /// With fewer than two children it returns null and moves nothing.
        /// </summary>
        public static int[][] PackIntoRect(this LyricTextMesh mesh, float targetAspectRatio, HorizontalAlign horizontalAlign = HorizontalAlign.Left, float lineHeight = float.NaN) {
            if (mesh.ChildCount < 2) return null;

            int[][] groupInfo = null;
            var bounds = mesh.VisibleGlyphBounds;
            // The layout as it stands is scored as the one-row candidate.
            var aspect = bounds.size.x / bounds.size.y;
            var aspectDiff = Mathf.Abs(aspect / targetAspectRatio - 1);
            float minDiff = aspectDiff;
            int minLine = 1;

            for (int i = 2; i <= mesh.ChildCount; i++) {
                groupInfo = BreakToLines(mesh, i, lineHeight);
                bounds = mesh.VisibleGlyphBounds;
                aspect = bounds.size.x / bounds.size.y;
                aspectDiff = Mathf.Abs(aspect / targetAspectRatio - 1);
                if (aspectDiff < minDiff) {
                    minDiff = aspectDiff;
                    minLine = i;
                }
            }

            // The loop leaves the mesh with one child per row, so the layout is rebuilt only when
            // another count won. If the one-row candidate won, BreakToLines is called with 1 row.
            if (minLine != mesh.ChildCount) {
                groupInfo = BreakToLines(mesh, minLine, lineHeight);
            }

            // groupInfo is always set by this point, because two or more children make the loop
            // run at least once.
            if (groupInfo != null)
                Align(mesh, groupInfo, horizontalAlign);

            return groupInfo;
        }
        /// <summary>
        /// Makes every row as long as the longest by scaling its characters, and stacks the rows
        /// downward from y = 0. Returns the longest row length as x and the total stacked height as
        /// y. An empty groupInfo makes Max throw, and a row of zero length gives an infinite ratio.
        /// Scales are multiplied rather than set, so a second call compounds them.
        /// </summary>
        public static Vector3 JustifyAndResize(LyricTextMesh mesh, int[][] groupInfo, float lineHeight = float.NaN) {
            if (float.IsNaN(lineHeight)) {
                lineHeight = (mesh.FontAtlas.Ascender - mesh.FontAtlas.Descender) * mesh.Size;
            }
            var regionBounds = new List<Bounds>();
            var regionLength = new List<float>();
            for (int i = 0; i < groupInfo.Length; i++) {
                int[] info = groupInfo[i];
                float length = 0;
                var bounds = new Bounds(mesh[info[0]].transform.localPosition, Vector3.zero);
                for (int j = 0; j < info.Length; j++) {
                    var ch = mesh[info[j]];
                    // A row's length is the advance of each character except the last, plus the
                    // visible width of the last, so trailing advance is not counted.
                    length += (j != info.Length - 1) ? ch.Width : ch.VisibleWidth;
                    var chBounds = ch.MeshBounds;
                    var c = chBounds.center;
                    c.x += ch.transform.localPosition.x;
                    chBounds.center = c;
                    bounds.Encapsulate(chBounds);
                }
                regionLength.Add(length);
                regionBounds.Add(bounds);
            }

            float maxLength = regionLength.Max();
            float yPos = 0;
            for (int i = 0; i < groupInfo.Length; i++) {
                int[] info = groupInfo[i];
                float xPos = 0;
                // For example, with rows 4 and 8 long, the first row gets ratio 2, so its
                // characters, advances and line spacing double while the second row stays at 1.
                float ratio = maxLength / regionLength[i];
                for (int j = 0; j < info.Length; j++) {
                    var ch = mesh[groupInfo[i][j]];
                    var pos = ch.transform.localPosition;
                    pos.x = xPos;
                    // Each row hangs from yPos by the top of its own bounds, scaled along with the
                    // row.
                    pos.y = yPos - regionBounds[i].max.y * ratio;
                    ch.transform.localPosition = pos;
                    ch.transform.localScale *= ratio;
                    xPos += ch.Width * ratio;
                }
                yPos -= lineHeight * ratio;
            }

            return new Vector3(maxLength, -yPos, 1);
        }
    }
}
