/*
 * Converts between DateTime and packed integers: a date as yyyymmdd, a time as hhmmss, and a long
 * holding both as yyyymmddhhmmss. ZalsazoDateTime stores the two int parts of one instant for
 * ordering comparisons. GetDateTimeFromZalsazoTime decodes what GetZalsazoDate and GetZalsazoTime
 * produce.
 */
using System;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Branelix.Auxiliary
{
    public class ZalsazoDateTime
    {

        public ZalsazoDateTime(DateTime datetime)
        {
            Date = DateConverter.GetZalsazoDate(datetime);
            Time = DateConverter.GetZalsazoTime(datetime);
            // Millisecond divided by 100, so this holds tenths of a second from 0 through 9. The
            // comparison operators do not look at it.
            Microseconds = datetime.Millisecond / 100;
        }

        public int Date { get; private set; }
        public int Time { get; private set; }
        public int Microseconds { get; private set; }

        /// <summary>
        /// True, если первая дата меньше второй
        /// </summary>
        public static bool operator <(ZalsazoDateTime d1, ZalsazoDateTime d2)
        {
            // Compares Date first, then Time. Both pack larger units into higher digits, so
            // numeric order matches calendar order.
            return d1.Date < d2.Date || (d1.Date == d2.Date && d1.Time < d2.Time);
        }

        /// <summary>
        /// True, если первая дата больше второй
        /// </summary>
        public static bool operator >(ZalsazoDateTime d1, ZalsazoDateTime d2)
        {
            return d1.Date > d2.Date || (d1.Date == d2.Date && d1.Time > d2.Time);
        }

    }

    public static class DateConverter
    {
        public static long DateToIntLong(DateTime dateDate)
        {
            long result;

            // Year is multiplied by a long literal, which makes the whole sum long. The other
            // products stay within int range, the largest being 12 * 100000000.
            result = dateDate.Day * 1000000 +
                        dateDate.Month * 100000000 +
                        dateDate.Year * 10000000000 +
                        dateDate.Hour * 10000 +
                        dateDate.Minute * 100 +
                        dateDate.Second;

            return result;
        }

        public static DateTime AddMiliSeconds(string date, string time, string miliseconds, long interval)
        {
            int year = int.Parse(date.Substring(0, 4));
            int month = int.Parse(date.Substring(4, 2));
            int day = int.Parse(date.Substring(6, 2));

            int dif = time.Length;
            string time2 = time;
            // Left-pads the time with zeros to six digits, so "93015" reads as 09:30:15.
            while (dif < 6)
            {
                time2 = "0" + time2;
                dif++;
            }

            int hour = int.Parse(time2.Substring(0, 2));
            int min = int.Parse(time2.Substring(2, 2));
            int sec = int.Parse(time2.Substring(4, 2));
            // The millisecond string becomes the millisecond component. A negative interval moves
            // the result back in time.
            return new DateTime(year, month, day, hour, min, sec, int.Parse(miliseconds)).AddMilliseconds(interval);
        }

        public static DateTime GetDateTimeFromZalsazoTime(int date, int time)
        {
            return new DateTime((int)(date / 10000.0), (int)(date / 100.0) % 100, date % 100, (int)(time / 10000.0), (int)(time / 100.0) % 100, time % 100);
        }

        public static int GetZalsazoTime(DateTime datetime)
        {
            return datetime.Hour * 10000 + datetime.Minute * 100 + datetime.Second;
        }

        public static int GetZalsazoDate(DateTime datetime)
        {
            return datetime.Year * 10000 + datetime.Month * 100 + datetime.Day;
        }

        public static string ZalsazoDateTimeToString(string dateString)
        {
            return dateString;
        }
    }
}
