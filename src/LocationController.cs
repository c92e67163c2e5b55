/*
 * Tracks the device position. Start sets the map point from the default longitude and latitude
 * when none is assigned. Each frame in which Unity's location service reports Running, Update
 * copies the latest fix into the public fields and recomputes the map point. LocationFound turns
 * false once no fix has arrived for over 120 seconds.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class LocationController : MonoBehaviour
{

    public bool LocationFound
    {
        get
        {
            return m_locationFound;
        }

        set
        {
            m_locationFound = value;
        }
    }

    internal LocationInfo m_CurrentLocation;
    public float m_altitude;
    public float m_longitude = -4.28f;
    public float m_latitude =  55.87f;
    public double m_timeStamp = 0;
    public double m_lastLoc = 0;
    public MapPoint m_currentMapPoint;
    bool m_locationFound = false;
    System.Threading.Thread thread;

    // Use this for initialization
    void Start ()
    {
        // Keeps Update, and with it location reading, going while the app is not in focus.
        Application.runInBackground = true;
        
        Debug.Log("location service started");
        if (m_currentMapPoint == null)
        {
            m_currentMapPoint = ConvertMP.getMapPointFromLonLat(new LonLat(m_longitude, m_latitude));
        }
    }
	
	// Update is called once per frame
	void Update ()
    {

        {
            if (Input.location.status == LocationServiceStatus.Running)
            {
                m_CurrentLocation = Input.location.lastData;
                try
                {
                    m_altitude = m_CurrentLocation.altitude;
                }
                catch (Exception)
                {

                }
                m_longitude = m_CurrentLocation.longitude;
                m_latitude = m_CurrentLocation.latitude;
                m_timeStamp = m_CurrentLocation.timestamp;
                m_locationFound = true;
                m_currentMapPoint = ConvertMP.getMapPointFromLonLat(new LonLat(m_longitude, m_latitude));
                m_lastLoc = Time.time;
            }

            // Example: a last fix at 50 s clears the flag on the first frame after 170 s, and a
            // later Running frame sets it again.
            if (Time.time - m_lastLoc > 120.0)
            {
                m_locationFound = false;
            }
        }
            
    }
    

   
}
