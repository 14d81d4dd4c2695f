/*
 * Converts DateTime values to and from Unix seconds and several string formats, and finds calendar
 * dates such as the first or last day of a month or the nth weekday of a later month. The date
 * helpers are extension methods that build on each other: First(dayOfWeek) uses First() and Next,
 * Last(dayOfWeek) steps back from Last(), and NextMonthNth chains First(dayOfWeek) and Next. Every
 * date step goes through AddDays or AddMonths, so the input's time of day is carried into each
 * result.
 */
using System;
using System.Linq;

namespace ElvaTia
{
    public static class DateTimeUtils
    {
        private static DateTime _Epoch;
        static DateTimeUtils()
	    {
			// The epoch has DateTimeKind.Unspecified, and DateTime subtraction ignores Kind, so an
			// input is measured as if it were on the same clock as the epoch.
			_Epoch = new DateTime(1970, 1, 1, 0, 0, 0);
	    }

        public static double ToUnixTimeStamp(DateTime dateTime)
		{
			// Floor drops fractional seconds and, for times before 1970, rounds toward the more
			// negative value: 1.5 seconds before the epoch gives -2.
			return Math.Floor((dateTime - _Epoch).TotalSeconds);
		}

		public static DateTime FromUnixTimeStamp(double timestamp) 
		{
			return _Epoch.AddSeconds(timestamp);
		}

        public static String ToISO8601String(DateTime dateTime)
        {
            // The value is converted to UTC first, and the format has no fractional-seconds field,
            // so milliseconds are dropped.
            string dtString = dateTime.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ssZ");
            return dtString;
        }

        public static DateTime FromISO8601String(String dateTimeString)
        {
            DateTime dt;
            // The TryParse result is not checked, so null or unparsable text returns the default
            // DateTime, DateTime.MinValue.
            DateTime.TryParse(dateTimeString, out dt);
            return dt;
        }

        public static string ToTimeStampString(DateTime dateTime)
		{
			// The round-trip "o" format keeps fractional seconds and the kind marker, unlike
			// ToISO8601String.
			string dtString = dateTime.ToUniversalTime().ToString("o");
            return dtString;
		}

        public static string ToOutlookString(DateTime dateTime)
        {
            // "G" follows the current culture's short date and long time patterns, so the text
            // differs between cultures.
            string dtString = dateTime.ToUniversalTime().ToString("G");
            return dtString;
        }

        /// <summary>
        /// Only the calendar date is compared; time of day and Kind are ignored, so 23:59 and 00:00
        /// on the same date compare equal.
        /// </summary>
        public static bool CompareEqualNoTime(DateTime dtOne, DateTime dtTwo)
        {
            if (dtOne.Day != dtTwo.Day)
            {
                return false;
            }

            if (dtOne.Month != dtTwo.Month)
            {
                return false;
            }

            if (dtOne.Year != dtTwo.Year)
            {
                return false;
            }

            return true;
        }

        public static DateTime First(this DateTime current)
        {
            // Steps back Day - 1 days: the 17th moves back 16 days to the 1st, keeping the time of
            // day.
            DateTime first = current.AddDays(1 - current.Day);
            return first;
        }

        public static DateTime First(this DateTime current, DayOfWeek dayOfWeek)
        {           
            DateTime first = current.First();

            // if we want the first MONDAY then we have to find the first DAY OF WEEK on or after the 1st
            if (first.DayOfWeek != dayOfWeek) //just bail out if the 1st already is that day
            {
                // Next moves forward 1 to 6 days here: if the 1st is a Wednesday (3) and Monday
                // (1) is wanted, 1 - 3 = -2 becomes 5, giving the 6th.
                first = first.Next(dayOfWeek);
            }

            // Return what we have found
            return first;
        }

        public static DateTime Last(this DateTime current)
        {
            int daysInMonth = DateTime.DaysInMonth(current.Year, current.Month);
            // February 2024 has 29 days, so the 1st plus 28 days gives the 29th.
            DateTime last = current.First().AddDays(daysInMonth - 1);
            return last;
        }

        public static DateTime Last(this DateTime current, DayOfWeek dayOfWeek)
        {
            DateTime last = current.Last();

            // if we want the last MONDAY then we have to step back from the last day of the month
            int daysBack = (int)last.DayOfWeek - (int)dayOfWeek;
            // A negative difference wraps to the previous week: last day Thursday (4) and Saturday
            // (6) wanted gives 4 - 6 = -2, plus 7 = 5 days back; Monday (1) wanted gives 3 days
            // back.
            if (daysBack < 0)
            {
                daysBack += 7;
            }
            last = last.AddDays(daysBack * -1);

            // Return what we have found
            return last;
        }

        public static DateTime Next(this DateTime current, DayOfWeek dayOfWeek)
        {
            int daysAhead = (int)dayOfWeek - (int)current.DayOfWeek;
            // Using <= makes the result strictly later: asking for Monday from a Monday gives the
            // following Monday, 7 days ahead.
            if (daysAhead <= 0)
            {
                daysAhead += 7;
            }
            DateTime next = current.AddDays(daysAhead);
            return next;
        }

        public static DateTime NextMonthNth(this DateTime current, DayOfWeek dayOfWeek, int nth)
        {
            DateTime ddate = current; //return value
            // AddMonths may clamp the day, for example 31 January to the end of February, but
            // First resets to the 1st before the day is used.
            DateTime checkMonth = current.AddMonths(1);
            Boolean found = false;
            while (found == false)
            {
                ddate = First(checkMonth, dayOfWeek);

                // ddate already falls on dayOfWeek, so each Next adds exactly 7 days; an nth of 1
                // or less keeps the first occurrence.
                for (int i = 1; i < nth; i++)
                {
                    ddate = Next(ddate, dayOfWeek);
                }

                // A fifth Friday in a month with only four spills into the next month, so that
                // month is skipped and the search repeats; the loop ends only when a month holds
                // the nth occurrence.
                if (ddate.Month != checkMonth.Month) //nth is too high, move onto next month
                {
                    checkMonth = checkMonth.AddMonths(1);
                }
                else
                {
                    found = true;
                }
            }

            return ddate;
        }
    }
}
