using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SimpleFileBrowser;
using UnityEngine.Video;


/// <summary>
/// Imports picked videos one at a time. Each file is prepared in the VideoPlayer so its length can
/// be read, and then it is added with LoadMovie.
/// </summary>
public class FileManagerTest : MonoBehaviour
{
    public TVPlayer tvPlayer;
    public VideoPlayer videoReader;
    private string[] loadedFiles;

    public AddShowing showing;


    // Start is called before the first frame update
    void Start()
    {
        videoReader = this.transform.GetChild(0).GetComponent<VideoPlayer>();
        videoReader.prepareCompleted += OnPrepared;
    }

    public void OnPrepared(VideoPlayer vPlayer){

        if(loadedFiles.Length > 0) {
            // loadedFiles[0] is the file that was just prepared. Its name is the text after the
            // last backslash, or the whole path if it has none.
            tvPlayer.LoadMovie(loadedFiles[0].Substring(loadedFiles[0].LastIndexOf('\\') + 1), loadedFiles[0], vPlayer.length);
            // The slice drops the loaded file. After the last file it leaves an empty array.
            loadedFiles = loadedFiles[1..];
            tvPlayer.SaveMovies();

            showing.ReloadInventory();

        }

        vPlayer.Stop();

        // The chain goes on until no files are left, then the menu returns to its first movies
        // page and redraws.
        if (loadedFiles.Length > 0){
            vPlayer.url = loadedFiles[0];
            vPlayer.Prepare();
        } else {
            tvPlayer.menuCanvas.Reset();
            tvPlayer.menuCanvas.Refresh();
        }
        
    }

    public void ShowFileDialog()
    {
        StartCoroutine(ShowLoadDialogCoroutine());
    }

    IEnumerator SetVideoLength() 
    {
        yield return new WaitForSeconds(0.2f);
    }


	IEnumerator ShowLoadDialogCoroutine()
	{
		// Show a load file dialog and wait for a response from user
		// Load file/folder: file, Allow multiple selection: true
		// Initial path: default (Documents), Initial filename: empty
		// Title: "Load Files", Submit button text: "Load"
		yield return FileBrowser.WaitForLoadDialog( FileBrowser.PickMode.Files, true, null, null, "Load Files", "Load" );

		// Dialog is closed
		if( FileBrowser.Success )
		{
            // Sorting ignores case, so files are imported in name order.
            System.Array.Sort(FileBrowser.Result, StringComparer.CurrentCultureIgnoreCase);
		    loadedFiles = new string[FileBrowser.Result.Length]; 
            FileBrowser.Result.CopyTo(loadedFiles, 0);

            videoReader.url = loadedFiles[0];
            videoReader.Prepare();
		}
	}

}
