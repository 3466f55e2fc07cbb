/*
 * Panel listing the movies of the series numbered by index, where -1 means none. Start stores this
 * component in the static fields of MovieContainer and SeriesContainer and fills the list after a
 * one-second wait. Adding or removing changes player.series[index].seriesMovieIndex, saves the
 * series and its schedule, and rebuilds both the main list and this panel.
 */
using System.Collections;
using System.Collections.Generic;
using SimpleFileBrowser;
using UnityEngine;
using TMPro;

public class SeriesInventory : MonoBehaviour
{
    public int index = -1;
    public TVPlayer player;
    public GameObject seriesContainerPrefab;
    public Transform content;
    public TMP_InputField SeriesNameField;


    // Start is called before the first frame update
    void Start()
    {
        index = -1;
        MovieContainer.seriesInventory = this.gameObject.GetComponent<SeriesInventory>();
        SeriesContainer.seriesInventory = this.gameObject.GetComponent<SeriesInventory>();

        StartCoroutine(LateStart());
    }

    // Update is called once per frame
    void Update()
    {
        // Ctrl+E applies the volume slider's value to every movie of the shown series.
        if(Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) {
            if (Input.GetKeyDown(KeyCode.E))
            {
                if(index >= 0){
                    foreach(int i in player.series[index].seriesMovieIndex) {
                        player.SetVolume(player.volumeSlider.value, i);
                    }
                }
            }
        }
    }

    public void AddMovieToSeries(){
        string[] split = player.addShowing.indexField.text.Split('-');

        // Only a plain movie index is added; "s-N" splits into two parts and is ignored. Empty
        // text gives one part and makes int.Parse throw.
        if(split.Length == 1) {
            player.series[this.index].seriesMovieIndex.Add(int.Parse(player.addShowing.indexField.text));
            player.SaveSeries(this.index);
            player.SaveSeriesSchedule();
            player.addShowing.ReloadInventory();
            player.seriesInventory.ReloadInventory();
        }
    }

    public void RemoveMovieFromSeries(){
        // Removes the entry at the row position last clicked in the panel.
        player.series[this.index].seriesMovieIndex.RemoveAt(SeriesContainer.selection);
        player.SaveSeries(this.index);
        player.SaveSeriesSchedule();
        player.addShowing.ReloadInventory();
        player.seriesInventory.ReloadInventory();
    }

    public void ReloadInventory(){
        foreach(Transform child in content) {
            GameObject.Destroy(child.gameObject);
        }

        // Builds nothing when no series is chosen or the number is out of range.
        if(this.index >= 0 && player.series.Count > this.index) {
            int i = 0;
            foreach(int j in player.series[this.index].seriesMovieIndex) {
                GameObject newMovieBox = Instantiate(this.seriesContainerPrefab);

                TextMeshProUGUI movieNameText = newMovieBox.transform.GetChild(0).GetComponent<TextMeshProUGUI>();

                // Label is the movie's position in player.movies followed by its name.
                movieNameText.text = ""+j+" "+player.movies[j].movieName; // Access the name through the ScriptableObject instance

                newMovieBox.transform.SetParent(content, false);

                // The row's index is its place in the list, used by Up, Down and SaveMovieName.
                newMovieBox.GetComponent<SeriesContainer>().index = i;
                i++;
            }
        }
    }


    IEnumerator LateStart()
    {
        // Change duration if needed
        yield return new WaitForSeconds(1);

        ReloadInventory();
    }

}
