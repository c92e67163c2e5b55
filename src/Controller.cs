/*
 * Drives the map view: each frame it follows the GPS fix while locked, places an orthographic
 * camera over the map point at the screen centre, adds a trace point when due, and keeps the tiles
 * of the current zoom layer plus any bought-area tiles to fetch. Start must run first, since most
 * members read the DataStore it creates. Pointer events pan the view, edit the manual path in draw
 * mode, or place 1 km rects in tile-buying mode, with gesture fields carrying state from press to
 * release. Public btn methods are the buttons' targets; several open dialogs copied from templates
 * under the Canvas.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The main behaviour: it starts the data store, follows the GPS fix, places the camera, keeps the
/// map tiles for the view, records the trace, takes the pointer on the map and the buttons' presses.
/// </summary>
public class Controller : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler
{
    /// <summary>Map metres per world unit.</summary>
    public const float GLOBAL_SCALE = 1000.0f;
    /// <summary>The zoom layers, in map metres per screen pixel; MapTile.setPaths has a folder for each.</summary>
    static readonly float[] LAYERS = { 1.0f, 2.5f, 5.0f, 10.0f, 25.0f };

    public static string SDCardDir = "/sdcard";
    /// <summary>
    /// Counts running tile requests against the limit of four in DownloadLimitReached; this class
    /// only reads it.
    /// </summary>
    public static int threadcreated = 0;
    public static int m_downloading = 0;
    public static bool PointerDown = false;
    public static float m_scaledWidth = 720;
    public static float m_refHeight = 1280;

    public Camera m_3DCamera;
    public LocationController m_LocationController;
    public CompassController m_CompassController;
    public Account m_account;
    public PurchaseHandler m_purchaseHandler;
    public GameObject m_tilesRoot;
    public GameObject m_tileTemplate;
    public GameObject m_markersRoot;
    public GameObject m_markerTemplate;
    public GameObject m_msgBoxTemplate;
    public GameObject m_confirmTemplate;
    public GameObject m_inBoxTemplate;
    public GameObject m_fileSelectorTemplate;
    public GameObject m_iconSelectorTemplate;
    public Icon[] m_icons;
    public bool m_portrait = true;

    DataStore m_dataStore;
    MapPoint m_currentScreenPosition = new MapPoint(259188, 665762);
    /// <summary>
    /// While set, each Update moves the view to the GPS fix; a pan clears it and btnLock sets it
    /// again.
    /// </summary>
    bool m_locked = true;
    bool m_compassLocked = false;
    Marker m_activeMarker;
    /// <summary>
    /// The last set is the current one, where new markers go and which a loaded set becomes.
    /// </summary>
    List<MarkersSet> m_markerSets = new List<MarkersSet>();
    List<MapTile> m_tiles = new List<MapTile>();
    /// <summary>
    /// Bought-area tiles being fetched, kept apart from the visible tiles so going off screen does
    /// not remove them.
    /// </summary>
    List<MapTile> m_prefetchTiles = new List<MapTile>();
    bool m_drawMode = false;
    bool m_buyingTiles = false;
    /// <summary>
    /// Gesture state, reset on each press: whether the pointer moved, whether the drag extends the
    /// path or moves m_editingPoint, and the last pointer pixel for panning.
    /// </summary>
    bool m_dragged = false;
    bool m_extending = false;
    MapPoint m_editingPoint;
    Vector2 m_lastPointer;

    /// <summary>At most four tile requests run at a time; more tiles wait as pending.</summary>
    static bool DownloadLimitReached
    {
        get { return threadcreated >= 4; }
    }

    public DataStore CurrentDataStore
    {
        get { return m_dataStore; }
    }

    public MapPath TracePath
    {
        get { return m_dataStore == null ? null : m_dataStore.TracePath; }
    }

    public MapPath ManualPath
    {
        get { return m_dataStore == null ? null : m_dataStore.ManualPath; }
    }

    public bool TracingRoute
    {
        // Unlike the path properties, this reads the DataStore without a null check, so it holds
        // only after Start.
        get { return m_dataStore.TracingRoute; }
    }

    public bool Locked
    {
        get { return m_locked; }
        set { m_locked = value; }
    }

    public bool CompassLocked
    {
        get { return m_compassLocked; }
        set { m_compassLocked = value; }
    }

    /// <summary>The map point at the centre of the screen.</summary>
    public MapPoint CurrentScreenPosition
    {
        get { return m_currentScreenPosition; }
        set { m_currentScreenPosition = value; }
    }

    public Vector3 ScreenSizeInWorldUnits
    {
        // Screen pixels times metres per pixel over GLOBAL_SCALE: 720 × 1280 at zoom 2.5 gives 1.8
        // × 3.2 world units.
        get { return new Vector3(Screen.width, Screen.height, 0) * m_dataStore.DesiredZoom / GLOBAL_SCALE; }
    }

    public Marker ActiveMarker
    {
        get { return m_activeMarker; }
        set { m_activeMarker = value; }
    }

    /// <summary>The last marker set, made with the first icon when there is none.</summary>
    internal MarkersSet CurrentMarkerSet
    {
        get
        {
            if (m_markerSets.Count == 0)
                m_markerSets.Add(new MarkersSet(this, m_icons[0]));
            return m_markerSets[m_markerSets.Count - 1];
        }
    }

    void Start()
    {
        // DataStore loads the settings, the paths and, through loadMarkerSets, the marker sets.
        m_dataStore = new DataStore(this);
        // The DataStore must exist before these lines, which read its settings.
        Locked = m_dataStore.StartLocked;
        m_currentScreenPosition = new MapPoint(m_dataStore.StoredLocation);
        if (!m_dataStore.DisableLocation)
            Input.location.Start();
        m_portrait = Screen.height >= Screen.width;
        m_scaledWidth = 720;
        // The width is fixed at 720 and the height scaled to the screen's aspect: a 1080 × 1920
        // screen gives 720 × 1920 / 1080 = 1280.
        m_refHeight = m_scaledWidth * Math.Max(Screen.width, Screen.height) / Math.Min(Screen.width, Screen.height);
    }

    void Update()
    {
        if (Locked && m_LocationController.LocationFound)
            m_currentScreenPosition = new MapPoint(m_LocationController.m_currentMapPoint);

        // One screen pixel shows DesiredZoom map metres; with the compass locked the view turns so
        // that the heading points up the screen.
        m_3DCamera.transform.position = new Vector3(m_currentScreenPosition.x / GLOBAL_SCALE, m_currentScreenPosition.y / GLOBAL_SCALE, -10);
        // The orthographic size is half the screen height in world units: 1280 px at zoom 5 is 640
        // × 5 / 1000 = 3.2 units, 3.2 km of map above and below the centre.
        m_3DCamera.orthographicSize = Screen.height / 2.0f * m_dataStore.DesiredZoom / GLOBAL_SCALE;
        m_3DCamera.transform.rotation = CompassLocked ? Quaternion.AngleAxis(m_CompassController.m_heading, Vector3.forward) : Quaternion.identity;

        // Tile work runs after the camera step, so it uses this frame's centre and zoom.
        recordTrace();
        updateMapTiles();
        prefetchBoughtTiles();
    }

    void recordTrace()
    {
        MapPoint position = m_LocationController.m_currentMapPoint;
        // A point is added only while tracing with a fix, at least Updatefrequency seconds after
        // the last one, and not within UpdateDistanceFreq of the path's end point; each added
        // point is saved at once.
        if (m_dataStore.TracingRoute && m_LocationController.LocationFound
            && (DateTime.Now - m_dataStore.LastPointAdded).TotalSeconds >= m_dataStore.Updatefrequency
            && !TracePath.isCloseToEndPoint(position, m_dataStore.UpdateDistanceFreq))
        {
            TracePath.AddPoint(position);
            m_dataStore.LastPointAdded = DateTime.Now;
            m_dataStore.SaveTraceToPrefs();
        }
    }

    /// <summary>A tile spans layer x 250 m at layer 1 and layer x 200 m otherwise.</summary>
    static int tileSpan(float layer)
    {
        // Layer 1 gives 250 m; 2.5, 5, 10 and 25 give 500, 1000, 2000 and 5000 m.
        return Mathf.RoundToInt(layer == 1.0f ? 250.0f : layer * 200.0f);
    }

    /// <summary>The corners of the tiles of the current layer that the screen shows.</summary>
    List<Vector2> visibleTiles(int span)
    {
        // With the compass locked, the box bounds the turned screen: at heading 90 degrees sine is
        // 1 and cosine 0, so width and height swap.
        float angle = CompassLocked ? m_CompassController.m_heading * Mathf.Deg2Rad : 0;
        float cos = Mathf.Abs(Mathf.Cos(angle)), sin = Mathf.Abs(Mathf.Sin(angle));
        float halfWidth = (cos * Screen.width + sin * Screen.height) * m_dataStore.DesiredZoom / 2;
        float halfHeight = (sin * Screen.width + cos * Screen.height) * m_dataStore.DesiredZoom / 2;
        return tilesOver(new Rect(m_currentScreenPosition.x - halfWidth, m_currentScreenPosition.y - halfHeight, 2 * halfWidth, 2 * halfHeight), span);
    }

    /// <summary>The corners of the tiles of that span that cover an area in map metres.</summary>
    static List<Vector2> tilesOver(Rect area, int span)
    {
        List<Vector2> tiles = new List<Vector2>();
        // Each start snaps down to a multiple of the span, and tiles are added while the corner
        // lies below the far edge: x from 1200 to 2300 with span 500 gives 1000, 1500 and 2000.
        // FloorToInt rounds toward minus infinity, so -100 snaps to -500.
        for (int x = Mathf.FloorToInt(area.xMin / span) * span; x < area.xMax; x += span)
            for (int y = Mathf.FloorToInt(area.yMin / span) * span; y < area.yMax; y += span)
                tiles.Add(new Vector2(x, y));
        return tiles;
    }

    /// <summary>"bought/" for a tile over a bought 1 km rect, where its file is kept.</summary>
    string keepStr(float x, float y, int span)
    {
        // Bought rects are in km, so the tile is scaled down by 1000 to compare: a 500 m tile at
        // (1500, 2000) becomes (1.5, 2, 0.5, 0.5).
        Rect tile = new Rect(x / 1000.0f, y / 1000.0f, span / 1000.0f, span / 1000.0f);
        return m_account.BoughtTiles.Rects.Exists(r => r.Overlaps(tile)) ? "bought/" : string.Empty;
    }

    void updateMapTiles()
    {
        float layer = m_dataStore.DesiredZoom;
        // The level is the layer's index in LAYERS, -1 when DesiredZoom is not one of them.
        int level = Array.IndexOf(LAYERS, layer);
        int span = tileSpan(layer);
        List<Vector2> visible = visibleTiles(span);
        foreach (Vector2 v in visible)
        {
            // A tile is identified by its corner and layer, so each visible tile is created once;
            // the download limit and whether it lies over a bought rect are fixed at creation.
            if (!m_tiles.Exists(t => t.Equals(v.x, v.y, layer)))
                m_tiles.Add(new MapTile(m_tilesRoot, m_tileTemplate, (int)v.x, (int)v.y, layer, level, DownloadLimitReached, m_dataStore.UseFiltering, keepStr(v.x, v.y, span), false));
        }
        // The loop runs backwards so RemoveAt skips no entries. Tiles off screen, from another
        // layer after a zoom, or whose update returns false are destroyed and dropped.
        for (int i = m_tiles.Count - 1; i >= 0; i--)
        {
            MapTile tile = m_tiles[i];
            if (!visible.Exists(v => tile.Equals(v.x, v.y, layer)) || !tile.update(level, DownloadLimitReached))
            {
                tile.Destroy();
                m_tiles.RemoveAt(i);
            }
        }
    }

    /// <summary>After a tile purchase, downloads the current layer's tiles over every bought rect into bought/.</summary>
    void prefetchBoughtTiles()
    {
        float layer = m_dataStore.DesiredZoom;
        int level = Array.IndexOf(LAYERS, layer);
        // The purchase flag is cleared as it is read, so each successful purchase queues the fetch
        // once; rects in km are turned into metres for tilesOver.
        if (m_account.DownloadTileSuccess)
        {
            m_account.DownloadTileSuccess = false;
            int span = tileSpan(layer);
            foreach (Rect r in m_account.BoughtTiles.Rects)
                foreach (Vector2 v in tilesOver(new Rect(r.x * 1000, r.y * 1000, r.width * 1000, r.height * 1000), span))
                    if (!m_prefetchTiles.Exists(t => t.Equals(v.x, v.y, layer)))
                        m_prefetchTiles.Add(new MapTile(m_tilesRoot, m_tileTemplate, (int)v.x, (int)v.y, layer, level, DownloadLimitReached, m_dataStore.UseFiltering, "bought/", true));
        }
        // Queued tiles are updated every frame and dropped once update returns false.
        m_prefetchTiles.RemoveAll(t => !t.update(level, DownloadLimitReached));
    }

    MapPoint screenToMap(Vector2 screenPoint)
    {
        // The offset from the screen centre in pixels times metres per pixel gives metres, turned
        // with the camera: at zoom 2.5, pixel (460, 640) on a 720 × 1280 screen is 100 px right of
        // centre, 250 m east when not turned.
        Vector3 d = (screenPoint - new Vector2(Screen.width / 2.0f, Screen.height / 2.0f)) * m_dataStore.DesiredZoom;
        d = m_3DCamera.transform.rotation * d;
        return new MapPoint(m_currentScreenPosition.x + d.x, m_currentScreenPosition.y + d.y);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        PointerDown = true;
        m_dragged = false;
        m_extending = false;
        m_editingPoint = null;
        m_lastPointer = eventData.position;
        if (m_drawMode)
        {
            // The end point within 20 px is extended; else the closest point within 20 px is moved.
            MapPoint point = screenToMap(eventData.position);
            // 20 px in metres: at zoom 5 the tolerance is 100 m.
            float tolerance = 20 * m_dataStore.DesiredZoom;
            // The undo marker is set before any change, so one undo reverts the whole gesture.
            ManualPath.addUndoMarker();
            if (ManualPath.isCloseToEndPoint(point, tolerance))
            {
                m_extending = true;
            }
            else
            {
                MapPoint closest = ManualPath.findClosestPoint(point);
                if (closest != null && closest.getDistance(point) < tolerance)
                    m_editingPoint = closest;
            }
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        m_dragged = true;
        if (m_extending)
        {
            ManualPath.AddPoint(screenToMap(eventData.position));
        }
        else if (m_editingPoint != null)
        {
            ManualPath.setPos(m_editingPoint, screenToMap(eventData.position));
        }
        else
        {
            Locked = false;
            MapPoint from = screenToMap(m_lastPointer);
            MapPoint to = screenToMap(eventData.position);
            // The centre moves by the map distance between the previous and current pointer,
            // opposite to the finger, so the map point under the finger stays under it; a pan also
            // stops following the GPS.
            m_currentScreenPosition = new MapPoint(m_currentScreenPosition.x + from.x - to.x, m_currentScreenPosition.y + from.y - to.y);
        }
        // Stored after every kind of drag so the next pan step measures from the newest pixel.
        m_lastPointer = eventData.position;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        PointerDown = false;
        if (m_drawMode)
        {
            // In draw mode a tap without a drag adds a point there; the path is saved after any
            // draw gesture, and the view position is not stored.
            if (!m_dragged)
                ManualPath.AddPoint(screenToMap(eventData.position));
            m_dataStore.SavePathToPrefs();
            return;
        }
        if (m_buyingTiles && !m_dragged)
        {
            MapPoint point = screenToMap(eventData.position);
            int index = -1;
            // A tap in buying mode adds a 1 × 1 km rect at the square under the pointer. The
            // lambdas capture the variable index, so they read the value AddTempTileRect returns,
            // not -1: the first marks this rect as dragged, onTileRectDrag moves it, the last
            // clears the mark.
            index = m_account.AddTempTileRect(new Vector2(Mathf.Floor(point.x / 1000), Mathf.Floor(point.y / 1000)), 1, 1,
                data => m_account.DraggingTileRectIdx = index, onTileRectDrag, data => m_account.DraggingTileRectIdx = -1);
        }
        // Every release outside draw mode stores the view centre.
        m_dataStore.StoredLocation = new MapPoint(m_currentScreenPosition);
    }

    /// <summary>Moves the dragged rect to the 1 km square under the pointer.</summary>
    void onTileRectDrag(BaseEventData data)
    {
        int index = m_account.DraggingTileRectIdx;
        if (index < 0)
            return;
        // The rect snaps to the km square under the pointer and keeps its size; UpdateTiles is
        // raised after each move.
        MapPoint point = screenToMap(((PointerEventData)data).position);
        Rect rect = m_account.TempTiles.Rects[index];
        m_account.TempTiles.Rects[index] = new Rect(Mathf.Floor(point.x / 1000), Mathf.Floor(point.y / 1000), rect.width, rect.height);
        m_account.UpdateTiles = true;
    }

    /// <summary>
    /// The dialog helpers copy a template and hand it the Canvas; the callback runs with the user's
    /// choice.
    /// </summary>
    public void createConfirm(string text, Confirm.OnClickYes onClickYes)
    {
        GameObject box = Instantiate(m_confirmTemplate);
        box.GetComponent<Confirm>().setup(GameObject.Find("Canvas"), text, onClickYes);
    }

    public void createMsgBox(string title, string text)
    {
        GameObject box = Instantiate(m_msgBoxTemplate);
        box.GetComponent<MsgBox>().setup(GameObject.Find("Canvas"), title, text);
    }

    void createInBox(string title, string text, InBox.fileSelected onOk)
    {
        GameObject box = Instantiate(m_inBoxTemplate);
        box.GetComponent<InBox>().setup(GameObject.Find("Canvas"), title, text, onOk);
    }

    void createFileSelector(List<string> filenames, FileSelector.fileSelected onOk, bool removeExtension, string title)
    {
        GameObject box = Instantiate(m_fileSelectorTemplate);
        box.transform.SetParent(GameObject.Find("Canvas").transform, false);
        box.GetComponent<FileSelector>().setup(filenames, onOk, removeExtension, title);
    }

    List<string> dataFiles(params string[] patterns)
    {
        List<string> files = new List<string>();
        // The folder is created first so GetFiles does not throw when it is missing; files come
        // back as full paths, grouped by pattern in order.
        Directory.CreateDirectory(Application.persistentDataPath);
        foreach (string pattern in patterns)
            files.AddRange(Directory.GetFiles(Application.persistentDataPath, pattern));
        return files;
    }

    public void btnLogin()
    {
        m_account.openLogin();
    }

    public void btnRegister()
    {
        m_account.openRegistration();
    }

    public void btnLogout()
    {
        m_account.logout();
    }

    public void btnBuyTokensPressed()
    {
        // The file selector doubles as the product list, with names shown unchanged; the chosen
        // product goes to PurchaseHandler.purchase.
        createFileSelector(new List<string>(PurchaseHandler.PRODUCTS), m_purchaseHandler.purchase, false, "Buy Tokens");
    }

    public void btnBuyTiles()
    {
        // While set, taps on the map add tile rects; submitting the trolley ends the mode.
        m_buyingTiles = true;
    }

    public void btnSubmitTiles()
    {
        m_account.submitTrolley();
        m_buyingTiles = false;
    }

    public void btnZoomIn()
    {
        // LAYERS rises in metres per pixel, so zooming in steps to the previous entry; at either
        // end nothing changes. When DesiredZoom is not in LAYERS, IndexOf gives -1: zoom in does
        // nothing and zoom out picks LAYERS[0].
        int index = Array.IndexOf(LAYERS, m_dataStore.DesiredZoom);
        if (index > 0)
            m_dataStore.DesiredZoom = LAYERS[index - 1];
    }

    public void btnZoomOut()
    {
        int index = Array.IndexOf(LAYERS, m_dataStore.DesiredZoom);
        if (index < LAYERS.Length - 1)
            m_dataStore.DesiredZoom = LAYERS[index + 1];
    }

    public void btnLock()
    {
        Locked = true;
    }

    public void btnCompass()
    {
        CompassLocked = !CompassLocked;
    }

    public void btnTrace()
    {
        m_dataStore.TracingRoute = !m_dataStore.TracingRoute;
    }

    public void btnClearTrace()
    {
        TracePath.ClearPath();
        m_dataStore.SaveTraceToPrefs();
    }

    public void btnTraceToPath()
    {
        ManualPath.clone(TracePath);
        m_dataStore.SavePathToPrefs();
    }

    public void btnDrawPath()
    {
        m_drawMode = !m_drawMode;
    }

    public void btnUndo()
    {
        ManualPath.undo();
        m_dataStore.SavePathToPrefs();
    }

    public void btnClearPath()
    {
        m_dataStore.ClearManualPath();
    }

    public void btnLoadPath()
    {
        createFileSelector(dataFiles("*.pat", "*.gpx"), delegate (string filename)
        {
            // The extension is matched without regard to case; anything not .gpx is read as a path
            // file.
            if (filename.EndsWith(".gpx", StringComparison.OrdinalIgnoreCase))
                m_dataStore.loadGPXtoManualPath(filename);
            else
                m_dataStore.loadManualPath(filename);
        }, true, "Load Path");
    }

    public void btnSavePath()
    {
        createInBox("Save Path", ManualPath.m_filename, m_dataStore.saveManualPath);
    }

    public void btnAddMarker()
    {
        // The marker goes at the view centre with an empty label, in the current set.
        CurrentMarkerSet.AddMarker(new MapPoint(m_currentScreenPosition), string.Empty);
        saveMarkerSets();
    }

    public void btnRemoveMarker()
    {
        if (m_activeMarker == null)
            return;
        foreach (MarkersSet set in m_markerSets)
        {
            // The set owning the marker is found by its game object; only the first match is
            // changed.
            if (set.Markers.Contains(m_activeMarker.gameObject))
            {
                set.removeMarker(m_activeMarker);
                break;
            }
        }
        saveMarkerSets();
    }

    public void btnSaveMarkers()
    {
        // The set is captured now, so the dialog saves the set that was current when it opened.
        MarkersSet set = CurrentMarkerSet;
        createInBox("Save Markers", set.FileName, delegate (string filename)
        {
            set.save(filename);
            saveMarkerSets();
        });
    }

    public void btnLoadMarkers()
    {
        createFileSelector(dataFiles("*.mar"), delegate (string filename)
        {
            // A loaded set is appended and so becomes the current set.
            m_markerSets.Add(MarkersSet.load(this, filename));
            saveMarkerSets();
        }, true, "Load Markers");
    }

    public void btnMarkerIcon()
    {
        GameObject box = Instantiate(m_iconSelectorTemplate);
        box.transform.SetParent(GameObject.Find("Canvas").transform, false);
        box.GetComponent<IconSelector>().setup(m_icons, delegate (string iconName)
        {
            CurrentMarkerSet.setIcon(getIcon(iconName));
            saveMarkerSets();
        });
    }

    /// <summary>UIColorPicker1.OnChange calls this.</summary>
    public void setPathColour(Color colour)
    {
        m_dataStore.PathColour = colour;
        ManualPath.setColour(colour);
    }

    /// <summary>The marker sets' save strings, joined by '|'.</summary>
    public void saveMarkerSets()
    {
        List<string> sets = new List<string>();
        foreach (MarkersSet set in m_markerSets)
            sets.Add(set.getSaveString());
        // Sets are joined with |, which loadMarkerSets splits on.
        m_dataStore.saveMarkerString(string.Join("|", sets));
    }

    public void loadMarkerSets(string markerString)
    {
        // Existing sets are cleared before the list is emptied; empty parts are skipped, so an
        // empty string leaves no sets.
        foreach (MarkersSet set in m_markerSets)
            set.clear();
        m_markerSets.Clear();
        foreach (string setString in markerString.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
            m_markerSets.Add(MarkersSet.loadFromString(this, setString));
    }

    /// <summary>The icon whose sprite has that name, else the first icon.</summary>
    public Icon getIcon(string name)
    {
        foreach (Icon icon in m_icons)
        {
            if (icon.sprite.name == name)
                return icon;
        }
        // No match returns the first icon, so m_icons must not be empty.
        return m_icons[0];
    }
}
