using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts the app from Scene.Load with a fresh data folder, against the server replacement
/// started in-process on a free port and reached as the http proxy.
/// </summary>
public abstract class AppTest : IDisposable
{
    protected static readonly ReplacementServer Server =
        ReplacementServer.Start("http://127.0.0.1:0", Path.Combine(AppContext.BaseDirectory, "tiles"), null);

    protected readonly string DataPath = Directory.CreateTempSubdirectory("mapapp").FullName;

    protected AppTest()
    {
        Application.persistentDataPath = DataPath;
        Controller.SDCardDir = Path.Combine(DataPath, "sdcard");
        WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + Server.Port);
        Start();
    }

    /// <summary>Loads the scene again over the same data folder, as a restart of the app does.</summary>
    protected static void Start()
    {
        Scene.Load();
        StandInHost.Frame(0.02f);
    }

    protected static Controller App { get { return GameObject.Find("Controller").GetComponent<Controller>(); } }
    protected static Account Account { get { return App.m_account; } }
    protected static DataStore Store { get { return App.CurrentDataStore; } }

    protected static void Do(params string[] commands)
    {
        foreach (string command in commands)
        {
            Assert.Equal(string.Empty, Program.Run(command));
            StandInHost.Frame(0.02f);
        }
    }

    protected static void Frames(int count, float deltaTime = 0.02f)
    {
        for (int i = 0; i < count; i++)
            StandInHost.Frame(deltaTime);
    }

    /// <summary>Runs frames until the condition holds, for up to ten seconds.</summary>
    protected static void RunUntil(Func<bool> condition)
    {
        Stopwatch clock = Stopwatch.StartNew();
        bool done;
        while (!(done = condition()) && clock.Elapsed.TotalSeconds < 10)
        {
            StandInHost.Frame(0.02f);
            Thread.Sleep(10);
        }
        Assert.True(done);
    }

    /// <summary>The text of the active object of that name.</summary>
    protected static string Shown(string objectName)
    {
        return GameObject.Find(objectName).GetComponent<UnityEngine.UI.Text>().text;
    }

    protected static string InfoText { get { return Shown("InfoPanel"); } }

    public void Dispose()
    {
        try { Directory.Delete(DataPath, true); } catch (IOException) { }
    }
}
