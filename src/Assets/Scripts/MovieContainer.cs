/*
 * A row in the series and movie list that handles selection, rename and delete. Single clicks mark
 * this row selected and write its index into AddShowing's field, "s-" plus the number for series
 * rows. For series rows they also point the SeriesInventory panel at that series and reload it. A
 * double click opens the rename field, and the delete button removes the movie or series. The
 * static fields are shared by every row and set by AddShowing and SeriesInventory in their Start
 * methods, so those must run before a row is clicked.
 */
using SimpleFileBrowser;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class MovieContainer : MonoBehaviour, IPointerClickHandler
{
    /// <summary>
    /// Row index of the current selection across all rows, -1 for none.
    /// </summary>
    public static int selected;
    public static AddShowing addshowing;
    public static SeriesInventory seriesInventory; 
    public bool series;
    public int index;
    public int movieIndex;
    public Button delButton;
    public TMP_InputField MovieNameField;

    /// <summary>
    /// Takes the selection flags from the old selected value before overwriting it.
    /// </summary>
    public void Clicked(int clickCount) {
        if(clickCount == 1){
            bool selectionChanged = selected != index;
            // True when the previous selection lies past the series rows, i.e. a standalone movie
            // row; -1 never counts here.
            bool selectedWasSeries = selected > addshowing.tv.series.Count - 1;
            bool seriesInventoryUninitialized = seriesInventory.index < 0;
            // True when this row lies past the series rows, so it is a movie row.
            bool thisIsSeries = index > addshowing.tv.series.Count - 1;
            selected = index;

            // Series row: make the panel show this series.
            if(index <= addshowing.tv.series.Count - 1) {
                seriesInventory.index = this.index;

                // Reloads when moving from a series row or no selection to a different row, or
                // from a movie row when no series was shown or this series is not the one in
                // SeriesContainer.seriesIterator. After a reload no episode row is picked, so
                // button 1 is turned off.
                if((selectionChanged && !selectedWasSeries)||(selectedWasSeries && !thisIsSeries && (seriesInventoryUninitialized || index != SeriesContainer.seriesIterator))){
                    seriesInventory.ReloadInventory();
                    seriesInventory.transform.GetChild(1).GetComponent<Button>().interactable = false;
                }
                seriesInventory.transform.GetChild(0).GetComponent<Button>().interactable = false;
            
            } else if(seriesInventory.index >= 0){
                seriesInventory.ReloadInventory();
                seriesInventory.transform.GetChild(1).GetComponent<Button>().interactable = false;
                seriesInventory.transform.GetChild(0).GetComponent<Button>().interactable = true;
            }



            // Iterating a Transform walks its direct children, so this resets every sibling row
            // before highlighting this one.
            foreach (Transform child in this.transform.parent.GetComponentInChildren<Transform>()){
                child.GetComponent<MovieContainer>().makeUnselected();
            }

            makeSelected();

            // The series schedule's list count is the number of series here; movie rows write a
            // plain number and series rows "s-N", the two forms SaveShowing parses.
            if(selected > addshowing.tv.seriesSchedule.startTimes.Count - 1) {
                addshowing.indexField.text = this.movieIndex.ToString();
            } else {
                addshowing.indexField.text = "s-"+this.movieIndex.ToString();

                // Switching to another series resets the picked episode to the first one.
                if(SeriesContainer.seriesIterator != this.movieIndex) {
                    SeriesContainer.seriesIterator = this.movieIndex;
                    SeriesContainer.selection = 0;
                }
            }
        } else {
            // Any click count other than one opens the rename field.
            MovieNameField.gameObject.SetActive(true);
            MovieNameField.Select();
        }
        
    }

    // Implement the OnPointerClick method
    public void OnPointerClick(PointerEventData pointerEventData)
    {
        Clicked(pointerEventData.clickCount);
        
    }

    public void makeSelected()
    {
        Image lImage = GetComponent<Image>();
        TextMeshProUGUI lIndex = this.transform.GetChild(1).GetComponent<TextMeshProUGUI>();
        TextMeshProUGUI lMovieName = this.transform.GetChild(0).GetComponent<TextMeshProUGUI>();

        // Dark red background with dimmed text marks the selected row.
        lImage.color = new Color(0.6f,0,0.2f,1);
        lIndex.color = new Color(1,1,1,0.4f);
        lMovieName.color = new Color(1,1,1,0.4f);
    }

    public void makeUnselected()
    {
        Image lImage = GetComponent<Image>();
        TextMeshProUGUI lIndex = this.transform.GetChild(1).GetComponent<TextMeshProUGUI>();
        TextMeshProUGUI lMovieName = this.transform.GetChild(0).GetComponent<TextMeshProUGUI>();

        lIndex.color = new Color(0.21875f, 0.21875f, 0.21875f,1);
        lMovieName.color = new Color(0.21875f, 0.21875f, 0.21875f,1);

        // Even and odd rows get different shading.
        if(index % 2==0) {
            lImage.color = new Color(1,1,1,0.2f);
        } else {
            lImage.color = new Color(1,1,1,0.4f);
        }
        
        
    }


    // Start is called before the first frame update
    void Start()
    {
        makeUnselected();

        // Child 2 holds the delete button, and the name field sits under child 1.
        delButton = this.transform.GetChild(2).GetComponent<Button>();
        MovieNameField = this.gameObject.transform.GetChild(1).GetChild(0).GetComponent<TMP_InputField>();
        delButton.onClick.AddListener(() => {
            if(!this.series) {
                addshowing.tv.RemoveMovie(this.movieIndex);
            } else {
                addshowing.tv.RemoveSeries(this.movieIndex);
            }
            
        });

        // Movie rows read the name through movieIndex and series rows through index; for series
        // rows these are equal.
        if(!this.series) {
            MovieNameField.text = addshowing.tv.movies[this.movieIndex].movieName;
        } else {
            MovieNameField.text = addshowing.tv.series[index].seriesName;
        }

        MovieNameField.onEndEdit.AddListener((string t) => {
            SaveMovieName();
            
        });
        
    }

    /// <summary>
    /// Empty text is not saved, but the list is still rebuilt, which replaces this row.
    /// </summary>
    public void SaveMovieName() {
        if(MovieNameField.text != "") {
            if(!this.series) {
                addshowing.tv.movies[this.movieIndex].movieName = MovieNameField.text;
                addshowing.tv.SaveMovie(movieIndex);
            } else {
                addshowing.tv.series[this.index].seriesName = MovieNameField.text;
                addshowing.tv.SaveSeries(index);
            }
        }
        addshowing.ReloadInventory();
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
