/*
 * Checks that the view, colour and preference values the running app writes come back after Start.
 * It also checks how the file and text dialogs behave on OK and cancel.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class SettingsTests : AppTest
{
    [Fact]
    public void ZoomAndPannedViewSurviveARestart()
    {
        // After zooming out, the 200 px drag moves the view 2000 m west, from 259188 to 257188,
        // which is 10 m per pixel at zoom 10.
        Do("Controller btnZoomOut", "press Controller 360 640", "drag Controller 560 640", "release Controller");
        Assert.False(App.Locked);
        // A date saved under other language settings no longer parses; the settings after it still load.
        PlayerPrefs.SetString("lastPointAdded", new System.DateTime(2026, 1, 13).ToString(new System.Globalization.CultureInfo("de-DE")));
        PlayerPrefs.Save();
        Start();
        Assert.Equal(10, Store.DesiredZoom);
        Assert.Equal(257188, App.CurrentScreenPosition.x);
        Assert.True(App.Locked);
    }

    [Fact]
    public void ColourPickerSetsThePathColour()
    {
        // A press at x 385 on the picker gives green, and dragging to x 285 gives red. The colour
        // is stored and read back on restart.
        Do("press ColourPicker 385 80");
        Assert.Equal(Color.green, Store.PathColour);
        Do("drag ColourPicker 285 80");
        Assert.Equal(Color.red, Store.PathColour);
        Start();
        Assert.Equal(Color.red, Store.PathColour);
    }

    [Fact]
    public void FileSelectorOkWaitsForAPickAndInBoxCancelWritesNothing()
    {
        File.WriteAllText(Path.Combine(DataPath, "a.mar"), "pin^a;Home^259388^665762");
        Do("Controller btnLoadMarkers");
        FileSelector selector = GameObject.Find("FileSelector(Clone)").GetComponent<FileSelector>();
        Assert.Equal("a", selector.m_grid.transform.GetChild(0).GetComponent<FileSelectButton>().m_Label.text);
        Assert.False(selector.m_btnOK.interactable);
        Assert.Equal(20, GameObject.Find("EventSystem").GetComponent<UnityEngine.EventSystems.EventSystem>().pixelDragThreshold);
        // With no file picked, OK is disabled, so pressing it leaves the dialog open.
        Assert.Equal("OK is not interactable: nothing happens\n", Program.Run("FileSelector(Clone) btnOKPressed"));
        Assert.NotNull(GameObject.Find("FileSelector(Clone)"));
        Do(Path.Combine(DataPath, "a.mar") + " fileSelected True");
        Assert.True(selector.m_btnOK.interactable);
        Do("FileSelector(Clone) btnOKPressed");
        Assert.Equal("Home", Object.FindObjectsOfType<Marker>()[0].m_label.text);
        // Cancelling both dialogs closes them, and no b.mar is written.
        Do("Controller btnLoadMarkers", "FileSelector(Clone) btnCancelPressed", "Controller btnSaveMarkers", "InBoxText = b", "InBox(Clone) OnClickCancel");
        Assert.Null(GameObject.Find("InBox(Clone)"));
        Assert.Null(GameObject.Find("FileSelector(Clone)"));
        Assert.False(File.Exists(Path.Combine(DataPath, "b.mar")));
    }
}
