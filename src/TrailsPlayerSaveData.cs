/*
 * Loads and writes one player's save game through PlatformService.savedData, but only while
 * shouldUseSavedData holds. BeginSetup starts an asynchronous load and raises isLoading until
 * OnLoadedSavedData runs. That callback either stores the SavedData and copies the stored
 * matchmaking XP into the player state, or reports a setup error. Each write method sets keys on
 * the cached saveGameData and then passes the whole object to WriteSavedData. The methods
 * dereference saveGameData, which is assigned only by a successful load. Block-list edits change
 * only the in-memory string until a later write, such as writeAnyPendingSaveGameData, persists it.
 */
using UnityEngine;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System;
using UnityEngine.Assertions;
using UnityEngine.Serialization;

public class TrailsPlayerSaveData : MonoBehaviour, TrailsPlayerController.IPlayerSetupRequired {
    public TrailsPlayerController owner;
    /// <summary>
    /// True from the load request until the load callback, and reported by IsInSetupCurrently. If
    /// shouldUseSavedData is false at BeginSetup it never becomes true, so setup reports itself as
    /// finished at once.
    /// </summary>
    bool isLoading;

    #region Save game properties

    /// <summary>
    /// Separates block-list entries, while cPlatformSeperator splits each entry into user id and
    /// platform, e.g. "A|X,B|Y" holds two players.
    /// </summary>
    public const char cPlayerSeperator   = ',';
    public const char cPlatformSeperator = '|';
    
    /// <summary>
    /// Null until a load succeeds; every write and block-list method reads it after the
    /// shouldUseSavedData check.
    /// </summary>
    public SavedData saveGameData { get; private set; }
    
    /// <summary>
    /// Requires a non-empty online id, a human non-guest player, authority over this object and an
    /// initialized platform service. When it is false, every public method here returns early or
    /// returns false.
    /// </summary>
    public bool shouldUseSavedData {
        get {
            return owner.state.onlineUserId != null
                && owner.state.onlineUserId != string.Empty
                && owner.state.isHuman
                && !owner.state.isGuest
                && owner.hasAuthority
                && PlatformService.isInitialized;
        }
    }

    void loadSaveData() {
        if (this.shouldUseSavedData) {
            isLoading = true;
            Debug.Log("Loading save data for onlineUserId " + owner.state.onlineUserId);
            Action<SavedData> cb = OnLoadedSavedData;
            PlatformService.savedData.LoadSavedData(owner.state.onlineUserId, cb);
        }
    }
    /// <summary>
    /// Checks shouldUseSavedData again because the player state may have changed while the
    /// asynchronous load ran; in that case the loaded data is dropped. A missing XP key yields the
    /// default 0.
    /// </summary>
    void OnLoadedSavedData(SavedData saveData) {
        isLoading = false;
        
        if (!shouldUseSavedData) {
            return;
        }

        if (saveData != null) {
            Debug.Log("Save game data loaded for onlineUserId " + saveData.onlineUserId);
            saveGameData = saveData;
            owner.state.matchmakingXP = (uint)saveGameData.getSavedDataForKeyAsUInt(TrailsSettings.saveGame.keyForMatchmakingXP, 0);
        } else {
            owner.setComponentSetupError(PlayerSetupResult.FailedLoad, "Failed to load save game");
        }
    }
    
    /// <summary>
    /// Builds base key + "_" + tournament GUID + "_" + race index + "_" + condition index, so each
    /// race and condition gets its own key.
    /// </summary>
    public string getKeyForTournamentSave(TournamentSettings tournament, uint raceIndex, uint victoryConditionIndex) {
        return TrailsSettings.saveGame.keyForTournamentTrophyAchieved + "_" + tournament.GUID + "_" + raceIndex + "_" + victoryConditionIndex;
    }
    public string getKeyForGoldTournamentToken(TournamentSettings tournament, uint raceIndex) {
        return TrailsSettings.saveGame.keyForGoldTournamentTokenAchieved + "_" + tournament.GUID + "_" + raceIndex;
    }
    /// <summary>
    /// For each race, stores one key per victory condition and then a gold token key. The token is
    /// 1 only when all three conditions are completed; [true, false, true] gives 0. Both kinds of
    /// key use OverwriteIfHigher, unlike the AlwaysOverwrite used by the other writers.
    /// </summary>
    public void writeTournamentTrophy() {
        if (!this.shouldUseSavedData) {
            return;
        }

        Debug.Log("Writing tournament trophy to file for " + this.gameObject.name);

        for (int i = 0; i < TournamentController.instance.victoryConditionsCompleted.Length; i++) {
            uint victoryTokensAcquired = 1;
            // Fixed at three, so each victoryConditionsCompleted[i] must have at least three
            // entries or indexing throws.
            for (int j = 0; j < 3; j++) {
                string key = getKeyForTournamentSave(TournamentController.instance.currentTournament, (uint)i, (uint)j);
                uint value = TournamentController.instance.victoryConditionsCompleted[i][j] ? 1U : 0U;
                // Once any condition is 0, the token stays 0 for the rest of this race's loop.
                victoryTokensAcquired = (value == 0U) ? 0U : victoryTokensAcquired;
                saveGameData.setSavedDataForKeyAsUInt(key, value, WriteMode.OverwriteIfHigher);
            }

            // write out the gold tournament token for current tournament
            string tokenForTournamentSaveKey = getKeyForGoldTournamentToken(TournamentController.instance.currentTournament, (uint)i);
            saveGameData.setSavedDataForKeyAsUInt(tokenForTournamentSaveKey, victoryTokensAcquired, WriteMode.OverwriteIfHigher);
            if (victoryTokensAcquired == 1) {
                Debug.Log("Gold token achieved for " + tokenForTournamentSaveKey);
            }
        }
        
        Action<bool> writeSaveDataDidComplete = OnWriteSaveDataFinished;
        PlatformService.savedData.WriteSavedData(saveGameData, writeSaveDataDidComplete);
    }

    /// <summary>
    /// Uses AlwaysOverwrite, so the stored XP follows owner.state.matchmakingXP even when that
    /// value is lower than the saved one.
    /// </summary>
    public void writeMatchmakingXP() {
        if (!this.shouldUseSavedData) {
            return;
        }

        Debug.Log("Writing matchmaking XP to file for " + this.gameObject.name);

        saveGameData.setSavedDataForKeyAsUInt(TrailsSettings.saveGame.keyForMatchmakingXP, owner.state.matchmakingXP, WriteMode.AlwaysOverwrite);
        
        Action<bool> writeSaveDataDidComplete = OnWriteSaveDataFinished;
        PlatformService.savedData.WriteSavedData(saveGameData, writeSaveDataDidComplete);
    }

    /// <summary>
    /// With doCallback false, only the in-memory value changes and the caller is responsible for
    /// calling WriteSavedData.
    /// </summary>
    public void writeCrossPlatformPlayType(CrossPlatformPlayType crossPlatformPlayType, bool doCallback = true) {
        if (!this.shouldUseSavedData) {
            return;
        }

        Debug.Log("Writing crossPlatformPlayType to file for " + this.gameObject.name + ": " + crossPlatformPlayType.ToString());
        
        saveGameData.setSavedDataForKeyAsUInt(TrailsSettings.saveGame.keyForCrossPlatformPlayType,
                                              (uint)crossPlatformPlayType,
                                              WriteMode.AlwaysOverwrite);

        if (doCallback) {
            Action<bool> writeSaveDataDidComplete = OnWriteSaveDataFinished;
            PlatformService.savedData.WriteSavedData(saveGameData, writeSaveDataDidComplete);
        }
    }

    public void writeSystemPreferences(SystemPreferencesData dataToSave) {
        if (!this.shouldUseSavedData) {
            return;
        }

        Debug.Log("Writing system preferences to file for " + this.gameObject.name);

        saveGameData.setSavedDataForKeyAsUInt(TrailsSettings.saveGame.keyForScreenResolutionWidth,  dataToSave.screenResolutionWidth, WriteMode.AlwaysOverwrite);
        saveGameData.setSavedDataForKeyAsUInt(TrailsSettings.saveGame.keyForScreenResolutionHeight, dataToSave.screenResolutionHeight, WriteMode.AlwaysOverwrite);
        saveGameData.setSavedDataForKeyAsUInt(TrailsSettings.saveGame.keyForScreenRefreshRate,      dataToSave.screenRefreshRate, WriteMode.AlwaysOverwrite);
        saveGameData.setSavedDataForKeyAsUInt(TrailsSettings.saveGame.keyForGraphicsQuality,        dataToSave.graphicsQuality, WriteMode.AlwaysOverwrite);
        saveGameData.setSavedDataForKeyAsUInt(TrailsSettings.saveGame.keyForRunInWindowedMode,      (dataToSave.runInWindowedMode ? 1U : 0U), WriteMode.AlwaysOverwrite);
        saveGameData.setSavedDataForKeyAsUInt(TrailsSettings.saveGame.keyForSfxVolume,              dataToSave.sfxVolume, WriteMode.AlwaysOverwrite);
        saveGameData.setSavedDataForKeyAsUInt(TrailsSettings.saveGame.keyForMusicVolume,            dataToSave.musicVolume, WriteMode.AlwaysOverwrite);
        saveGameData.setSavedDataForKeyAsUInt(TrailsSettings.saveGame.keyForVoiceCommsVolume,       dataToSave.voiceCommsVolume, WriteMode.AlwaysOverwrite);
        // Passes false so the single WriteSavedData at the end of this method persists this value
        // along with the others.
        writeCrossPlatformPlayType(dataToSave.crossPlatformPlayType, false);
        saveGameData.setSavedDataForKeyAsUInt(TrailsSettings.saveGame.keyForMatchmakingRegion,      (uint)dataToSave.matchmakingRegion, WriteMode.AlwaysOverwrite);

        Action<bool> writeSaveDataDidComplete = OnWriteSaveDataFinished;
        PlatformService.savedData.WriteSavedData(saveGameData, writeSaveDataDidComplete);
    }
    
    /// <summary>
    /// Appends "id|platformGUID" unless an identical pair is already listed. For example, ""
    /// becomes "A|X" and "A|X" becomes "A|X,B|Y". Nothing is written to storage here.
    /// </summary>
    public void addPlayerToCrossPlatformBlockList(TrailsPlayerController player) {
        if (!this.shouldUseSavedData) {
            return;
        }
        if (!player) {
            Debug.LogError("No player supplied to block list lookup function");
            return;
        }
        if (isPlayerOnCrossPlatformBlockList(player)) {
            return;
        }

        string me = saveGameData.crossPlatformBlockList;
        if (!string.IsNullOrEmpty(me)) {
            me += cPlayerSeperator;
        } else {
            // Turns a null list into an empty string before appending.
            me = string.Empty;
        }
        me += player.state.onlineUserId + cPlatformSeperator + player.state.platformGUID;

        saveGameData.crossPlatformBlockList = me;
    }
    /// <summary>
    /// Splits the list on commas, drops every entry exactly equal to "id|platformGUID", and joins
    /// the rest. For example, removing B|Y from "A|X,B|Y,C|Z" gives "A|X,C|Z". The result stays in
    /// memory only.
    /// </summary>
    public void removePlayerFromCrossPlatformBlockList(TrailsPlayerController player) {
        if (!this.shouldUseSavedData) {
            return;
        }
        if (!player) {
            Debug.LogError("No player supplied to block list lookup function");
            return;
        }
        if (!isPlayerOnCrossPlatformBlockList(player)) {
            return;
        }

        string me = saveGameData.crossPlatformBlockList;
        if (!string.IsNullOrEmpty(me)) {
            string toRemove = player.state.onlineUserId + cPlatformSeperator + player.state.platformGUID;
            List<string> entries = new List<string>(me.Split(cPlayerSeperator));
            entries.RemoveAll(entry => entry == toRemove);
            me = string.Join(cPlayerSeperator.ToString(), entries.ToArray());
            me = me.Replace(cPlayerSeperator.ToString() + cPlayerSeperator.ToString(), cPlayerSeperator.ToString());    // collapse any double-seperators left in the list
            
            saveGameData.crossPlatformBlockList = me;
        }
    }
    /// <summary>
    /// Matches only entries that split into exactly two parts, comparing both the online id and the
    /// platform GUID; other entries are skipped.
    /// </summary>
    public bool isPlayerOnCrossPlatformBlockList(TrailsPlayerController player) {
        if (!this.shouldUseSavedData) {
            return false;
        }

        if (!player) {
            Debug.LogError("No player supplied to block list lookup function");
            return false;
        }

        string me = saveGameData.crossPlatformBlockList;
        if (!string.IsNullOrEmpty(me)) {
            string[] entries = me.Split(cPlayerSeperator);
            for (int i = 0; i < entries.Length; i++) {
                string[] idAndPlatform = entries[i].Split(cPlatformSeperator);
                if (idAndPlatform != null && idAndPlatform.Length == 2) {
                    if (player.state.onlineUserId == idAndPlatform[0] && player.state.platformGUID == idAndPlatform[1]) {
                        return true;
                    }
                }
            }
        }
        return false;
    }
    /// <summary>
    /// The ContextMenu attribute lets this method be run from the component's menu in the Unity
    /// Inspector.
    /// </summary>
    [ContextMenu("ClearBlockList")]
    public void clearCrossPlatformBlockList() {
        if (!this.shouldUseSavedData) {
            return;
        }
        Debug.Log("Clearing cross-platform player block list...");
        saveGameData.crossPlatformBlockList = string.Empty;
    }
    /// <summary>
    /// Returns true and replaces both arrays only when the list string is non-empty; otherwise the
    /// ref arguments are left untouched. Entries that do not split into two parts are skipped, so
    /// the arrays can be empty even when the result is true. The two arrays are index-aligned.
    /// </summary>
    public bool getFullCrossPlatformBlockList(ref string[] onlineUserIds, ref string[] platformGUIDs) {
        if (!this.shouldUseSavedData) {
            return false;
        }
        
        string me = saveGameData.crossPlatformBlockList;
        if (!string.IsNullOrEmpty(me)) {
            List<string> onlineUserIdsList = new List<string>();
            List<string> platformGUIDsList = new List<string>();

            string[] entries = me.Split(cPlayerSeperator);
            for (int i = 0; i < entries.Length; i++) {
                string[] idAndPlatform = entries[i].Split(cPlatformSeperator);
                if (idAndPlatform != null && idAndPlatform.Length == 2) {
                    onlineUserIdsList.Add(idAndPlatform[0]);
                    platformGUIDsList.Add(idAndPlatform[1]);
                }
            }

            onlineUserIds = onlineUserIdsList.ToArray();
            platformGUIDs = platformGUIDsList.ToArray();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Persists whatever is currently in saveGameData, including block-list changes that are not
    /// written by the methods above.
    /// </summary>
    public void writeAnyPendingSaveGameData() {
        if (!this.shouldUseSavedData) {
            return;
        }

        Debug.Log("Writing pending save game data to file for " + this.gameObject.name);
        
        Action<bool> writeSaveDataDidComplete = OnWriteSaveDataFinished;
        PlatformService.savedData.WriteSavedData(saveGameData, writeSaveDataDidComplete);
    }
    /// <summary>
    /// Shared completion callback for every write; it only logs the outcome and falls back to
    /// "null" for the name if the GameObject is gone.
    /// </summary>
    void OnWriteSaveDataFinished(bool success) {
        string name = (this.gameObject != null) ? this.gameObject.name : "null";
        if (success) {
            Debug.Log("Save data written successfully for " + name);
        } else {
            Debug.LogError("Error writing saved data for " + name);
        }
    }

    #endregion

    #region IPlayerSetupRequired

    /// <summary>
    /// Setup entry point; completion is observed by polling IsInSetupCurrently, and failure is
    /// reported through owner.setComponentSetupError.
    /// </summary>
    public void BeginSetup() {
        this.loadSaveData();
    }

    public bool IsInSetupCurrently() {
        return isLoading;
    }

    /// <summary>
    /// Cancels the pending platform saved-data access operation.
    /// </summary>
    public void TerminateSetupProcesses() {
        PlatformService.savedData.CancelAccessOperation();
    }

    #endregion
}
