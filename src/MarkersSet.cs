/*
 * A named group of map markers that share one icon, stored as text. The format is a header
 * "iconName^fileName" followed by one ";label^x^y" entry per marker. save writes it to
 * persistentDataPath as name.mar. load reads any path and hands the text to loadFromString, which
 * recreates each marker through AddMarker.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System;

internal class MarkersSet
{
	private List<GameObject> m_markers = new List<GameObject>();
	private Icon m_icon;
	private Controller m_controller;
	private string m_fileName = string.Empty;

	public MarkersSet(Controller controller, Icon icon)
	{
		m_controller = controller;
		m_icon = icon;
	}

	public string FileName
	{
		get
		{
			// An empty name reads back as a placeholder prompt.
			if (m_fileName == string.Empty)
				return "Enter Filename";
			return m_fileName;
		}

		set
		{
			m_fileName = value;
		}
	}

	public Icon MarkerIcon
	{
		get
		{
			return m_icon;
		}
		set
		{
			m_icon = value;
		}
	}

	public List<GameObject> Markers
	{
		get
		{
			return m_markers;
		}
		set
		{
			m_markers = value;
		}
	}

	/// <summary>
	/// The list holds GameObjects; the Marker component is fetched from each one when needed.
	/// </summary>
	public Marker AddMarker(MapPoint mapPoint, string label)
	{
		GameObject obj = GameObject.Instantiate(m_controller.m_markerTemplate);
		obj.transform.SetParent(m_controller.m_markersRoot.transform, false);
		Marker retval = obj.GetComponent<Marker>();
		retval.setup(mapPoint, label, m_icon, m_controller);
		m_markers.Add(obj);
		return retval;
	}

	/// <summary>
	/// Clears the controller's active marker if it was this one.
	/// </summary>
	public void removeMarker(Marker marker)
	{
		marker.Destroy();
		m_markers.Remove(marker.gameObject);
		if (m_controller.ActiveMarker == marker)
			m_controller.ActiveMarker = null;
	}

	internal int count()
	{
		return m_markers.Count;
	}

	internal void clear()
	{
		for (int i = 0; i < m_markers.Count; i++)
		{
			GameObject.Destroy(m_markers[i]);
			// GameObject.Destroy takes effect at the end of the frame, so GetComponent still works
			// on the object just destroyed.
			if (m_controller.ActiveMarker == m_markers[i].GetComponent<Marker>())
				m_controller.ActiveMarker = null;
		}
			
		m_markers.Clear();
	}

	internal void setIcon(Icon icon)
	{
		m_icon = icon;
		for (int i = 0; i < m_markers.Count; i++)
		{
			var marker = m_markers[i].GetComponent<Marker>();
			marker.setMarker(icon);
		}
	}

	// save file
	internal void save(string filename)
	{
		StreamWriter writer = new StreamWriter(Application.persistentDataPath + "/" + filename + ".mar", false);
		// The name is stored first so the header written by getSaveString carries it.
		m_fileName = filename;
		string saveStr = getSaveString();
		writer.Write(saveStr);

		writer.Close();
	}

	internal string getSaveString()
	{
		string saveStr = m_icon.sprite.name + "^" + m_fileName;
		for (int i = 0; i < m_markers.Count; i++)
		{
			var marker = m_markers[i].GetComponent<Marker>();
			saveStr = saveStr + ";" + marker.m_label.text + "^" + marker.SrcMapPoint.x + "^" + marker.SrcMapPoint.y;
		}

		return saveStr;
	}

	internal static MarkersSet load(Controller controller, string filename)
	{
		StreamReader reader = new StreamReader(filename);
		string saveString = reader.ReadToEnd();
		reader.Close();

		MarkersSet set = loadFromString(controller, saveString);
		return set;
	}

	internal static MarkersSet loadFromString(Controller controller, string str)
	{
		// Line breaks are taken as separators too, so files edited by hand still load. Empty
		// entries are dropped, so entries[0] is the header.
		String[] entries = str.Split(new char[] { ';', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
		string name = string.Empty;
		// A header without "^" gives an empty name.
		string[] split = entries[0].Split(new char[] { '^' });
		string iconName = split[0];
		if (split.Length > 1)
			name = split[1];

		MarkersSet set = new MarkersSet(controller, controller.getIcon(iconName));
		for (int j = 1; j < entries.Length; j++)
		{
			string[] fields = entries[j].Split(new char[] { '^' });
			// Field 0 is the label and fields 1 and 2 are the map coordinates.
			set.AddMarker(new MapPoint(float.Parse(fields[1]), float.Parse(fields[2])), fields[0]);
		}
		set.FileName = name;
		return set;

	}

}
