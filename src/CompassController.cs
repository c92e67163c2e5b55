/*
 * Each frame, takes a tilt angle from the accelerometer minus the compass's true heading and
 * stores it in a 32-slot ring buffer. The buffer is averaged as angles, so values near 0 and 360
 * do not cancel, and the result is published in m_heading.
 */
using UnityEngine;

public class CompassController : MonoBehaviour {

    Compass m_Compass;
    const int DATAPOINTS = 32;
    float[] m_data = new float[DATAPOINTS];
    int m_dataPos = 0;
    public float m_heading;

	// Use this for initialization
	void Start () {
        Input.compass.enabled = true;
        Debug.Log("compass start");
    }
	
	// Update is called once per frame
	void Update () {
        float pitch = Mathf.Atan2(Input.acceleration.z, Input.acceleration.y);
        float roll = Mathf.Sqrt(Mathf.Pow(Input.acceleration.y,2)+Mathf.Pow(Input.acceleration.z,2));
        float yaw = Mathf.Atan2(Input.acceleration.x,roll);
        pitch *=Mathf.Rad2Deg;
        yaw *= Mathf.Rad2Deg;
        roll = pitch+90;
        pitch = -yaw;

        float delta = pitch - Input.compass.trueHeading;

        m_data[m_dataPos] = delta;
        m_dataPos++;
        if (m_dataPos >= DATAPOINTS)
        {
            m_dataPos = 0;
        }
        m_heading = getAverageBearing(m_data);

  
    }

    /// <summary>
    /// Averages unit vectors, so 350 and 10 degrees give 0 rather than 180. The result lies in [0,
    /// 360); in the editor it is fixed at 180.
    /// </summary>
    public static float getAverageBearing(float[] arr) {
        float sumSin = 0;
        float sumCos = 0;
        int count = 0;
        for (int x = 0; x < arr.Length; x++)
        {
            float heading = arr[x] * Mathf.Deg2Rad;
            sumSin += Mathf.Sin(heading);
            sumCos += Mathf.Cos(heading);
            count++;
        }
        float bearing = 0;
        if (count > 0)
        {

            float angle = Mathf.Atan2(sumSin / count, sumCos / count);
            bearing = angle * Mathf.Rad2Deg;
            if (bearing < 0)
            {
                bearing += 360;
            }



        }
        
        if (Application.isEditor) {
            bearing = 180;
        }
        return bearing;
    }

}
