/*
 * Builds the status text for a label from the controller's location, marker and path state,
 * refreshing it at most about once a second. Each refresh starts with latitude and longitude at
 * four decimals and adds a section only when its data exist. ConvertMP formats distances in the
 * unit system chosen by the data store's Metric flag. Nothing is shown until the controller has a
 * location controller.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class InfoPanel : MonoBehaviour
{
    public Controller m_controller;
    public Text m_infoLabel;
    public float m_lastUpdate;


    // Use this for initialization
    void Start ()
    {
        
    }
	
	// Update is called once per frame
	void Update ()
    {
       
        // A refresh needs more than one second since the last one, e.g. a refresh at 10.0 s means
        // the next comes on the first frame after 11.0 s.
        if (Time.time - m_lastUpdate > 1 && m_controller.m_LocationController != null)
        {
            string latitude = m_controller.m_LocationController.m_latitude.ToString("F4");
            string longitude = m_controller.m_LocationController.m_longitude.ToString("F4");


            string info = "Latitude:" + latitude + "\nLongitude:" + longitude;

            string gridRef = ConvertMP.gridrefNumToLet(m_controller.m_LocationController.m_currentMapPoint);
            if (gridRef != null)
            {
                info += "\n\nGrid Ref: " + gridRef;
            }

            // The screen-position line appears only while the controller is not locked.
            if (!m_controller.Locked)
            {
                info += "\n\nScreen Pos:\t" + ConvertMP.gridrefNumToLet(m_controller.CurrentScreenPosition);
            }
            

            if (m_controller.ActiveMarker != null)
            {
                info += "\n\nSelected Marker\n";
                string distStr = m_controller.ActiveMarker.SrcMapPoint.getDistanceString(m_controller.m_LocationController.m_currentMapPoint, m_controller.CurrentDataStore.Metric);
                info += "Position:\t"+ ConvertMP.gridrefNumToLet(m_controller.ActiveMarker.SrcMapPoint) +"\nDistance:\t" + distStr;
                
            }

            if (m_controller.TracePath != null && m_controller.TracePath.PointCount > 1)
            {
                float pathLength = m_controller.TracePath.getLength();
                string lengthStr = ConvertMP.getDistanceStr(pathLength, m_controller.CurrentDataStore.Metric);
                info += "\n\nTraced Path Length: \t" + lengthStr;
                if (m_controller.TracingRoute)
                {
                }
            }

            if (m_controller.ManualPath != null && m_controller.ManualPath.PointCount > 1)
            {
                float pathLength = m_controller.ManualPath.getLength();
                string lengthStr = ConvertMP.getDistanceStr(pathLength, m_controller.CurrentDataStore.Metric);
                info += "\n\nLoaded Path Length: \t" + lengthStr;

                // Progress is measured along the loaded path up to the point nearest the current
                // position. getProgress returns zero when the position is off the path or near its
                // start, and a zero result hides this line.
                float progress = m_controller.ManualPath.getProgress(m_controller.m_LocationController.m_currentMapPoint);
                if (progress>0)
                {
                    string progressStr = ConvertMP.getDistanceStr(progress, m_controller.CurrentDataStore.Metric);
                    info += "\n\nLoaded Path Progress: \t" + progressStr;
                }

            }

            m_infoLabel.text = info;
            m_lastUpdate = Time.time;
        }

    }
}
