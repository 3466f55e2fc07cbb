using System;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// A fresh working folder with the shipped Movie Data/, the example's scene, and the player loop stepped by the test.
public class Station : IDisposable
{
    public Scene scene;
    readonly string folder = Path.Combine(Path.GetTempPath(), "tvstation-" + Guid.NewGuid().ToString("N"));

    public Station()
    {
        Directory.CreateDirectory(folder);
        // The current directory is process-wide, which is why test parallelization is disabled.
        Directory.SetCurrentDirectory(folder);
        Scene.PrepareWorkingFolder();
        Engine.Clear();
        // These statics would otherwise carry over from the previous test.
        SeriesContainer.seriesIterator = SeriesContainer.selection = 0;
    }

    public Station Start(bool openLeftPanel = true)
    {
        scene = Scene.Build();
        if (openLeftPanel)
            Do("key space");
        Run(1.2f);
        return this;
    }

    public void Run(float seconds)
    {
        // Steps are whole 0.1 s, so any remainder costs one more: Run(0.25) steps three times.
        for (float time = 0; time < seconds; time += 0.1f)
            Engine.Step(0.1f);
    }

    // Each line as the start takes it, with the two frames that the start lets pass before the next one.
    public void Do(params string[] lines)
    {
        foreach (string line in lines)
        {
            Run((float)Program.Command(line));
            Engine.Step(0.1f);
            Engine.Step(0.1f);
        }
    }

    public static string Video(string name, double seconds)
    {
        // Only the timescale at offset 12 and the duration at offset 16 are filled; the rest of
        // the mvhd body stays zero.
        byte[] mvhd = new byte[100];
        Number(100).CopyTo(mvhd, 12);
        // Duration is counted in the timescale of 100 set above, so 3 seconds is stored as 300.
        Number((int)(seconds * 100)).CopyTo(mvhd, 16);
        byte[] file = Box("ftyp", new byte[8]).Concat(Box("moov", Box("mvhd", mvhd))).ToArray();
        File.WriteAllBytes(name, file);
        return Path.GetFullPath(name);
    }

    static byte[] Box(string type, byte[] body)
    {
        // The size counts the 8-byte header, so a 100-byte body gives 108.
        return Number(body.Length + 8).Concat(type.Select(c => (byte)c)).Concat(body).ToArray();
    }

    static byte[] Number(int value)
    {
        // Box fields are big-endian; reversing BitConverter's bytes gives that on a little-endian
        // machine.
        return BitConverter.GetBytes(value).Reverse().ToArray();
    }

    // Movies as the program saves them, and series as "name\rindex\rmovies".
    public static void Library(string[] movies, params string[] series)
    {
        for (int i = 0; i < movies.Length; i++)
        {
            var movie = ScriptableObject.CreateInstance<MovieData>();
            movie.movieName = movies[i];
            movie.url = Video(movies[i] + ".mp4", 3 + i);
            movie.volume = 1;
            movie.duration = 3 + i;
            File.WriteAllText("Movie Data/mdata" + i + ".txt", movie.Save());
        }
        for (int i = 0; i < series.Length; i++)
            File.WriteAllText("Movie Data/s-" + i.ToString("0000") + ".txt", series[i]);
    }

    public static string Data(string file)
    {
        return File.ReadAllText(Path.Combine("Movie Data", file));
    }

    // The texts of the active rows under a list's content, a row's texts joined with " | ".
    public static string[] Rows(Transform content)
    {
        return content.Cast<Transform>().Select(row => string.Join(" | ", Texts(row))).ToArray();
    }

    static string[] Texts(Transform t)
    {
        return new[] { t.GetComponent<TextMeshProUGUI>()?.text }.Where(text => text != null)
            .Concat(t.Cast<Transform>().Where(c => c.gameObject.activeSelf).SelectMany(Texts)).ToArray();
    }

    public void Dispose()
    {
        // Leave the folder so it is not current when deleted.
        Directory.SetCurrentDirectory(Path.GetTempPath());
        Directory.Delete(folder, true);
    }
}
