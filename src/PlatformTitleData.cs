/*
 * Supplies title data and applies it to the game. FetchTitleData hands a default-constructed
 * TitleDataContents to its callback. UpdateTitleData applies whatever is fetched to music-track
 * filtering and the cross-platform networking override, then calls finished.
 */
using UnityEngine;
using UnityEngine.Events;

public class PlatformTitleData : MonoBehaviour, IPlatformTitleData
{
    #region Stubs of IPlatformTitleData
    public void FetchTitleData(UnityAction<TitleDataContents> fetchCompletedWithSuccess)
    {
        TitleDataContents tdc = new TitleDataContents();

        // Invoked synchronously, so UpdateTitleData's callback, including finished, runs before
        // UpdateTitleData returns.
        fetchCompletedWithSuccess.Invoke(tdc);
    }

    public void UpdateTitleData(UnityAction finished)
    {
        FetchTitleData(
            (dataReturned) =>
            {
                if (dataReturned != null)
                {
                    Debug.Log("FetchTitleData Succeeded");
                    EvaluateTitleDataAndUpdateGame(dataReturned);
                }
                else
                {
                    Debug.LogWarning("FetchTitleData Failed");
                }
                finished();
                return;
            });
    }

    private void EvaluateTitleDataAndUpdateGame(TitleDataContents titleDataToEvaluate)
    {
        if (MusicController.instance != null)
        {
            MusicController.instance.setTitleDataDisabledTracks(titleDataToEvaluate.m_disabledTrackMusicGUIDs);
        }
        // Needs PlatformService to be initialised, since networking is null otherwise.
        PlatformService.networking.globalCrossPlatformDisabledOverride = titleDataToEvaluate.m_CrossPlatformDisabled;
    }
    #endregion
}
