/*
 * Wraps a 2D map position in a Vector2 and gives straight-line distances and formatted distance
 * strings to other points. The copy constructor makes an independent point. The x, y, Vec and Vec3
 * setters change this point in place, so every holder of the same instance sees the change.
 */
using System;


using UnityEngine;

public class MapPoint
{
    Vector2 m_vec;

    public MapPoint(float X, float Y)
    {
        m_vec = new Vector2(X, Y); 

    }
    public MapPoint(double X, double Y)
    {
        m_vec = new Vector2((float)X, (float)Y);

    }

    internal MapPoint(MapPoint mapPoint)
    {
        
        m_vec = new Vector2(mapPoint.Vec.x, mapPoint.Vec.y);
    }

    public Vector2 Vec
    {
        get
        {
            return m_vec;            
        }

        set
        {
            m_vec = value;
        }
    }

    public Vector3 Vec3
    {
        get
        {
            return new Vector3(m_vec.x, m_vec.y);
        }

        // Assigning a Vector3 keeps x and y and drops z; the getter always returns a z of 0.
        set
        {
            m_vec = value;
        }
    }

    public float x
    {
        get
        {
            return m_vec.x;
        }

        set
        {
            m_vec.x = value;
        }
    }

    public float y
    {
        get
        {
            return m_vec.y;
        }

        set
        {
            m_vec.y = value;
        }
    }

    internal float getDistance(MapPoint otherPoint)
   {
       return Mathf.Sqrt((x - otherPoint.x) * (x - otherPoint.x) +
                     (y - otherPoint.y) * (y - otherPoint.y));

   }

   internal string getDistanceString(MapPoint otherPoint, bool metric)
   {
       float distance = getDistance(otherPoint);
       String str = ConvertMP.getDistanceStr(distance, metric);
       return str;
   }

   double calcBearing(MapPoint otherPoint)
   {
       double bearing = 0;
       double deltaX = otherPoint.x - x;
       double deltaY = otherPoint.y - y;
       // Atan2 with x first measures the angle from the +y axis toward +x. A point straight along
       // +y gives 0 degrees, which is returned as 180.
       bearing = Math.Atan2(deltaX, deltaY);
       bearing = rtod(bearing);
       return 180 - bearing;
   }

   public static double dtor(double degrees) { return (degrees * Math.PI / 180.0); }
   public static double rtod(double radians) { return (radians * 180.0 / Math.PI); }

   internal bool Equals(MapPoint mp)
   {
      // Compares exact float coordinates, with no tolerance.
      return (mp.x == x && mp.y == y);
   }
}
