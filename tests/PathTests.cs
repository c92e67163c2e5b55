/*
 * Tests MapPath on its own, with no app running: length, the spacing filter, undo markers,
 * progress along the path, and GPX loading.
 */
using System.Globalization;
using System.IO;
using UnityEngine;
using Xunit;

public class PathTests
{
    /// <summary>
    /// Builds a path from flat x, y pairs through AddPoint, so the spacing filter applies to these
    /// points too.
    /// </summary>
    static MapPath Path(params float[] coords)
    {
        MapPath path = new MapPath(new MapPoint[0], "test", Color.white, 5);
        for (int i = 0; i < coords.Length; i += 2)
            path.AddPoint(new MapPoint(coords[i], coords[i + 1]));
        return path;
    }

    [Fact]
    public void LengthAddsEverySegment()
    {
        Assert.Equal(0, Path(0, 0).getLength());
        Assert.Equal(300, Path(0, 0, 100, 0, 100, 100, 200, 100).getLength());
    }

    [Fact]
    public void PointsWithin20OfTheLastAreDropped()
    {
        MapPath path = Path(0, 0, 15, 0, 30, 0);
        Assert.Equal("0^0;30^0", path.getSaveString());
        // loadFromString replaces the points. Appending would give 4, since 5,5 is about 25.5 from
        // 30,0.
        path.loadFromString("5^5;100^5");
        Assert.Equal(2, path.PointCount);
    }

    [Fact]
    public void UndoRollsBackToTheLastMarkerAndSkipsAMarkerPastTheEnd()
    {
        MapPath path = Path(0, 0);
        path.addUndoMarker();
        path.AddPoint(new MapPoint(100, 0));
        path.AddPoint(new MapPoint(200, 0));
        path.addUndoMarker();
        // The first undo only drops the marker at the current end, so the count stays 3. The
        // second undo rolls back to 1.
        path.undo();
        Assert.Equal(3, path.PointCount);
        path.undo();
        Assert.Equal(1, path.PointCount);

        path.AddPoint(new MapPoint(100, 0));
        path.addUndoMarker();
        path.ClearPath();
        path.AddPoint(new MapPoint(300, 0));
        // After ClearPath, the marker at count 2 lies beyond the one-point path, so undo passes
        // over it and removes nothing.
        path.undo();
        Assert.Equal(1, path.PointCount);
    }

    [Fact]
    public void ProgressCountsFromTheThirdPointWithin200()
    {
        MapPath path = Path(0, 0, 100, 0, 200, 0, 300, 0);
        // (310, 50) is nearest the last point and gives the full 300. (110, 0) is nearest the
        // second point and (300, 250) is 250 away, so both give 0.
        Assert.Equal(300, path.getProgress(new MapPoint(310, 50)));
        Assert.Equal(0, path.getProgress(new MapPoint(110, 0)));
        Assert.Equal(0, path.getProgress(new MapPoint(300, 250)));
    }

    [Fact]
    public void GpxRouteAndTrackPointsReplaceThePathInOrder()
    {
        string file = System.IO.Path.GetTempFileName();
        File.WriteAllText(file, "<gpx><rte><rtept lat=\"55.87\" lon=\"-4.28\"/><rtept lat=\"55.87001\" lon=\"-4.28\"/></rte>"
            + "<trk><trkseg><trkpt lat=\"55.88\" lon=\"-4.28\"><ele>10</ele></trkpt></trkseg></trk></gpx>");
        MapPath path = Path(0, 0, 500, 500);
        // GPX numbers always use '.', whatever the phone's language.
        CultureInfo culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try { path.loadGPX(file); }
        finally { CultureInfo.CurrentCulture = culture; }
        File.Delete(file);

        // The second route point is about 1 m from the first and is dropped, and the track point
        // is added. The two points the path held before are gone.
        Assert.Equal(2, path.PointCount);
        Assert.Equal("NS 57432 66444", ConvertMP.gridrefNumToLet(path.findClosestPoint(new MapPoint(0, 0))));
        Assert.True(path.isCloseToEndPoint(ConvertMP.getMapPointFromLonLat(new LonLat(-4.28, 55.88)), 1));
    }
}
