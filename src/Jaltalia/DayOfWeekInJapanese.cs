/*
 * Maps a weekday number (0 for Sunday through 6 for Saturday, matching DateTime.DayOfWeek) to its
 * single Japanese kanji; any other number gives an empty string.
 */
using UnityEngine;

namespace Jaltalia {
	public class DayOfWeekInJapanese {
		public static string Get(int weekday) {
			// DateTime.DayOfWeek === Enum.int
			// Sunday: 0, Monday: 1, Tuesday: 2, Wednesday: 3, Thursday: 4, Friday: 5, Saturday: 6
			string jaweekday = "";
			switch(weekday) {
				case 0: jaweekday = "日"; break;
				case 1: jaweekday = "月"; break;
				case 2: jaweekday = "火"; break;
				case 3: jaweekday = "水"; break;
				case 4: jaweekday = "木"; break;
				case 5: jaweekday = "金"; break;
				case 6: jaweekday = "土"; break;
			}

			return jaweekday;
		}
	}
}
