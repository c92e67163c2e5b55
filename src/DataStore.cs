/*
 * Holds the app's settings, stored location and two paths, and persists them in PlayerPrefs. The
 * constructor creates a default location and then calls load. load reads every key with a default,
 * builds the trace and manual MapPath objects, and hands the saved marker string to the
 * Controller. Most setters call save, which rewrites every key it knows. DesiredZoom,
 * StoredLocation and the path helpers write only their own keys. Setters without a save call
 * change memory only, so their values reach storage at the next full save.
 */
using System;
using System.Net;
using System.IO;
using System.Xml.Serialization;
using System.Text;
using UnityEngine;

public class DataStore
{
	private bool m_DisableLocation = false;
    private bool m_NetworkOnly = false;

    private bool m_CompassOn = true;

    private bool m_UseCustom = false;

    private string m_userid = string.Empty;

    private float m_pathWidth = 5.0f;
    private float m_traceWidth = 5.0f;

    private Color m_pathColour = new Color(1.0f, 0.0f, 1.0f);
    private Color m_traceColour = new Color(1.0f, 0.0f, 0.0f);

    /// <summary>
    /// Must exist before load runs, because load overwrites its x and y in place; save and
    /// saveLocation also read it.
    /// </summary>
    private MapPoint storedLocation;
    /// <summary>
    /// Both paths are created in load; save and the path helpers dereference them.
    /// </summary>
    private MapPath m_tracePath;
    private MapPath m_manualPath;

    private float m_desiredZoom = 5.0f; 

    private int m_updateDistanceFreq = 100;

    private int m_updatefrequency = 30;
    
    private bool m_useCache = true;
    private bool m_lowpower = false;

    private bool m_tracingRoute = false;

    private DateTime m_lastPointAdded;

    /// <summary>
    /// Neither save nor load touches this flag, so each run starts with it false.
    /// </summary>
    private bool m_welcomeBanner = false;

    private int m_tracePathTotal = 0;

    private DateTime m_sessionTime;

    private int m_currentCacheSize = 0;
    private bool m_useFiltering = true;

    private float m_uiScale = 0.85f;

    private bool m_fullscreen = true;

    private bool m_upgradedToPremium = false;
    /// <summary>
    /// Not stored itself: load sets it from m_upgradedToPremium, and the UpgradedToPremium setter
    /// can only turn it on.
    /// </summary>
    private bool m_premium = false;
    private bool m_startLocked = true;

    private bool m_metric = false;

    private Controller m_Controller;

	public DataStore(Controller controller)
	{
        m_Controller = controller;

        // The same pair is load's fallback when no location was stored.
        storedLocation = new MapPoint(259188, 665762);
        load();
	}

    public bool NetworkOnly
    {
        get { return m_NetworkOnly; }
        set { m_NetworkOnly = value;
        }
    }

	public bool DisableLocation
	{
		get { return m_DisableLocation; }
		set { m_DisableLocation = value;
        save();
        }
	}

    public bool UseCustom
    {
        get { return m_UseCustom; }
        set { m_UseCustom = value;
        }
    }

    public bool CompassOn
    {
        get { return m_CompassOn; }
        set
        {
            Debug.Log("set compass=" + value);
            m_CompassOn = value;
            save();
        }
    }

    public string Userid
    {
        get { return m_userid; }
        set { m_userid = value;
        }
    }

    public float DesiredZoom
    {
        get { return m_desiredZoom; }
        set { m_desiredZoom = value;
        // Writes only this key rather than calling save, so other unsaved changes stay in memory
        // only.
        PlayerPrefs.SetFloat("DesiredZoom", m_desiredZoom);
        PlayerPrefs.Save();
        }
    }

    public int Updatefrequency
    {
        get { return m_updatefrequency; }
        set { m_updatefrequency = value;
        save();
        }
    }

    public int UpdateDistanceFreq
    {
        get { return m_updateDistanceFreq; }
        set { m_updateDistanceFreq = value;
        save();
        }
    }

    public bool UseCache
    {
        get { return m_useCache; }
        set { m_useCache = value;
        save();
}
    }

    public bool Lowpower
    {
        get { return m_lowpower; }
        set { m_lowpower = value;
}
    }

    public bool TracingRoute
    {
        get { return m_tracingRoute; }
        set { m_tracingRoute = value;
                save();
        }
    }

    public bool WelcomeBanner
    {
        get { return m_welcomeBanner; }
        set { m_welcomeBanner = value;
    }
    }

    public int TracePathTotal
    {
        get { return m_tracePathTotal; }
        set { m_tracePathTotal = value;
        }
    }

    public DateTime SessionTime
    {
        get { return m_sessionTime; }
        set { m_sessionTime = value;
        }
    }


    public int CurrentCacheSize
    {
        get { return m_currentCacheSize; }
        set { m_currentCacheSize = value;
        }
    }

    public float PathWidth
    {
        get { return m_pathWidth; }
        set { m_pathWidth = value;
        save();
        }
    }

    public float TraceWidth
    {
        get { return m_traceWidth; }
        set { m_traceWidth = value;
        save();
        }
    }

    public Color PathColour
    {
        get { return m_pathColour; }
        set { m_pathColour = value;
        save();
        }
    }

    public Color TraceColour
    {
        get { return m_traceColour; }
        set { m_traceColour = value;
        save();
        }
    }

    public MapPath TracePath
    {
        get { return m_tracePath; }
        set { m_tracePath =  value;
            save(); }
    }

    public DateTime LastPointAdded
    {
        get { return m_lastPointAdded; }
        set { m_lastPointAdded = value;
            save();
        }
    }

    public MapPoint StoredLocation
    {
        get { return storedLocation; }
        // saveLocation writes just the two location keys.
        set { storedLocation = value; saveLocation(); }
    }

    public bool UseFiltering{
        get { return m_useFiltering; }
        set { m_useFiltering = value;
        save();
        }
    }

    public float UiScale
    {
        get { return m_uiScale; }
        set { m_uiScale = value;
        save();
        }
    }

    public bool FullScreen
    {
        get { return m_fullscreen; }
        set { m_fullscreen = value;
        save();
        }
    }

    public MapPath ManualPath
    {
        get { return m_manualPath; }
        set { m_manualPath = value; }
    }

    /// <summary>
    /// Setting true also turns Premium on; setting false leaves Premium unchanged until the next
    /// load, which derives Premium from this flag alone.
    /// </summary>
    public bool UpgradedToPremium
    {
        get { return m_upgradedToPremium; }
        set { 
            m_upgradedToPremium = value;
            if (m_upgradedToPremium)
            {
                m_premium = true;
            }
            save();
        }
    }

    public bool Premium
    {
        get { return m_premium;  }
        set { m_premium = value; }
    }

    public bool StartLocked
    {
        get { return m_startLocked; }
        set { m_startLocked = value;
        save();
        }
    }

    public bool Metric
    {
        get { return m_metric; }
        set { m_metric = value;
        save();
        }
    }

    /// <summary>
    /// Packs each rounded channel into a byte, red lowest, and drops alpha: (1, 0, 1) gives 255 + 0
    /// + 255*65536 = 16711935.
    /// </summary>
    public int ColourToInt(Color colour)
    {
        return Mathf.RoundToInt(colour.r * 255.0f) + Mathf.RoundToInt(colour.g * 255.0f) * 256 + Mathf.RoundToInt(colour.b * 255.0f) * 65536;  // r + g*256 + b*65536
    }

    public Color IntToColour(int value)
    {
        // Inverse of ColourToInt: 16711935 gives r = 255, g = 65280 % 256 = 0 and b = 255, that is
        // (1, 0, 1) with alpha 1.
        return new Color(((value % 256) / 255.0f), ((value / 256) % 256) / 255.0f, ((value / 65536) % 256) / 255.0f);  // r + g*256 + b*65536
    }
    
    /// <summary>
    /// Writes all keys and flushes once; any exception is logged, and the keys after the failing
    /// one are not written in that call.
    /// </summary>
    public void save()
	{
		// save the values to prefs
        try
        {
            PlayerPrefs.SetInt("disablelocation", m_DisableLocation ? 1 : 0);
            PlayerPrefs.SetInt("networkonly", m_NetworkOnly ? 1 : 0);
            PlayerPrefs.SetInt("usecustom", m_UseCustom ? 1 : 0);
            PlayerPrefs.SetFloat("storedlocationx", storedLocation.x);
            PlayerPrefs.SetFloat("storedlocationy", storedLocation.y);
            PlayerPrefs.SetString("userid", m_userid);
            PlayerPrefs.SetFloat("DesiredZoom", m_desiredZoom);

            PlayerPrefs.SetFloat("pathWidth", m_pathWidth);
            PlayerPrefs.SetFloat("traceWidth", m_traceWidth);
            PlayerPrefs.SetInt("pathColour", ColourToInt(m_pathColour));
            PlayerPrefs.SetInt("traceColour", ColourToInt(m_traceColour));

            // Paths are stored as their save strings; load rebuilds them with loadFromString.
            String traceString = m_tracePath.getSaveString();
            PlayerPrefs.SetString("traceRoute", traceString);

            String manualpath = m_manualPath.getSaveString();
            PlayerPrefs.SetString("manualPath", manualpath);
            PlayerPrefs.SetString("manualFilename", m_manualPath.m_filename);

            PlayerPrefs.SetInt("compass", m_CompassOn ? 1 : 0);

            PlayerPrefs.SetInt("updatetimefreq", m_updatefrequency);
            PlayerPrefs.SetInt("updatedistancefreq", m_updateDistanceFreq);
            PlayerPrefs.SetInt("usecache", m_useCache ? 1 : 0);
            PlayerPrefs.SetInt("lowpower", m_lowpower ? 1 : 0);
            PlayerPrefs.SetInt("tracingRoute", m_tracingRoute ? 1 : 0);
            // Dates are stored with ToString() and read back with DateTime.TryParse, so both depend
            // on the same culture settings; a date that no longer parses reads as DateTime.MinValue.
            PlayerPrefs.SetString("lastPointAdded", m_lastPointAdded.ToString());
            PlayerPrefs.SetInt("tracepathtotal", m_tracePathTotal);

            PlayerPrefs.SetInt("UseFiltering", m_useFiltering ? 1 : 0);

            PlayerPrefs.SetFloat("uiScale", m_uiScale);
            PlayerPrefs.SetInt("FullScreen", m_fullscreen ? 1 : 0);
            PlayerPrefs.SetInt("UpgradedToPremium", m_upgradedToPremium ? 1 : 0);
            PlayerPrefs.SetInt("StartLocked", m_startLocked ? 1 : 0);
            PlayerPrefs.SetInt("metric", m_metric ? 1 : 0);

            PlayerPrefs.SetInt("cachesize", m_currentCacheSize);
            PlayerPrefs.SetString("sessiontime", m_sessionTime.ToString());
            PlayerPrefs.Save();
        }
        catch (Exception e)
        {
            Debug.Log("Exception in DataStore.save:" + e);
        }
	}

    /// <summary>
    /// Writes the location pair without the rest of save.
    /// </summary>
    public void saveLocation()
    {
        // save the values to prefs
        PlayerPrefs.SetFloat("storedlocationx", storedLocation.x);
        PlayerPrefs.SetFloat("storedlocationy", storedLocation.y);
        PlayerPrefs.Save();
    }

    private void sessionCallback(IAsyncResult result)
    {
        HttpWebRequest webRequest = (HttpWebRequest)result.AsyncState;
        HttpWebResponse response = (HttpWebResponse)webRequest.EndGetResponse(result);
        if (response.StatusCode == HttpStatusCode.OK)
        {
            Stream stream = response.GetResponseStream();
            StreamReader reader = new StreamReader(stream);
        }
    }

	/// <summary>
	/// Each key's default matches its field initialiser, except the zoom default, which depends on
	/// premium. Colours and widths are read before the paths are built with them. m_premium is set
	/// before the zoom default is chosen.
	/// </summary>
	public void load()
	{
        try
        {
            m_DisableLocation = PlayerPrefs.GetInt("disablelocation", 0) == 1;
            m_NetworkOnly = PlayerPrefs.GetInt("networkonly", 0) == 1;
            m_UseCustom = PlayerPrefs.GetInt("usecustom", 0) == 1;

            storedLocation.x = PlayerPrefs.GetFloat("storedlocationx", 259188.0f);
            storedLocation.y = PlayerPrefs.GetFloat("storedlocationy", 665762.0f);
            m_userid = PlayerPrefs.GetString("userid", string.Empty);

            m_pathWidth = PlayerPrefs.GetFloat("pathWidth", 5.0f);
            m_traceWidth = PlayerPrefs.GetFloat("traceWidth", 5.0f);
            // 255 + 255*65536 decodes to (1, 0, 1) and 255 decodes to (1, 0, 0), matching the
            // field initialisers.
            m_pathColour = IntToColour(PlayerPrefs.GetInt("pathColour", 255 + (255 * 256 * 256)));
            m_traceColour = IntToColour(PlayerPrefs.GetInt("traceColour", 255 + (0 * 256 * 256)));

            // Each path starts empty with the loaded colour and width and is then filled from its
            // stored string, which is empty when nothing was saved.
            m_tracePath = new MapPath(new MapPoint[0],"trace",m_traceColour,m_traceWidth);

            m_tracePath.loadFromString(PlayerPrefs.GetString("traceRoute",string.Empty));

            m_manualPath = new MapPath(new MapPoint[0], "manual", m_pathColour, m_pathWidth);
            m_manualPath.loadFromString(PlayerPrefs.GetString("manualPath", string.Empty));
            m_manualPath.m_filename =  PlayerPrefs.GetString("manualFilename", string.Empty);

            m_CompassOn = PlayerPrefs.GetInt("compass", 1) == 1;
            m_updatefrequency = PlayerPrefs.GetInt("updatetimefreq", 30);
            m_updateDistanceFreq = PlayerPrefs.GetInt("updatedistancefreq", 100);
            m_useCache = PlayerPrefs.GetInt("usecache", 1) == 1;
            m_lowpower = PlayerPrefs.GetInt("lowpower", 0) == 1;
            m_tracingRoute = PlayerPrefs.GetInt("tracingRoute", 0) == 1;
            m_tracePathTotal = PlayerPrefs.GetInt("tracepathtotal", 0);

            m_currentCacheSize = PlayerPrefs.GetInt("cachesize", 0);

            DateTime.TryParse(PlayerPrefs.GetString("lastPointAdded", DateTime.MinValue.ToString()), out m_lastPointAdded);

            DateTime.TryParse(PlayerPrefs.GetString("sessiontime", DateTime.MinValue.ToString()), out m_sessionTime);

            m_useFiltering = PlayerPrefs.GetInt("UseFiltering", 1) == 1;

            m_uiScale = PlayerPrefs.GetFloat("uiScale", 0.85f);
            m_fullscreen = PlayerPrefs.GetInt("FullScreen", 1) == 1;
            m_startLocked = PlayerPrefs.GetInt("StartLocked", 1) == 1;

            String markerString = PlayerPrefs.GetString("markerString", string.Empty);
            // Marker sets are not held here; the raw string goes to the Controller, and only
            // saveMarkerString writes this key.
            m_Controller.loadMarkerSets(markerString);

            m_upgradedToPremium = PlayerPrefs.GetInt("UpgradedToPremium", 0) == 1;
            m_metric = PlayerPrefs.GetInt("metric", 0) == 1;
            m_premium = m_upgradedToPremium;

            float defaultZoom = 5.0f;
            if (m_premium)
            {
                defaultZoom = 2.5f;
            }
            m_desiredZoom = PlayerPrefs.GetFloat("DesiredZoom", defaultZoom);

            // we are starting again after a day
            if (m_sessionTime.Date != DateTime.Now.Date)
            {
                SessionTime = DateTime.Now;
            }
		} catch (Exception e) {
			Debug.Log("Exception in DataStore.load:" + e);
		}
	}

    public string getKey()
    {
        String key = string.Empty;

        return key;
    }

    public string getWebSite()
    {
        String website = string.Empty;

        return website;
    }

    /// <summary>
    /// Each path helper changes the manual path and then writes only its two keys through
    /// SavePathToPrefs.
    /// </summary>
    public void ClearManualPath()
    {
        ManualPath.ClearPath();
        SavePathToPrefs();
    }

    public void loadGPXtoManualPath(string filepath)
    {
        m_manualPath.loadGPX(filepath);
        // After a GPX import the stored manualFilename becomes empty.
        m_manualPath.m_filename = string.Empty;

        SavePathToPrefs();
    }

    public void loadManualPath(string filename)
    {
        m_manualPath.loadPath(filename);

        SavePathToPrefs();
    }

    public void saveManualPath(string path)
    {
        m_manualPath.savePath(path);

        SavePathToPrefs();
    }

    public void SavePathToPrefs()
    {
        string manualpath = m_manualPath.getSaveString();
        PlayerPrefs.SetString("manualPath", manualpath);
        PlayerPrefs.SetString("manualFilename", m_manualPath.m_filename);
        PlayerPrefs.Save();
    }

    public void SaveTraceToPrefs()
    {
        // Trace-only counterpart of SavePathToPrefs.
        string traceString = m_tracePath.getSaveString();
        PlayerPrefs.SetString("traceRoute", traceString);
        PlayerPrefs.Save();
    }

    public void saveMarkerString(String saveStr)
    {
        PlayerPrefs.SetString("markerString", saveStr);
        PlayerPrefs.Save();
    }
}
