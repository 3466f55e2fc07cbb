/*
 * Builds the list of series and standalone movies held by the TVPlayer, and turns the typed index
 * and date fields into scheduled showings. Start fills the date fields with the current time and
 * stores this component in static fields of MovieContainer and ShowingContainer so list rows can
 * call back into it. It then builds the list after a one-second wait. SaveShowing reads "s-N" as
 * series N and a plain number as a movie position, appends the start time as a DateTime binary
 * value to the matching schedule, and saves it. RemoveShowing deletes the showing picked in the
 * schedule list and puts its time back into the date fields.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using System;

public class AddShowing : MonoBehaviour
{
    public TMP_InputField indexField;
    public TMP_InputField yearField, monthField, dayField, hourField, minuteField, secondField;
    public GameObject movieContainer;
    public Transform content;
    public TVPlayer tv;
    public TVSchedule schedule;

    // Start is called before the first frame update
    void Start()
    {
        yearField.text = DateTime.Now.Year.ToString();
        monthField.text = DateTime.Now.Month.ToString();
        dayField.text = DateTime.Now.Day.ToString();
        hourField.text = DateTime.Now.Hour.ToString();
        minuteField.text = DateTime.Now.Minute.ToString();
        secondField.text = "0";

        // -1 means no row is selected yet; MovieContainer compares against it on the first click.
        MovieContainer.selected = -1;
        MovieContainer.addshowing = this.gameObject.GetComponent<AddShowing>();

        ShowingContainer.addShowing = this.gameObject.GetComponent<AddShowing>();

        // The list is not built here but in LateStart, after a one-second wait.
        StartCoroutine(LateStart());

    }

    /// <summary>
    /// Destroys the old rows, then adds series rows first and standalone movie rows after them,
    /// with one running row index. Example: 2 series and movies 0 to 3 where only movie 1 is in a
    /// series gives series rows with index 0 and 1, then movie rows with index 2, 3, 4 and
    /// movieIndex 0, 2, 3. MovieContainer relies on this order to tell series rows (index below
    /// series.Count) from movie rows.
    /// </summary>
    public void ReloadInventory(){
        foreach(Transform child in content) {
            GameObject.Destroy(child.gameObject);
        }
        int index = 0;
        foreach(TVSeries series in tv.series){
            GameObject newMovieBox = Instantiate(this.movieContainer);

            // The row prefab's first child is the index label and its second the name label.
            TextMeshProUGUI indexText = newMovieBox.transform.GetChild(0).GetComponent<TextMeshProUGUI>();
            TextMeshProUGUI movieNameText = newMovieBox.transform.GetChild(1).GetComponent<TextMeshProUGUI>();

            newMovieBox.transform.SetParent(content, false);

            // The "s-" prefix is what SaveShowing splits on to recognise a series.
            indexText.text = "s-"+index;
            movieNameText.text = "(ep:"+series.index+") "+ series.seriesName ;

            newMovieBox.GetComponent<MovieContainer>().index = index;
            // For series rows the row index and movieIndex are the same series position.
            newMovieBox.GetComponent<MovieContainer>().movieIndex = index;
            newMovieBox.GetComponent<MovieContainer>().series = true;
            index++;
        }

        int outerIndex = 0;
        foreach(MovieData movie in tv.movies){
            //check if movie is in series
            if(!tv.MovieInSeries(outerIndex)) {
                GameObject newMovieBox = Instantiate(this.movieContainer);

                TextMeshProUGUI indexText = newMovieBox.transform.GetChild(0).GetComponent<TextMeshProUGUI>();
                TextMeshProUGUI movieNameText = newMovieBox.transform.GetChild(1).GetComponent<TextMeshProUGUI>();

                newMovieBox.transform.SetParent(content, false);

                indexText.text = outerIndex.ToString();
                movieNameText.text = tv.movies[outerIndex].movieName; // Access the name through the ScriptableObject instance

                // index keeps counting on from the series rows, while movieIndex holds the movie's
                // own position.
                newMovieBox.GetComponent<MovieContainer>().index = index;
                newMovieBox.GetComponent<MovieContainer>().movieIndex = outerIndex;
                newMovieBox.GetComponent<MovieContainer>().series = false;
                index++;
            }
            outerIndex++;
        }
        
    }




    IEnumerator LateStart()
    {
        // Change duration if needed
        yield return new WaitForSeconds(1);

        ReloadInventory();
    }

    /// <summary>
    /// Writes every component including seconds, so SaveShowing can rebuild the exact DateTime.
    /// </summary>
    public void SetInputDate(DateTime inputDate)
    {
        yearField.text = inputDate.Year.ToString();
        monthField.text = inputDate.Month.ToString();
        dayField.text = inputDate.Day.ToString();
        hourField.text = inputDate.Hour.ToString();
        minuteField.text = inputDate.Minute.ToString();
        secondField.text = inputDate.Second.ToString();
    }

    public void SaveShowing(){
        // int.Parse throws FormatException on non-numeric text, and the DateTime constructor
        // throws ArgumentOutOfRangeException for values such as month 13.
        DateTime date = new DateTime(int.Parse(yearField.text), int.Parse(monthField.text), int.Parse(dayField.text), int.Parse(hourField.text), int.Parse(minuteField.text), int.Parse(secondField.text));

        // A start time in the past is moved to the current moment.
        if (date < DateTime.Now) {
            date = DateTime.Now;
        }
        
        // "s-3" splits into "s" and "3", meaning series 3; a plain "5" gives one part and means
        // movie 5.
        string[] split = indexField.text.Split('-');

        if(split.Length > 1) {
            int outerIndex = int.Parse(split[1]);
            // The returned value is a position in the series' seriesMovieIndex list, used to find
            // which movie plays at this date and so how long it runs.
            int seriesMovieIterator = tv.ReturnSeriesIndex(outerIndex, date);
            int movieToBeShownIndex = tv.series[outerIndex].seriesMovieIndex[seriesMovieIterator];
            // Advances the fields by the movie's duration in seconds, so the next save follows on
            // directly: a 20:00:00 start with duration 5400 leaves 21:30:00.
            SetInputDate(date.AddSeconds((tv.movies[movieToBeShownIndex].duration)));
            // Each series has its own list of start times, stored as DateTime.ToBinary longs.
            tv.seriesSchedule.startTimes[outerIndex].Add(date.ToBinary());
            this.schedule.ResetContent();
            tv.SaveSeriesSchedule();
        } else {
            // An empty field saves nothing.
            if(indexField.text.Length > 0) {
                int index = int.Parse(indexField.text);
                SetInputDate(date.AddSeconds((tv.movies[index].duration)));
                tv.schedule.startTimes[index].Add(date.ToBinary());
                this.schedule.ResetContent();
                tv.SaveSchedule();
            }
        }
    }

    /// <summary>
    /// ShowingContainer.selected is used as the child position of the picked row in the schedule
    /// list.
    /// </summary>
    public void RemoveShowing(){

        if (schedule.content.childCount > 0 && ShowingContainer.selected >= 0) {
            Transform child = schedule.content.GetChild(ShowingContainer.selected);

            int index = child.GetComponent<ShowingContainer>().movieIndex;
            long time = child.GetComponent<ShowingContainer>().showtime;

            // The row's series flag decides which schedule holds the time and which save is
            // called.
            if(child.GetComponent<ShowingContainer>().series) {
                // List.Remove deletes only the first entry equal to this time.
                tv.seriesSchedule.startTimes[index].Remove(time);
                this.schedule.ResetContent();
                tv.SaveSeriesSchedule();
            } else {
                tv.schedule.startTimes[index].Remove(time);
                this.schedule.ResetContent();
                tv.SaveSchedule();
            }

            // Putting the removed time back into the fields lets it be edited and saved again.
            SetInputDate(DateTime.FromBinary(child.GetComponent<ShowingContainer>().showtime));
        }
        
    }

    // Update is called once per frame
    void Update()
    {
    }
}
