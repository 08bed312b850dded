/*
 * Shows or hides the signed-in player's name panel each time the global game state changes,
 * listening only while enabled. The panel is hidden by setting its alpha to zero, not by
 * deactivating it. It is visible only when the platform service is initialized, at least one local
 * human player exists, and the active screen is at or past MainMenuScreen in UIScreen order. When
 * visible, the label shows the primary player's display name with icons added.
 */
using UnityEngine;
using TMPro;

public class SignedInProfile : MonoBehaviour
{
    public CanvasGroup container;
    
 	public TextMeshProUGUI profileNameLabel;
    
    bool isVisible
    {
        get { return (PlatformService.isInitialized &&
                         TrailsPlayerController.localHumanPlayerControllers.Count > 0 &&
                         UIScreenManager.activeScreen >= UIScreen.MainMenuScreen); }
    }

    void Awake()
	{

	}

	void OnEnable()
	{
		GlobalGameState.OnStateChanged.AddListener(OnGlobalStateDidChange);
	}

	void OnDisable()
	{
		GlobalGameState.OnStateChanged.RemoveListener(OnGlobalStateDidChange);
	}

	void OnGlobalStateDidChange()
	{
		container.alpha = isVisible ? 1.0f : 0.0f;

		updateProfileInfo();
	}

	void updateProfileInfo()
	{
		if(!PlatformService.isInitialized) {
			return;
		}
		
		container.alpha = isVisible ? 1.0f : 0.0f;

		if(isVisible)
		{
            TrailsPlayerController playerController = TrailsPlayerController.GetPrimaryPlayerController();
            // If there is no primary player, the label keeps whatever text it last had.
            if(playerController != null)
            {
                profileNameLabel.text = playerController.addIconsToDisplayName(playerController.displayName);
            }
		}
	}
}
