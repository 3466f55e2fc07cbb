/*
 * Stores a movie's name, URL, volume and duration as a project asset.
 */
using UnityEngine;
using UnityEngine.Video;


[System.Serializable]

[CreateAssetMenu(fileName = "MovieData", menuName = "Movie", order = 1)]
public class MovieData : ScriptableObject
{
    public string movieName;
    public string url;
    public float volume;
    public double duration;

    public string Save() {
        // Serializes the four public fields to a JSON string.
        return JsonUtility.ToJson(this);
    }
}
