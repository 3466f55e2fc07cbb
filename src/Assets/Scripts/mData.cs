/*
 * Serializable record holding a movie's name, url, volume and duration.
 */
using UnityEngine;


[System.Serializable]
public class mData {
    public string movieName;
    public string url;
    public float volume;
    public double duration;

}
