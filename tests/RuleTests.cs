/*
 * Checks, each on a fresh Station, the rules the jobs rely on: past start times are dropped on
 * load and on save, a series' showings cycle through its episodes, date browsing cannot go before
 * today, deleting a movie shifts later ids and their showings, and only a movie can be added to a
 * series.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine.UI;
using Xunit;

// The rules that the jobs rest on.
public class RuleTests
{
    [Fact]
    public void PastShowingsAreNeitherLoadedNorSaved()
    {
        using var station = new Station();
        Station.Library(new[] { "Cats", "Dogs" });
        long past = DateTime.Now.AddMinutes(-5).ToBinary(), future = DateTime.Now.AddMinutes(5).ToBinary();
        // Cats has a past and a future time, and Dogs only a past one.
        File.WriteAllText("Movie Data/Schedule.txt", past + "," + future + ",\r" + past + ",\r");
        station.Start();

        // Loading keeps one time for Cats and none for Dogs.
        Assert.Equal(new[] { 1, 0 }, station.scene.tvPlayer.schedule.startTimes.Select(times => times.Count));
        // A past time added in memory must also be left out when saving.
        station.scene.tvPlayer.schedule.startTimes[1].Add(past);
        station.scene.tvPlayer.SaveSchedule();
        Assert.Equal(future + ",\r\r", Station.Data("Schedule.txt"));
    }

    [Fact]
    public void ASeriesLaterShowingsTakeTheNextEpisodesAndWrapAround()
    {
        using var station = new Station();
        // The series stands at index 1 and holds Pilot (3 seconds) and Finale (4 seconds).
        Station.Library(new[] { "Pilot", "Finale" }, "Pets\r1\r0,1");
        DateTime tomorrow = DateTime.Today.AddDays(1);
        File.WriteAllText("Movie Data/SeriesSchedule.txt", string.Join(",", new[] { 9, 10, 11 }.Select(h => tomorrow.AddHours(h).ToBinary())) + ",\r");
        station.Start();
        station.Do("click LPanel/TVSchedule/DayUp");

        // The three showings at 9, 10 and 11 take episodes 1, 0 and 1. Each later showing takes
        // the next episode, wrapping to 0 after the last.
        Assert.Equal(new[] { "Pets - Episode: 1 | 4.0s", "Pets - Episode: 0 | 3.0s", "Pets - Episode: 1 | 4.0s" },
            Station.Rows(station.scene.tvSchedule.content).Select(row => row.Split(" | ")).Select(parts => parts[0] + " | " + parts[2]));
    }

    [Fact]
    public void BrowsingBackStopsAtToday()
    {
        using var station = new Station();
        station.Start();
        // The second DayDown would go to yesterday, so the view stays on today.
        station.Do("click LPanel/TVSchedule/DayUp", "click LPanel/TVSchedule/DayDown", "click LPanel/TVSchedule/DayDown");

        Assert.Equal(DateTime.Today, station.scene.tvSchedule.viewShowDate.Date);
        Assert.Equal(DateTime.Now.Hour.ToString(), station.scene.addShowing.hourField.text);
    }

    [Fact]
    public void RemovingAMovieShiftsTheLaterMoviesAndTheirShowings()
    {
        using var station = new Station();
        Station.Library(new[] { "Cats", "Dogs" });
        long future = DateTime.Now.AddMinutes(5).ToBinary();
        // Cats and Dogs each have one future showing.
        File.WriteAllText("Movie Data/Schedule.txt", future + ",\r" + future + ",\r");
        station.Start();
        // After Cats is deleted, Dogs becomes movie 0 in mdata0.txt, and only its schedule line
        // remains.
        station.Do("click LPanel/AddShowing/Content/0/Delete");

        Assert.Equal("Dogs", station.scene.tvPlayer.movies.Single().movieName);
        Assert.Equal(future + ",\r", Station.Data("Schedule.txt"));
        Assert.False(File.Exists("Movie Data/mdata1.txt"));
    }

    [Fact]
    public void OnlyAMovieCanBeAddedToTheSelectedSeries()
    {
        using var station = new Station();
        // Two empty series come first, so the rows are Pets, Birds, Cats and Dogs.
        Station.Library(new[] { "Cats", "Dogs" }, "Pets\r0\r", "Birds\r0\r");
        station.Start();
        // Birds ends up selected, but a series row is not a movie. The inventory's first child
        // button stays non-interactable, and Birds's file is unchanged.
        station.Do("click LPanel/AddShowing/Content/0", "click LPanel/AddShowing/Content/1", "click LPanel/SeriesInventory/Add");
        Assert.False(station.scene.seriesInventory.transform.GetChild(0).GetComponent<Button>().interactable);
        Assert.Equal("Birds\r0\r", Station.Data("s-0001.txt"));

        // Row 3 is Dogs (movie 1), which is a movie, so it joins Birds.
        station.Do("click LPanel/AddShowing/Content/3", "click LPanel/SeriesInventory/Add");
        Assert.Equal("Birds\r0\r1", Station.Data("s-0001.txt"));
        Assert.Equal(new[] { "1 Dogs" }, Station.Rows(station.scene.seriesInventory.content));
    }
}
