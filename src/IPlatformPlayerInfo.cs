/*
 * Gives each platform's view of player identity. It covers display names and icons, which online
 * user id belongs to an InControl input device, block lists, and profile sign-in. Lookups that may
 * wait on the platform report back through callbacks instead of return values. The profile members
 * serve platforms that sign players in by profile rather than by device: they list signed-in
 * profile ids, find a controller for a device, and pick a profile id not yet tied to a device.
 */
using UnityEngine;
using UnityEngine.Events;
using InControl;

public interface IPlatformPlayerInfo
{ 
    void GetDisplayName(TrailsPlayerController playerController, System.Action<string, string> callback);

    void GetDisplayIcon(TrailsPlayerController playerController, System.Action<Texture2D, string> callback);

    bool IsShowingPlatformInfoUISupported { get; } // On some platforms you can show the display name, picture, avatar, etc in a far more detailed way.

    void ShowPlatformInfoUI(string onlineUserId);

    string GetOnlineUserIdFromDevice(InputDevice activeDevice);

    bool IsPlatformPlayerBlockingSupported(); // Some platforms may only support a 'negative' block list.
    void GetBlockedUsersFromPlatform(UnityAction<string[]> callback); // A list of all online user ids that are blocked from joining games with the user id provided.

    bool CanMultipleProfilesBeSignedInSimultaneously { get; } // Normally true, but some platforms (Switch) only one player profile can be online.
    bool CanPlayerControllerRegainLostProfile(TrailsPlayerController playerController, InputDevice deviceToCheck); // Only Switch supports this - can the console transfer the player profile back to the last device?

    #region Normally the game should just use the input devices to know which player is which. But some platforms (XBOX) will signin players by profile id instead.

    void FlushLocalCache(); // On some platforms, signout all users profiles, and no longer use link devices up, but the players can just press a face button to join the game. XBOX single player mode does this because it's a log in to PC game.

    string[] GetAllSignedInProfilePlatformIds();

    /// <summary>
    /// Completes with a PlayerSetupResult of Success or a specific failure kind, along with a
    /// string and the resulting controller.
    /// </summary>
    void GetPlayerControllerForDevice(InputDevice device, UnityAction<PlayerSetupResult, string, TrailsPlayerController> completed);

    // Which user id is currently not associated with an player controller / input device? This is useful for platforms where player need to hit a face button, or be created on level load.
    bool GetUnusedOnlineUserId(InputDevice device, out string unusedSignedInProfileId);

    #endregion
}
