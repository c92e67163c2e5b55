/*
 * Starts the app on stored preferences and checks the unlocked view at zoom 10, with orthographic
 * size 6.4. The stored location 300000, 700000 shows as NO 00000 00000.
 */
using UnityEngine;
using Xunit;

public class StartTests : AppTest
{
    [Fact]
    public void StartLoadsSettingsAndShowsPositionAndGridRef()
    {
        PlayerPrefs.SetFloat("DesiredZoom", 10);
        PlayerPrefs.SetInt("StartLocked", 0);
        PlayerPrefs.SetFloat("storedlocationx", 300000);
        PlayerPrefs.SetFloat("storedlocationy", 700000);
        PlayerPrefs.Save();
        Start();
        Frames(60);

        Assert.False(App.Locked);
        Assert.Equal(6.4f, App.m_3DCamera.orthographicSize, 3);
        Assert.Equal("Latitude:55.8700\nLongitude:-4.2800\n\nGrid Ref: NS 57432 66444\n\nScreen Pos:\tNO 00000 00000", InfoText);
    }
}
