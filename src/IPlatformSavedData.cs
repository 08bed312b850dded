/*
 * Loads, writes and resets a player's SavedData asynchronously. Every callback is optional, and
 * IsCurrentlyLoading and IsCurrentlyWriting expose operations in progress.
 */
using System;
using UnityEngine.Events;

public interface IPlatformSavedData
{ 
    void LoadSavedData(string onlineUserId, System.Action<SavedData> callback = null);

    void WriteSavedData(SavedData dataToSave, Action<bool> callback = null);

    void ResetSavedData(SavedData dataToReset, Action<bool> callback = null);

    void CancelAccessOperation();

    bool IsCurrentlyLoading { get; }

    bool IsCurrentlyWriting { get; }
}
