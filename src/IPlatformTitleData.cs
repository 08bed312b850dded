/*
 * Fetches title data, calling back with the contents on success.
 */
using UnityEngine.Events;

public interface IPlatformTitleData
{
    void FetchTitleData(UnityAction<TitleDataContents> fetchCompletedWithSuccess);
}
