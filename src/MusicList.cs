/*
 * Keeps a looping playlist of music items with a cursor that starts before the first item. GetNext
 * advances the cursor with wrap-around, and GetCurrent returns the item under it, advancing once
 * if nothing has been picked yet. Both start loading clip data that is not loaded and record
 * whether the item has no clip. PreloadNext starts the following clip's load without moving the
 * cursor.
 */
using UnityEngine;

[System.Serializable]
public class MusicItem
{
  public AudioClip clip;
  public AudioMarkerData markerData; // no more objects because this _has_ to wind up in an asset file.
}

[System.Serializable]
public class MusicList
{
  public MusicItem[] music;

  [System.NonSerialized]
  bool _currentIndexIsSilent = false;

  /// <summary>
  /// -1 means nothing has been picked yet, so the first GetNext or GetCurrent call moves the cursor
  /// to 0.
  /// </summary>
  [System.NonSerialized]
  private int _currentListIndex = -1;

  public MusicItem GetCurrent()
  {
    if (_currentListIndex < 0)
    {
      return GetNext();
    }

    MusicItem result = music[_currentListIndex];

    // The flag is true only when there is no clip. A clip that was not loaded starts its load
    // here.
    if(result.clip != null && result.clip.loadState != AudioDataLoadState.Loaded)
    {
      _currentIndexIsSilent = false;
      result.clip.LoadAudioData();
    }
    else
    {
      _currentIndexIsSilent = result.clip == null;
    }
    
    return result;
  }

  public MusicItem GetNext()
  {
    if (music == null || music.Length == 0)
    {
      return null;
    }

    // Wraps around at the end of the list: with 3 items, index 2 moves to 0.
    _currentListIndex = (_currentListIndex + 1) % music.Length;

    MusicItem result = music[_currentListIndex];

    if (result.clip != null && result.clip.loadState != AudioDataLoadState.Loaded)
    {
      _currentIndexIsSilent = false;
      result.clip.LoadAudioData();
    }
    else
    {
      _currentIndexIsSilent = result.clip == null;
    }

    return result;
  }

  public void PreloadNext()
  {
    if (music == null || music.Length == 0)
    {
      return;
    }

    // When nothing has been picked yet (−1), this preloads item 0, the item the first GetNext will
    // return.
    int tmp = (_currentListIndex + 1) % music.Length;
    if (music[tmp].clip != null)
    {
      music[tmp].clip.LoadAudioData();
    }
  }

  public int GetCurrentIndex()
  {
    return _currentListIndex;
  }

  public int GetListCount()
  {
    return music.Length;
  }

  public bool IsCurrentIndexSilent()
  {
    return _currentIndexIsSilent;
  }
}
