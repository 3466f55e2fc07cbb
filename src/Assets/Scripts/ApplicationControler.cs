/*
 * Quits the application when Q is pressed while either Control key is held down.
 */
using UnityEngine;

public class ApplicationControler : MonoBehaviour
{
    void Update()
    {
        if(Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) {
            if (Input.GetKeyDown(KeyCode.Q))
            {
                Application.Quit();
            }
        }
    }
}
