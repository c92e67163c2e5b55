/*
 * Checks the coordinate helpers without starting the app. It covers grid references from
 * latitude/longitude and back, short references, inputs outside the map, distance strings, and the
 * area of a union of rects.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

public class ConversionTests
{
    [Fact]
    public void LatLonConvertsToGridRefAndBack()
    {
        MapPoint point = ConvertMP.getMapPointFromLonLat(new LonLat(-4.28, 55.87));
        // Because easting 257432 reads as NS 57432, the NS square starts at easting 200000 and
        // northing 600000.
        Assert.Equal("NS 57432 66444", ConvertMP.gridrefNumToLet(point));
        Assert.Equal("NS", ConvertMP.gridrefNumToMap(point.x, point.y));
        MapPoint back = ConvertMP.gridrefLetToNum("NS 57432 66444");
        Assert.Equal(257432, back.x);
        Assert.Equal(666444, back.y);
    }

    /// <summary>
    /// With fewer digits the square is larger, and the result is its centre. One digit per axis is
    /// a 10 km square, so "5" gives 250000 + 5000; two digits add 500, three add 50 and four add 5.
    /// The lower-case row shows that the letters may be in either case.
    /// </summary>
    [Theory]
    [InlineData("NS 5 6", 255000, 665000)]
    [InlineData("NS 57 66", 257500, 666500)]
    [InlineData("NS 574 664", 257450, 666450)]
    [InlineData("ns 5743 6644", 257435, 666445)]
    public void ShortGridRefsGiveTheCentreOfTheirSquare(string gridref, float x, float y)
    {
        MapPoint point = ConvertMP.gridrefLetToNum(gridref);
        Assert.Equal(x, point.x);
        Assert.Equal(y, point.y);
    }

    [Fact]
    public void PointsOutsideTheCoveredSquaresGiveNoGridRef()
    {
        Assert.Equal(string.Empty, ConvertMP.gridrefNumToLet(new MapPoint(-1, 500000)));
        Assert.Equal(string.Empty, ConvertMP.gridrefNumToLet(new MapPoint(700000, 500000)));
        Assert.Equal(string.Empty, ConvertMP.gridrefNumToMap(100000, 1300000));
        Assert.Null(ConvertMP.gridrefNumToLet(null));
        Assert.Null(ConvertMP.gridrefLetToNum("N"));
    }

    [Fact]
    public void DistanceStringsUseMetresBelow1000ThenKmOrMiles()
    {
        // 999.9 shows as "999", so the metre value is cut off, not rounded. 2500 m is 2500 /
        // 1609.344 ≈ 1.55 miles.
        Assert.Equal("999 m", ConvertMP.getDistanceStr(999.9f, false));
        Assert.Equal("2.50 km", ConvertMP.getDistanceStr(2500, true));
        Assert.Equal("1.55 miles", ConvertMP.getDistanceStr(2500, false));
    }

    [Fact]
    public void RectAreaCountsTheUnionOnce()
    {
        // Rect takes x, y, width, height. Two 2×2 squares sharing one unit square cover 4 + 4 − 1
        // = 7.
        Assert.Equal(7, RectArea.findarea(new List<Rect> { new Rect(0, 0, 2, 2), new Rect(1, 1, 2, 2) }));
    }

    [Theory]
    [InlineData(new float[0], 0)]
    [InlineData(new float[] { 0, 0, 3, 3, 1, 1, 1, 1 }, 9)]
    [InlineData(new float[] { 0, 0, 2, 2, 0, 0, 2, 2 }, 4)]
    [InlineData(new float[] { 0, 0, 1, 1, 5, 5, 2, 2 }, 5)]
    [InlineData(new float[] { 0, 0, 2, 1, 2, 0, 2, 1, 1, 0, 2, 3 }, 8)]
    [InlineData(new float[] { 0.5f, 0, 2, 1 }, 2)]
    public async Task RectAreaMergesContainedEqualDisjointTouchingAndFractionalRects(float[] coords, int area)
    {
        List<Rect> rects = new List<Rect>();
        for (int i = 0; i < coords.Length; i += 4)
            rects.Add(new Rect(coords[i], coords[i + 1], coords[i + 2], coords[i + 3]));
        Task<int> found = Task.Run(() => RectArea.findarea(rects));
        // WhenAny returns whichever task ends first. If the 5-second delay wins, the test fails
        // instead of waiting forever on findarea.
        Assert.Same(found, await Task.WhenAny(found, Task.Delay(5000)));
        Assert.Equal(area, await found);
    }
}
