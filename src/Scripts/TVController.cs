/*
 * Polls the keyboard each frame to show or hide two UI canvases. Space opens the left panel, O
 * opens the right one, and Escape either closes whatever is open or, if nothing is, opens both.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Video;

public class TVController : MonoBehaviour
{
    public Canvas LPanel, RPanel;
    bool isLOpen, isROpen;

    // Start is called before the first frame update
    void Start()
    {
        // The flags start false and the canvases' real active state is never read, so they match
        // only if both panels begin inactive.
        isLOpen = false;
        isROpen = false;
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyUp(KeyCode.Space) && !isLOpen)
        {
            isLOpen = true;
            LPanel.gameObject.SetActive(true);
        }
        if (Input.GetKeyUp(KeyCode.O) && !isROpen)
        {
            isROpen = true;
            RPanel.gameObject.SetActive(true);
        }
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            // If any panel is open, Escape closes it; only when both are closed does it open both.
            if (isLOpen || isROpen)
            {
                if (isLOpen)
                {
                    isLOpen = false;
                    LPanel.gameObject.SetActive(false);
                }
                if (isROpen)
                {
                    isROpen = false;
                    RPanel.gameObject.SetActive(false);
                }
            }
            else
            {
                isLOpen = true;
                isROpen = true;
                LPanel.gameObject.SetActive(true);
                RPanel.gameObject.SetActive(true);
            }
        }
    }
}
