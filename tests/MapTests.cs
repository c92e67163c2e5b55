/*
 * Runs the app with tile files written to disk and checks which copy of a tile is shown and where
 * it is placed. It also checks how a tile with no source, or one that is held back, behaves, how a
 * GPS fix drives the locked view, and how compass lock turns the map. Copies are told apart by the
 * width written into each PNG header.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class MapTests : AppTest
{
    /// <summary>Where MapTile keeps a zoom 5 tile under root.</summary>
    static string TileFile(string root, int x, int y)
    {
        // D7 pads to seven digits. So 257000, 662000 gives folders 02_06 and 025_066 under 50k,
        // and the file map0257000_0662000_5.png. The folders are created so callers can write to
        // the path at once.
        string xs = x.ToString("D7"), ys = y.ToString("D7");
        string file = Path.Combine(root, "50k", xs.Substring(0, 2) + "_" + ys.Substring(0, 2), xs.Substring(0, 3) + "_" + ys.Substring(0, 3), "map" + xs + "_" + ys + "_5.png");
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        return file;
    }

    /// <summary>The start of a PNG file of that width: all that the size is read from.</summary>
    static byte[] PngHeader(int width)
    {
        byte[] png = { 137, 80, 78, 71, 13, 10, 26, 10, 0, 0, 0, 13, 73, 72, 68, 82, 0, 0, 0, 0, 0, 0, 0, 200 };
        png[18] = (byte)(width >> 8);
        png[19] = (byte)width;
        return png;
    }

    static int ShownWidth(string tileName)
    {
        return GameObject.Find(tileName).GetComponent<MeshRenderer>().material.mainTexture.width;
    }

    [Fact]
    public void TilesAroundTheViewComeFromSdCardThenCacheThenServer()
    {
        // One square is written to both the SD card folder (width 250) and the cache (width 200).
        // The width that is shown later tells which copy was used.
        File.WriteAllBytes(TileFile(Path.Combine(Controller.SDCardDir, ".osatlas"), 257000, 662000), PngHeader(250));
        File.WriteAllBytes(TileFile(Path.Combine(DataPath, "maptiles"), 257000, 662000), PngHeader(200));
        File.WriteAllBytes(TileFile(Path.Combine(DataPath, "maptiles"), 258000, 662000), PngHeader(123));
        Start();
        string downloaded = TileFile(Path.Combine(DataPath, "maptiles"), 259000, 665000);
        // Square 259000,665000 has no file in either place, so it appears only after it has been
        // fetched and saved into the cache.
        RunUntil(() => File.Exists(downloaded) && GameObject.Find("259000,665000,5") != null);

        // Tiles are placed at their centre in kilometres: (259000 + 500) / 1000 = 259.5.
        Assert.Equal(new Vector3(259.5f, 665.5f, 0), GameObject.Find("259000,665000,5").transform.position);
        Assert.Equal(200, ShownWidth("259000,665000,5"));
        Assert.Equal(250, ShownWidth("257000,662000,5"));
        Assert.Equal(123, ShownWidth("258000,662000,5"));
        Assert.Null(GameObject.Find("260000,668000,5"));

        // Zooming in drops the tiles of the other layer.
        Do("Controller btnZoomIn");
        Assert.Null(GameObject.Find("259000,665000,5"));
    }

    [Fact]
    public void MissingTileIsNotRetriedAndTileOverTheLimitWaits()
    {
        Application.persistentDataPath = Path.Combine(DataPath, "fresh");
        MapTile missing = new MapTile(App.m_tilesRoot, App.m_tileTemplate, 100000, 100000, 5, 2, false, true, string.Empty, false);
        RunUntil(() => !missing.DownLoading);
        // For five frames, update returns true, but no new download starts and Downloaded stays
        // false. A tile that failed is not requested again.
        for (int i = 0; i < 5; i++)
        {
            Frames(1, 1);
            Assert.True(missing.update(2, false));
            Assert.False(missing.DownLoading);
        }
        Assert.False(missing.Downloaded);

        MapTile missingPrefetch = new MapTile(App.m_tilesRoot, App.m_tileTemplate, 100000, 101000, 5, 2, false, true, "bought/", true);
        RunUntil(() => !missingPrefetch.update(2, false));

        MapTile waiting = new MapTile(App.m_tilesRoot, App.m_tileTemplate, 259000, 665000, 5, 2, true, true, "bought/", true);
        Frames(1);
        // Passing true holds the tile back: update reports true and starts no download. The later
        // calls with false fetch the tile into the bought subfolder.
        Assert.True(waiting.update(2, true));
        Assert.False(waiting.DownLoading);
        RunUntil(() => !waiting.update(2, false));
        Assert.True(File.Exists(TileFile(Path.Combine(DataPath, "fresh", "maptiles", "bought"), 259000, 665000)));
    }

    [Fact]
    public void GpsFixMovesTheLockedViewAndIsLostAfter120Seconds()
    {
        Do("gps 51.5 -0.12");
        Frames(60);
        Assert.True(App.m_LocationController.LocationFound);
        Assert.Equal("TQ 30590 79570", ConvertMP.gridrefNumToLet(App.CurrentScreenPosition));
        Assert.Equal("Latitude:51.5000\nLongitude:-0.1200\n\nGrid Ref: TQ 30590 79570", InfoText);

        StandInHost.LoseLocation();
        // After the fix is lost, the location still counts as found after Frames(1, 119). It
        // counts as lost only after Frames(1, 2) more, and the last latitude is kept.
        Frames(1, 119);
        Assert.True(App.m_LocationController.LocationFound);
        Frames(1, 2);
        Assert.False(App.m_LocationController.LocationFound);
        Assert.Equal(51.5f, App.m_LocationController.m_latitude);
    }

    [Fact]
    public void CompassLockedViewTurnsTheHeadingUp()
    {
        Do("heading 90", "Controller btnCompass");
        Frames(40);
        MapPoint centre = App.CurrentScreenPosition;
        Vector3 north = App.m_3DCamera.WorldToScreenPoint(new Vector3(centre.x / 1000, (centre.y + 1000) / 1000, 0));
        // With heading 90, the point 1 km north of centre sits 200 px left of the screen centre
        // (360, 640), so the map is turned a quarter turn.
        Assert.Equal(160, north.x, 2);
        Assert.Equal(640, north.y, 2);

        // East is up the screen, so a drag to the right moves a marker south.
        Do("Controller btnAddMarker", "press Marker(Clone) 360 640", "drag Marker(Clone) 460 640", "release Marker(Clone)");
        MapPoint dragged = UnityEngine.Object.FindObjectsOfType<Marker>()[0].SrcMapPoint;
        Assert.Equal(centre.x, dragged.x, 1);
        // The 100 px drag moves the marker 500 m, which is 5 m per pixel at this zoom.
        Assert.Equal(centre.y - 500, dragged.y, 1);

        Do("Controller btnCompass");
        north = App.m_3DCamera.WorldToScreenPoint(new Vector3(centre.x / 1000, (centre.y + 1000) / 1000, 0));
        Assert.Equal(360, north.x, 2);
        Assert.Equal(840, north.y, 2);
    }
}
