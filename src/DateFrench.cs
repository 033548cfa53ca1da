/*
 * Builds the French date by indexing the day names with DayOfWeek, which counts from Sunday as 0,
 * and the month names with Month - 1.
 */
using System;

/// <summary>
/// French long dates, e.g. "lundi 14 décembre 2026".
/// </summary>
public static class DateFrench
{
    static readonly string[] days = { "dimanche", "lundi", "mardi", "mercredi", "jeudi", "vendredi", "samedi" };
    static readonly string[] months = { "janvier", "février", "mars", "avril", "mai", "juin", "juillet", "août", "septembre", "octobre", "novembre", "décembre" };

    public static string ConvertDateToString(DateTime date)
    {
        return days[(int)date.DayOfWeek] + " " + date.Day + " " + months[date.Month - 1] + " " + date.Year;
    }
}
