/*
 * Extension and helper methods on DateTime: business-day arithmetic that skips Saturdays and
 * Sundays, and conversion to and from packed yyyymmdd and hhmmss integers. The Int* decoders split
 * the number with integer division, so an out-of-range part such as month 13 makes the DateTime
 * constructor throw.
 */
using System;

namespace Branelix.Auxiliary
{
	public static class DateTimeFormat
	{
        /// <summary>
        /// Добавить указанное кол-во рабочих дней
        /// </summary>
        public static DateTime AddBusinessDays(this DateTime startDate, int businessDays)
        {
            var direction = Math.Sign(businessDays);

            // A weekend start is first moved onto the nearest weekday in the direction of travel,
            // and that move counts as one business day. Saturday plus one therefore lands on
            // Monday.
            if (direction == 1)
            {
                if (startDate.DayOfWeek == DayOfWeek.Saturday)
                {
                    startDate = startDate.AddDays(2);
                    businessDays--;
                }
                else if (startDate.DayOfWeek == DayOfWeek.Sunday)
                {
                    startDate = startDate.AddDays(1);
                    businessDays--;
                }

            }
            else
            {
                // Zero also takes this branch. A weekend start then moves back to Friday, and
                // because direction is 0, that Friday is returned.
                if (startDate.DayOfWeek == DayOfWeek.Saturday)
                {
                    startDate = startDate.AddDays(-1);
                    businessDays++;
                }
                else if (startDate.DayOfWeek == DayOfWeek.Sunday)
                {
                    startDate = startDate.AddDays(-2);
                    businessDays++;
                }

            }
            var dayOfWeek = (int)startDate.DayOfWeek;
            var fullWeekCount = Math.Abs(businessDays / 5);
            var reminderDays = Math.Abs(businessDays % 5);

            // Adds the skipped weekend when the leftover days cross it; dayOfWeek is 1 (Monday) to
            // 5 here. Thursday + 3: 3 + 4 = 7 > 5, so 5 calendar days, giving Tuesday. Tuesday -
            // 2: 2 >= 2, so 4 days back, giving Friday.
            if ((direction == 1 && reminderDays + dayOfWeek > 5) || (direction == -1 && reminderDays >= dayOfWeek))
            {
                reminderDays += 2;
            }

            var totalDays = fullWeekCount * 7 + reminderDays;
            return startDate.AddDays(totalDays * direction);
        }

		public static int ToZalsazoDate(this DateTime d)
		{
			return DateToInt(d);
		}
		public static DateTime IntToDate(int iDate)
		{
			int year = iDate / 10000;
			int month = (iDate - year * 10000) / 100;
			int day = iDate - year * 10000 - month * 100;
			return new DateTime(year, month, day);
		}
		public static int DateToInt(DateTime d)
		{
			return d.Year * 10000 + d.Month * 100 + d.Day;
		}
		public static int TimeToInt(DateTime T)
		{
			return T.Hour * 10000 + T.Minute * 100 + T.Second;
		}
		public static DateTime IntToTime(int iTime)
		{
			int hour = iTime / 10000;
			int min = (iTime - hour * 10000) / 100;
			int sec = iTime - hour * 10000 - min * 100;
			return new DateTime(2000, 1, 1, hour, min, sec);
		}
		/// <summary>
		/// The sign of itAdd picks add or subtract, and its absolute value must itself be a valid
		/// hhmmss. Only the time part is kept, so the result wraps past midnight: AddTime(233000,
		/// 10000) gives 3000.
		/// </summary>
		public static int AddTime(int itBase, int itAdd)
		{
			DateTime dt = IntToTime(itBase);
			DateTime dtAdd = IntToTime(itAdd > 0 ? itAdd : -itAdd);
			TimeSpan ts = new TimeSpan(0, dtAdd.Hour, dtAdd.Minute, dtAdd.Second);
			dt = itAdd > 0 ? dt.Add(ts) : dt.Subtract(ts);
			return TimeToInt(dt);
		}
		public static DateTime IntToDateTime(int iDate, int iTime)
		{
			int year = iDate / 10000;
			int month = (iDate - year * 10000) / 100;
			int day = iDate - year * 10000 - month * 100;
			int hour = iTime / 10000;
			int min = (iTime - hour * 10000) / 100;
			int sec = iTime - hour * 10000 - min * 100;
			return new DateTime(year, month, day, hour, min, sec);
		}
	}
}
