/*
 * Draws a month as day numbers in a fixed grid of Text labels and lets the user step back and
 * forward one month at a time. Start clears the grid, fills the months name table, sets iMonth to
 * the first day of the current month and draws it. nextMonth and previousMonth move iMonth by one
 * month, rewrite the header from months, clear the grid and redraw it through CreateCalendar. A
 * clicked day is copied into dateLabel together with the header text.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class Calendar : MonoBehaviour
{

    public Text[] dayLabels;
    public string[] months;
    public Text headerLabel;
    public Text dateLabel;
    public GameObject overlay;
    public GameObject display;

    /// <summary>
    /// Zero-based month index, so it starts from 0 to 11; yearCounter starts at 0 and counts wraps,
    /// not a calendar year.
    /// </summary>
    int monthCounter = System.DateTime.Now.Month - 1;
    int yearCounter;

    System.DateTime iMonth;
    System.DateTime curDisplay;

    // Use this for initialization
    void Start()
    {
        clearLabels();
        // The year only feeds the name formatting, but the loop leaves iMonth at December of that
        // year, so iMonth must be set after this call.
        CreateMonths(2014);
        iMonth = new DateTime(System.DateTime.Now.Year, System.DateTime.Now.Month, 1);
        CreateDisplay();
    }


    void CreateMonths(int year)
    {
        months = new string[12];

        for (int x = 0; x < 12; x++)
        {
            iMonth = new DateTime(year, x + 1, 1);
            months[x] = iMonth.ToString("MMMM");
        }

        headerLabel.text = months[System.DateTime.Now.Month - 1] + " " + System.DateTime.Now.Year;
    }

    /// <summary>
    /// Starts at month, which should be the first of a month, and writes one label per day until
    /// the month changes, leaving other labels untouched.
    /// </summary>
    void CreateCalendar(DateTime month)
    {
        curDisplay = month;
        int weekday = GetDays(curDisplay.DayOfWeek);
        int n = 0;

        if (weekday > 0)
        {
            // GetDays returns 1 to 7, so n becomes a Sunday-first column from 0 to 6; a month
            // starting on Wednesday gives 4, so day 1 goes into dayLabels[3].
            n = (weekday - 1);
        }
        else
        {
            n = weekday;
        }


        // The last index written is the start column plus the day count minus one, so a 31-day
        // month starting on Saturday reaches index 36 and dayLabels needs at least 37 entries.
        while (curDisplay.Month == month.Month)
        {
            dayLabels[n].text = curDisplay.Day.ToString();
            curDisplay = curDisplay.AddDays(1.0);
            n++;
        }

    }


    /// <summary>
    /// Maps Sunday to Saturday onto 1 to 7.
    /// </summary>
    int GetDays(DayOfWeek day)
    {
        switch (day)
        {
            case DayOfWeek.Sunday:
                return 1;
            case DayOfWeek.Monday:
                return 2;
            case DayOfWeek.Tuesday:
                return 3;
            case DayOfWeek.Wednesday:
                return 4;
            case DayOfWeek.Thursday:
                return 5;
            case DayOfWeek.Friday:
                return 6;
            case DayOfWeek.Saturday:
                return 7;
            default:
                throw new Exception("Unexpected DayOfWeek: " + day);
        }
    }


    /// <summary>
    /// Wraps the counter from 11 to 0 and carries the year. iMonth advances by one month, so the
    /// grid and the header follow iMonth and not the counters.
    /// </summary>
    public void nextMonth()
    {
        monthCounter++;
        if (monthCounter > 11)
        {
            monthCounter = 0;
            yearCounter++;
        }

        iMonth = iMonth.AddMonths(1);
        headerLabel.text = months[iMonth.Month - 1] + " " + iMonth.Year;

        // CreateCalendar writes only the new month's days, so without clearing, cells outside it
        // would keep the previous month's numbers.
        clearLabels();
        CreateCalendar(iMonth);
    }


    public void previousMonth()
    {
        monthCounter--;
        if (monthCounter < 0)
        {
            monthCounter = 11;
            yearCounter--;
        }
        

        iMonth = iMonth.AddMonths(-1);
        headerLabel.text = months[iMonth.Month - 1] + " " + iMonth.Year;

        clearLabels();
        CreateCalendar(iMonth);
    }


    /// <summary>
    /// Same table as CreateMonths(int) built from a fixed year; it leaves iMonth at December of
    /// that year.
    /// </summary>
    void CreateMonths()
    {
        months = new String[12];
        iMonth = new DateTime(2009, 1, 1);

        for (int x = 0; x < 12; x++)
        {
            iMonth = new DateTime(2009, x + 1, 1);
            months[x] = iMonth.ToString("MMMM");
        }

        headerLabel.text = months[System.DateTime.Now.Month - 1] + " " + System.DateTime.Now.Year;
    }

    /// <summary>
    /// Draws the month held in iMonth at that moment; Start sets iMonth to today's month first.
    /// </summary>
    void CreateDisplay()
    {
        curDisplay = iMonth;
        int weekday = GetDays(curDisplay.DayOfWeek);
        int n = 0;

        if (weekday > 0)
        {
            n = (weekday - 1);
        }
        else
        {
            n = weekday;
        }


        while (curDisplay.Month == iMonth.Month)
        {
            dayLabels[n].text = curDisplay.Day.ToString();
            curDisplay = curDisplay.AddDays(1.0);
            n++;
        }
    }

    /// <summary>
    /// The result is the clicked text, a space and the header, so clicking "12" under a header of
    /// month and year yields "12" followed by that header.
    /// </summary>
    public void CalendarItemClicked(string text, Vector3 objPos)
    {
        dateLabel.text = text + " " + headerLabel.text;
        dateLabel.color = Color.black;
        ClosePopup();
    }

    public void ShowPopup()
    {
        overlay.SetActive(true);
        display.SetActive(true);
    }

    public void ClosePopup()
    {
    }

    /// <summary>
    /// Sets every label to null, which empties the whole grid before a redraw.
    /// </summary>
    private void clearLabels()
    {
        for (int i = 0; i < dayLabels.Length; i++)
            dayLabels[i].text = null;
    }
    /// <summary>
    /// Hides what ShowPopup shows, in reverse order.
    /// </summary>
    private void TurnOff()
    {
        display.SetActive(false);
        overlay.SetActive(false);
    }

}
