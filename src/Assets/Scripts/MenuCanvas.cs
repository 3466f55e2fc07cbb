using System.Collections;
using System.Collections.Generic;
using SimpleFileBrowser;
using UnityEngine;
using TMPro;

/// <summary>
/// Paged display that alternates between movies and series. It shows rowSize columns with colSize
/// entries in each.
/// </summary>
public class MenuCanvas : MonoBehaviour
{
    public GameObject columPrefab;
    public GameObject containerPrefab;
    public Transform content; // The Transform of the content in the ScrollView
    public TVPlayer player;

    private int page;
    private int pageSize;
    private int colSize;
    private int rowSize;
    private int rowOffset;
    private bool series;


    /// <summary>
    /// Back to the first movies page.
    /// </summary>
    public void Reset()
    {
        series = false;
        rowOffset = 0;
        page = 0;
    }
    
    // Start is called before the first frame update
    void Start(){
        this.Reset();
        this.colSize = 10;
        this.rowSize = 3;
        // 10 * 3 = 30 entries per page.
        this.pageSize = this.colSize*this.rowSize;
    }

    IEnumerator LateStart()
    {
        // Change duration if needed
        yield return new WaitForSeconds(2);

        Refresh();
        StartCoroutine(CycleRefresh());
    }

    /// <summary>
    /// Every 30 s it redraws, which shows the next page. It restarts itself instead of looping.
    /// </summary>
    IEnumerator CycleRefresh(){
        yield return new WaitForSeconds(30);
        Refresh();
        StartCoroutine(CycleRefresh());
    }

    void OnEnable(){
        StartCoroutine(LateStart());
    }

    void OnDisable()
    {
        // Only page is cleared here. series and rowOffset keep their values.
        this.page = 0;
    }

    /// <summary>
    /// Draws one page and then moves the state on: either page++ or, at the end of a list, a switch
    /// to the other list from page 0.
    /// </summary>
    public void Refresh()
    {

        // Remove all existing children
        foreach(Transform child in content) {
            GameObject.Destroy(child.gameObject);
        }

        if(!this.series){
            this.transform.GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().text = "Movies";

            for (int j = 0; j < this.rowSize; j++)
            {
                GameObject colGameObject = Instantiate(this.columPrefab);

                colGameObject.transform.SetParent(content, false);

                for (int i = 0; i < this.colSize; i++)
                {
                    // rowOffset counts every movie skipped so far because it is in a series,
                    // across all pages, so the slots stay filled with standalone movies. Example:
                    // page 1, j = 2, i = 3, rowOffset 4 gives 30 + 20 + 3 + 4 = 57.
                    int movieIndex = this.page*this.pageSize + j*this.colSize + i + this.rowOffset;
                    if(movieIndex < player.movies.Count) {


                        if(!player.MovieInSeries(movieIndex)) {
                            GameObject gameObject = Instantiate(this.containerPrefab);

                            gameObject.transform.SetParent(colGameObject.transform, false);


                            gameObject.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = ""+movieIndex+") "+player.movies[movieIndex].movieName;

                            // Last movie: pad the rest of the page with blanks and show series on
                            // the next refresh.
                            if(movieIndex == player.movies.Count-1) {
                                this.page = 0;
                                this.series = true;
                                this.rowOffset = 0;

                                if(i < this.colSize) {
                                    for (int l = i+1; l < this.colSize; l++)
                                    {
                                        GameObject gameObject2 = Instantiate(this.containerPrefab);

                                        gameObject2.transform.SetParent(colGameObject.transform, false);


                                        gameObject2.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = "";
                                    }

                                    for (int k = j+1; k < this.rowSize; k++)
                                    {

                                        GameObject colGameObject2 = Instantiate(this.columPrefab);

                                        colGameObject2.transform.SetParent(content, false);

                                        for (int l = 0; l < this.colSize; l++)
                                        {
                                            GameObject gameObject2 = Instantiate(this.containerPrefab);

                                            gameObject2.transform.SetParent(colGameObject2.transform, false);


                                            gameObject2.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = "";
                                        }
                                    }
                                }
                                return;
                            }
                        } else {
                            // i-- retries the same slot with the next movie index.
                            this.rowOffset++;
                            i--;
                        }

                        

                    } else {
                        
                        // Past the end of the list, for example when the last movie was in a
                        // series, the page is filled with blanks from this slot on.
                        if(i < this.colSize) {
                            for (int l = i; l < this.colSize; l++)
                            {
                                GameObject gameObject2 = Instantiate(this.containerPrefab);

                                gameObject2.transform.SetParent(colGameObject.transform, false);


                                gameObject2.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = "";
                            }

                            for (int k = j+1; k < this.rowSize; k++)
                            {

                                GameObject colGameObject2 = Instantiate(this.columPrefab);

                                colGameObject2.transform.SetParent(content, false);

                                for (int l = 0; l < this.colSize; l++)
                                {
                                    GameObject gameObject2 = Instantiate(this.containerPrefab);

                                    gameObject2.transform.SetParent(colGameObject2.transform, false);


                                    gameObject2.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = "";
                                }
                            }
                        }
                        
                        
                        this.page = 0;
                        this.series = true;
                        this.rowOffset = 0;
                        return;
                    }

                    

                }
            }
            // The page is full, so the next refresh shows the following page.
            this.page++;

        } else {
            this.transform.GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().text = "Series";
            for (int j = 0; j < this.rowSize; j++)
            {   
                // With no series no column is made here. The seriesIndex check then fails at once,
                // and the else branch draws blank columns before colGameObject is used.
                GameObject colGameObject = null; 

                if(player.series.Count > 0){
                    colGameObject = Instantiate(this.columPrefab);

                    colGameObject.transform.SetParent(content, false);
                }
                

                for (int i = 0; i < this.colSize; i++)
                {
                    // No offset here: every series is listed.
                    int seriesIndex = this.page*this.pageSize + j*this.colSize + i;
                    if(seriesIndex < player.series.Count) {


                        GameObject gameObject = Instantiate(this.containerPrefab);

                        gameObject.transform.SetParent(colGameObject.transform, false);

                        if(player.series[seriesIndex].seriesMovieIndex.Count > 0) {
                            // The episode at series.index is shown 1-based.
                            gameObject.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = ""+seriesIndex+") "+player.series[seriesIndex].seriesName+" (ep "+(player.series[seriesIndex].index+1)+") "+ player.movies[player.series[seriesIndex].seriesMovieIndex[player.series[seriesIndex].index]].movieName;
                        } else {
                            gameObject.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = ""+seriesIndex+") "+player.series[seriesIndex].seriesName+" (ep N/A) ";
                        }
                        

                        if(seriesIndex == player.series.Count-1) {
                            if(i < this.colSize) {
                                for (int l = i+1; l < this.colSize; l++)
                                {
                                    GameObject gameObject2 = Instantiate(this.containerPrefab);

                                    gameObject2.transform.SetParent(colGameObject.transform, false);


                                    gameObject2.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = "";
                                }

                                for (int k = j+1; k < this.rowSize; k++)
                                {

                                    GameObject colGameObject2 = Instantiate(this.columPrefab);

                                    colGameObject2.transform.SetParent(content, false);

                                    for (int l = 0; l < this.colSize; l++)
                                    {
                                        GameObject gameObject2 = Instantiate(this.containerPrefab);

                                        gameObject2.transform.SetParent(colGameObject2.transform, false);


                                        gameObject2.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = "";
                                    }
                                }
                            }
                            this.page = 0;
                            this.series = false;
                            return;
                        }

                    } else {
                        // No series for this slot: fill the rest with blank columns and go back to
                        // movies.
                        for (int k = j; k < this.rowSize; k++)
                        {

                            GameObject colGameObject2 = Instantiate(this.columPrefab);

                            colGameObject2.transform.SetParent(content, false);

                            for (int l = 0; l < this.colSize; l++)
                            {
                                GameObject gameObject2 = Instantiate(this.containerPrefab);

                                gameObject2.transform.SetParent(colGameObject2.transform, false);


                                gameObject2.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = "";
                            }
                        }
                        this.page = 0;
                        this.series = false;
                        return;
                    }

                    

                }
            }

            this.page++;
        }
        
    }
}
