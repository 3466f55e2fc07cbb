/*
 * Runs a scheduled TV channel: it keeps movies and series in memory, persists them as text files
 * under "Movie Data", and plays whichever scheduled showing has come due. Start loads movies, then
 * series, then both schedules, and that order matters because each schedule row is matched by
 * position to a movie or a series. Each frame, Update either looks for a due start time to play
 * (TimeToPlay) or, while playing, checks whether to stop (TimeToStop). The outer lists in
 * schedule.startTimes and seriesSchedule.startTimes must stay the same length and order as movies
 * and series, so every add, remove and load keeps them in step.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Video;
using System.IO;
using System;

public class TVPlayer : MonoBehaviour
{
    public Slider volumeSlider;
    //Video part
    public List<MovieData> movies = new List<MovieData>();

    /// <summary>
    /// Row i of seriesSchedule.startTimes holds the start times of series[i].
    /// </summary>
    public List<TVSeries> series = new List<TVSeries>();

    public MovieData movieData;//Data to be displayed in the input fields
    public string videoURL;
    public VideoPlayer videoPlayer;//The objects containing the video player code

    public bool isStarted;
    /// <summary>
    /// Starts true and is cleared by the first showing that plays; the series branch of TimeToPlay
    /// then sets the slider through the delayed LateSound.
    /// </summary>
    bool isFirstTime;

    //indexes
    public int movieIndex;

    public ScheduleList schedule = new ScheduleList();
    public ScheduleList seriesSchedule = new ScheduleList();
    public TVSchedule tvschedule;
    public SeriesInventory seriesInventory;
    public AddShowing addShowing;
    public MenuCanvas menuCanvas;

    // Start is called before the first frame update
    void Start()
    {
        GameObject cameraToLookAt = GameObject.Find("Main Camera");
        // The VideoPlayer is created here at runtime on the Main Camera rather than assigned in
        // the inspector.
        videoPlayer = cameraToLookAt.AddComponent<VideoPlayer>();//add video player as a component to the camera

        // Gives SeriesContainer a static reference to this player.
        SeriesContainer.player = gameObject.GetComponent<TVPlayer>();

        LoadMovies();

        movieIndex = 0;//reset index to 0
        isFirstTime = true;

        // When a video reaches its end the menu comes back and isStarted is cleared, so Update
        // resumes polling for the next showing.
        videoPlayer.loopPointReached += EndReached;
    }

    void EndReached(UnityEngine.Video.VideoPlayer vp)
    {
        menuCanvas.gameObject.SetActive(true);
        isStarted = false;
    }

    // Update is called once per frame
    void Update()
    {
        // While playing, only stop checks run; while idle, the menu is kept visible until a
        // showing starts.
        if (isStarted)
        {
            if (TimeToStop())
            {
                isStarted = false;
                videoPlayer.Stop();
            }
        }
        else
        {
            if (!menuCanvas.gameObject.activeSelf)
                menuCanvas.gameObject.SetActive(true);

            if (TimeToPlay())
                menuCanvas.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Returns true as soon as any stored movie or series start time, read as DateTime.ToBinary
    /// values, lies in the past. TimeToPlay removes each time it plays, so a time that is still in
    /// the past here is one that has not been played yet.
    /// </summary>
    bool TimeToStop()
    {
        foreach (List<long> list in schedule.startTimes)
        {
            foreach (long time in list)
            {
                if (System.DateTime.Now > DateTime.FromBinary(time))
                {
                    return true;
                }
            }
        }
        foreach (List<long> list in seriesSchedule.startTimes)
        {
            foreach (long time in list)
            {
                if (System.DateTime.Now > DateTime.FromBinary(time))
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Reloads the AddShowing inventory one second after it is started.
    /// </summary>
    IEnumerator AddShowingReload()
    {
        yield return new WaitForSeconds(1);
        addShowing.ReloadInventory();
    }

    /// <summary>
    /// Sets the slider to the given movie's stored volume one second after it is started.
    /// </summary>
    IEnumerator LateSound(int seriesEpisodeMovieID)
    {
        yield return new WaitForSeconds(1);

        volumeSlider.value = movies[seriesEpisodeMovieID].volume;
    }

    /// <summary>
    /// Looks for the first start time that has passed, movies before series, starts it and returns
    /// true. movieIndex counts rows, so when a match is found it already equals the movie's
    /// position in movies.
    /// </summary>
    bool TimeToPlay()
    {
        movieIndex = 0;
        foreach (List<long> list in schedule.startTimes)
        {
            foreach (long time in list)
            {
                if (System.DateTime.Now > DateTime.FromBinary(time))
                {
                    videoPlayer.url = movieData.url = movies[movieIndex].url;//give the url of the scheduled movie
                    videoPlayer.SetDirectAudioVolume(0, movies[movieIndex].volume);

                    if (isFirstTime)
                        isFirstTime = false;

                    volumeSlider.value = movies[movieIndex].volume;
                    movieData.volume = movies[movieIndex].volume;
                    movieData.movieName = movies[movieIndex].movieName;

                    videoPlayer.aspectRatio = VideoAspectRatio.FitHorizontally;

                    // The time is removed while its list is being enumerated; the returns just
                    // below leave both loops before they step again.
                    list.Remove(time);
                    tvschedule.ResetContent();
                    addShowing.ReloadInventory();

                    videoPlayer.Play();
                    isStarted = true;
                }

                if (isStarted)
                    return true;
            }

            if (isStarted)
                return true;

            movieIndex++;
        }

        // x is the series number, parallel to seriesSchedule.startTimes.
        int x = 0;
        foreach (List<long> list in seriesSchedule.startTimes)
        {
            foreach (long time in list)
            {
                if (System.DateTime.Now > DateTime.FromBinary(time))
                {
                    // A series with no episodes only consumes the due time: it is removed and
                    // isStarted is set without playing anything.
                    if (series[x].seriesMovieIndex.Count > 0)
                    {
                        // The episode played is the series' saved position, mapped through
                        // seriesMovieIndex to a movie index.
                        movieIndex = series[x].seriesMovieIndex[series[x].index];
                        movieData.url = videoPlayer.url = movies[movieIndex].url;//give the url of the current episode
                        videoPlayer.SetDirectAudioVolume(0, movies[movieIndex].volume);

                        if (isFirstTime)
                        {
                            isFirstTime = false;
                            StartCoroutine(LateSound(movieIndex));
                        }
                        else
                            volumeSlider.value = movies[movieIndex].volume;

                        movieData.volume = movies[movieIndex].volume;
                        movieData.movieName = movies[movieIndex].movieName;

                        videoPlayer.aspectRatio = VideoAspectRatio.FitHorizontally;

                        // Moves the series on to its next episode; SaveSeries below writes the new
                        // position to disk.
                        series[x].Index();

                        list.Remove(time);
                        tvschedule.ResetContent();
                        addShowing.ReloadInventory();

                        SaveSeries();

                        videoPlayer.Play();
                        isStarted = true;
                    }
                    else
                    {
                        list.Remove(time);
                        tvschedule.ResetContent();
                        isStarted = true;
                    }
                }

                if (isStarted)
                    return true;
            }

            if (isStarted)
                return true;

            x++;
        }
        return false;
    }

    /// <summary>
    /// Applies the volume to audio track 0, stores it on the movie at index and on the display
    /// data, then rewrites that movie's file.
    /// </summary>
    public void SetVolume(float volume, int index)
    {
        videoPlayer.SetDirectAudioVolume(0, volume);
        movieData.volume = movies[index].volume = volume;//set volume on the display
        SaveMovie(index);
    }

    public void SetVolume(float volume)
    {
        SetVolume(volume, movieIndex);
    }

    public void SetVolume()
    {
        SetVolume(volumeSlider.value);
    }

    /// <summary>
    /// Adds one movie, with default volume 1, and a matching empty schedule row. A path ending in
    /// ".mpeg4" is renamed on disk first, so "a/film.mpeg4" becomes "a/film.mp4".
    /// </summary>
    public void LoadMovie(string mname, string mpath, double duration)
    {
        if (mpath.EndsWith(".mpeg4"))
        {
            string newfile = mpath.Substring(0, mpath.LastIndexOf(".")) + ".mp4";

            File.Move(mpath, newfile);
            mpath = newfile;
        }
        movies.Add(ScriptableObject.CreateInstance<MovieData>());

        movies[movies.Count - 1].name = mname;//name it for easier looking in the inspector
        movies[movies.Count - 1].movieName = mname;//default name
        movies[movies.Count - 1].url = mpath;//default url
        movies[movies.Count - 1].volume = 1;//default volume
        movies[movies.Count - 1].duration = duration;

        schedule.startTimes.Add(new List<long>());
    }

    /// <summary>
    /// Reads mdata0.txt, mdata1.txt and so on as JSON until a number is missing, so a gap in the
    /// numbering ends loading there.
    /// </summary>
    public void LoadMovies()
    {
        int x = 0;
        string filePath = "Movie Data/mdata" + x + ".txt";
        while (File.Exists(filePath))
        {
            mData dat = JsonUtility.FromJson<mData>(File.ReadAllText(filePath));

            movies.Add(ScriptableObject.CreateInstance<MovieData>());
            movies[x].movieName = dat.movieName;
            movies[x].name = dat.movieName;
            movies[x].volume = dat.volume;
            movies[x].url = dat.url;
            movies[x].duration = dat.duration;

            schedule.startTimes.Add(new List<long>());

            x++;
            filePath = "Movie Data/mdata" + x + ".txt";
        }

        LoadSeries();
        LoadSchedule();
        LoadSeriesSchedule();
    }

    /// <summary>
    /// Inserts the time and re-sorts the row so each row stays in ascending order.
    /// </summary>
    public void Schedule(int index, long time)
    {
        schedule.startTimes[index].Add(time);
        schedule.startTimes[index].Sort();
    }

    /// <summary>
    /// Times are dropped for a series that has no episodes.
    /// </summary>
    public void SeriesSchedule(int index, long time)
    {
        if (series[index].seriesMovieIndex.Count > 0)
        {
            seriesSchedule.startTimes[index].Add(time);
            seriesSchedule.startTimes[index].Sort();
        }
    }

    /// <summary>
    /// Rewriting all series files shifts the later ones down a number, leaving one surplus file at
    /// the old last number, series.Count after removal, which is then deleted. The series schedule
    /// file is rewritten so its rows keep matching the series order.
    /// </summary>
    public void RemoveSeries(int removeIndex)
    {
        seriesSchedule.startTimes.RemoveAt(removeIndex);
        series.Remove(series[removeIndex]);

        SaveSeries();
        RemoveSeriesFile(series.Count);
        SaveSeriesSchedule();

        tvschedule.ResetContent();
        addShowing.ReloadInventory();
    }

    /// <summary>
    /// Episode indexes in every series above the removed movie are lowered by one, so they still
    /// point at the same movies. Example: removing movie 2 turns an episode list 1,3,4 into 1,2,3.
    /// Files are then rewritten as mdata0..n-1 and the old last file, mdataN, is deleted.
    /// </summary>
    public void RemoveMovie(int removeIndex)
    {
        schedule.startTimes.RemoveAt(removeIndex);
        movies.Remove(movies[removeIndex]);
        foreach (TVSeries ser in series)
        {
            for (int i = 0; i < ser.seriesMovieIndex.Count; i++)
            {
                if (ser.seriesMovieIndex[i] > removeIndex)
                    ser.seriesMovieIndex[i]--;
            }
        }

        SaveMovies();
        RemoveMovieFile(movies.Count);
        SaveSchedule();

        tvschedule.ResetContent();
        addShowing.ReloadInventory();
    }

    public void RemoveSeriesFile(int mfileIndex)
    {
        string filePath = "Movie Data/s-" + mfileIndex.ToString("0000") + ".txt";
        if (File.Exists(filePath))
        {
            File.Delete(filePath);
        }
    }

    public void RemoveMovieFile(int mfileIndex)
    {
        string filePath = "Movie Data/mdata" + mfileIndex + ".txt";
        if (File.Exists(filePath))
        {
            File.Delete(filePath);
        }
    }

    public void SaveMovie(int index)
    {
        string filePath = "Movie Data/mdata" + index + ".txt";
        StreamWriter writer = new StreamWriter(filePath, false);
        writer.Write(movies[index].Save());
        writer.Close();
    }

    public void SaveMovies()
    {
        int x = 0;
        foreach (MovieData mov in movies)
        {
            SaveMovie(x);
            x++;
        }

        SaveSeries();
    }

    /// <summary>
    /// Writes one row per movie, ending in "\r", of comma-terminated times; only times still in the
    /// future are written, so past showings are dropped on save.
    /// </summary>
    public void SaveSchedule()
    {
        string filePath = "Movie Data/Schedule.txt";
        string content = "";

        foreach (List<long> list in schedule.startTimes)
        {
            foreach (long time in list)
            {
                if (System.DateTime.Now < DateTime.FromBinary(time))
                {
                    content += time.ToString() + ",";
                }
            }
            content += "\r";
        }
        File.WriteAllText(filePath, content);
    }

    public void SaveSeriesSchedule()
    {
        string filePath = "Movie Data/SeriesSchedule.txt";
        string content = "";

        foreach (List<long> list in seriesSchedule.startTimes)
        {
            foreach (long time in list)
            {
                if (System.DateTime.Now < DateTime.FromBinary(time))
                {
                    content += time.ToString() + ",";
                }
            }
            content += "\r";
        }
        File.WriteAllText(filePath, content);
    }

    /// <summary>
    /// Row x of the file goes to movie x; empty pieces left by the trailing commas are skipped, and
    /// times already past are not loaded. The file must exist, as File.ReadAllText is called
    /// without a check.
    /// </summary>
    public void LoadSchedule()
    {
        string filePath = "Movie Data/Schedule.txt";
        var listText = File.ReadAllText(filePath).Split("\r");

        int x = 0;
        foreach (string rowS in listText)
        {
            var rowText = rowS.Split(",");
            foreach (string time in rowText)
            {
                if (time.Length > 0)
                {
                    if (DateTime.FromBinary(long.Parse(time)) > System.DateTime.Now)
                    {
                        Schedule(x, long.Parse(time));
                    }
                }
            }
            x++;
        }
    }

    /// <summary>
    /// Same format as LoadSchedule, with rows matched to series by position; SeriesSchedule drops
    /// the times of series that have no episodes.
    /// </summary>
    public void LoadSeriesSchedule()
    {
        string filePath = "Movie Data/SeriesSchedule.txt";
        var listText = File.ReadAllText(filePath).Split("\r");

        int x = 0;
        foreach (string rowS in listText)
        {
            var rowText = rowS.Split(",");
            foreach (string time in rowText)
            {
                if (time.Length > 0)
                {
                    if (DateTime.FromBinary(long.Parse(time)) > System.DateTime.Now)
                    {
                        SeriesSchedule(x, long.Parse(time));
                    }
                }
            }
            x++;
        }
    }

    /// <summary>
    /// True when any series lists the given movie index as an episode.
    /// </summary>
    public bool MovieInSeries(int movie)
    {
        if (series.Count > 0)
        {
            foreach (TVSeries ser in series)
            {
                if(ser.seriesMovieIndex.Count>0)
                foreach (int index in ser.seriesMovieIndex)
                {
                    if (index == movie)
                    {
                            return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Writes series s as "s-" plus a four-digit number, so series 3 goes to "s-0003.txt"; an index
    /// past the end is ignored.
    /// </summary>
    public void SaveSeries(int s)
    {
        if (s <= series.Count - 1)
        {
            string filePath = "Movie Data/s-" + s.ToString("0000") + ".txt";
            File.WriteAllText(filePath, series[s].Save());
        }
    }

    public void SaveSeries()
    {
        int x = 0;
        foreach (TVSeries s in series)
        {
            SaveSeries(x);
            x++;
        }
    }

    /// <summary>
    /// After 0.2 seconds, clicks the AddShowing child whose position equals the new series' index.
    /// </summary>
    IEnumerator SelectAfterCreateSeries()
    {
        yield return new WaitForSeconds(0.2f);

        addShowing.content.GetChild(series.Count - 1).GetComponent<MovieContainer>().Clicked(1);
    }

    /// <summary>
    /// An empty name field creates nothing. A new series starts at episode 0 with no episodes.
    /// </summary>
    public void CreateSeries()
    {
        if (seriesInventory.SeriesNameField.text != "")
        {
            CreateSeries(seriesInventory.SeriesNameField.text, 0, new string[0]);

            SaveSeries();
            SaveSeriesSchedule();

            addShowing.ReloadInventory();
            StartCoroutine(SelectAfterCreateSeries());

            seriesInventory.SeriesNameField.text = "";
        }
    }

    /// <summary>
    /// Adds the series with a matching empty schedule row. Entries in movs that do not parse as
    /// integers are skipped, so the single empty string read from an empty episode row gives an
    /// empty list.
    /// </summary>
    public void CreateSeries(string sname, int sindex, string[] movs)
    {
        series.Add(new TVSeries());
        seriesSchedule.startTimes.Add(new List<long>());

        series[series.Count - 1].seriesName = sname;
        series[series.Count - 1].index = sindex;
        series[series.Count - 1].seriesMovieIndex = new List<int>();

        if (movs.Length > 0)
        {
            foreach (string i in movs)
            {
                int j;

                if (int.TryParse(i, out j))
                {
                    series[series.Count - 1].seriesMovieIndex.Add(j);
                }
            }
        }
    }

    /// <summary>
    /// A file holds three "\r"-separated rows: name, current episode position, comma-separated
    /// movie indexes.
    /// </summary>
    public void LoadSeries(string path)
    {
        if (File.Exists(path))
        {
            string[] rows = File.ReadAllText(path).Split('\r');

            string name = rows[0];
            int index = int.Parse(rows[1]);
            string[] movies = rows[2].Split(",");

            CreateSeries(name, index, movies);
        }
    }

    public void LoadSeries()
    {
        int x = 0;
        string filePath = "Movie Data/s-" + x.ToString("0000") + ".txt";
        while (File.Exists(filePath))
        {
            LoadSeries(filePath);
            x++;
            filePath = "Movie Data/s-" + x.ToString("0000") + ".txt";
        }
    }

    /// <summary>
    /// Predicts which episode position plays at time: the saved position plus one for each
    /// scheduled time of that series earlier than time, wrapped by the episode count. Example:
    /// position 2, 3 episodes, two earlier times gives 4, which wraps to 1.
    /// </summary>
    public int ReturnSeriesIndex(int ser, DateTime time)
    {
        int index = series[ser].index;
        foreach(long eppTime in seriesSchedule.startTimes[ser])
        {
            if (time > DateTime.FromBinary(eppTime))
                index++;
        }

        while (index >= series[ser].seriesMovieIndex.Count)
            index -= series[ser].seriesMovieIndex.Count;

        return index;
    }
}

/// <summary>
/// One series: a name, the position of the next episode to play, and episode movie indexes in play
/// order.
/// </summary>
public class TVSeries {
    public string seriesName;
    public int index;
    public List<int> seriesMovieIndex;

    public string Save()
    {
        // Example output: "News\r2\r4,7,9", with commas only between indexes.
        string content = seriesName + "\r" + index.ToString() + "\r";

        int x = 0;
        foreach (int i in seriesMovieIndex)
        {
            content += i.ToString();

            if (x < seriesMovieIndex.Count - 1)
                content += ",";

            x++;
        }

        return content;
    }

    public void AddMovie(int movie)
    {
        seriesMovieIndex.Add(movie);
    }

    public void AddMovie(int movie, int position)
    {
        seriesMovieIndex.Insert(position, movie);
    }

    /// <summary>
    /// Advances to the next episode and wraps to 0 after the last; with 3 episodes, position 2 goes
    /// to 0.
    /// </summary>
    public void Index()
    {
        index++;
        if(index>=seriesMovieIndex.Count)
        {
            index = 0;
        }
    }
}

/// <summary>
/// The outer list is parallel to movies or to series; each inner list holds ToBinary start times.
/// </summary>
[Serializable]
public class ScheduleList
{
    public List<List<long>> startTimes = new List<List<long>>();
}
