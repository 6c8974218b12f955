/*
 * Formats dates as text, padding month, day, hour and minute to two digits: getMySQLDate gives
 * year-month-day and getTime gives hours and minutes on a 24-hour clock, e.g. month 3 and day 5
 * become "03" and "05", and 9:07 becomes "09:07".
 */
using System;

namespace es.talsaro.utils.serialize
{
    public class DateTimeUtils
    {
        public static string getMySQLDate(DateTime date)
        {
            // The year is written as is, so years below 1000 give fewer than four digits.
            string value = date.Year.ToString() + "-";

            if (date.Month < 10)
            {
                value += "0";
            }

            value += date.Month.ToString() + "-";

            if (date.Day < 10)
            {
                value += "0";
            }

            value += date.Day.ToString();

            return value;
        }
        public static string getTime(DateTime date)
        {
            string result = "";

            if (date.Hour < 10)
            {
                result += "0";
            }

            result += date.Hour.ToString() + ":";

            if (date.Minute < 10)
            {
                result += "0";
            }

            result += date.Minute.ToString();

            return result;
        }
    }
}
