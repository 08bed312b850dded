/*
 * Achievements and leaderboards, each behind a support flag with optional native UI.
 * TrailsPlayerStats checks areAchievementsSupported before calling unlockAchievement or
 * isAchievementUnlocked.
 */
using UnityEngine;

public interface IPlatformStats
{ 
    bool areAchievementsSupported { get; }

    void initialiseAchievementsForPlayer(string onlineUserId);
    void unlockAchievement(string onlineUserId, TrailsAchievementType achievementType);

    /// <summary>
    /// The callback echoes the user id and achievement along with the result, so one handler can
    /// serve many requests.
    /// </summary>
    void isAchievementUnlocked(string onlineUserId, TrailsAchievementType achievementType, System.Action<string, TrailsAchievementType, bool> callback);

    bool isPlatformAchievementsUISupported { get; }
    void showPlatformAchievementsUI();

    bool areLeaderboardsSupported { get; }
    void writeToLeaderboard(string onlineUserId, string leaderboardId, float scoreToWrite);
    void getLeaderboardScores(string leaderboardId, System.Action<string, TrailsAchievementType, float[]> callback);

    bool isPlatformLeaderboardsUISupported { get; }
    void showPlatformLeaderboardsUI();
}
