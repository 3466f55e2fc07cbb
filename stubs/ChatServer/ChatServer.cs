// Stand-in for Twitch's chat server (irc.twitch.tv:6667), which can't be reached here: a small IRC chat
// server on 127.0.0.1. It takes PASS, NICK, USER and JOIN as Twitch's does, relays a client's PRIVMSG to
// the other clients of its channel, sends a typed line "user text" to every joined channel as that user's
// chat line, prints every line that a client sends, and sends PING every N seconds when given.
// Usage: ChatServer PORT [PING_SECONDS]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

/// <summary>
/// Serves each connection on its own thread and keeps every client in one list. That list's lock
/// also guards each client's channels and every write, and both the console's typed lines and the
/// optional PING timer send through it.
/// </summary>
public static class ChatServer
{
    class Client
    {
        public StreamWriter writer;
        public string pass = "", nick;
        public readonly HashSet<string> channels = new HashSet<string>();
    }

    static readonly List<Client> clients = new List<Client>();

    public static void Main(string[] args)
    {
        var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
        listener.Start();
        Console.WriteLine("chat server on 127.0.0.1:" + args[0]);
        new Thread(() =>
        {
            while (true)
            {
                TcpClient tcp = listener.AcceptTcpClient();
                new Thread(() => Serve(tcp)) { IsBackground = true }.Start();
            }
        }) { IsBackground = true }.Start();
        if (args.Length > 1)
        {
            var period = TimeSpan.FromSeconds(double.Parse(args[1]));
            new Timer(_ => Send(clients.Where(c => c.nick != null), "PING :tmi.twitch.tv"), null, period, period);
        }

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Split(' ', 2);
            if (words.Length < 2)
                continue;
            lock (clients)
                foreach (string channel in clients.SelectMany(c => c.channels).Distinct().ToArray())
                    Say(null, words[0], channel, words[1]);
        }
    }

    static void Serve(TcpClient tcp)
    {
        var client = new Client { writer = new StreamWriter(tcp.GetStream()) { NewLine = "\r\n", AutoFlush = true } };
        lock (clients)
            clients.Add(client);
        try
        {
            var reader = new StreamReader(tcp.GetStream());
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                Console.WriteLine((client.nick ?? "?") + "> " + line);
                string[] words = line.Split(' ', 3);
                switch (words[0])
                {
                    case "PASS":
                        client.pass = words.Length > 1 ? words[1] : "";
                        break;
                    case "NICK":
                        // Any password starting with "oauth:" is accepted here, while Twitch
                        // checks the token itself.
                        if (!client.pass.StartsWith("oauth:"))
                        {
                            Send(new[] { client }, ":tmi.twitch.tv NOTICE * :Login authentication failed");
                            return;
                        }
                        client.nick = words[1].ToLower();
                        Send(new[] { client }, ":tmi.twitch.tv 001 " + client.nick + " :Welcome, GLHF!");
                        break;
                    case "JOIN" when client.nick != null:
                        lock (clients)
                            client.channels.Add(words[1].ToLower());
                        Send(new[] { client }, Prefix(client.nick) + " JOIN " + words[1].ToLower());
                        break;
                    case "PRIVMSG" when client.nick != null && words.Length == 3:
                        Say(client, client.nick, words[1].ToLower(), words[2].TrimStart(':'));
                        break;
                }
            }
        }
        catch (IOException)
        {
        }
        finally
        {
            lock (clients)
                clients.Remove(client);
            tcp.Close();
        }
    }

    static string Prefix(string nick)
    {
        return ":" + nick + "!" + nick + "@" + nick + ".tmi.twitch.tv";
    }

    static void Say(Client from, string nick, string channel, string text)
    {
        Send(clients.Where(c => c != from && c.channels.Contains(channel)), Prefix(nick) + " PRIVMSG " + channel + " :" + text);
    }

    static void Send(IEnumerable<Client> to, string line)
    {
        lock (clients)
        {
            foreach (Client client in to.ToArray())
            {
                try
                {
                    client.writer.WriteLine(line);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
