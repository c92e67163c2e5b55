/*
 * Loads one square map image tile and shows it as a textured quad, from a cached file if one
 * exists or over HTTP if not. The constructor calls setup, which builds the URL and file paths in
 * setPaths and then checks the SD card folder, the save folder and the older folder without
 * keepstr, in that order. If no file is found, setup starts a request at once or marks the tile
 * pending. ReadCallBack and TimeoutCallback run on thread-pool threads and pass results back
 * through shared flags (m_downloaded, m_setRetryTimer, Timedout). update reads those flags on the
 * main thread each frame, restarts retries and builds the GameObject and texture.
 * Controller.threadcreated goes up once in CreateRequest and down once, by whichever of
 * ReadCallBack or abortRequest first clears m_request.
 */
using UnityEngine;
using System.IO;
using System;
using System.Net;
using System.Threading;


public class MapTile
{

	private GameObject m_gameObject;
	private int m_xpos;
	private int m_ypos;
	/// <summary>
	/// Map scale. It picks the server and cache folder in setPaths, and the tile's world extent is
	/// m_maplayer times its pixel size.
	/// </summary>
	private float m_maplayer;
	private int m_level;
	private int m_frameNo;
	private bool m_useFiltering;
	private HttpWebRequest m_request;
	private GameObject m_template;
	private GameObject m_parent;
	private string m_url;
	/// <summary>
	/// Set once the texture is placed, or once a download-only tile has finished; while it is set,
	/// update skips all loading work. Reset clears it.
	/// </summary>
	private bool completed = false;
	private bool m_timedout = false;
	private bool m_pending = false;
	private bool m_downloaded = false;
	private bool m_deleted = false;
	private bool m_hidden = false;
	/// <summary>
	/// Backoff delay in seconds, doubled after each retry is scheduled: 0.1, 0.2, 0.4 and so on.
	/// Reset puts it back to 0.1.
	/// </summary>
	private float m_retryTimer = 0.1f;
	private float m_retryTime;
	/// <summary>
	/// Raised by the background callbacks and consumed by update, which turns it into m_retryTime.
	/// </summary>
	private bool m_setRetryTimer = false;
	private bool m_notRequired = false;
	private bool m_downloadOnly = false;
	private Material m_material;
	private Texture2D m_texture;
	/// <summary>
	/// Base render queue, set to 2000 when the material is first taken; update offsets it by level.
	/// </summary>
	private int m_oldRenderQueue;
	private string m_savePath;
	/// <summary>
	/// The same folder without the keepstr prefix. setup moves files found here into m_savePath.
	/// </summary>
	private string m_oldSavePath;
	private string m_saveFile;
	private string m_sdCardPath;
	private RegisteredWaitHandle m_handle;
	/// <summary>
	/// Image bytes from a cached file or from the response. They are dropped once loaded into the
	/// texture, or once a download-only tile completes.
	/// </summary>
	private Byte[] byteArray;


	/// <summary>
	/// Fields are assigned before setup runs because setup reads m_downloadOnly, and update later
	/// uses the template and parent.
	/// </summary>
	public MapTile(GameObject parent, GameObject template, int xpos, int ypos, float maplayer, int level, bool reachedDownloadLimit, bool useFiltering, string keepstr, bool downloadOnly)
	{
		m_downloadOnly = downloadOnly;
		m_parent = parent;
		m_template = template;
		m_useFiltering = useFiltering;
		setup(xpos, ypos, maplayer, level, reachedDownloadLimit, keepstr);
	}

	public int FrameNo
	{
		get { return m_frameNo; }
		set { m_frameNo = value; }
	}

	public bool Downloaded
	{
		get { return m_downloaded; }
		set { m_downloaded = value; }
	}

	public bool NotRequired
	{
		get { return m_notRequired; }
		set { m_notRequired = value; }
	}

	/// <summary>
	/// Sets the tile's grid position, layer and level, then looks for a cached image before falling
	/// back to the network.
	/// </summary>
	internal void setup(int xpos,int ypos, float maplayer, int level, bool reachedDownloadLimit, string keepstr)
	{
		m_level = level;
		m_xpos = xpos;
		m_ypos = ypos;
		m_maplayer = maplayer;
		setPaths(keepstr);

		// assumes file on sdcard directory has higher quality.
		if (File.Exists(m_sdCardPath + "/" + m_saveFile))
		{
			// In download-only mode the bytes are not read. Only the file's existence matters, so
			// the length check short-circuits and the tile counts as downloaded.
			if(!m_downloadOnly)
				byteArray = File.ReadAllBytes(m_sdCardPath + "/" + m_saveFile);
			if (!m_downloadOnly && byteArray.Length == 0)
			{
				// An empty SD card file is only warned about, not deleted. m_downloaded stays
				// false, so a download follows.
				Debug.LogWarning("invalid file on sdcard");
			}
			else
				m_downloaded = true;
		}
		else if (File.Exists(m_savePath + "/" + m_saveFile))
		{
			if(!m_downloadOnly)
				byteArray = File.ReadAllBytes(m_savePath + "/" + m_saveFile);
			if (!m_downloadOnly && byteArray.Length == 0)
			{
				Debug.LogWarning("deleting invalid file");
				File.Delete(m_savePath + "/" + m_saveFile);
			}
			else
				m_downloaded = true;
		}
		else if (keepstr != string.Empty && File.Exists(m_oldSavePath + "/" + m_saveFile))
		{
			if(!m_downloadOnly)
				byteArray = File.ReadAllBytes(m_oldSavePath + "/" + m_saveFile);
			if (!m_downloadOnly && byteArray.Length == 0)
			{
				Debug.LogWarning("deleting invalid file");
				File.Delete(m_oldSavePath + "/" + m_saveFile);
			}
			else
			{
				if (!Directory.Exists(m_savePath))
					Directory.CreateDirectory(m_savePath);
				// Moves the file into the keepstr folder so that later lookups find it there.
				File.Move(m_oldSavePath + "/" + m_saveFile, m_savePath + "/" + m_saveFile);
				m_downloaded = true;
			}
		}

		if (!m_downloaded)
		{
			// At the download limit the tile waits as pending. update starts the request once the
			// limit clears and m_retryTime (initially 0) has passed.
			if (!reachedDownloadLimit)
				CreateRequest();
			else
				m_pending = true;
		}
	}

	private void setPaths(string keepstr)
	{
		string baseURL = "http://tiles.example/mapimgs/";
		string path = string.Empty;
		// Exact float comparisons work here for 1.0 and 2.5. Layers from 5 through 10 share the
		// 50k folder, and every other value goes to large.
		if (m_maplayer == 1.0)
			path = "10k/";
		else if (m_maplayer == 2.5)
			path = "25k/";
		else if (m_maplayer >= 5 && m_maplayer <= 10)
			path = "50k/";
		else
			path = "large/";
		baseURL += path;

		// Whole-number layers are written without decimals, so 5.0 becomes "5" while 2.5 stays
		// "2.5".
		string maplayerstr = string.Empty + m_maplayer;
		if (m_maplayer == Math.Ceiling(m_maplayer))
			maplayerstr = string.Empty + (int)m_maplayer;
		string xpos = string.Empty + m_xpos;
		// Left-pads to seven digits: 12345 becomes "00" + "12345" = "0012345".
		if (xpos.Length < 7)
			xpos = ("0000000").Substring(xpos.Length) + xpos;
		string ypos = string.Empty + m_ypos;
		if (ypos.Length < 7)
			ypos = ("0000000").Substring(ypos.Length) + ypos;

		// Two folder levels come from the leading digits. For x "0012345" and y "0678901" this
		// gives "00_06/001_067".
		string subdir = xpos.Substring(0, 2) + "_" + ypos.Substring(0, 2) + "/" + xpos.Substring(0, 3) + "_" + ypos.Substring(0, 3);

		// For those coordinates at layer 5 the file is "map0012345_0678901_5.png". The same name
		// is used for the URL and every cache folder.
		m_saveFile = "map" + xpos + "_" + ypos + "_" + maplayerstr + ".png";
		m_url = baseURL + subdir + "/" + m_saveFile;
		m_sdCardPath = Controller.SDCardDir + "/.osatlas/" + path + subdir;
		m_savePath = Application.persistentDataPath + "/maptiles/" + keepstr + path + subdir;
		m_oldSavePath = Application.persistentDataPath + "/maptiles/" + path + subdir;
	}

	/// <summary>
	/// Runs on a thread-pool thread when BeginGetResponse completes. AsyncState is the request
	/// passed in CreateRequest, which may no longer be m_request.
	/// </summary>
	private void ReadCallBack(IAsyncResult asyncResult)
	{
		// Get the result of the Web request
		try
		{
			try
			{
				HttpWebRequest request = (HttpWebRequest)asyncResult.AsyncState;
				using HttpWebResponse response = (HttpWebResponse)request.EndGetResponse(asyncResult);

				if (response != null)
				{
					Stream s = response.GetResponseStream();

					// The buffer is sized from the reported ContentLength, and ReadBuffer loops
					// until it is full.
					byte[] tmpArray = new byte[response.ContentLength];
					ReadBuffer(s, tmpArray, (int)response.ContentLength);

					byteArray = tmpArray;
					if (response.ContentLength == 0)
						Debug.Log("content length=0");
					if (!Directory.Exists(m_savePath))
						Directory.CreateDirectory(m_savePath);
					// The bytes are saved under m_savePath so setup finds them next time. update
					// then builds the texture from byteArray.
					File.WriteAllBytes(m_savePath + "/" + m_saveFile, byteArray);
					var fi = new System.IO.FileInfo(m_savePath + "/" + m_saveFile);
					if (fi.Length != response.ContentLength)
						Debug.LogError("didn't write properly " + fi.Length + "!=" + response.ContentLength);

					// Set only after the file is written; update polls it from the main thread.
					m_downloaded = true;
					response.Close();
				}
			}
			catch (WebException we)
			{
				WebExceptionStatus status = we.Status;
				HttpWebResponse err = (HttpWebResponse)we.Response;
				bool tileNotfoundError = false;

				if (err != null)
				{
					HttpStatusCode hsc = err.StatusCode;
					// A 404 means the tile does not exist, so no retry is scheduled. In
					// download-only mode the tile is marked done, so update completes it.
					if (hsc == HttpStatusCode.NotFound)
					{
						Debug.Log("Tile Not Found " + m_url);
						tileNotfoundError = true;
						if (m_downloadOnly)
							m_downloaded = true;
					}
					else
						Debug.Log("unhandled response statuscode " + err.StatusCode);
					err.Close();
				}
				// Name resolution and connection failures always schedule a retry, and send
				// failures do so only while the tile is still required. Protocol errors and
				// cancellations do not retry.
				switch (status)
				{
					case WebExceptionStatus.NameResolutionFailure:
					case WebExceptionStatus.ConnectFailure:
						m_setRetryTimer = true;
						break;
					case WebExceptionStatus.SendFailure:
						if (!m_notRequired)
							m_setRetryTimer = true;
						break;
					case WebExceptionStatus.ProtocolError:
						if (!tileNotfoundError)
							Debug.Log("unhandled protocol error " + status + " : " + we);

						break;
					case WebExceptionStatus.RequestCanceled:
						if (m_request != null)
							Debug.Log("Request cancelled but request still exists");
						break;
					default:
						Debug.Log("unhandled webexception " + status + " : " + we);
						break;
				}
			}
		}
		catch (Exception e)
		{
			// Any other failure, including the EndOfStreamException from ReadBuffer or an IO error
			// while saving, schedules a retry unless the tile is no longer required.
			Debug.Log("other exception " + e.Message + " : " + e.StackTrace);
			if (!m_notRequired)
				m_setRetryTimer = true;
		}



		// Skipped when abortRequest has already cleared the request, or a new request has taken its
		// place, so threadcreated is lowered once per request.
		if (Interlocked.CompareExchange(ref m_request, null, (HttpWebRequest)asyncResult.AsyncState) == asyncResult.AsyncState)
		{
			Controller.threadcreated--;
		}
	}

	/// <summary>
	/// Read may return fewer bytes than asked for, so it loops until length bytes are in. A stream
	/// that ends before then throws, and the tile is retried.
	/// </summary>
	private void ReadBuffer(Stream stream, byte[] buffer, int length)
	{
		int total = 0;

		do
		{
			int read = stream.Read(buffer, total, length - total);
			if (read == 0)
				throw new EndOfStreamException("response ended after " + total + " of " + length + " bytes");
			total += read;
		}
		while (total < length);
	}

	/// <summary>
	/// m_notRequired is set before the abort so that a callback still running does not schedule a
	/// retry for the destroyed tile.
	/// </summary>
	public void Destroy()
	{
		if (m_gameObject != null)
			GameObject.Destroy(m_gameObject);
		if (m_material != null)
		{
			// The texture is unbound from the material before both are destroyed.
			m_material.SetTexture(0, null);
			if (m_texture != null)
			{
				GameObject.Destroy(m_texture);
				m_texture = null;
			}
			GameObject.Destroy(m_material);
			m_material = null;
		}
		m_notRequired = true;
		abortRequest("Destroy");
		m_deleted = true;

	}

	/// <summary>
	/// Readies the tile for reuse. The GameObject, texture and material are kept, so the next load
	/// can reuse them when the pixel size matches. m_hidden makes update show the object again
	/// after the new image loads.
	/// </summary>
	public void Reset()
	{
		if (m_gameObject != null)
			m_gameObject.SetActive(false);
		m_notRequired = false;
		abortRequest("reset");
		m_hidden = true;
		completed = false;
		Timedout = false;
		m_pending = false;
		m_downloaded = false;
		m_level = -1;
		m_retryTime = 0;
		m_retryTimer = 0.1f;
		m_downloadOnly = false;

	}

	/// <summary>
	/// Compares grid position and layer only; level and download state are ignored.
	/// </summary>
	public bool Equals(MapTile other)
	{
		if (m_xpos != other.m_xpos)
			return false;
		if (m_ypos != other.m_ypos)
			return false;
		if (m_maplayer != other.m_maplayer)
			return false;
		return true;
	}

	/// <summary>
	/// The int position fields are converted to float for comparison with the arguments.
	/// </summary>
	public bool Equals(float xpos, float ypos, float layer)
	{
		if (m_xpos != xpos)
			return false;
		if (m_ypos != ypos)
			return false;
		if (m_maplayer != layer)
			return false;
		return true;

	}

	/// <summary>
	/// Main-thread step, run each frame. It returns false when a download-only tile finishes, when
	/// a timed-out tile is no longer required, or when an unneeded request is aborted; otherwise it
	/// returns true.
	/// </summary>
	public bool update(int currentlevel, bool downloadLimitReached)
	{


		// Turns the background retry flag into a time on the main-thread clock. The first retry
		// waits 0.1 s, the next 0.2 s, and so on.
		if (m_setRetryTimer)
		{
			m_setRetryTimer = false;
			m_retryTime = Time.time + m_retryTimer;
			m_retryTimer *= 2.0f;
			m_pending = true;
		}

		if (m_downloaded && m_request != null)
			Debug.Log("arse");

		// While the pointer is down, render queue changes and tile building wait. The abort of
		// unneeded requests further down still runs.
		if (Controller.PointerDown == false)
		{
			if (m_material != null)
			{
				// Tiles at the current level draw at 2100, above the others. Other tiles are
				// offset by the level difference, e.g. current level 3 and tile level 5 give 1998.
				if (currentlevel == m_level)
					m_material.renderQueue = m_oldRenderQueue + 100;
				else
					m_material.renderQueue = m_oldRenderQueue + (currentlevel - m_level);
			}

			if (completed == false)
			{
				if (Timedout && m_notRequired)
				{
					return false;
				}
				else if (m_pending && !downloadLimitReached && Time.time > m_retryTime)
				{
					// A tile that is no longer required stays pending without a request.
					if (!m_notRequired)
					{
						CreateRequest();
						Controller.m_downloading++;
						m_pending = false;
					}
				}
				else if (m_downloaded)
				{
					if (m_downloadOnly)
					{
						byteArray = null;
						completed = true;
						return false;
					}
					if (m_gameObject == null)
					{
						m_gameObject = GameObject.Instantiate(m_template);
					}
					m_gameObject.name = string.Empty + m_xpos + "," + m_ypos + "," + m_maplayer;
					m_gameObject.transform.SetParent(m_parent.transform, false);
					// Layer 1 tiles are 250 pixels and all others 200. The texture is recreated
					// only when missing or of another width, which also decides whether filtering
					// and material setup run again.
					int size = 200;
					if (m_maplayer == 1.0f)
						size = 250;
					bool firsttime = false;
					if (m_texture == null || m_texture.width != size)
					{
						if (m_texture != null)
							GameObject.Destroy(m_texture);
						m_texture = new Texture2D(size, size);
						firsttime = true;
					}
					bool ok = m_texture.LoadImage(byteArray);
					if (!ok)
						Debug.Log("couldn't load " + m_xpos + "," + m_ypos);
					// this stops information being resent to gpu multiple times.
					if (firsttime)
					{
						if (m_useFiltering)
						{
							m_texture.filterMode = FilterMode.Trilinear;
							m_texture.wrapMode = TextureWrapMode.Clamp;
						}
						else
							m_texture.filterMode = FilterMode.Point;
					}
					// The bytes are no longer needed once decoded into the texture.
					byteArray = null;
					if (firsttime)
					{
						MeshRenderer meshRenderer = m_gameObject.GetComponent<MeshRenderer>();
						m_material = meshRenderer.material;
						m_material.mainTexture = m_texture;
						m_oldRenderQueue = 2000;
					}
					// Places the quad's centre at the tile origin plus half its extent. For x
					// 1000, layer 5 and size 200 the centre x is 1500 and the width 1000, both
					// divided by GLOBAL_SCALE.
					m_gameObject.transform.position = new Vector3(m_xpos + m_maplayer * size / 2, m_ypos + m_maplayer * size / 2, 0) / Controller.GLOBAL_SCALE;
					m_gameObject.transform.localScale = new Vector3(m_maplayer * size, m_maplayer * size, 1) / Controller.GLOBAL_SCALE;
					completed = true;
					// Only a tile hidden by Reset is reactivated here; a newly instantiated copy
					// keeps the template's active state.
					if (m_hidden)
					{
						m_hidden = false;
						m_gameObject.SetActive(true);
					}
				}
			}
		}
		// Stops a request that is still running once the tile is no longer required.
		if (m_request != null && m_notRequired)
		{
			abortRequest("update");
			return false;
		}

		return true;
	}

	/// <summary>
	/// True while a request object is held. The callback or abortRequest clears it.
	/// </summary>
	public bool DownLoading
	{
		get { if (m_request != null) return true; else return false; }
	}

	public bool Timedout
	{
		get { return m_timedout; }
		set { m_timedout = value; }
	}

	public int Level
	{
		get { return m_level; }
		set { m_level = value; }
	}

	public bool DownloadOnly
	{
		get { return m_downloadOnly; }
		set { m_downloadOnly = value; }
	}

	/// <summary>
	/// Starts an asynchronous GET and arms a 2000 ms one-shot timer on its wait handle. If no
	/// response has arrived by then, TimeoutCallback runs with timedOut true.
	/// </summary>
	private void CreateRequest()
	{
		Timedout = false;
		if (m_request != null)
		{
			Debug.Log("request still not null");
		}
		m_request = (HttpWebRequest)WebRequest.Create(m_url);
		Controller.threadcreated++;
		var result = m_request.BeginGetResponse(new AsyncCallback(ReadCallBack), m_request);
		m_handle = ThreadPool.RegisterWaitForSingleObject(result.AsyncWaitHandle,
			  new WaitOrTimerCallback(TimeoutCallback),
			  m_request,
			  2000,
			  true);

	}

	/// <summary>
	/// Runs on a thread-pool thread. On timeout it aborts the request and flags a retry, and
	/// Timedout lets update drop tiles that are no longer required.
	/// </summary>
	private void TimeoutCallback(object state, bool timedOut)
	{

		if (timedOut)
		{
			Debug.Log("timeOut " + m_url);
			Timedout = true;
			abortRequest("timeout");
			m_setRetryTimer = true;
		}
	}

	/// <summary>
	/// Can run from a timer, the main thread or Destroy. The field is taken and cleared in one step
	/// before Abort, so the cancel callback does not lower threadcreated a second time.
	/// </summary>
	private void abortRequest(string section)
	{
		// Unregistering stops the timeout from firing after the request is gone; errors from it
		// are ignored.
		if (m_handle != null)
		{
			try
			{
				m_handle.Unregister(null);
			}
			catch(Exception )
			{
			}
			m_handle = null;

		}
		var request = Interlocked.Exchange(ref m_request, null);
		if(request != null)
		{
			Debug.Log("aborted " + section);
			try
			{
				request.Abort();
			}
			catch(Exception )	
			{
			}

			Controller.threadcreated--;

		}
	}
}
