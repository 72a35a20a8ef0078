/*
 * Keeps a calendar of recorded days grouped by year and month, within an expiration window given
 * as two date strings. Add marks a date either by extending an existing month's sorted day array
 * or, when the date lies inside the window, by starting a new month entry.
 */
using System;
using System.Collections.Generic;

namespace Jaltalia
{
	public class Records
	{
		public string expiration_start_date;
		public string expiration_end_date;
		public List<RecordsRecords> records;

		[Serializable]
		public class RecordsRecords
		{
			public int year;
			public int month;
			public int[] days;
		}

		/// <summary>
		/// Returns true only when the day was newly stored; for example, adding the 5th to a month
		/// holding {3, 9} gives {3, 5, 9}, and adding the 9th again returns false.
		/// </summary>
		public bool Add(DateTime date)
		{
			int year = date.Year;
			int month = date.Month;
			int day = date.Day;

			bool isHit = false;
			bool isAdd = false;

			foreach (var item in records)
			{
				if (item.year == year && item.month == month)
				{
					foreach (var d in item.days)
					{
						if (d == day) isHit = true;
					}

					if (!isHit)
					{
						var newList = new List<int>();
						newList.AddRange(item.days);
						newList.Add(day);
						newList.Sort();
						item.days = newList.ToArray();

						isAdd = true;
					}
				}
			}

			if (!isAdd)
			{
				if (!isHit)
				{
					if (Valid(date))
					{
						var newRecord = new RecordsRecords();
						newRecord.year = year;
						newRecord.month = month;
						newRecord.days = new[] { day };
						records.Add(newRecord);

						isAdd = true;
					}
				}
			}

			return isAdd;
		}

		/// <summary>
		/// A missing or empty bound makes this false; both bounds are inclusive.
		/// </summary>
		private bool Valid(DateTime date)
		{
			if (expiration_start_date == null || expiration_start_date == "" || expiration_end_date == null || expiration_end_date == "") return false;

			var start = StringHelper.ToDateTime(expiration_start_date);
			var end = StringHelper.ToDateTime(expiration_end_date);

			if (date < start || end < date) return false;

			return true;
		}
	}
}
