/*
 * Connects to Twitch chat over raw IRC and turns chat messages into commands for a TVPlayer.
 * WaitReadStream reads credentials, logs in and joins a channel, then ReadStream polls one line
 * per frame and hands it to ProcessLine, which answers PING and passes each accepted PRIVMSG to
 * the multicast command delegate. Every handler on that delegate sees every message and acts only
 * on its own keyword. A shared canCommand flag acts as a cooldown: handlers that reply or schedule
 * clear it, and Update sets it again after ten connected seconds. Reconnect polls every five
 * seconds and restarts the login when the socket drops.
 */
using System.Net.Sockets;
using System.IO;
using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TwitchStream : MonoBehaviour
{
    public TcpClient client;
    public StreamReader reader;

    public StreamWriter writer;

    public TVPlayer player;

    public string host = "irc.twitch.tv";
    public int port = 6667;

    private bool connected;

    /// <summary>
    /// Multicast delegate: Invoke calls the handlers in the order they were added in Start, all
    /// with the same lowercased message.
    /// </summary>
    public delegate void Command(string user, string message);
    public Command command;

    public float commandTime;

    /// <summary>
    /// Cooldown gate checked in ProcessLine; messages from the configured username pass even while
    /// it is false.
    /// </summary>
    public bool canCommand;

    /// <summary>
    /// Page number for the series listing; each listing shows entries seriesListIndex*10 onward and
    /// then advances or wraps this value.
    /// </summary>
    private int seriesListIndex;

    string username;

    string roomname;

    void Start()
    {
        command += PlayMovie;
        command += ListMovie;
        command += ListCommands;
        command += ChangeVolume;
        command += StopVideo;
        command += PlayEpisode;
        commandTime = 0.0f;
        canCommand = true;
        connected = false;
        seriesListIndex = 0;
        // The login runs as a coroutine so its five-second wait and the connect happen without
        // blocking Start.
        StartCoroutine(WaitReadStream());
    }

    void PlayMovie(string user, string message)
    {
        // Contains matches the keyword anywhere in the message, so "play !play 3" also works; the
        // first token that parses as an in-range, non-series movie index is used.
        if(message.Contains("!play") && !player.isStarted)
        {
            string[] tokens = message.Split(' ');
            foreach (string word in tokens)
            {
                int val;
                if (int.TryParse(word, out val) && val >= 0 && val < player.movies.Count && !player.MovieInSeries(val))
                {
                    canCommand = false;
                    player.Schedule(val, DateTime.Now.ToBinary());
                    return;
                }
            }
        }
    }

    void PlayEpisode(string user, string message)
    {
        // "!ser" also matches "!series". An in-range index schedules that series; otherwise, or
        // while something is playing, the next page of names is posted.
        if (message.Contains("!ser"))
        {
            if (!player.isStarted)
            {
                string[] tokens = message.Split(' ');
                foreach (string word in tokens)
                {
                    int val;
                    if (int.TryParse(word, out val) && val >= 0 && val < player.series.Count)
                    {
                        canCommand = false;
                        player.SeriesSchedule(val, DateTime.Now.ToBinary());
                        return;
                    }
                }
                canCommand = false;
                string displayString = "";
                int j = 0;
                for (int i = seriesListIndex * 10; i < player.series.Count && j < 10; ++j, ++i)
                {
                    displayString += "(Series: " + i + ") " + player.series[i].seriesName + " - ";
                }
                // Paging example with 25 series: page 0 shows 0–9, j=10, 10+10<35 so page 1; page
                // 1 shows 10–19, 10+20<35 so page 2; page 2 shows 20–24, j=5, 5+30<35 fails so it
                // wraps to 0.
                if (j + (seriesListIndex + 1) * 10 < player.series.Count + 10)
                {
                    ++seriesListIndex;
                }
                else
                {
                    seriesListIndex = 0;
                }
                writer.WriteLine("PRIVMSG #" + roomname + " :" + displayString);
                writer.Flush();
            }
            else
            {
                // Same listing as above, reached while playback is running.
                int j = 0;
                canCommand = false;
                string displayString = "";
                for (int i = seriesListIndex * 10; i < player.series.Count && j < 10; ++j, ++i)
                {
                    displayString += "(Series: " + i + ") " + player.series[i].seriesName + " - ";
                }
                if (j + (seriesListIndex + 1) * 10 < player.series.Count + 10)
                {
                    ++seriesListIndex;
                }
                else
                {
                    seriesListIndex = 0;
                }
                writer.WriteLine("PRIVMSG #" + roomname + " :" + displayString);
                writer.Flush();
            }
        }
    }

    void ListMovie(string user, string message)
    {
        if (message.Contains("!list"))
        {
            string[] tokens = message.Split(' ');
            bool negativeListIndex = false;
            bool wrongListIndex = false;

            // Shared by every listing loop below, so entries counted in an earlier loop reduce
            // what later loops add.
            int valsDisplayed = 0;
            foreach (string word in tokens)
            {
                int val;
                if (int.TryParse(word, out val))
                {
                    canCommand = false;
                    string displayString = "";
                    // valsDisplayed <= 10 lets up to eleven entries through, and movies that
                    // belong to a series are skipped without counting. With 30 standalone movies,
                    // "!list 5" lists IDs 5–15.
                    for (int i = val; i < player.movies.Count && (valsDisplayed <= 10 && i >= 0); ++i)
                    {
                        if (!player.MovieInSeries(i))
                        {
                            displayString += "(ID: " + i + ") " + player.movies[i].movieName + " - ";
                            ++valsDisplayed;
                        }
                    }

                    if (val >= 0 && val < player.movies.Count)
                    {
                        writer.WriteLine("PRIVMSG #" + roomname + " :" + displayString);
                        writer.Flush();
                        return;
                    }
                    else if (val < 0)
                    {
                        negativeListIndex = true;
                    }
                    // A negative id also lands here: the loop above stops at once on i >= 0, so
                    // valsDisplayed stays 0 and both flags are set, but the negative branch is
                    // tried first.
                    if (val >= player.movies.Count || valsDisplayed == 0)
                    {
                        wrongListIndex = true;
                    }
                }
            }

            {
                string displayString = "";

                if (negativeListIndex)
                {
                    for (int i = 0; i < player.movies.Count && (valsDisplayed <= 10 && i >= 0); ++i)
                    {
                        if (!player.MovieInSeries(i))
                        {
                            displayString += "(ID: " + i + ") " + player.movies[i].movieName + " - ";
                            ++valsDisplayed;
                        }
                    }
                    if (0 < player.movies.Count && valsDisplayed > 0)
                    {
                        writer.WriteLine("PRIVMSG #" + roomname + " :" + displayString);
                        writer.Flush();
                        return;
                    }
                }

                else if (wrongListIndex)
                {
                    // An id past the end lists the tail instead: with 30 movies, val is 19 and IDs
                    // 19–29 are listed; the bound 10 + val keeps the count check from stopping
                    // early.
                    int val = Mathf.Max(player.movies.Count - 11, 0);
                    for (int i = val; i < player.movies.Count && (valsDisplayed <= 10 + val); ++i)
                    {
                        if (!player.MovieInSeries(i))
                        {
                            displayString += "(ID: " + i + ") " + player.movies[i].movieName + " - ";
                            ++valsDisplayed;
                        }
                    }
                    if (0 < player.movies.Count && valsDisplayed > 0)
                    {
                        writer.WriteLine("PRIVMSG #" + roomname + " :" + displayString);
                        writer.Flush();
                        return;
                    }
                }
            }
            // Reached when the message has no number or when a flagged branch found nothing to
            // show; it lists from ID 0.
            string displayString2 = "";
            for (int i = 0; i < player.movies.Count && (valsDisplayed <= 10 && i >= 0); ++i)
            {
                if (!player.MovieInSeries(i))
                {
                    displayString2 += "(ID: " + i + ") " + player.movies[i].movieName + " - ";
                    ++valsDisplayed;
                }
            }
            if (0 < player.movies.Count && valsDisplayed > 0)
            {
                writer.WriteLine("PRIVMSG #" + roomname + " :" + displayString2);
                writer.Flush();
                return;
            }
        }
        return;
    }

    void ChangeVolume(string user, string message)
    {
        // Only the username read from auth.txt may change volume; the value must lie in 0..1, and
        // the slider is set too so the UI matches.
        if (user == username && message.Contains("!vol"))
        {
            string[] tokens = message.Split(' ');
            foreach (string word in tokens)
            {
                float val;
                if (float.TryParse(word, out val) && val >= 0 && val <= 1)
                {
                    player.SetVolume(val);
                    player.volumeSlider.value = val;
                    return;
                }
            }
        }
    }
    void StopVideo(string user, string message)
    {
        // Owner-only; "!sto" also matches "!stop".
        if(user == username && (message.Contains("!sto") && player.isStarted))
        {
            player.isStarted = false;
            player.videoPlayer.Stop();
        }
    }
    void ListCommands(string user, string message)
    {
        // Exact "!play" with no id is answered with help here, while PlayMovie finds no number and
        // does nothing.
        if(message.Contains("!command") || message.Contains("!help") || message == "!play" || message.Contains("!join"))
        {
            canCommand = false;
            // The reply starts with "<", which ProcessLine skips, so a copy of it seen in chat is
            // not dispatched as a command.
            string serialized = "<\"!play id\" to play a movie example: !play 24> <\"!list id\" list 10 movies starting at id example: !list 10> <\"!series id\" play series episode example: !series 1>";
            writer.WriteLine("PRIVMSG #" + roomname + " :" + serialized);
            writer.Flush();
        }
    }

    IEnumerator Announce()
    {
        yield return new WaitForSeconds(5.0f);

        // Runs five seconds after login starts and posts only if the connect succeeded.
        if (client.Connected)
        {
            string serialized = "TV Station Connected to Twitch";
            writer.WriteLine("PRIVMSG #" + roomname + " :" + serialized);
            writer.Flush();
        }
        
    }

    IEnumerator WaitReadStream()
    {
        yield return new WaitForSeconds(5.0f);
        // Without auth.txt nothing connects and no Reconnect loop is started.
        if (File.Exists("auth.txt")) {
            StartCoroutine(Reconnect());
            StartCoroutine(Announce());
            // Fields are '@'-separated: [0] is sent as NICK, [1] becomes username and USER, [2] is
            // the room to JOIN and reply to, [3] is sent after "oauth:" as PASS.
            var tokens = File.ReadAllText("auth.txt").Split('@');
            username = tokens[1];
            roomname = tokens[2];
            // client is set before the first yield, so the Reconnect started above always finds it
            // when its five-second wait ends.
            client = new TcpClient();
            try
            {
                client.Connect(host, port);
            }
            catch (SocketException)
            {
                // On failure the unconnected client stays in place, and Reconnect sees it as
                // disconnected and retries.
                yield break;
            }
            reader = new StreamReader(client.GetStream());
            writer = new StreamWriter(client.GetStream());

            writer.WriteLine("PASS " + "oauth:" + tokens[3]);
            writer.WriteLine("NICK " + tokens[0]);
            writer.WriteLine("USER " + tokens[1] + " 8 *:" + tokens[1]);
            writer.WriteLine("JOIN #" + tokens[2]);
            writer.Flush();
            StartCoroutine(ReadStream());
        }
    }

    IEnumerator ReadStream()
    {
        // An async read is polled once per frame instead of blocking Unity's main thread; a new
        // read starts only after the previous one completes.
        var line = reader.ReadLineAsync();
        while(client.Connected)
        {
            connected = true;
            if (line.IsCompleted)
            {
                // A null line means the server closed the stream; closing the client ends this
                // loop and lets Reconnect retry.
                if (line.Result == null)
                {
                    client.Close();
                    yield break;
                }
                ProcessLine(line.Result);
                line = reader.ReadLineAsync();
            }

            yield return null;
        }
    }

    void ProcessLine(string line)
    {
        if (line.StartsWith("PING"))
        {
            // The server expects the PING payload echoed back as PONG to keep the connection open.
            writer.WriteLine(line.Replace("PING", "PONG"));
            writer.Flush();
            return;
        }
        if (line.Contains("PRIVMSG"))
        {
            // The sender is taken from the prefix between the first '!' and the first '@', e.g.
            // ":viewer!viewer@host PRIVMSG #room :!play 3" yields "viewer".
            string user = line.Substring(line.IndexOf("!") + 1, line.IndexOf("@") - (line.IndexOf("!") + 1));
            if(canCommand || user == username)
            {
				// The text starts after the first ':' past index 0, giving "!play 3" in the
				// example, then is lowercased so keyword checks ignore case.
				string message = line.Substring(line.IndexOf(":", 1) + 1, line.Length - (line.IndexOf(":", 1) + 1));
                message = message.ToLower();
                if (!message.StartsWith("<"))
                {
                    command.Invoke(user, message);
                }
            }
        }
    }

    void OnDestroy()
    {
        // Removes every handler added in Start and closes the socket when the component goes away.
        command -= PlayMovie;
        command -= ListMovie;
        command -= ListCommands;
        command -= ChangeVolume;
        command -= StopVideo;
        command -= PlayEpisode;
        if (client != null)
        {
            client.Close();
        }
    }

    /// <summary>
    /// Polls the connection every five seconds; on a drop it restarts WaitReadStream, which starts
    /// a fresh Reconnect, so only one poll loop runs at a time.
    /// </summary>
    IEnumerator Reconnect()
    {

        yield return new WaitForSeconds(5.0f);

        if (!client.Connected)
        {
            StartCoroutine(WaitReadStream());
        }
        else
        {
            StartCoroutine(Reconnect());
        }
    }

    void Update()
    {
        // The cooldown only advances while connected and reading; after just over ten seconds of
        // such time, commands from everyone are accepted again.
        if(!canCommand && client.Connected && connected)
        {
            commandTime += Time.deltaTime;

            if(commandTime > 10)
            {
                canCommand = true;
                commandTime = 0.0f;
            }
        }
    }
}
