/*
 * Reports achievements, leaderboards and their platform UIs as unsupported. Every action method
 * returns without doing anything.
 */
using UnityEngine;
using UnityEngine.Events;

public class PlatformStats : MonoBehaviour, IPlatformStats
{
    #region stub parts of IPlatformStats

    public void initialiseAchievementsForPlayer(string onlineUserId)
    {
    }

    public bool areAchievementsSupported
    {
        // Fixed false, like the other support flags here, so callers that check these flags before
        // acting will skip the methods below.
        get { return false; }
    }

    public void unlockAchievement(string onlineUserId, TrailsAchievementType achievementType)
    {
    }

    public void isAchievementUnlocked(string onlineUserId, TrailsAchievementType achievementType, System.Action<string, TrailsAchievementType, bool> callback)
    {
    }

    public bool isPlatformAchievementsUISupported
    {
        get { return false; }
    }

    public void showPlatformAchievementsUI()
    {
    }

    public bool areLeaderboardsSupported
    {
        get { return false; }
    }

    public void writeToLeaderboard(string onlineUserId, string leaderboardId, float scoreToWrite)
    {
    }

    public void getLeaderboardScores(string leaderboardId, System.Action<string, TrailsAchievementType, float[]> callback)
    {
    }

    public bool isPlatformLeaderboardsUISupported
    {
        get { return false; }
    }

    public void showPlatformLeaderboardsUI()
    {
    }
    #endregion
}
