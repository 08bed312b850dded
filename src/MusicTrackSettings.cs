/*
 * Holds one music track's identifier, audio clip, artist, title and asset bundle name.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Trails/MusicTrackSettings")]
public class MusicTrackSettings : ScriptableObject
{
  public string GUID;

  public AudioClip audioFile;
  
  public string artist;
  public string trackName;

  public string assetBundleName;
}
