using System;
using UnityEngine;

using System.Collections.Generic;
using System.Linq;

using SkillzSdkUnity;

/// <summary>
/// Attached to the player object to help set up stuff like name/icon etc
/// </summary>
public class TrailsPlayerLinkedResources : MonoBehaviour, TrailsPlayerController.IPlayerSetupRequired
{
#pragma warning disable 0649
	[ReadOnly]
	public TrailsPlayerController owner;
#pragma warning restore 0649

	[NonSerialized]
	public string displayName;
	[NonSerialized]
	public Sprite displayIcon;

	List<string> displayNameLookupsInProgress = new List<string>();
	List<string> displayIconLookupsInProgress = new List<string>();

	#region TrailsPlayerController.IPlayerSetupRequired

	public void BeginSetup()
	{
		if (string.IsNullOrEmpty (displayName))
			displayName = StringUtility.getLocalisedString ("Lobby_PlayerNameGeneric");

		doDisplayNameLookup ();
	}

	public bool IsInSetupCurrently()
	{
		return displayNameLookupsInProgress.Count>0 || displayIconLookupsInProgress.Count>0;
	}

	public void TerminateSetupProcesses()
	{
		displayNameLookupsInProgress.Clear ();
		displayIconLookupsInProgress.Clear ();
	}

	#endregion
	#region Lookups

	void doDisplayNameLookup()
	{
		// If the player isn't human, this isn't necessary - it's only for how
		// we identify human players throughout the user session (displays)
		if (owner.state.isHuman == false)
			return;

		// Set display using profile information
		if (PlatformService.isInitialized)
		{
			if (string.IsNullOrEmpty (owner.state.onlineUserId) == false)
			{
				if (!displayNameLookupsInProgress.Contains (owner.state.onlineUserId))
				{
					displayNameLookupsInProgress.Add (owner.state.onlineUserId);
					PlatformService.playerInfo.GetDisplayName (owner, getDisplayNameCallback);
				} else
					Debug.LogWarning("Preventing displayName lookup for onlineUserId:"+owner.state.onlineUserId+" one already in progress");
			}
			else
				Debug.LogWarning("Cannot set object name - onlineUserId is not set. Maybe still syncing over networking?");
		}
		else
			Debug.LogWarning("Cannot set object name - platform service not initialised");
	}

	void doDisplayIconLookup()
	{
		// If the player isn't human, this isn't necessary - it's only for how
		// we identify human players throughout the user session (displays)
		if (owner.state.isHuman == false)
			return;

		if (PlatformService.isInitialized)
		{
			if (owner.state.onlineUserId.Equals(string.Empty) == false)
			{
				if (!displayIconLookupsInProgress.Contains (owner.state.onlineUserId))
				{
					displayIconLookupsInProgress.Add (owner.state.onlineUserId);
					Action<Texture2D, string> callback = getDisplayIconCallback;
					PlatformService.playerInfo.GetDisplayIcon (owner, callback);
				} else
					Debug.LogWarning("Preventing displayIcon lookup for onlineUserId:"+owner.state.onlineUserId+" one already in progress");
			}
			else
				Debug.LogWarning("Cannot set object icon - onlineUserId is not set. Maybe still syncing over networking?");
		}
	}

	void getDisplayNameCallback(string playerName, string playerUserId)
	{
		if (playerName != displayName && playerName != null)
		{
			if (!owner.state.isGuest)
				displayName = playerName;
			else //If the username is a guest, we add the name of the device owner.
				displayName = StringUtility.getLocalisedString("GuestProfileName").Replace("{PROFILENAME}", playerName).Replace("{GUESTNUM}", owner.state.localPlayerIndex.ToString());
			owner.state.networkSharedDisplayName = displayName;

				owner.updateGameObjectName();
			}

			if (displayNameLookupsInProgress.Contains (playerUserId))
				displayNameLookupsInProgress.Remove (playerUserId);
	}

	void getDisplayIconCallback(Texture2D icon, string playerUserId)
	{
		if (icon != null)
		{
			displayIcon = Sprite.Create(icon, new Rect(0f, 0f, icon.width, icon.height), new Vector2(0.5f, 0.5f));
		}

		if (displayIconLookupsInProgress.Contains (playerUserId))
			displayIconLookupsInProgress.Remove (playerUserId);
	}

	#endregion
}
