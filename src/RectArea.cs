/*
 * Computes the area covered by a union of rectangles, with overlaps counted once, by sweeping
 * along x. Sorted xMin and xMax lists give the events where rectangles enter and leave an active
 * list kept sorted by yMin. Between events, the merged vertical length from vert_dist times the x
 * step is added. Coordinates are truncated to int.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RectArea
{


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

	/// <summary>
	/// Inserts at the position that keeps yMin order, which vert_dist relies on.
	/// </summary>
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
	/// Merges the sorted y intervals and sums their lengths. [0,5], [3,8] and [10,12] give 8 + 2 =
	/// 10.
	/// </summary>
	static int vert_dist(List<Rect> active)
	{
		int count = active.Count;
		int total = 0;
		int start, end;
		int i=0;

		while (i < count)
		{
			start = (int)active[i].yMin;
			end = (int)active[i].yMax;

			while (i < count && active[i].yMin <= end)
			{
				if (active[i].yMax > end)
					end = (int)active[i].yMax;
				i++;
			}

			total += (end - start);
		}

		return total;
	}


	// lower for xmin
	static int compareXMin(Rect a, Rect b)
	{
		return a.xMin < b.xMin ? -1 : 1;
	}

	// lower for xmax
	static int compareXMax(Rect a, Rect b)
	{
		return a.xMax < b.xMax ? -1 : 1;
	}

	/// <summary>
	/// For (0,0)-(2,2) and (1,1)-(3,3), the strips x 0-1, 1-2 and 2-3 have covered heights 2, 3 and
	/// 2, so the total is 7.
	/// </summary>
	public static int findarea(List<Rect>rects)
	{
		if (rects.Count == 0)
			return 0;

		List<Rect> byXMin = new List<Rect>();
		List<Rect> byXMax = new List<Rect>();

		byXMin.AddRange(rects);
		byXMax.AddRange(rects);
		byXMin.Sort(compareXMin);
		byXMax.Sort(compareXMax);

		List<Rect> list = new List<Rect>();

		int count = rects.Count;
		int total = 0;
		int current = (int)byXMin[0].xMin;
		int next = 0;
		int removed = 0;
		int added = 0;

		while (removed < count)
		{
			while (added < count && (int)byXMin[added].xMin == current)
			{
				add_rec(byXMin[added], list);
				added++;
			}

			while (removed < count && (int)byXMax[removed].xMax == current)
			{
				remove_rec(byXMax[removed], list);
				removed++;
			}

			// The next event is the nearer of the next start and the next end. Once every
			// rectangle is added, only ends remain.
			if (added < count && removed < count)
			{
				if (byXMin[added].xMin <= byXMax[removed].xMax)
					next = (int)byXMin[added].xMin;
				else
					next = (int)byXMax[removed].xMax;
			}
			else if (removed < count)
			{
				next = (int)byXMax[removed].xMax;
			}

			int dx = next - current;
			int dy = vert_dist(list);
			total += dy * dx;
			current = next;
		}

		return total;
	}

}
