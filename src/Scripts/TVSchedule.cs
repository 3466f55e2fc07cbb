/*
 * Shows the showings of one viewed day as a list of slots built from a prefab, and lets the user
 * step the viewed date by day, month or year. ResetContent rebuilds the list from the player's
 * movie and series schedules, sorting slots by time; every date change calls it and then copies
 * the date into the AddShowing fields. Each slot's ShowingContainer is filled with its position,
 * its movie or series number, its start time and its duration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class TVSchedule : MonoBehaviour
{
    public TextMeshProUGUI dateText;

    public GameObject slotPrefab;

    public TVPlayer tvPlayer;
    public Transform content;

    /// <summary>
    /// Start of the displayed 24-hour window; it is reset to the current time or zeroed to midnight
    /// when stepping.
    /// </summary>
    public DateTime viewShowDate;

    // Start is called before the first frame update
    void Start()
    {
        viewShowDate = DateTime.Now;
        dateText.text = viewShowDate.Month.ToString() + "/" + viewShowDate.Day.ToString() + "/" + viewShowDate.Year.ToString();

        // Clears the static selection, so no showing is selected on start.
        ShowingContainer.selected = -1;

        // The first fill of the list waits one second.
        StartCoroutine(LateStart());
    }

    /// <summary>
    /// Copies the viewed date and time into the AddShowing fields, with seconds set to 0.
    /// </summary>
    void FillOutTime()
    {
        tvPlayer.addShowing.yearField.text = viewShowDate.Year.ToString();
        tvPlayer.addShowing.monthField.text = viewShowDate.Month.ToString();
        tvPlayer.addShowing.dayField.text = viewShowDate.Day.ToString();
        tvPlayer.addShowing.hourField.text = viewShowDate.Hour.ToString();
        tvPlayer.addShowing.minuteField.text = viewShowDate.Minute.ToString();
        tvPlayer.addShowing.secondField.text = "0";
    }

    /// <summary>
    /// Round-tripping through the short date string drops the time, leaving midnight of the same
    /// day.
    /// </summary>
    void ZeroOutDay()
    {
        viewShowDate = DateTime.Parse(viewShowDate.ToShortDateString());
    }

    /// <summary>
    /// Unlike the step methods, this keeps the current time of day, so earlier showings today fall
    /// outside the window.
    /// </summary>
    public void ChangeViewDateNow()
    {
        ChangeViewDate(DateTime.Now);
        ResetContent();
        FillOutTime();
    }

    /// <summary>
    /// Stepping back is allowed only while the result stays after now. Example: viewing two years
    /// ahead steps back one year; viewing within a year of now jumps to now instead.
    /// </summary>
    public void ChangeViewDateYearDown()
    {
        if (viewShowDate > DateTime.Now.AddYears(1))
        {
            ChangeViewDate(viewShowDate.AddYears(-1));
            ZeroOutDay();
            ResetContent();
            FillOutTime();
        }
        else ChangeViewDateNow();
    }

    public void ChangeViewDateYearUp()
    {
        ChangeViewDate(viewShowDate.AddYears(1));
        ZeroOutDay();
        ResetContent();
        FillOutTime();
    }

    public void ChangeViewDateMonthDown()
    {
        if (viewShowDate > DateTime.Now.AddMonths(1))
        {
            ChangeViewDate(viewShowDate.AddMonths(-1));
            ZeroOutDay();
            ResetContent();
            FillOutTime();
        }
        else ChangeViewDateNow();
    }

    public void ChangeViewDateMonthUp()
    {
        ChangeViewDate(viewShowDate.AddMonths(1));
        ZeroOutDay();
        ResetContent();
        FillOutTime();
    }

    public void ChangeViewDateDayDown()
    {
        if (viewShowDate > DateTime.Now.AddDays(1))
        {
            ChangeViewDate(viewShowDate.AddDays(-1));
            ZeroOutDay();
            ResetContent();
            FillOutTime();
        }
        else ChangeViewDateNow();
    }

    public void ChangeViewDateDayUp()
    {
        ChangeViewDate(viewShowDate.AddDays(1));

        ZeroOutDay();
        ResetContent();
        FillOutTime();
    }

    public void ChangeViewDate(DateTime viewDate)
    {
        viewShowDate = viewDate;
    }

    /// <summary>
    /// Builds the list for the first time one second after Start.
    /// </summary>
    IEnumerator LateStart()
    {
        yield return new WaitForSeconds(1);

        ResetContent();
    }

    /// <summary>
    /// Lists every movie and series start time from viewShowDate up to one day later, both ends
    /// included.
    /// </summary>
    public void ResetContent()
    {
        dateText.text = viewShowDate.Month.ToString()+"/"+ viewShowDate.Day.ToString() + "/" + viewShowDate.Year.ToString();

        // Old slots are destroyed before new ones are built.
        foreach (Transform child in content)
        {
            Destroy(child.gameObject);
        }

        int x = 0;
        List<DateTime> orderList = new List<DateTime>();
        foreach (List<long> list in tvPlayer.schedule.startTimes)
        {
            foreach (long l in list)
            {
                DateTime date = System.DateTime.FromBinary(l);

                if (date <= viewShowDate.AddDays(1) && date >= viewShowDate)
                {
                    GameObject newSlot = Instantiate(slotPrefab);

                    TextMeshProUGUI name = newSlot.transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>();
                    TextMeshProUGUI time = newSlot.transform.GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>();
                    TextMeshProUGUI duration = newSlot.transform.GetChild(1).GetChild(1).GetComponent<TextMeshProUGUI>();

                    newSlot.transform.SetParent(content, false);
                    name.text = tvPlayer.movies[x].movieName;
                    time.text = date.ToString("T");

                    // Seconds are shown in the largest unit that is at least 1, rounded to one
                    // decimal: 5400 s is 1.5 hours, so "1.5h", and 90 s is "1.5m". A duration of 0
                    // leaves the prefab's text unchanged.
                    if (TimeSpan.FromSeconds(tvPlayer.movies[x].duration).TotalHours >= 1)
                        duration.text = (Math.Round(TimeSpan.FromSeconds(tvPlayer.movies[x].duration).TotalHours * 10, 0) * 0.1f).ToString("F1") + "h";
                    else if (TimeSpan.FromSeconds(tvPlayer.movies[x].duration).TotalMinutes >= 1)
                        duration.text = (Math.Round(TimeSpan.FromSeconds(tvPlayer.movies[x].duration).TotalMinutes * 10, 0) * 0.1f).ToString("F1") + "m";
                    else if (TimeSpan.FromSeconds(tvPlayer.movies[x].duration).TotalSeconds > 0)
                        duration.text = (Math.Round(TimeSpan.FromSeconds(tvPlayer.movies[x].duration).TotalSeconds * 10, 0) * 0.1f).ToString("F1") + "s";


                    // Inserts by time: index counts slots already listed that start earlier.
                    // Example: with 9:00 and 14:00 listed, an 11:00 slot gets index 1 and is
                    // placed between them.
                    int index = 0;
                    foreach (DateTime d in orderList)
                    {
                        if (d < date)
                            index++;
                    }
                    orderList.Insert(index, date);
                    newSlot.transform.SetSiblingIndex(index);

                    newSlot.GetComponent<ShowingContainer>().index = index;
                    newSlot.GetComponent<ShowingContainer>().movieIndex = x;
                    newSlot.GetComponent<ShowingContainer>().showtime = date.ToBinary();
                    newSlot.GetComponent<ShowingContainer>().series = false;
                    newSlot.GetComponent<ShowingContainer>().showDuration = tvPlayer.movies[x].duration;
                }
            }

            x++;
        }

        x = 0;
        foreach (List<long> l in tvPlayer.seriesSchedule.startTimes)
        {
            // Sorts this series' start times in place, so they are visited in time order.
            l.Sort();
            foreach (long t in l)
            {
                DateTime date = DateTime.FromBinary(t);

                if (date <= viewShowDate.AddDays(1) && date >= viewShowDate)
                {
                    GameObject newSlot = Instantiate(slotPrefab);

                    TextMeshProUGUI name = newSlot.transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>();
                    TextMeshProUGUI time = newSlot.transform.GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>();
                    TextMeshProUGUI duration = newSlot.transform.GetChild(1).GetChild(1).GetComponent<TextMeshProUGUI>();

                    // The episode shown is the zero-based position ReturnSeriesIndex predicts for
                    // that start time.
                    int ep = tvPlayer.ReturnSeriesIndex(x, DateTime.FromBinary(t));

                    newSlot.transform.SetParent(content, false);
                    name.text = tvPlayer.series[x].seriesName + " - Episode: " + ep;
                    time.text = date.ToString("T");

                    if (TimeSpan.FromSeconds(tvPlayer.movies[tvPlayer.series[x].seriesMovieIndex[ep]].duration).TotalHours >= 1)
                        duration.text = (Math.Round(TimeSpan.FromSeconds(tvPlayer.movies[tvPlayer.series[x].seriesMovieIndex[ep]].duration).TotalHours * 10, 0) * 0.1f).ToString("F1") + "h";
                    else if (TimeSpan.FromSeconds(tvPlayer.movies[tvPlayer.series[x].seriesMovieIndex[ep]].duration).TotalMinutes >= 1)
                        duration.text = (Math.Round(TimeSpan.FromSeconds(tvPlayer.movies[tvPlayer.series[x].seriesMovieIndex[ep]].duration).TotalMinutes * 10, 0) * 0.1f).ToString("F1") + "m";
                    else if (TimeSpan.FromSeconds(tvPlayer.movies[tvPlayer.series[x].seriesMovieIndex[ep]].duration).TotalSeconds > 0)
                        duration.text = (Math.Round(TimeSpan.FromSeconds(tvPlayer.movies[tvPlayer.series[x].seriesMovieIndex[ep]].duration).TotalSeconds * 10, 0) * 0.1f).ToString("F1") + "s";


                    int index = 0;
                    foreach (DateTime d in orderList)
                    {
                        if (d < date)
                            index++;
                    }
                    orderList.Insert(index, date);
                    newSlot.transform.SetSiblingIndex(index);

                    newSlot.GetComponent<ShowingContainer>().index = index;
                    // For series slots, movieIndex holds the series number, not a movie index.
                    newSlot.GetComponent<ShowingContainer>().movieIndex = x;
                    newSlot.GetComponent<ShowingContainer>().showtime = date.ToBinary();
                    newSlot.GetComponent<ShowingContainer>().series = true;
                    newSlot.GetComponent<ShowingContainer>().showDuration = tvPlayer.movies[tvPlayer.series[x].seriesMovieIndex[ep]].duration;
                }
            }

            x++;
        }

        // Sets each slot's index to its final position among content's children.
        foreach (Transform child in content)
        {
            child.GetComponent<ShowingContainer>().index = child.GetSiblingIndex();
        }
    }

    // Update is called once per frame
    void Update()
    {

    }
}
