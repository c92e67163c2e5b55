/// <summary>
/// Holds a longitude and latitude pair, with longitude first in the constructor.
/// </summary>
public class LonLat
{
    internal double m_lon;
    internal double m_lat;

    public LonLat()
    {
    }

    public LonLat(double lon, double lat)
    {
        m_lon = lon;
        m_lat = lat;
    }
}
