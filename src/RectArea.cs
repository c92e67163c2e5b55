using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Finds the area covered by a union of rectangles by sweeping across x. The active rectangles are
/// kept sorted by yMin.
/// </summary>
public class RectArea
{


	/// <summary>
	/// Returns the insert position that keeps the list sorted by yMin and then by yMax.
	/// </summary>
	static int bin_search(List<Rect> list, int begin, int end, Rect rec)
	{
		int middle = (begin + end) / 2;

		if (list[middle].yMin == rec.yMin)
		{
			if (list[middle].yMax == rec.yMax)
				return middle;
			else if (list[middle].yMax < rec.yMax)
			{
				if (middle == end)
					return middle + 1;

				return bin_search(list, middle + 1, middle, rec);
			}
			else
			{
				if (middle == begin)
					return middle;

				return bin_search(list, begin, middle - 1, rec);
			}
		}
		else if (list[middle].yMin < rec.yMin)
		{
			if (middle == end)
				return middle + 1;

			return bin_search(list, middle + 1, end, rec);
		}
		else
		{
			if (middle == begin)
				return middle;

			return bin_search(list, begin, middle - 1, rec);
		}
	}

	static void add_rec(Rect rect, List<Rect> rects)
	{
		if (rects.Count == 0)
			rects.Add(rect);
		else
		{
			int pos = bin_search(rects, 0, rects.Count - 1, rect);
			rects.Insert(pos, rect);
		}
	}

	static void remove_rec(Rect rect, List<Rect> rects)
	{
        rects.Remove(rect);
	}

	/// <summary>
	/// Total y length covered by the active rectangles, with overlaps merged. Example: [0,5] and
	/// [3,8] give 8.
	/// </summary>
	static int vert_dist(List<Rect> aset)
	{
		int count = aset.Count;
		int total = 0;
		int start, end;
		int i=0;

		while (i < count)
		{
			start = (int)aset[i].yMin;
			end = (int)aset[i].yMax;

			while (i < count && aset[i].yMin <= end)
			{
				if (aset[i].yMax > end)
					end = (int)aset[i].yMax;
				i++;
			}

			total += (end - start);
		}

		return total;
	}


	// lower for xmin
	static int mycomp1(Rect a, Rect b)
	{
		return a.xMin < b.xMin ? -1 : 1;
	}

	// lower for xmax
	static int mycomp2(Rect a, Rect b)
	{
		return a.xMax < b.xMax ? -1 : 1;
	}

	/// <summary>
	/// Between each pair of neighbouring edge x values, the area added is width times covered
	/// height. Coordinates are cut to int.
	/// </summary>
	public static int findarea(List<Rect>rects)
	{
		if (rects.Count == 0)
			return 0;

		List<Rect> orderX2L = new List<Rect>();
		List<Rect> orderR2L = new List<Rect>();

		orderX2L.AddRange(rects);
		orderR2L.AddRange(rects);
		orderX2L.Sort(mycomp1);
		orderR2L.Sort(mycomp2);

		List<Rect> list = new List<Rect>();

		int rulen = rects.Count;
		int total = 0;
		int current = (int)orderX2L[0].xMin;
		int next = 0;
		int lix = 0;
		int rix = 0;

		while (lix < rulen)
		{
			// All rectangles that start at the current x are added before those that end there are
			// removed.
			while (rix < rulen && (int)orderX2L[rix].xMin == current)
			{
				add_rec(orderX2L[rix], list);
				rix++;
			}

			while (lix < rulen && (int)orderR2L[lix].xMax == current)
			{
				remove_rec(orderR2L[lix], list);
				lix++;
			}

			if (rix < rulen && lix < rulen)
			{
				if (orderX2L[rix].xMin <= orderR2L[lix].xMax)
					next = (int)orderX2L[rix].xMin;
				else
					next = (int)orderR2L[lix].xMax;
			}
			else if (lix < rulen)
			{
				next = (int)orderR2L[lix].xMax;
			}

			int dx = next - current;
			int dy = vert_dist(list);
			total += dy * dx;
			current = next;
		}

		return total;
	}

}
