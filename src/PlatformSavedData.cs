/*
 * Stores one SavedData blob in Unity PlayerPrefs under a single key, byte-packed and
 * Base64-encoded, and reads it back the same way. Loads and writes complete synchronously,
 * invoking the optional callback before returning. The key does not include the online user id, so
 * every profile shares one stored slot.
 */
using UnityEngine;
using UnityEngine.Events;

public class PlatformSavedData : MonoBehaviour, IPlatformSavedData
{
    const string cDataKey = "TrailsData";

    #region stub parts of IPlatformSavedData

    public UnityEvent OnLoadingStarted;

    public UnityEvent OnWritingStarted;

    public void LoadSavedData(string onlineUserId, System.Action<SavedData> callback = null)
    {
        OnLoadingStarted.Invoke();
        string ourBase64EncodedStoredBytes = PlayerPrefs.GetString(cDataKey);
        // Reverses WriteSavedData: the stored string is Base64 text of BytePack output, and
        // ByteUnpack restores it.
        byte[] ourStoredBytes = System.Convert.FromBase64String(ourBase64EncodedStoredBytes);
        SavedData dataLoaded = new SavedData();
        dataLoaded.onlineUserId = onlineUserId;
        dataLoaded.ByteUnpack(ourStoredBytes);
        if (callback != null)
        {
            callback(dataLoaded);
        }
    }

    public void WriteSavedData(SavedData dataToSave, System.Action<bool> callback = null)
    {
        OnWritingStarted.Invoke();
        byte[] ourStoredBytes = dataToSave.BytePack();
        string ourBase64EncodedStoredBytes = System.Convert.ToBase64String(ourStoredBytes);
        PlayerPrefs.SetString(cDataKey, ourBase64EncodedStoredBytes);
        if (callback != null)
        {
            callback(true);
        }
    }

    public void ResetSavedData(SavedData dataToReset, System.Action<bool> callback = null)
    {
        // Clears the passed object in place, so the caller's instance is emptied as well as the
        // stored copy.
        dataToReset.ClearSavedData();
        WriteSavedData(dataToReset, callback);
    }

    public void CancelAccessOperation()
    {
    }

    public void CancelSaveOperation()
    {
    }

    public bool IsCurrentlyLoading
    {
        get { return false; }
    }

    public bool IsCurrentlyWriting
    {
        get { return false; }
    }
    #endregion
}
