/*
 * Packs rectangles into a fixed-size area by recursive guillotine splitting. Callers add IRect
 * items with AddRect and then call Compile. Compile sorts the pending list by area, largest first.
 * BuildTree then places each fitting rect at the top-left corner of a free region, moves it from
 * RectList to PackedRectList, and splits the leftover space into two smaller regions. Rects that
 * never fit stay in RectList.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RectPacker
{
    private int _width;
    private int _height;
    /// <summary>
    /// Gap left between a placed rect and the two regions cut beside it. It is not counted in the
    /// covered area.
    /// </summary>
    private readonly int _padding = 1;
    private readonly int _searchResolution;
    private int _searchStep;
    private float _areaCovered;
    private readonly List<IRect> _rectList;
    private readonly List<IRect> _packedRectList;

    public interface IRect
    {
        int x { get; set; }
        int y { get; set; }
        int width { get; set; }
        int height { get; set; }
    }

    public RectPacker(int width, int height, int searchResolution)
    {
        _width = width;
        _height = height;
        _searchResolution = searchResolution;
        _searchStep = 0;
        _areaCovered = 0f;
        _rectList = new List<IRect>();
        _packedRectList = new List<IRect>();
    }

    public float AreaCovered
    {
        get { return _areaCovered / (_width * _height); }
    }
    public List<IRect> RectList 
    {
        get { return _rectList; }
    }
    public List<IRect> PackedRectList
    {
        get { return _packedRectList; }
    }

    public void AddRect(IRect rect)
    {
        _rectList.Add(rect);
    }

    public void Compile()
    {
        _rectList.Sort(delegate(IRect x, IRect y) {
            return (y.width * y.height) - (x.width * x.height);
        });
        BuildTree(0, 0, _width, _height);
    }

    private void BuildTree(int freeX, int freeY, int freeWidth, int freeHeight)
    {
        if (freeWidth <= 0 || freeHeight <= 0) {
            return;
        }

        if (_rectList.Count == 0) {
            return;
        }

        var i = 0;
        var found = false;
        // The search strides rather than scanning every rect. With 100 pending rects and a search
        // resolution of 10 the step is 10, so only indices 0, 10, 20 and so on are tried, and a
        // fitting rect at index 5 is passed over. A resolution of zero makes the integer division
        // throw.
        var step = Mathf.Max(i + _rectList.Count / _searchResolution, 1);
        while (!found) {
            if (_rectList[i].width <= freeWidth && _rectList[i].height <= freeHeight) {
                found = true;
            }
            else {
                _searchStep++;
                i += step;
                if (i >= _rectList.Count) {
                    return;
                }
            }
        }

        var rect = _rectList[i];
        rect.x = freeX;
        rect.y = freeY;
        _packedRectList.Add(rect);
        _rectList.RemoveAt(i);
        // Adds only the rect's own area, so AreaCovered is the packed area over width times
        // height.
        _areaCovered += rect.width * rect.height;

        // The split follows the larger leftover. For a free 100x100 region and a 30x50 rect, the
        // spare width of 70 beats the spare height of 50. The strip below the rect is then
        // (0,51,30,49), and the right part keeps the full height as (31,0,69,100).
        if (freeWidth - rect.width > freeHeight - rect.height) {
            BuildTree(freeX, freeY + rect.height + _padding, rect.width, freeHeight - rect.height - _padding);
            BuildTree(freeX + rect.width + _padding, freeY, freeWidth - rect.width - _padding, freeHeight);
        }
        else {
            BuildTree(freeX + rect.width + _padding, freeY, freeWidth - rect.width - _padding, rect.height);
            BuildTree(freeX, freeY + rect.height + _padding, freeWidth, freeHeight - rect.height - _padding);
        }
    }
}
