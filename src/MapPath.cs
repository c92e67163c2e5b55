/*
 * Keeps a list of map points together with a Vectrosity line through them, each vertex being the
 * point divided by Controller.GLOBAL_SCALE. Every method that changes points keeps the two lists
 * index-aligned. The GPX loader, the 'x^y;x^y' text loader and clone each clear the path first and
 * add points through AddPoint. Undo markers record point counts so undo can trim back to them.
 * Length and progress are sums of straight-line segment distances.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using Vectrosity;
using UnityEngine;

public class MapPath
{

    List<int> m_undoPoints = new List<int>();
    VectorLine m_line;
    List<MapPoint> m_mapPoints;
    public String m_filename;
    public MapPath(List<MapPoint> mapPoints, String name, Color colour, float width)
    {       
        // The list itself is kept, not copied, so ClearPath and AddPoint also change the caller's
        // list.
        m_mapPoints = mapPoints;
        List<Vector3> points = new List<Vector3>();
        for (int i = 0; i < m_mapPoints.Count; i++)
        {
            points.Add(m_mapPoints[i].Vec3 / Controller.GLOBAL_SCALE);
        }

        m_line = new VectorLine(name, points, width, LineType.Continuous, Joins.Fill);
        m_line.layer = 8;
        m_line.color = colour;
        m_line.Draw3DAuto();
    }

    public MapPath(MapPoint[] mapPoints, String name, Color colour, float width)
    {
        List<Vector3> points = new List<Vector3>();
        m_mapPoints = new List<MapPoint>();
        for (int i = 0; i < mapPoints.Length; i++)
        {
            points.Add(mapPoints[i].Vec3 / Controller.GLOBAL_SCALE);
            m_mapPoints.Add(mapPoints[i]);
        }
        m_line = new VectorLine(name, points, width, LineType.Continuous, Joins.Weld);
        m_line.layer = 8;
        m_line.color = colour;
        m_line.Draw3DAuto();
    }

    public void ClearPath()
    {
        m_line.points3.Clear();
        m_mapPoints.Clear();

    }

   public  int PointCount
   {
       get
       {
           return m_mapPoints.Count;
       }
   }

    public void AddPoint(MapPoint mapPoint)
    {                  
        // A point is added only if the path is empty or the point lies more than 20 units from the
        // last one. E.g. with the last point at (0,0), (12,16) at distance 20 is dropped and
        // (12,17) is kept. A copy of the point is stored.
        if (m_mapPoints.Count == 0 || m_mapPoints[m_mapPoints.Count - 1].getDistance(mapPoint) > 20.0f)
        {
            m_mapPoints.Add(new MapPoint(mapPoint));
            m_line.points3.Add(mapPoint.Vec3 / Controller.GLOBAL_SCALE);
            m_line.Resize(m_line.points3.Count);
        }

    }

   public  bool isCloseToEndPoint(MapPoint checkPoint, float tolerance )
   {
       if (m_mapPoints.Count == 0)
           return false;
       Vector2 dist = m_mapPoints[m_mapPoints.Count - 1].Vec - checkPoint.Vec;
       float distance = dist.magnitude;
       return distance < tolerance;
       
   }

    public MapPoint findClosestPoint(MapPoint checkPoint)
    {

        if (m_mapPoints.Count == 0)
            return null;
        float min = 100000000;
        int minIndex = -1;
        for (int i = 0; i < m_mapPoints.Count; i++)
        {
            Vector2 dist = m_mapPoints[i].Vec - checkPoint.Vec;
            float distance = dist.magnitude;
            if (distance < min)
            {
                min = distance;
                minIndex = i;
            }
        }

        return m_mapPoints[minIndex];
    }
    public void addUndoMarker()
    {
        // Records the current count, e.g. 5, so a later undo removes everything from index 5 on.
        m_undoPoints.Add(m_mapPoints.Count);
    }
    internal void undo()
    {
        if (m_undoPoints.Count > 0)
        {
            int index = m_undoPoints[m_undoPoints.Count - 1];
            m_undoPoints.RemoveAt(m_undoPoints.Count - 1);
            // Undo pops the newest marker. With marker 3 and 5 points, indices 3 and 4 are removed
            // from both lists; if the path has not grown past the marker, the marker is just
            // dropped.
            if (m_mapPoints.Count > index)
            {
                m_mapPoints.RemoveRange(index, m_mapPoints.Count - index);
                m_line.points3.RemoveRange(index, m_line.points3.Count - index);
                m_line.Resize(m_line.points3.Count);
            }
        }
    }

   internal void setPos(MapPoint editingPoint, MapPoint mapPoint)
   {
      // IndexOf matches by instance, because MapPoint does not override object Equals.
      // editingPoint must therefore be an object held by this path; it is moved in place.
      int index =  m_mapPoints.IndexOf(editingPoint);
      if (index > -1)
      {
         editingPoint.x = mapPoint.x;
         editingPoint.y = mapPoint.y;
         m_line.points3[index] = editingPoint.Vec3 / Controller.GLOBAL_SCALE;

      }
   }

   internal float getLength()
   {
       float length = 0;
       // Adds every segment, e.g. 4 points give 0-1, 1-2 and 2-3.
       if (m_mapPoints.Count > 1)
       {
           for(int i =1;i<m_mapPoints.Count;i++)
           {
               length += m_mapPoints[i].getDistance(m_mapPoints[i - 1]);
           }
       }
         
       return length;

   }

   internal float getProgress(MapPoint checkPoint)
   {
       MapPoint closest = findClosestPoint(checkPoint);
       float progress = 0;
       // Sums the segments from the first point to the closest one, e.g. index 3 adds 0-1, 1-2 and
       // 2-3. The result stays 0 if the closest point is at index 0 or 1, or lies 200 units or
       // more away.
       if (closest != null && m_mapPoints.IndexOf(closest) > 1 && closest.getDistance(checkPoint) < 200 )
       {
           for (int i = 1; i < m_mapPoints.IndexOf(closest)+1; i++)
           {
               
               progress += m_mapPoints[i].getDistance(m_mapPoints[i - 1]);
           }
       }
       return progress;

   }

   

    internal void loadGPX(string filepath)
    {
        ClearPath();
        StreamReader reader = new StreamReader(filepath);
        string text = reader.ReadToEnd();
        reader.Close();

        XmlReaderSettings settings = new XmlReaderSettings();
        // A null resolver keeps the reader from fetching external resources such as DTDs.
        settings.XmlResolver = null;
        XmlReader xmlreader = XmlReader.Create(new StringReader(text), settings);
        while (xmlreader.Read())
        {
            var nodeType = xmlreader.NodeType;
            if (nodeType != XmlNodeType.Element)
                continue;

            // Route and track points are both taken, in document order. lat and lon are parsed
            // with the invariant culture, so a dot is the decimal separator.
            switch (xmlreader.Name)
            {
             
                case "rtept":
                case "trkpt":
                    string latStr = xmlreader.GetAttribute("lat");
                    string lonStr = xmlreader.GetAttribute("lon");
                    MapPoint newPoint = ConvertMP.getMapPointFromLonLat(new LonLat(double.Parse(lonStr, CultureInfo.InvariantCulture), double.Parse(latStr, CultureInfo.InvariantCulture)));
                    AddPoint(newPoint);
                    break;
               }
        }

        xmlreader.Close();
    }

   public void setColour(Color colour)
   {
      m_line.color = colour;
   }

   internal void setWidth(float width)
   {
      m_line.lineWidth = width;
   }



   internal void savePath(String filename)
   {
      m_filename = filename;
      String saveString = getSaveString();
      // Writes to Application.persistentDataPath as the given name plus '.pat', replacing any
      // existing file.
      StreamWriter writer = new StreamWriter(Application.persistentDataPath + "/" + filename + ".pat", false);
      writer.WriteLine(saveString);
      writer.Close();

   }

   internal string getSaveString()
   {
      String saveString = string.Empty;
      for (int i = 0; i < m_mapPoints.Count; i++)
      {
         // Points (1,2) and (3,4) build ';1^2;3^4', then the leading ';' is cut off.
         saveString += ";" + m_mapPoints[i].x + "^" + m_mapPoints[i].y;
      }
      if (saveString.Length > 0)
      {
         saveString = saveString.Substring(1);
      }
      return saveString;
   }

   internal void loadPath(string filename)
   {
      // Unlike savePath, this takes a full path; only the bare file name is kept in m_filename.
      m_filename = Path.GetFileNameWithoutExtension(filename);
      StreamReader reader = new StreamReader(filename, false);
      string loadStr = reader.ReadToEnd();
      reader.Close();
      loadFromString(loadStr);
   }

   internal void loadFromString(string loadStr)
   {
      ClearPath();
      Debug.Log("map string =" + loadStr);
      // Empty entries and line breaks are skipped, so an empty string or saved file loads an empty path.
      string[] pointStrs = loadStr.Split(new char[]  { ';', '\n', '\r'}, StringSplitOptions.RemoveEmptyEntries);
      for (int i = 0; i < pointStrs.Length; i++)
      {            
         string[] point = pointStrs[i].Split(new char[]  { '^'});
         AddPoint(new MapPoint(float.Parse( point[0]), float.Parse( point[1])));
      }
   }


    internal void clone(MapPath path)
   {
       // Copying through AddPoint makes fresh MapPoint copies and drops points within 20 units of
       // the previous one, so the clone can have fewer points.
       ClearPath();
       for(int i=0; i< path.m_mapPoints.Count; i++)
       {
           AddPoint(path.m_mapPoints[i]);
       }
   }
}
