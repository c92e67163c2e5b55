/*
 * Converts latitude and longitude in degrees into grid easting and northing, and converts between
 * grid coordinates and two-letter grid references. getMapPointFromLonLat first projects with
 * geog2Grid, which uses the class constants and os_arc. It then passes the result to
 * convert_89_36, which adds a shift interpolated by bilinear from two small tables.
 * gridrefLetToNum and gridrefNumToLet map between letter pairs for 100000-unit squares and
 * numbers, using the same 25-letter alphabet. No state is kept between calls.
 */
using System;
using UnityEngine;

public class ConvertMP
{
    /// <summary>
    /// Degrees-to-radians factor (pi / 180); lat0 and lon0 are stored in radians.
    /// </summary>
    private const double DEG_TO_RAD = 0.017453292519943295;

    private const double lat0 = 49.0 * DEG_TO_RAD;
    private const double a = 6378137.0;          
    private const double b = 6356752.3141;           
    private const double scl = 0.9996012449264526;   
    private const double aS = 6375593.68551147;      
    private const double bS = 6354217.526863469;     
    
    private const double lon0 = -2.0 * DEG_TO_RAD;
    private const double falseN = -100000.0;         
    private const double falseE = 400000.0;          
    private const double e2 = 0.006694380035512815;  
    private const double ety = 0.0016792203978029802;

    public ConvertMP()
	{
	}

    public static MapPoint getMapPointFromLonLat(LonLat pt_LonLat)
    {
        // The intermediate LonLat already holds easting in m_lon and northing in m_lat, not
        // angles.
        LonLat mappt = ConvertMP.geog2Grid(pt_LonLat);
        MapPoint eastNorth = ConvertMP.convert_89_36(mappt);

        return eastNorth;
    }

    /// <summary>
    /// Expects degrees and returns a LonLat whose m_lon is the easting and m_lat the northing.
    /// </summary>
    public static LonLat geog2Grid(LonLat pt_LonLat)
    {
        LonLat point = new LonLat();

        // create temporary variables corresponding to those used in mathematic formula e.g.
        double bigphi = pt_LonLat.m_lat * DEG_TO_RAD;
        double biglambda = pt_LonLat.m_lon * DEG_TO_RAD;

        double lp = bigphi - lat0;
        double lpp = bigphi + lat0;
        double tp = Math.Tan(bigphi);
        double tp2 = tp * tp;
        double cp = Math.Sin(bigphi);
        double n2p = Math.Cos(bigphi);
        double n3p = n2p * n2p * n2p;
        double n5p = n2p * n2p * n3p;

        // os_arc takes the latitude difference and sum with lat0; at lat0 itself lp is 0, so every
        // term is 0 and m4p is 0.
        double m4p = os_arc(lp, lpp);

        // calculated based on their dependence on Westing and Northing
        double r2 = aS / Math.Sqrt(1.0 - e2 * cp * cp);
        double r32 = r2 * r2 * r2;
        double r42 = r2 * r2 * r32;
        double r52 = r2 * r2 * r42;
        double c2 = r2 * (1.0 - e2) / (1.0 - e2 * cp * cp);
        double c3 = r2 / c2 - 1.0;
        // Longitude offset from lon0 in radians; the series below are powers of it, so a point on
        // lon0 gets easting exactly falseE.
        double w2 = biglambda - lon0;

        // calculate Northing
        double i4 = m4p + falseN;
        double i2 = r2 * cp * n2p / 2.0;
        double i3 = r2 * cp * n3p * (5.0 - tp2 + 9.0 * c3) / 24.0;
        double i3a = r2 * cp * n5p * ((tp2 - 58.0) * tp2 + 61) / 720.0;

        // Horner form of i4 + i2*w2^2 + i3*w2^4 + i3a*w2^6; only even powers appear, so points
        // mirrored about lon0 get the same northing.
        point.m_lat = (((i3a * w2 * w2 + i3) * w2 * w2 + i2) * w2 * w2 + i4);

        double i1 = r2 * n2p;
        double i1a = r2 * n3p * (r2 / c2 - tp2) / 6.0;
        double i1b = r2 * n5p / 120.0;
        i1b *= (tp2 - 58.0 * c3 - 18.0) * tp2 + 5.0 + 14.0 * c3;

        // Odd powers plus falseE: for w2 = 0 this is 400000, and points west of lon0 get smaller
        // values.
        point.m_lon = (((i1b * w2 * w2 + i1a) * w2 * w2 + i1) * w2 + falseE);
        return point;
    }
    /// <summary>
    /// Interpolates shifts from 3 x 5 tables laid on 350000-unit cells; the first table index comes
    /// from m_lon and the second from m_lat.
    /// </summary>
    public static MapPoint convert_89_36(LonLat pt_ETRS89)
    {
        int[][] nGrdCharts = new int[][] {
			new int[] { 92, 89, 85, 93, 99 },
			new int[] { 96, 96, 97, 99, 104 },
			new int[] { 102, 105, 108, 106, 107 }
		};

        int[][] eGrdCharts = new int[][] {
			new int[] { -82, -75, -58, -47, -44 },
			new int[] { -80, -75, -62, -52, -49 },
			new int[] { -82, -78, -62, -54, -52 }
		};

        int[] xs = new int[4], ys = new int[4];
        double[] n = new double[4], e = new double[4];
        double inc = 350000;
        // Example: m_lon 400000 and m_lat 200000 give x = 1 and y = 0, so the corners read (1,0),
        // (2,0), (2,1), (1,1) in the order bilinear expects.
        int x = (int)System.Math.Floor(pt_ETRS89.m_lon / inc);
        int y = (int)System.Math.Floor(pt_ETRS89.m_lat / inc);

        xs[0] = xs[3] = x;
        xs[1] = xs[2] = x + 1;

        ys[0] = ys[1] = y;
        ys[2] = ys[3] = y + 1;

        // Indices are clamped to the tables, but the cell bounds below use the unclamped x and y,
        // so past an edge the value stops changing in that direction.
        for (int i = 0; i < 4; i++)
        {
            if (xs[i] < 0)
            {
                xs[i] = 0;
            }
            if (xs[i] > 2)
            {
                xs[i] = 2;
            }
            if (ys[i] < 0)
            {
                ys[i] = 0;
            }
            if (ys[i] > 4)
            {
                ys[i] = 4;
            }

            n[i] = nGrdCharts[xs[i]][ys[i]];
            e[i] = eGrdCharts[xs[i]][ys[i]];
        }

        // Continuing the example, t = 1/7 and u = 4/7, so zn = (18*96 + 3*102 + 4*105 + 24*96) /
        // 49 ≈ 97.1.
        double zn = bilinear(n, x * inc, x * inc + inc, y * inc, y * inc + inc, pt_ETRS89.m_lon, pt_ETRS89.m_lat);
        double ze = bilinear(e, x * inc, x * inc + inc, y * inc, y * inc + inc, pt_ETRS89.m_lon, pt_ETRS89.m_lat);

        MapPoint OSGB36 = new MapPoint(pt_ETRS89.m_lon + zn, pt_ETRS89.m_lat + ze);

        return OSGB36;
    }
    public static double os_arc(double k3, double k4)
    {
        double k1 = 1.001682751043026 * k3;
        double k2 = 0.005046132966306423 * Math.Sin(k3) * Math.Cos(k4);
        double k3a = 2.8245161784126116E-6 * Math.Sin(2.0 * k3) * Math.Cos(2.0 * k4) * 15.0 / 8.0;
        double k4a = 4.735034015012679E-9 * Math.Sin(3.0 * k3) * Math.Cos(3.0 * k4) * 35.0 / 24.0;
        return bS * (k1 - k2 + k3a - k4a);
    }
    /// <summary>
    /// t and u are the fractions of x1 and x2 across their ranges; t = u = 0 returns y[0] and t = u
    /// = 1 returns y[2].
    /// </summary>
    public static double bilinear(double[] y, double x1l, double x1u, double x2l, double x2u, double x1, double x2)
    {
        double xx1 = x1u - x1l;
        double xx2 = x2u - x2l;

        double t = ((x1 - x1l) / xx1);
        double u = ((x2 - x2l) / xx2);

        return (1.0 - t) * (1.0 - u) * y[0] + (t) * (1.0 - u) * y[1] + (t) * (u) * y[2] + (1.0 - t) * (u) * y[3];
    }

    /// <summary>
    /// Example "SU 123 456": S is index 17 and U is 19 in the alphabet without I, so targetx = 0*5
    /// + 4 = 4 and targety = 19 - 15 - 3 = 1. The digits become 12350 and 45650, giving (412350,
    /// 145650). Any exception, such as a too-short string or non-digits, returns null.
    /// </summary>
    public static MapPoint gridrefLetToNum(string gridref)
    {
        try
        {
            string alphabet = "ABCDEFGHJKLMNOPQRSTUVWXYZ";
            int idx1 = alphabet.IndexOf(gridref.ToUpper().Substring(0, 1));
            int idx2 = alphabet.IndexOf(gridref.ToUpper().Substring(1, 1));
            double targetx = (idx1 - 2) % 5 * 5 + (idx2 % 5);
            double targety = 19 - System.Math.Floor(idx1 / 5.0) *
              5 - System.Math.Floor(idx2 / 5.0);

            gridref = gridref.Substring(2).Replace(" ", string.Empty); // remove letters

            // The digits are split in half, with the first half shorter when the count is odd; an
            // empty remainder makes int.Parse throw.
            double x = int.Parse(gridref.Substring(0, gridref.Length / 2));
            double y = int.Parse(gridref.Substring(gridref.Length / 2));

            // A 2-digit reference is exact to 10 km, a 4-digit one to 1 km, a 6-digit one to 100 m
            // and an 8-digit one to 10 m. Half the precision is added so the point lands at the
            // centre of that square. A 10-digit reference is left unchanged.
            switch (gridref.Length)
            {
                case 6: // metres
                    x = x * 100.0;
                    y = y * 100.0;
                    x += 50.0;
                    y += 50.0;

                    break;
                case 8: // metres
                    x = x * 10.0;
                    y = y * 10.0;
                    x += 5.0;
                    y += 5.0;

                    break;
                case 2: // tens of kilometres
                    x = x * 10000.0;
                    y = y * 10000.0;
                    x += 5000.0;
                    y += 5000.0;

                    break;
                case 4: // kilometres
                    x = x * 1000.0;
                    y = y * 1000.0;
                    x += 500.0;
                    y += 500.0;

                    break;
            }

            x = x + targetx * 100000; // easting
            y = y + targety * 100000; // northing
            return new MapPoint(x, y);
        }
        catch (Exception)
        {

        }

        return null;
    }
    /// <summary>
    /// Inverse of gridrefLetToNum: (412350, 145650) gives firstIdx 18 - 3 + 2 = 17 (S) and
    /// secondIdx 90 % 25 + 4 = 19 (U), so the result is "SU 12350 45650". Returns null for null and
    /// an empty string outside 7 by 13 squares.
    /// </summary>
    public static string gridrefNumToLet(MapPoint mp)
    {
        if (mp == null)
        {
            return null;
        }

        string alphabet = "ABCDEFGHJKLMNOPQRSTUVWXYZ";
        double x = mp.x;
        double y = mp.y;

        double letX = System.Math.Floor(x / 100000);
        double letY = System.Math.Floor(y / 100000);

        if (letX < 0 || letX > 6 || letY < 0 || letY > 12)
        {
            return string.Empty;
        }

        int firstIdx = (int)(19 - letY - ((19 - letY) % 5) + System.Math.Floor((letX + 10) / 5));
        int secondIdx = (int)(((19 - letY) * 5) % 25 + letX % 5);

        string firstAndSecondLetter = alphabet.Substring(firstIdx, 1) + alphabet.Substring(secondIdx, 1);

        // Each group is the floored remainder within the square, left-padded to five digits: 123
        // becomes "00123".
        string xval = string.Empty + (int)System.Math.Floor((x % 100000));
        if (xval.Length < 5)
        {
            xval = "00000".Substring(xval.Length) + xval;
        }

        string yval = string.Empty + (int)(System.Math.Floor((y % 100000)));
        if (yval.Length < 5)
        {
            yval = "00000".Substring(yval.Length) + yval;
        }

        string gridref = firstAndSecondLetter + " " + xval + " " + yval;
        return gridref;
    }
    public static string gridrefNumToMap(float x, float y)
    {
        string alphabet = "ABCDEFGHJKLMNOPQRSTUVWXYZ";

        double letX = System.Math.Floor(x / 100000.0);
        double letY = System.Math.Floor(y / 100000.0);

        if (letX < 0 || letX > 6 || letY < 0 || letY > 12)
        {
            return string.Empty;
        }

        int firstIdx = (int)(19 - letY - ((19 - letY) % 5) + System.Math.Floor((letX + 10) / 5));
        int secondIdx = (int)(((19 - letY) * 5) % 25 + letX % 5);

        string firstAndSecondLetter = alphabet.Substring(firstIdx, 1) + alphabet.Substring(secondIdx, 1);

        return firstAndSecondLetter;
    }

    /// <summary>
    /// Below 1000 the value is floored to metres whatever the flag; 1500 gives "1.50 km" or, at
    /// 1609.344 metres per mile, "0.93 miles", with the culture's decimal separator.
    /// </summary>
    public static string getDistanceStr(float distance, bool metric)
    {
        if ( distance < 1000f)
        {
            return string.Empty + (int)Mathf.Floor(distance) + " m" ;
        }

        if (metric)
        {
            return (distance / 1000.0f).ToString("F2") + " km";
        }

        return (distance / 1609.344).ToString("F2") + " miles";
    }
}
