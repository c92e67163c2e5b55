/*
 * Drives tracing, GPX routes, path files and draw mode in the running app through commands and
 * restarts. It checks point counts, save strings and the lengths shown in the info text.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class RouteTests : AppTest
{
    [Fact]
    public void TraceRecordsFixesByTimeAndDistanceAndIsRestored()
    {
        Store.Updatefrequency = 0;
        // The fix at 55.8801 is about 11 m from 55.88, under the spacing of 20, so two points are
        // kept. 0.01° of latitude is about 1113 m, which is 0.69 miles.
        Do("Controller btnTrace", "gps 55.87 -4.28", "gps 55.88 -4.28", "gps 55.8801 -4.28");
        Assert.Equal(2, App.TracePath.PointCount);
        Frames(60);
        Assert.Contains("Traced Path Length: \t0.69 miles", InfoText);

        Store.Updatefrequency = 3600;
        // With Updatefrequency at 3600, this fix is not recorded even though it is far from the
        // last point.
        Do("gps 55.89 -4.28");
        Assert.Equal(2, App.TracePath.PointCount);

        Start();
        Assert.True(Store.TracingRoute);
        Assert.Equal(2, App.TracePath.PointCount);
        Do("Controller btnTraceToPath", "Controller btnClearTrace");
        Assert.Equal(0, App.TracePath.PointCount);
        Assert.Equal(2, App.ManualPath.PointCount);
    }

    [Fact]
    public void GpxRouteLoadsShowsLengthAndProgressSavesReloadsAndClears()
    {
        File.WriteAllText(Path.Combine(DataPath, "walk.gpx"), "<gpx><rte><rtept lat=\"55.86\" lon=\"-4.28\"/><rtept lat=\"55.865\" lon=\"-4.28\"/>"
            + "<rtept lat=\"55.87\" lon=\"-4.28\"/><rtept lat=\"55.875\" lon=\"-4.28\"/></rte></gpx>");
        Do("Controller btnLoadPath", Path.Combine(DataPath, "walk.gpx") + " fileSelected True", "FileSelector(Clone) btnOKPressed");
        Assert.Equal(4, App.ManualPath.PointCount);
        Frames(60);
        // Each step is 0.005° ≈ 556 m, so three steps make about 1669 m, or 1.04 miles. The fix at
        // 55.87 is the third point, so progress is two steps, 0.69 miles.
        Assert.Contains("Loaded Path Length: \t1.04 miles", InfoText);
        Assert.Contains("Loaded Path Progress: \t0.69 miles", InfoText);

        Do("Controller btnSavePath", "InBoxText = walk", "InBox(Clone) OnClickOk", "Controller btnClearPath");
        Assert.Equal(0, App.ManualPath.PointCount);
        Do("Controller btnLoadPath", Path.Combine(DataPath, "walk.pat") + " fileSelected True", "FileSelector(Clone) btnOKPressed");
        Assert.Equal(4, App.ManualPath.PointCount);
        Assert.Equal("walk", App.ManualPath.m_filename);

        Do("Controller btnClearPath", "Controller btnSavePath", "InBoxText = empty", "InBox(Clone) OnClickOk");
        // A path saved with no points loads as an empty path and still closes the selector.
        Do("Controller btnLoadPath", Path.Combine(DataPath, "empty.pat") + " fileSelected True", "FileSelector(Clone) btnOKPressed");
        Assert.Equal(0, App.ManualPath.PointCount);
        Assert.Null(GameObject.Find("FileSelector(Clone)"));
    }

    [Fact]
    public void DrawModeAddsExtendsUndoesAndMovesPoints()
    {
        Do("Controller btnDrawPath",
            "press Controller 360 640", "release Controller",
            "press Controller 560 640", "release Controller",
            "press Controller 560 640", "drag Controller 560 840", "release Controller");
        // At 5 m per pixel, the centre tap adds 259188, 665762 and the tap 200 px right adds
        // 260188. The press and drag on that point leaves three points.
        Assert.Equal(3, App.ManualPath.PointCount);

        Do("Controller btnUndo", "press Controller 362 640", "drag Controller 360 540", "release Controller");
        // Undo brings the count back to two. The press 2 px off the first point picks it up, and
        // the 100 px drag down moves it 500 m south.
        Assert.Equal("259188^665262;260188^665762", App.ManualPath.getSaveString());

        Start();
        // √(1000² + 500²) = 1118.034, so the moved path comes back after the restart.
        Assert.Equal(1118.034f, App.ManualPath.getLength(), 2);
        Assert.Equal(259188, App.CurrentScreenPosition.x);
    }
}
