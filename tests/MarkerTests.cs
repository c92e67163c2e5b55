/*
 * Takes one marker through its life in the running app. It checks the markerString preference and
 * the .mar file: icon^file name first, then label^x^y for each marker, with entries split by ';'.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class MarkerTests : AppTest
{
    static Marker[] Markers { get { return Object.FindObjectsOfType<Marker>(); } }

    [Fact]
    public void MarkersAreAddedLabelledDraggedSelectedGivenAnIconSavedRemovedLoadedAndRestored()
    {
        Do("Controller btnAddMarker", "Label = Home");
        Assert.Equal("pin^;Home^259188^665762", PlayerPrefs.GetString("markerString"));

        // The drag moves the marker 40 px, which is 200 m east, to 259388, and does not select it.
        // A press and release with no drag selects it.
        Do("press Marker(Clone) 360 640", "drag Marker(Clone) 400 640", "release Marker(Clone)");
        Assert.Null(App.ActiveMarker);
        Do("press Marker(Clone) 400 640", "release Marker(Clone)");
        Assert.Same(Markers.Single(), App.ActiveMarker);
        // 1.29 miles is the distance from the fix at NS 57432 66444: √(1956² + 682²) ≈ 2071 m.
        Assert.Equal("Distance: 1.29 miles", Program.Show().Split('\n').Single(l => l.StartsWith("Distance")));
        Frames(60);
        Assert.Contains("Selected Marker\nPosition:\tNS 59388 65762\nDistance:\t1.29 miles", InfoText);

        Do("Controller btnMarkerIcon", "flag iconSelected", "Controller btnSaveMarkers", "InBoxText = trip", "InBox(Clone) OnClickOk");
        Assert.Equal("flag", Markers.Single().m_sprite.sprite.name);
        Assert.Equal("flag^trip;Home^259388^665762", File.ReadAllText(Path.Combine(DataPath, "trip.mar")));

        Do("Controller btnRemoveMarker");
        Assert.Empty(Markers);
        Assert.Null(App.ActiveMarker);
        Assert.Equal("flag^trip", PlayerPrefs.GetString("markerString"));

        Do("Controller btnLoadMarkers", Path.Combine(DataPath, "trip.mar") + " fileSelected True", "FileSelector(Clone) btnOKPressed");
        Start();
        Assert.Equal("Home", Markers.Single().m_label.text);
        Assert.Equal(259388, Markers.Single().SrcMapPoint.x);
    }
}
