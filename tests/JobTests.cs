/*
 * Covers one job per test. Each test makes a fresh Station (its own temp folder, disposed by
 * using) and seeds Movie Data with movies, series and schedules. It then drives the scene with
 * typed lines such as "click path", "type path text", "key name", "slide path value" and "wait
 * seconds", and checks both the UI rows and the files written back. A seeded movie with index i
 * lasts 3 + i seconds. Start times are DateTime.ToBinary values taken from the real clock, so a
 * showing is due only if its time is at or before now.
 */
using System;
using System.IO;
using System.Linq;
using SimpleFileBrowser;
using UnityEngine;
using Xunit;

// One test a job of ../shared/JOBS.md, through the example's scene and typed lines as the start takes them.
public class JobTests
{
    /// <summary>
    /// Gives a start time that many minutes from now, in the number form the schedule files store.
    /// </summary>
    static long InMinutes(double minutes) => DateTime.Now.AddMinutes(minutes).ToBinary();

    [Fact]
    public void J1_StartLoadsTheLibraryAndTheSchedulesAfterASecond()
    {
        using var station = new Station();
        Station.Library(new[] { "Cats", "Dogs", "Pilot" }, "Pets\r0\r2");
        // Schedule.txt holds one '\r'-ended line per movie, each a list of times ending in commas.
        // Here Cats has one showing and Dogs and Pilot have none.
        File.WriteAllText("Movie Data/Schedule.txt", InMinutes(10) + ",\r\r\r");
        File.WriteAllText("Movie Data/SeriesSchedule.txt", InMinutes(20) + ",\r");
        station.Start();

        // Pilot, movie 2, belongs to the series and so has no row of its own. The series row comes
        // first, as "s-0".
        Assert.Equal(new[] { "s-0 | (ep:0) Pets", "0 | Cats", "1 | Dogs" }, Station.Rows(station.scene.addShowing.content));
        string[] showings = Station.Rows(station.scene.tvSchedule.content);
        Assert.Equal(2, showings.Length);
        Assert.StartsWith("Cats | ", showings[0]);
        Assert.StartsWith("Pets - Episode: 0 | ", showings[1]);
        // The series inventory starts empty even though a series exists.
        Assert.Equal(new string[0], Station.Rows(station.scene.seriesInventory.content));
    }

    [Fact]
    public void J2_ImportAddsTheChosenFilesWithTheirDurations()
    {
        using var station = new Station();
        station.Start();
        // The video file's header gives 4 seconds as 400 units at a scale of 100 per second, and
        // that is the duration read back.
        string first = Station.Video("first.mp4", 4);
        string second = Station.Video("second.mpeg4", 75.5);
        station.Do("key o", "click RPanel/Import");
        Assert.True(FileBrowser.IsOpen);
        // This typed line is the load dialog's answer: two full paths joined by '|'.
        station.Do(first + "|" + second);
        station.Run(0.5f);

        Assert.Equal(4, JsonUtility.FromJson<mData>(Station.Data("mdata0.txt")).duration);
        mData imported = JsonUtility.FromJson<mData>(Station.Data("mdata1.txt"));
        Assert.Equal(75.5, imported.duration);
        // The .mpeg4 file is stored under a .mp4 name, and that file must exist on disk.
        Assert.Equal(Path.ChangeExtension(second, ".mp4"), imported.url);
        Assert.True(File.Exists(imported.url));
        Assert.Equal(2, station.scene.addShowing.content.childCount);
        Assert.Contains("Movies", Program.Find("MenuCanvas/Header/Title").GetComponent<TMPro.TextMeshProUGUI>().text);
    }

    [Fact]
    public void J3_InventoryRowsSelectRenameAndDelete()
    {
        using var station = new Station();
        Station.Library(new[] { "Cats", "Dogs", "Birds" }, "Pets\r0\r2");
        station.Start();

        // The rows are s-0, Cats and Dogs, because Birds (movie 2) sits in the series. Row 2 is
        // therefore Dogs, index 1.
        station.Do("click LPanel/AddShowing/Content/2");
        Assert.Equal("1", station.scene.addShowing.indexField.text);
        // The rename typed into Dogs's row must land in mdata1.txt.
        station.Do("click LPanel/AddShowing/Content/2 2", "type LPanel/AddShowing/Content/2/Name/Field Kittens");
        Assert.Equal("Kittens", JsonUtility.FromJson<mData>(Station.Data("mdata1.txt")).movieName);
        station.Do("click LPanel/AddShowing/Content/0");
        Assert.Equal("s-0", station.scene.addShowing.indexField.text);

        // Deleting Cats (movie 0) shifts every later movie down by one. Kittens moves to mdata0,
        // Birds to mdata1, and mdata2.txt goes away. The series' reference to Birds drops from 2
        // to 1.
        station.Do("click LPanel/AddShowing/Content/1/Delete");
        Assert.Equal("Kittens", JsonUtility.FromJson<mData>(Station.Data("mdata0.txt")).movieName);
        Assert.False(File.Exists("Movie Data/mdata2.txt"));
        Assert.Equal("Pets\r0\r1", Station.Data("s-0000.txt"));
        // Once the series is deleted, Birds is no longer in any series and gets its own row again.
        station.Do("click LPanel/AddShowing/Content/0/Delete");
        Assert.False(File.Exists("Movie Data/s-0000.txt"));
        Assert.Equal(new[] { "0 | Kittens", "1 | Birds" }, Station.Rows(station.scene.addShowing.content));
    }

    [Fact]
    public void J4_SaveSchedulesTheSelectedMovieOrSeriesAndMovesTheFieldsToItsEnd()
    {
        using var station = new Station();
        Station.Library(new[] { "Cats", "Dogs" });
        station.Start();
        DateTime start = DateTime.Now.AddHours(2);
        // With no series, row 0 is Cats. Only the date fields are typed; the index comes from the
        // clicked row.
        station.Do("click LPanel/AddShowing/Content/0", "type LPanel/AddShowing/Year " + start.Year,
            "type LPanel/AddShowing/Month " + start.Month, "type LPanel/AddShowing/Day " + start.Day,
            "type LPanel/AddShowing/Hour " + start.Hour, "type LPanel/AddShowing/Minute " + start.Minute,
            "click LPanel/AddShowing/Save");

        Assert.Equal("0", station.scene.addShowing.indexField.text);
        DateTime saved = new DateTime(start.Year, start.Month, start.Day, start.Hour, start.Minute, 0);
        // Seconds are dropped, and only Cats's line gets the time.
        Assert.Equal(saved.ToBinary() + ",\r\r", Station.Data("Schedule.txt"));
        // After saving, the fields move to the showing's end. Cats lasts 3 seconds, so 14:30:00
        // becomes minute 30, second 3.
        Assert.Equal(saved.AddSeconds(3).Minute.ToString(), station.scene.addShowing.minuteField.text);
        Assert.Equal("3", station.scene.addShowing.secondField.text);

        // After the series is created the rows are s-0, Cats and Dogs, so row 2 adds Dogs to it.
        // Only the year is then changed to 2000. That puts the series showing in the past, so it
        // starts at once and is not listed.
        station.Do("type LPanel/SeriesInventory/Name Pets", "click LPanel/SeriesInventory/Create", "wait 0.3",
            "click LPanel/AddShowing/Content/2", "click LPanel/SeriesInventory/Add",
            "click LPanel/AddShowing/Content/0", "type LPanel/AddShowing/Year 2000", "click LPanel/AddShowing/Save");
        Assert.True(station.scene.tvPlayer.isStarted);
        Assert.Equal("Dogs.mp4", Path.GetFileName(station.scene.tvPlayer.videoPlayer.url));
        Assert.Equal(new[] { "Cats" }, Station.Rows(station.scene.tvSchedule.content).Select(r => r.Split(" | ")[0]));
    }

    [Fact]
    public void J5_ClickingAShowingSelectsItAndRemoveTakesItOut()
    {
        using var station = new Station();
        Station.Library(new[] { "Cats", "Dogs" });
        DateTime late = DateTime.Now.AddMinutes(30), early = DateTime.Now.AddMinutes(10);
        // Cats starts late and Dogs early.
        File.WriteAllText("Movie Data/Schedule.txt", late.ToBinary() + ",\r" + early.ToBinary() + ",\r");
        station.Start();

        // Rows are sorted by time, so row 1 is Cats's late showing. Its end, 3 seconds later,
        // fills the fields.
        station.Do("click LPanel/TVSchedule/Content/1");
        Assert.Equal(late.AddSeconds(3).Second.ToString(), station.scene.addShowing.secondField.text);
        station.Do("click LPanel/AddShowing/Remove");

        // Only Cats's line is emptied; Dogs's showing stays.
        Assert.Equal("\r" + early.ToBinary() + ",\r", Station.Data("Schedule.txt"));
        Assert.Equal(new[] { "Dogs" }, Station.Rows(station.scene.tvSchedule.content).Select(r => r.Split(" | ")[0]));
    }

    [Fact]
    public void J6_BrowsingShowsTheDaysShowingsInTimeOrder()
    {
        using var station = new Station();
        Station.Library(new[] { "Cats", "Dogs", "Pilot" }, "Pets\r0\r2");
        DateTime tomorrow = DateTime.Today.AddDays(1);
        File.WriteAllText("Movie Data/Schedule.txt", tomorrow.AddHours(15).ToBinary() + ",\r" + tomorrow.AddHours(9).ToBinary() + ",\r\r");
        File.WriteAllText("Movie Data/SeriesSchedule.txt", tomorrow.AddHours(12).ToBinary() + ",\r");
        station.Start();

        station.Do("click LPanel/TVSchedule/DayUp");
        // The date reads month/day/year without zero padding.
        Assert.Equal(tomorrow.Month + "/" + tomorrow.Day + "/" + tomorrow.Year, station.scene.tvSchedule.dateText.text);
        // Rows come out in time order whatever the file order. Dogs lasts 4 seconds and Pilot, the
        // series' first episode, 5 seconds.
        Assert.Equal(new[]
        {
            "Dogs | " + tomorrow.AddHours(9).ToString("T") + " | 4.0s",
            "Pets - Episode: 0 | " + tomorrow.AddHours(12).ToString("T") + " | 5.0s",
            "Cats | " + tomorrow.AddHours(15).ToString("T") + " | 3.0s",
        }, Station.Rows(station.scene.tvSchedule.content));

        // One month and one year ahead holds no showings.
        station.Do("click LPanel/TVSchedule/MonthUp", "click LPanel/TVSchedule/YearUp");
        Assert.Empty(Station.Rows(station.scene.tvSchedule.content));
        station.Do("click LPanel/TVSchedule/Now");
        // "Now" puts today back into the Add Showing fields.
        Assert.Equal(DateTime.Now.Day.ToString(), station.scene.addShowing.dayField.text);
    }

    [Fact]
    public void J7_ADueShowingPlaysAndTheEndShowsTheIdleMenu()
    {
        using var station = new Station();
        Station.Library(new[] { "Cats", "Dogs", "Pilot", "Finale" }, "Pets\r0\r2,3");
        station.Start(false);
        TVPlayer player = station.scene.tvPlayer;
        // A showing that starts now plays within the next two frames and hides the idle menu.
        player.Schedule(1, DateTime.Now.ToBinary());
        station.Run(0.2f);
        Assert.True(player.videoPlayer.isPlaying);
        Assert.Equal("Dogs.mp4", Path.GetFileName(player.videoPlayer.url));
        Assert.False(station.scene.menuCanvas.gameObject.activeSelf);

        player.movies[2].volume = 0.6f;
        // The series stands at episode 0, which is Pilot (movie 2). Starting it writes Pilot's
        // changed volume to mdata2.txt and moves the series file to episode 1.
        player.SeriesSchedule(0, DateTime.Now.ToBinary());
        station.Run(0.2f);
        Assert.Equal("Pilot.mp4", Path.GetFileName(player.videoPlayer.url));
        Assert.Equal(0.6f, JsonUtility.FromJson<mData>(Station.Data("mdata2.txt")).volume);
        Assert.StartsWith("Pets\r1\r", Station.Data("s-0000.txt"));

        // Pilot lasts 5 seconds, so after 5.5 seconds playback has ended and the idle menu is
        // back.
        station.Run(5.5f);
        Assert.False(player.isStarted);
        Assert.True(station.scene.menuCanvas.gameObject.activeSelf);
    }

    [Fact]
    public void J8_TheSliderSetsThePlayingMoviesVolumeAndCtrlESetsTheSeries()
    {
        using var station = new Station();
        Station.Library(new[] { "Cats", "Dogs", "Pilot" }, "Pets\r0\r1,2");
        station.Start();
        // Dogs and Pilot belong to the series, so row 1 is Cats. The year 2000 makes the showing
        // due at once.
        station.Do("key o", "click LPanel/AddShowing/Content/1", "type LPanel/AddShowing/Year 2000", "click LPanel/AddShowing/Save");
        Assert.Equal("Cats.mp4", Path.GetFileName(station.scene.tvPlayer.videoPlayer.url));

        // The slider changes both the playing movie's saved volume and the volume of audio track
        // 0.
        station.Do("slide RPanel/Volume 0.4");
        Assert.Equal(0.4f, JsonUtility.FromJson<mData>(Station.Data("mdata0.txt")).volume);
        Assert.Equal(0.4f, station.scene.tvPlayer.videoPlayer.GetDirectAudioVolume(0));

        // With the series row selected, ctrl+e writes the slider's volume to every movie in the
        // series, here movies 1 and 2.
        station.Do("click LPanel/AddShowing/Content/0", "slide RPanel/Volume 0.7", "key ctrl+e");
        Assert.Equal(0.7f, JsonUtility.FromJson<mData>(Station.Data("mdata1.txt")).volume);
        Assert.Equal(0.7f, JsonUtility.FromJson<mData>(Station.Data("mdata2.txt")).volume);
    }

    [Fact]
    public void J9_ASeriesIsCreatedFilledReorderedAndEdited()
    {
        using var station = new Station();
        Station.Library(new[] { "Cats", "Dogs", "Birds" });
        station.Start();
        station.Do("type LPanel/SeriesInventory/Name Pets", "click LPanel/SeriesInventory/Create", "wait 0.3");
        Assert.Equal("s-0", station.scene.addShowing.indexField.text);

        // Rows 3, 2 and 1 are Birds, Dogs and Cats, so the series fills in that order as movies 2,
        // 1, 0.
        foreach (int row in new[] { 3, 2, 1 })
            station.Do("click LPanel/AddShowing/Content/" + row, "click LPanel/SeriesInventory/Add");
        Assert.Equal("Pets\r0\r2,1,0", Station.Data("s-0000.txt"));

        // Inventory rows follow the series order: Birds, Dogs, Cats. Up on row 2 swaps Cats with
        // Dogs, giving 2,0,1.
        station.Do("click LPanel/AddShowing/Content/0", "click LPanel/SeriesInventory/Content/2/Up");
        Assert.Equal("Pets\r0\r2,0,1", Station.Data("s-0000.txt"));
        // Down on row 0 then swaps Birds with Cats, giving 0,2,1.
        station.Do("click LPanel/SeriesInventory/Content/0/Down");
        Assert.Equal("Pets\r0\r0,2,1", Station.Data("s-0000.txt"));
        // Row 1 is now Birds (movie 2), so removing it leaves 0,1.
        station.Do("click LPanel/SeriesInventory/Content/1", "click LPanel/SeriesInventory/Remove");
        Assert.Equal("Pets\r0\r0,1", Station.Data("s-0000.txt"));

        station.Do("click LPanel/SeriesInventory/Content/1 2", "type LPanel/SeriesInventory/Content/1/Name/Field Puppies");
        Assert.Equal("Puppies", JsonUtility.FromJson<mData>(Station.Data("mdata1.txt")).movieName);
        Assert.Equal(new[] { "0 Cats", "1 Puppies" }, Station.Rows(station.scene.seriesInventory.content));
    }

    [Fact]
    public void J10_TheIdleMenuPagesThroughMoviesThenSeries()
    {
        using var station = new Station();
        Station.Library(new[] { "Cats", "Dogs", "Pilot" }, "Pets\r0\r2");
        station.Start(false);
        station.Run(1);

        string Title() => Program.Find("MenuCanvas/Header/Title").GetComponent<TMPro.TextMeshProUGUI>().text;
        // Each menu row's texts are split apart again and empty ones are dropped.
        string[] Items() => Station.Rows(station.scene.menuCanvas.content).SelectMany(c => c.Split(" | ")).Where(t => t != "").ToArray();
        Assert.Equal("Movies", Title());
        // The Movies page lists only Cats and Dogs; Pilot appears under its series instead.
        Assert.Equal(new[] { "0) Cats", "1) Dogs" }, Items());
        station.Run(30);
        Assert.Equal("Series", Title());
        // After 30 seconds the menu turns to the Series page. The stored episode 0 shows as "ep
        // 1".
        Assert.Equal(new[] { "0) Pets (ep 1) Pilot" }, Items());
    }

    [Fact]
    public void J11_KeysOpenAndCloseThePanelsAndCtrlQQuits()
    {
        using var station = new Station();
        station.Start(false);
        GameObject left = station.scene.tvController.LPanel.gameObject, right = station.scene.tvController.RPanel.gameObject;

        // Space opens the left panel and o opens the right. Escape then closes both, and a second
        // escape opens both again.
        station.Do("key space", "key o");
        Assert.True(left.activeSelf && right.activeSelf);
        station.Do("key escape");
        Assert.False(left.activeSelf || right.activeSelf);
        station.Do("key escape");
        Assert.True(left.activeSelf && right.activeSelf);
        station.Do("key o");
        // The o key must not quit; only ctrl+q sets the quit flag.
        Assert.False(Engine.quitting);
        station.Do("key ctrl+q");
        Assert.True(Engine.quitting);
    }
}
