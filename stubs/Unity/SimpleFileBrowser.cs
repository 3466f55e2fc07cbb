// Stand-in for Simple File Browser (SimpleFileBrowser): a console load dialog. It prints its title and
// takes the next line that the host hands it as the chosen paths, separated by '|'. Not the asset's code.
using System;
using System.Collections;
using System.IO;
using System.Linq;

namespace SimpleFileBrowser
{
    public static class FileBrowser
    {
        public enum PickMode
        {
            Files
        }

        static string answer;

        public static bool IsOpen { get; private set; }
        public static bool Success { get; private set; }
        public static string[] Result { get; private set; }

        public static IEnumerator WaitForLoadDialog(PickMode pickMode, bool allowMultiSelection, string initialPath, string initialFilename, string title, string loadButtonText)
        {
            Console.WriteLine(title + ": type the files' paths, separated by |, then Enter to " + loadButtonText + " (an empty line cancels)");
            answer = null;
            IsOpen = true;
            while (answer == null)
                yield return null;
            IsOpen = false;
            string[] paths = answer.Split('|', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            Success = paths.Length > 0 && paths.All(File.Exists);
            Result = Success ? paths.Select(Path.GetFullPath).ToArray() : new string[0];
        }

        // The host hands the dialog the user's typed line.
        public static void Submit(string line)
        {
            answer = line;
        }
    }
}
