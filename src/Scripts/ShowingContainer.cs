using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ShowingContainer : MonoBehaviour, IPointerClickHandler
{
    /// <summary>
    /// Every container shares this value, so it holds the index of the most recently clicked one.
    /// </summary>
    public static int selected;
    public bool series;
    public int index;
    public int movieIndex;
    public long showtime;
    public double showDuration;

    /// <summary>
    /// Every container shares this target for the end time sent on click, so it must be assigned
    /// before any click.
    /// </summary>
    public static AddShowing addShowing;

    public void OnPointerClick(PointerEventData pointerEventData)
    {
        selected = index;

        // Enumerating the parent's Transform gives its direct children, so every sibling, this one
        // included, is reset before this one is highlighted.
        foreach (Transform child in transform.parent.GetComponentInChildren<Transform>())
        {
            child.GetComponent<ShowingContainer>().makeUnselected();
        }

        makeSelected();

        // showtime is a DateTime binary value. A 14:00 start with a showDuration of 6000 passes
        // 15:40.
        addShowing.SetInputDate(DateTime.FromBinary(showtime).AddSeconds(showDuration));
    }

    public void makeSelected()
    {
        Image im1 = gameObject.transform.GetChild(0).GetComponent<Image>();
        Image im2 = gameObject.transform.GetChild(1).GetComponent<Image>();

        im2.color = im1.color = new Color(0.27f, 1f, 0.20f, 0.43f);
    }

    public void makeUnselected()
    {
        Image im1 = gameObject.transform.GetChild(0).GetComponent<Image>();
        Image im2 = gameObject.transform.GetChild(1).GetComponent<Image>();

        // Rows alternate: even indices get fainter alpha values than odd ones.
        if (index % 2 == 0)
        {
            im1.color = new Color(1, 1, 1, 0.2f);
            im2.color = new Color(1, 1, 1, 0.1f);
        }
        else
        {
            im1.color = new Color(1, 1, 1, 0.4f);
            im2.color = new Color(1, 1, 1, 0.3f);
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        makeUnselected();
    }
}
