/*
 * Binary search and sorted insert on a list ordered by a comparer. BisectRight returns the slot
 * after all equal elements: in [1,2,2,3], searching for 2 gives 3.
 */
using System.Collections.Generic;
using CallersBane.Gameplay;

namespace platform.util
{
	public class Bisect
	{
		public static int BisectRight<T>(IList<T> list, T e, IComparer<T> c)
		{
			int i = 0;
			int hi = list.Count;
			while (i < hi)
			{
				int mid = (i + hi) / 2;
				if (c.Compare(e, list[mid]) < 0)
				{
					hi = mid;
				}
				else
				{
					i = mid + 1;
				}
			}
			return i;
		}

		public static void InsortRight<T>(IList<T> list, T e, IComparer<T> c)
		{
			list.Insert(Bisect.BisectRight<T>(list, e, c), e);
		}
	}
}
