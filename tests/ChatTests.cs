/*
 * Tests the chat bot against a separate chat server process on a loopback port that the
 * constructor picks. Each test builds a station with fifteen movies (Cats, Dogs, Pilot, then M3 to
 * M14) and one series. It then launches the server with Connect, types "user text" lines into the
 * server's standard input with Say, and waits with Until for the bot's replies to show up among
 * the server's printed lines. Output is read on a background thread into a concurrent queue, so
 * Printed can be polled while the engine is stepped.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Xunit;

// J12: the program's TwitchStream against the chat server of stubs/ChatServer, pointed at this machine.
// Chat lines are typed on the server's console; it prints what the program sends.
public class ChatTests : IDisposable
{
    readonly Station station = new Station();
    readonly int port;
    Process server;
    readonly ConcurrentQueue<string> printed = new ConcurrentQueue<string>();

    public ChatTests()
    {
        // Binding to port 0 makes the operating system choose a free loopback port. The listener
        // is stopped right away so the chat server can bind that same port.
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();

        // Enumerable.Range(3, 12) yields 3 to 14, so the movies get ids 0 to 14 with names
        // matching their ids. The one series, Pets, holds only movie 2.
        Station.Library(new[] { "Cats", "Dogs", "Pilot" }.Concat(Enumerable.Range(3, 12).Select(i => "M" + i)).ToArray(), "Pets\r0\r2");
        // The asserts below expect a bot named "bot" to join "#room" and the user "owner" to have
        // owner rights, which matches the first three '@' fields.
        File.WriteAllText("auth.txt", "bot@owner@room@secret");
        // The scene is started without the left panel. The chat address is set only afterwards, on
        // the already built scene.
        station.Start(false);
        station.scene.twitchStream.host = "127.0.0.1";
        station.scene.twitchStream.port = port;
    }

    // Starts the chat server and waits until the program has joined it.
    void Connect()
    {
        // Clearing the queue matters when Connect runs twice in one test: otherwise the first
        // server's JOIN line would satisfy the second wait at once.
        printed.Clear();
        server = Process.Start(new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "ChatServer.dll") + " " + port + " 1")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        });
        // e.Data is null once the stream closes, so it is stored as an empty line to keep every
        // entry non-null for Contains.
        server.OutputDataReceived += (sender, e) => printed.Enqueue(e.Data ?? "");
        server.BeginOutputReadLine();
        // SpinWait runs in real time and does not step the engine, so this only waits up to ten
        // seconds for the server to print its first line.
        Assert.True(SpinWait.SpinUntil(() => printed.Any(), 10000));
        // The bot only acts while the player loop is stepped, so the JOIN is awaited through
        // Until.
        Assert.True(Until(() => Printed("bot> JOIN #room")));
    }

    /// <summary>
    /// Matches a substring of any line printed since the last Connect, not only the newest line.
    /// </summary>
    bool Printed(string text) => printed.Any(line => line.Contains(text));

    void Say(string user, string text) => server.StandardInput.WriteLine(user + " " + text);

    // Steps the player loop until the condition holds, and no longer.
    bool Until(Func<bool> condition)
    {
        // The condition is checked before each step, so a condition that already holds costs no
        // time. At most 300 steps run: 30 seconds of game time and about 6 seconds of real sleep,
        // which lets the server process and the socket catch up.
        for (int step = 0; step < 300; step++)
        {
            if (condition())
                return true;
            Engine.Step(0.1f);
            Thread.Sleep(20);
        }
        return false;
    }

    [Fact]
    public void J12_AViewersListIsAnsweredAndPlayStartsTheMovie()
    {
        Connect();
        Say("viewer", "!list 0");
        Assert.True(Until(() => Printed("bot> PRIVMSG #room :(ID: 0) Cats - (ID: 1) Dogs - ")));
        Say("owner", "!list 3");
        Assert.True(Until(() => Printed("bot> PRIVMSG #room :(ID: 3) M3 - ")));
        // The whole reply to "!list 3" must end at M13, even though M14 also exists.
        Assert.EndsWith("(ID: 13) M13 - ", printed.First(line => line.Contains(":(ID: 3) M3 - ")));
        // Viewers must wait ten seconds after a command (see the cooldown test), so 10.5 seconds
        // pass before the viewer's "!play".
        station.Run(10.5f);
        Say("viewer", "!play 1");
        Assert.True(Until(() => station.scene.tvPlayer.isStarted));
        // Movie 1 is Dogs, so its file must be the one loaded.
        Assert.Equal("Dogs.mp4", Path.GetFileName(station.scene.tvPlayer.videoPlayer.url));
    }

    [Fact]
    public void OnlyTheOwnerMayChangeTheVolumeOrStop()
    {
        Connect();
        Say("owner", "!play 1");
        Assert.True(Until(() => station.scene.tvPlayer.isStarted));
        // Only the owner's volume change must reach mdata1.txt, the file of movie 1, which is
        // playing. The viewer's "!vol" and "!stop" must leave both the volume and the playback
        // unchanged.
        Say("owner", "!vol 0.4");
        Say("viewer", "!vol 0.2");
        Say("viewer", "!stop");
        Say("owner", "!help");
        // Waiting for the reply to the owner's "!help", whose text starts with '<', gives the
        // earlier lines time to be handled before the asserts.
        Assert.True(Until(() => Printed("bot> PRIVMSG #room :<")));
        Assert.Equal(0.4f, JsonUtility.FromJson<mData>(Station.Data("mdata1.txt")).volume);
        Assert.True(station.scene.tvPlayer.videoPlayer.isPlaying);

        Say("owner", "!stop");
        Assert.True(Until(() => !station.scene.tvPlayer.videoPlayer.isPlaying));
    }

    [Fact]
    public void AfterACommandViewersWaitTenSecondsButNotTheOwner()
    {
        Connect();
        Say("viewer", "!help");
        Say("viewer", "!list 0");
        Say("owner", "!series");
        // Within ten seconds of the viewer's "!help", the viewer's "!list" gets no reply, while
        // the owner's "!series" still does.
        Assert.True(Until(() => Printed("bot> PRIVMSG #room :(Series: 0) Pets - ")));
        Assert.True(Printed("bot> PRIVMSG #room :<"));
        Assert.False(Printed("(ID: 0)"));

        station.Run(10.5f);
        Say("viewer", "!list 0");
        Assert.True(Until(() => Printed("(ID: 0)")));
    }

    [Fact]
    public void PingIsAnsweredWithPong()
    {
        Connect();
        // The test types nothing, so the PING answered here must come from the server itself once
        // the bot has connected.
        Assert.True(Until(() => Printed("bot> PONG :tmi.twitch.tv")));
    }

    [Fact]
    public void TheBotConnectsWhenTheServerComesUpLateAndAgainAfterItDrops()
    {
        // For the first 5.5 seconds no server is listening, so the bot's early attempts fail. The
        // later Connect shows that the bot keeps trying.
        station.Run(5.5f);
        Connect();
        station.Run(6);
        server.Kill();
        server.WaitForExit();
        // The client must notice the dropped connection. The 10.5 seconds that follow give it time
        // to reconnect to the relaunched server, which the second Connect's JOIN wait confirms.
        Assert.True(Until(() => !station.scene.twitchStream.client.Connected));
        station.Run(10.5f);
        Connect();
    }

    public void Dispose()
    {
        server.Kill();
        station.Dispose();
    }
}
