/*
 * A row in the SeriesInventory panel for one movie of the series numbered by seriesIterator. Its
 * index is its position in that series' seriesMovieIndex list. A single click marks it selected,
 * turns the panel's button 1 on and, after a short wait, reselects the series row in the main
 * list. A double click opens the rename field. The up and down buttons move the movie one place in
 * the series order and save it. The player and seriesInventory static fields must be set before
 * any row starts.
 */
using System.Collections;
using System.Collections.Generic;
using SimpleFileBrowser;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class SeriesContainer : MonoBehaviour, IPointerClickHandler
{ 
    public Button MoveUp;
    public Button MoveDown;
    /// <summary>
    /// Position of the picked row, used by SeriesInventory.RemoveMovieFromSeries.
    /// </summary>
    public static int selection;
    /// <summary>
    /// The series whose movies these rows show.
    /// </summary>
    public static int seriesIterator;
    public int index;
    public static SeriesInventory seriesInventory;
    public static TVPlayer player;
    public TMP_InputField MovieNameField;

    // Start is called before the first frame update
    void Start()
    {
        makeUnselected();

        MovieNameField = this.gameObject.transform.GetChild(0).GetChild(0).GetComponent<TMP_InputField>();

        // Skips filling the name when the series is missing or has no movies.
        if(player.series.Count > seriesIterator && player.series[seriesIterator].seriesMovieIndex.Count > 0) {
            MovieNameField.text = player.movies[player.series[seriesIterator].seriesMovieIndex[this.index]].movieName;
        }

        

        MoveUp = this.transform.GetChild(1).GetComponent<Button>();
        MoveDown = this.transform.GetChild(2).GetComponent<Button>();
        MoveUp.onClick.AddListener(() => {
            Up();
        });
        MoveDown.onClick.AddListener(() => {
            Down();
        });

        MovieNameField.onEndEdit.AddListener((string t) => {
            SaveMovieName();
            
        });
        
    }

    // Implement the OnPointerClick method
    public void OnPointerClick(PointerEventData pointerEventData)
    {

        if(pointerEventData.clickCount == 1) {   
            selection = this.index;

            

            foreach (Transform child in this.transform.parent.GetComponentInChildren<Transform>()){
                child.GetComponent<SeriesContainer>().makeUnselected();
            }

            makeSelected();

            if(index >= 0){
                seriesInventory.transform.GetChild(1).GetComponent<Button>().interactable = true;
            }
            // Re-clicking the series row lets MovieContainer restore the "s-N" index and series
            // state after this click.
            StartCoroutine(SelectAfterClicked());
        } else {
            MovieNameField.gameObject.SetActive(true);
            MovieNameField.Select();
        }
    }

    private System.Collections.IEnumerator SelectAfterClicked() {
        yield return new WaitForSeconds(.2f);
        // Works because series rows sit first in the main list, so the row at position
        // seriesInventory.index is that series.
        player.addShowing.content.GetChild(seriesInventory.index).GetComponent<MovieContainer>().Clicked(1);
    }

    /// <summary>
    /// Renames the movie itself, so the new name shows in every series that holds it; both lists
    /// are rebuilt.
    /// </summary>
    public void SaveMovieName() {
        player.movies[player.series[seriesIterator].seriesMovieIndex[this.index]].movieName = MovieNameField.text;
        player.SaveMovie(player.series[seriesIterator].seriesMovieIndex[this.index]);
        player.addShowing.ReloadInventory();
        player.seriesInventory.ReloadInventory();
    }

    public void makeSelected()
    {
        Image lImage = GetComponent<Image>();

        lImage.color = new Color(0,0.5f,0.6f,1f);
    }

    public void makeUnselected()
    {
        Image lImage = GetComponent<Image>();

        if(index % 2==0) {
            lImage.color = new Color(1,1,1,0.1f);
        } else {
            lImage.color = new Color(1,1,1,0.2f);
        }
        
        
    }

    /// <summary>
    /// Removes the entry and puts it back one place earlier: list [4,7,9] at index 2 becomes
    /// [4,9,7]. At index 0 it goes back where it was.
    /// </summary>
    public void Up(){
        int backup = player.series[seriesIterator].seriesMovieIndex[index];
        player.series[seriesIterator].seriesMovieIndex.RemoveAt(index);
        if(index > 0){
           index--; 
        }
        player.series[seriesIterator].seriesMovieIndex.Insert(index, backup);
        player.SaveSeries(seriesIterator);
        seriesInventory.ReloadInventory();
    }

    /// <summary>
    /// Moves one place later, bounded by the row count: [4,7,9] at index 0 becomes [7,4,9], and the
    /// last entry stays put.
    /// </summary>
    public void Down(){
        int backup = player.series[seriesIterator].seriesMovieIndex[index];
        player.series[seriesIterator].seriesMovieIndex.RemoveAt(index);
        if(index < seriesInventory.content.childCount-1){
           index++; 
        }
        player.series[seriesIterator].seriesMovieIndex.Insert(index, backup);
        player.SaveSeries(seriesIterator);
        seriesInventory.ReloadInventory();
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
