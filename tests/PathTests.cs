using System.IO;
using UnityEngine;
using Xunit;

public class PathTests
{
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
}
