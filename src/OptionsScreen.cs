/*
 * Shows the options menu and turns its slider rows into the system preferences kept in the
 * player's save data. On enable, getPrefsFromSaveGame fills loadedData from the save, and
 * populateDefaultSelections then moves each slider to match it, so those two calls must keep that
 * order. BackButtonPressed runs ApplyUserSettings, which reads every slider back into loadedData,
 * applies display, audio, quality and network choices, and writes the preferences. If the
 * resolution or window mode changed, an alert asks the player to keep it. A ten-second coroutine
 * restores the previous display if the player gives no answer. Rows the platform does not support
 * are hidden in Awake and skipped by every later step.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Each option is a SliderSelectControl whose content list holds one RectTransform per choice. The
/// index of the selected choice is the stored value, so volume 5 is simply the sixth entry.
/// </summary>
public class OptionsScreen : UIScreenBase
{
	/// <summary>
	/// Passes UIScreen.OptionsScreen to the base, which is the screenType later compared against
	/// UIScreenManager.activeScreen.
	/// </summary>
	protected OptionsScreen () : base(UIScreen.OptionsScreen){}

	/// <summary>
	/// optionsScrollView is the space used to measure positions in handleAutoScroll, and
	/// buttonContainer is the RectTransform that method moves.
	/// </summary>
	public ScrollRect optionsScrollView;
	public RectTransform optionsScrollViewport;
	public RectTransform buttonContainer;
	
	/// <summary>
	/// Label and slider pairs, one per setting. A pair that the platform does not support has its
	/// slider's parent deactivated in Awake, and its label is left untranslated.
	/// </summary>
	public TextMeshProUGUI screenResolutionLabel;
	public SliderSelectControl screenResolutionSlider;
	public TextMeshProUGUI graphicsQualityLabel;
	public SliderSelectControl graphicsQualitySlider;
	public TextMeshProUGUI runInWindowedModeLabel;
	public SliderSelectControl runInWindowedModeSlider;
	public TextMeshProUGUI sfxVolumeLabel;
	public SliderSelectControl sfxVolumeSlider;
	public TextMeshProUGUI musicVolumeLabel;
	public SliderSelectControl musicVolumeSlider;
	public TextMeshProUGUI voiceCommsVolumeLabel;
	public SliderSelectControl voiceCommsVolumeSlider;
	public TextMeshProUGUI crossPlatformPlayTypeLabel;
	public SliderSelectControl crossPlatformPlayTypeSlider;
	public TextMeshProUGUI matchmakingRegionLabel;
	public SliderSelectControl matchmakingRegionSlider;
	
	public Button viewCreditsButton;
	public Button resetCrossPlatformBlockListButton;
	public Button resetSaveGameButton;
	/// <summary>
	/// Footer hints. footerSelectPrompt is shown only while one of the three buttons above is
	/// selected.
	/// </summary>
	public Transform footerBackPrompt;
	public Transform footerSelectPrompt;
	
	/// <summary>
	/// Working copy of the preferences, shared by loading, applying, reverting and saving. It is
	/// reset to default on every load, so fields for unsupported features keep their default
	/// values.
	/// </summary>
	SystemPreferencesData loadedData;
	/// <summary>
	/// Captured just before Screen.SetResolution, so that revertToPreviousDisplaySettings can put
	/// the old mode back.
	/// </summary>
	Resolution previousResolution;
	bool previousFullscreen;
	/// <summary>
	/// True when the saved cross-platform value was anything other than 0. It lets
	/// ApplyUserSettings tell "never chosen" apart from a deliberate choice that also sits at
	/// slider index 0.
	/// </summary>
	bool crossPlatformPreferenceSet;
	/// <summary>
	/// Handle of the auto-revert countdown, or null when none is running. It is kept so either
	/// alert answer can stop the countdown.
	/// </summary>
	Coroutine restoreDisplaySettingsCoroutine;
	/// <summary>
	/// Resolutions offered by the slider, in the same order as its content. It is null until
	/// populateDefaultSelections first builds it, and ApplyUserSettings indexes into it with the
	/// slider's selection.
	/// </summary>
	System.Collections.Generic.List<Resolution> selectableResolutions;
	
	/// <summary>
	/// Translates labels and choice texts only for rows the platform supports, matching what Awake
	/// leaves visible.
	/// </summary>
	protected override void setupLocalisation()
	{
		if (PlatformService.hardware.IsChangeScreenResolutionAllowed)
		{
			screenResolutionLabel.text = StringUtility.getLocalisedString("Options_ScreenResolutionLabel");
		}
		if (PlatformService.hardware.IsChangingGraphicsQualityAllowed)
		{
			graphicsQualityLabel.text = StringUtility.getLocalisedString("Options_GraphicsQualityLabel");
			// The graphics quality slider is expected to hold at least three choices, since
			// indexes 0 to 2 are written here directly.
			var textObject = graphicsQualitySlider.content[0].GetComponentInChildren<TextMeshProUGUI>();
			textObject.text = StringUtility.getLocalisedString("Options_GraphicsQualityOption0");
			textObject = graphicsQualitySlider.content[1].GetComponentInChildren<TextMeshProUGUI>();
			textObject.text = StringUtility.getLocalisedString("Options_GraphicsQualityOption1");
			textObject = graphicsQualitySlider.content[2].GetComponentInChildren<TextMeshProUGUI>();
			textObject.text = StringUtility.getLocalisedString("Options_GraphicsQualityOption2");
		}
		if (PlatformService.hardware.IsChangeToWindowedModeAllowed)
		{
			runInWindowedModeLabel.text = StringUtility.getLocalisedString("Options_RunInAWindowLabel");
			var textObject = runInWindowedModeSlider.content[0].GetComponentInChildren<TextMeshProUGUI>();
			textObject.text = StringUtility.getLocalisedString("Options_PositionOption");
		}
		//second one required as they can be disabled if not used but we still need to set this, just not touch the resolution stuff
		var textObject1 = runInWindowedModeSlider.content[1].GetComponentInChildren<TextMeshProUGUI>();
		textObject1.text = StringUtility.getLocalisedString("Options_NegativeOption");
		
		sfxVolumeLabel.text = StringUtility.getLocalisedString("Options_SFXVolumeLabel");
		// Volume choices are labelled by their own index, so the text shown equals the number
		// later stored in the save.
		for (int i = 0; i < sfxVolumeSlider.content.Count; i++)
		{
			var textObject = sfxVolumeSlider.content[i].GetComponentInChildren<TextMeshProUGUI>();
			textObject.text = i.ToString();
		}
		musicVolumeLabel.text = StringUtility.getLocalisedString("Options_MusicVolumeLabel");
		for (int i = 0; i < musicVolumeSlider.content.Count; i++)
		{
			var textObject = musicVolumeSlider.content[i].GetComponentInChildren<TextMeshProUGUI>();
			textObject.text = i.ToString();
		}

		if (PlatformService.voiceComms.SupportsVoiceComms)
		{
		    voiceCommsVolumeLabel.text = StringUtility.getLocalisedString("Options_VoiceCommsVolumeLabel");
		    for (int i = 0; i < voiceCommsVolumeSlider.content.Count; i++)
		    {
		        var textObject = voiceCommsVolumeSlider.content[i].GetComponentInChildren<TextMeshProUGUI>();
		        textObject.text = i.ToString();
		    }
		}
		
		// Cross-platform choice keys are built by appending the index, so choice 2 reads
		// "Options_CrossPlatformOption2".
		if (PlatformService.networking.IsMatchmakingSupported && PlatformService.networking.IsCrossPlatformPlaySupported)
		{
			crossPlatformPlayTypeLabel.text = StringUtility.getLocalisedString("Options_CrossPlatformLabel");
			for (int i = 0; i < crossPlatformPlayTypeSlider.content.Count; i++)
			{
				var textObject = crossPlatformPlayTypeSlider.content[i].GetComponentInChildren<TextMeshProUGUI>();
				textObject.text = StringUtility.getLocalisedString("Options_CrossPlatformOption" + i);
			}
			resetCrossPlatformBlockListButton.GetComponentInChildren<TextMeshProUGUI>().text = StringUtility.getLocalisedString("Options_ResetCrossPlatformBlockList");
		}
		if (PlatformService.networking.IsMatchmakingSupported)
		{
			matchmakingRegionLabel.text = StringUtility.getLocalisedString("Options_MatchmakingRegionLabel");
			for (int i = 0; i < matchmakingRegionSlider.content.Count; i++)
			{
				var textObject = matchmakingRegionSlider.content[i].GetComponentInChildren<TextMeshProUGUI>();
				// The key suffix comes from the index to region mapping. Index 0 gives
				// "BestAvailable" and index 3 gives "USAWestCoast", so that choice uses
				// "Options_MatchmakingRegionOption_USAWestCoast".
				textObject.text = StringUtility.getLocalisedString("Options_MatchmakingRegionOption_" + ConvertFromIndexToRegionName(i));
			}
		}
		
		viewCreditsButton.GetComponentInChildren<TextMeshProUGUI>().text = StringUtility.getLocalisedString("Options_ViewCredits");
		resetSaveGameButton.GetComponentInChildren<TextMeshProUGUI>().text = StringUtility.getLocalisedString("Options_ResetSaveGame");
		
		// The {B} and {A} placeholders in the footer strings are replaced with the glyph code for
		// the cancel (Action2) and submit (Action1) buttons.
		var footerTextObject = footerBackPrompt.GetComponentInChildren<TextMeshProUGUI>();
		footerTextObject.text = StringUtility.getLocalisedString("General_Back").Replace("{B}",
					StringUtility.getStringCodeForInputButton(InControl.InputControlType.Action2));
		
		footerTextObject = footerSelectPrompt.GetComponentInChildren<TextMeshProUGUI>();
		footerTextObject.text = StringUtility.getLocalisedString("General_Select").Replace("{A}",
					StringUtility.getStringCodeForInputButton(InControl.InputControlType.Action1));
	}

	#region Accessible Functions
	/// <summary>
	/// Picks the top-most row that Awake left active, falling back to SFX volume, which every
	/// platform shows.
	/// </summary>
	protected override GameObject getInitiallySelectedGameObject()
	{
		//the first visible UI thing
		if (PlatformService.hardware.IsChangeScreenResolutionAllowed)
		{
			return screenResolutionSlider.arrowButton.gameObject;
		}
		else if (PlatformService.hardware.IsChangeToWindowedModeAllowed)
		{
			return runInWindowedModeSlider.arrowButton.gameObject;
		}
		else if (PlatformService.hardware.IsChangingGraphicsQualityAllowed)
		{
			return graphicsQualitySlider.arrowButton.gameObject;
		}
		else
		{
			return sfxVolumeSlider.arrowButton.gameObject;
		}
	}
	#endregion
	
	/// <summary>
	/// Row visibility is set before base.Awake runs, so whatever the base does at startup already
	/// sees only the supported rows.
	/// </summary>
	public override void Awake()
	{
		screenResolutionSlider.transform.parent.gameObject.SetActive(PlatformService.hardware.IsChangeScreenResolutionAllowed);
		graphicsQualitySlider.transform.parent.gameObject.SetActive(PlatformService.hardware.IsChangingGraphicsQualityAllowed);
		runInWindowedModeSlider.transform.parent.gameObject.SetActive(PlatformService.hardware.IsChangeToWindowedModeAllowed);
		crossPlatformPlayTypeSlider.transform.parent.gameObject.SetActive(PlatformService.networking.IsMatchmakingSupported && PlatformService.networking.IsCrossPlatformPlaySupported);
		matchmakingRegionSlider.transform.parent.gameObject.SetActive(PlatformService.networking.IsMatchmakingSupported);
		voiceCommsVolumeSlider.transform.parent.gameObject.SetActive(PlatformService.voiceComms.SupportsVoiceComms);
		base.Awake();
	}
	
	public override void OnEnable()
	{
		base.OnEnable();
		// Loads from the save before populating, because populateDefaultSelections reads
		// loadedData.
		getPrefsFromSaveGame();
		populateDefaultSelections();
		// Re-applies the cross-platform row visibility on every enable, with the same condition
		// Awake uses.
		crossPlatformPlayTypeSlider.transform.parent.gameObject.SetActive(PlatformService.networking.IsMatchmakingSupported && PlatformService.networking.IsCrossPlatformPlaySupported);
	}
	
	/// <summary>
	/// Loads and applies the saved preferences without the screen being shown. Passing true skips
	/// the keep-display prompt, and the return value is ignored because no prompt can be raised.
	/// </summary>
	public void initialiseDataFromSave()
	{
		getPrefsFromSaveGame();
		populateDefaultSelections();
		ApplyUserSettings(true);
	}
	
	/// <summary>
	/// Reads each supported setting from the save of the player who holds UI control. Each read
	/// passes a fallback that is used when the key is missing.
	/// </summary>
	void getPrefsFromSaveGame()
	{
		TrailsPlayerController localPlayer = TrailsPlayerController.GetPlayerControllerWithUIControl();
		SavedData saveGame = localPlayer.saveData.saveGameData;
		// Clearing first means settings the platform does not support stay at their defaults, for
		// example 0 volume for voice comms and false for windowed mode.
		loadedData = default(SystemPreferencesData);
		
		//get screen settings from save, if a player had multiple displays this may allow an easier time getting in to the game
		if (PlatformService.hardware.IsChangeScreenResolutionAllowed)
		{
			Resolution currentScreenRes = Screen.currentResolution;
			// When no resolution has been saved, the current screen width, height and refresh rate
			// are used, so a first run keeps the present display.
			loadedData.screenResolutionWidth = saveGame.getSavedDataForKeyAsUInt(TrailsSettings.saveGame.keyForScreenResolutionWidth, (uint)currentScreenRes.width);
			loadedData.screenResolutionHeight = saveGame.getSavedDataForKeyAsUInt(TrailsSettings.saveGame.keyForScreenResolutionHeight, (uint)currentScreenRes.height);
			loadedData.screenRefreshRate = saveGame.getSavedDataForKeyAsUInt(TrailsSettings.saveGame.keyForScreenRefreshRate, (uint)currentScreenRes.refreshRate);
		}
		if (PlatformService.hardware.IsChangingGraphicsQualityAllowed)
		{
			// Quality defaults to index 2, the third choice.
			loadedData.graphicsQuality = saveGame.getSavedDataForKeyAsUInt(TrailsSettings.saveGame.keyForGraphicsQuality, 2);
		}
		if (PlatformService.hardware.IsChangeToWindowedModeAllowed)
		{
			// Any stored value other than 0 counts as windowed.
			loadedData.runInWindowedMode = saveGame.getSavedDataForKeyAsUInt(TrailsSettings.saveGame.keyForRunInWindowedMode, 0) == 0 ? false : true; //might wish to use this later for re-setting display position
		}
		
		// Volumes default to slider index 5.
		loadedData.sfxVolume = saveGame.getSavedDataForKeyAsUInt(TrailsSettings.saveGame.keyForSfxVolume, 5);
		loadedData.musicVolume = saveGame.getSavedDataForKeyAsUInt(TrailsSettings.saveGame.keyForMusicVolume, 5);
		
		if (PlatformService.voiceComms.SupportsVoiceComms)
		{
			loadedData.voiceCommsVolume = saveGame.getSavedDataForKeyAsUInt(TrailsSettings.saveGame.keyForVoiceCommsVolume, 5);
		}			
		
		if (PlatformService.networking.IsMatchmakingSupported)
		{
			if (PlatformService.networking.IsCrossPlatformPlaySupported)
			{
				loadedData.crossPlatformPlayType = (CrossPlatformPlayType)saveGame.getSavedDataForKeyAsUInt(TrailsSettings.saveGame.keyForCrossPlatformPlayType, 0);
			}
			// A missing region falls back to CloudRegionCode.none, which later maps to index 0,
			// "BestAvailable".
			loadedData.matchmakingRegion = (CloudRegionCode)saveGame.getSavedDataForKeyAsUInt(TrailsSettings.saveGame.keyForMatchmakingRegion, (uint)CloudRegionCode.none);
		}
	}
	
	/// <summary>
	/// Moves each supported slider to the value in loadedData, clamping indexes into the slider's
	/// range. The resolution slider is the exception: it follows Screen.currentResolution, not the
	/// saved resolution fields.
	/// </summary>
	void populateDefaultSelections()
	{
		if (PlatformService.hardware.IsChangeScreenResolutionAllowed)
		{
			// The first call builds the resolution list and the slider choices. Later calls only
			// look up which entry matches the current screen.
			if (selectableResolutions == null) //intialise the selectable resolutions list
			{
				// Stays 0, the first choice, if no listed resolution matches the current one.
				int defaultSelectedIndex = 0;
				selectableResolutions = new System.Collections.Generic.List<Resolution>();
				// Only neighbouring entries are compared, so two identical resolutions separated
				// by a different one would both be kept.
				for (int i = 0; i < Screen.resolutions.Length; i++)
				{
					//the list is in the rough order we want it, ie. 800x600@60Hz before 800x600@30Hz - just need to remove duplicates, so comparing to previous element only
					if (selectableResolutions.Count > 0 &&
							Screen.resolutions[i].width == selectableResolutions[selectableResolutions.Count - 1].width &&
							Screen.resolutions[i].height == selectableResolutions[selectableResolutions.Count - 1].height &&
							Screen.resolutions[i].refreshRate == selectableResolutions[selectableResolutions.Count - 1].refreshRate)
					{
						//duplicate, next one
						continue;
					}
					//add another new slider option if we've got more resolutions than contents already in the slider
					if (selectableResolutions.Count >= screenResolutionSlider.content.Count)
					{
						// Extra choices are clones of the first choice, placed under the same
						// parent with its local position and scale. The slider grows to fit, for
						// example from 5 prefab choices up to 12 resolutions.
						var firstDefaultObject = screenResolutionSlider.content[0].gameObject;
						var extraDefaultObject = Instantiate<GameObject>(firstDefaultObject);
						extraDefaultObject.transform.SetParent(firstDefaultObject.transform.parent);
						extraDefaultObject.transform.localPosition = firstDefaultObject.transform.localPosition;
						extraDefaultObject.transform.localScale = firstDefaultObject.transform.localScale;
						screenResolutionSlider.content.Add(extraDefaultObject.GetComponent<RectTransform>());
					}
					
					//copy resolution to our list
					var screenResWidth = Screen.resolutions[i].width.ToString();
					var screenResHeight = Screen.resolutions[i].height.ToString();
					var screenResRefreshRate = Screen.resolutions[i].refreshRate.ToString();
					// The localised template has the width, height and refresh rate substituted,
					// so 1920, 1080 and 60 fill {SCREENRESX}, {SCREENRESY} and
					// {SCREENREFRESHRATE}.
					var localisedString = StringUtility.getLocalisedString("Options_ScreenResolutionOption")
						.Replace("{SCREENRESX}", screenResWidth)
						.Replace("{SCREENRESY}", screenResHeight)
						.Replace("{SCREENREFRESHRATE}", screenResRefreshRate);
					
					// The slot index equals the list count before the Add below, so text and
					// resolution stay at the same index.
					var contentObject = screenResolutionSlider.content[selectableResolutions.Count].gameObject;
					var textComponent = contentObject.GetComponentInChildren<TextMeshProUGUI>();
					textComponent.text = localisedString;
					contentObject.SetActive(true);
					
					// The index is overwritten on each match, so the last matching entry wins.
					if (Screen.resolutions[i].width == Screen.currentResolution.width &&
							Screen.resolutions[i].height == Screen.currentResolution.height &&
							Screen.resolutions[i].refreshRate == Screen.currentResolution.refreshRate)
					{
						//we've found our default resolution, keep hold of it
						defaultSelectedIndex = selectableResolutions.Count;
					}
					selectableResolutions.Add(Screen.resolutions[i]);
				}
				// Prefab choices beyond the number of resolutions found are hidden rather than
				// destroyed.
				for (int i = selectableResolutions.Count; i < screenResolutionSlider.content.Count; i++)
				{
					screenResolutionSlider.content[i].gameObject.SetActive(false);
				}
				
				// The selection is made in a coroutine because the slider's choices have no size
				// yet on this frame.
				StartCoroutine(selectCurrentlyActiveResolution(defaultSelectedIndex));
			}
			else
			{
				// Same search as the first-build branch, over the cached list.
				var defaultSelectedIndex = 0;
				for (int i = 0; i < selectableResolutions.Count; i++)
				{
					if (selectableResolutions[i].width == Screen.currentResolution.width &&
							selectableResolutions[i].height == Screen.currentResolution.height &&
							selectableResolutions[i].refreshRate == Screen.currentResolution.refreshRate)
					{
						//we've found our default resolution, keep hold of it
						defaultSelectedIndex = i;
					}
				}
				StartCoroutine(selectCurrentlyActiveResolution(defaultSelectedIndex));
			}
		}
		
		if (PlatformService.hardware.IsChangingGraphicsQualityAllowed)
		{
			var defaultGraphicsQuality = (int)loadedData.graphicsQuality;
			// Clamps to the slider's range. A saved 5 on a three-choice slider becomes index 2,
			// and the default of 2 stays 2.
			var clampedIndex = Mathf.Clamp(defaultGraphicsQuality, 0, graphicsQualitySlider.content.Count-1);
			graphicsQualitySlider.selectContentWithIndex(clampedIndex);
			graphicsQualitySlider.handleScrolling(true);
		}
		
		if (PlatformService.hardware.IsChangeToWindowedModeAllowed)
		{
			var defaultRunInWindowedMode = loadedData.runInWindowedMode;
			// Index 0 means windowed and index 1 means not windowed. ApplyUserSettings reads the
			// slider back with the same mapping.
			runInWindowedModeSlider.selectContentWithIndex(defaultRunInWindowedMode ? 0 : 1);
			runInWindowedModeSlider.handleScrolling(true);
		}
		
		// A saved volume above the last index is clamped. With eleven choices, 0 to 10, a stored
		// 14 becomes 10.
		int audioIndex = (int)loadedData.sfxVolume;
		int audioClampedIndex = Mathf.Clamp(audioIndex, 0, sfxVolumeSlider.content.Count-1);
		sfxVolumeSlider.selectContentWithIndex(audioClampedIndex);
		sfxVolumeSlider.handleScrolling(true);
		
		audioIndex = (int)loadedData.musicVolume;
		audioClampedIndex = Mathf.Clamp(audioIndex, 0, musicVolumeSlider.content.Count-1);
		musicVolumeSlider.selectContentWithIndex(audioClampedIndex);
		musicVolumeSlider.handleScrolling(true);

		if (PlatformService.voiceComms.SupportsVoiceComms)
		{
		    audioIndex = (int)loadedData.voiceCommsVolume;
		    audioClampedIndex = Mathf.Clamp(audioIndex, 0, voiceCommsVolumeSlider.content.Count - 1);
		    voiceCommsVolumeSlider.selectContentWithIndex(audioClampedIndex);
		    voiceCommsVolumeSlider.handleScrolling(true);
		}

		if (PlatformService.networking.IsMatchmakingSupported && PlatformService.networking.IsCrossPlatformPlaySupported)
		{
			// A stored 0 and Disabled both show choice 0. Only the flag records which one it was,
			// so that on apply an untouched 0 stays unset and a Disabled value is written back as
			// a real choice.
			if (loadedData.crossPlatformPlayType == 0) //noPreferenceSet
			{
				crossPlatformPlayTypeSlider.selectContentWithIndex(0);
				crossPlatformPreferenceSet = false;
			}
			else if (loadedData.crossPlatformPlayType == CrossPlatformPlayType.Disabled) //crossplatform disabled
			{
				crossPlatformPlayTypeSlider.selectContentWithIndex(0);
				crossPlatformPreferenceSet = true;
			}
			else
			{
				crossPlatformPreferenceSet = true;
				// The stored value minus one gives the slider index, so value 3 selects choice 2
				// before clamping.
				var defaultCrossPlatformType = (int)loadedData.crossPlatformPlayType - 1; //zero is not set, enum 1 is our first playtype, so offset by 1
				var clampedIndex = Mathf.Clamp(defaultCrossPlatformType, 0, crossPlatformPlayTypeSlider.content.Count-1);
				crossPlatformPlayTypeSlider.selectContentWithIndex(clampedIndex);
			}
			crossPlatformPlayTypeSlider.handleScrolling(true);
		}
		
		if (PlatformService.networking.IsMatchmakingSupported)
		{
			// Unknown region codes map to 0 and then pass through the clamp unchanged.
			var matchmakingRegionIndex = ConvertFromCloudRegionCodeToIndex(loadedData.matchmakingRegion);
			var clampedIndex = Mathf.Clamp(matchmakingRegionIndex, 0, matchmakingRegionSlider.content.Count-1);
			matchmakingRegionSlider.selectContentWithIndex(clampedIndex);
			matchmakingRegionSlider.handleScrolling(true);
		}
	}
	
	/// <summary>
	/// Selects the current resolution once the slider's choices have a measurable size, then
	/// scrolls the slider to it.
	/// </summary>
	System.Collections.IEnumerator selectCurrentlyActiveResolution(int currentResIndex)
	{
		if (!PlatformService.hardware.IsChangeScreenResolutionAllowed)
		{
			yield break;
		}
		// Original scales must be captured before the first selection. At this point they are
		// recorded as zero because layout has not run.
		screenResolutionSlider.gatherOriginalObjectScales(); //will set to zero as they haven't loaded the sizes yet
		screenResolutionSlider.selectContentWithIndex(currentResIndex); //selected now too, so settings applied before the sizes load keep the current resolution
		//wait for screen resolution content elements to initialise sizes
		yield return null;
		// Waits at least one frame and then keeps waiting while the first choice still has zero or
		// negative width. If it never gains a size, the loop keeps yielding every frame.
		while (screenResolutionSlider.content[0].GetSize().x <= 0)
		{
			yield return null;
		}
		// Selecting again after layout lets handleScrolling place the slider using the real sizes.
		screenResolutionSlider.selectContentWithIndex(currentResIndex);
		screenResolutionSlider.handleScrolling(true);
	}
	
	//returns false if we're going to restore a previous display setting
	bool ApplyUserSettings(bool resolutionPromptDisabled = false)
	{
		// Reads every slider back into loadedData, applies the values and saves them. It requires
		// populateDefaultSelections to have built selectableResolutions first. It returns false
		// only when the keep-display alert has been raised, and then the alert's callbacks decide
		// the next state instead of the caller.
		if (PlatformService.hardware.IsChangeToWindowedModeAllowed)
		{
			// Slider index 0 means windowed, the inverse of the mapping used in
			// populateDefaultSelections.
			loadedData.runInWindowedMode = runInWindowedModeSlider.currentlySelectedContentIndex == 0 ? true : false;
		}
		else
		{
			loadedData.runInWindowedMode = false;
		}
		
		bool resolutionChanged = false;
		if (PlatformService.hardware.IsChangeScreenResolutionAllowed)
		{
			int resolutionChoiceIndex = screenResolutionSlider.currentlySelectedContentIndex;
			// Turns the slider index back into a resolution through the list built alongside the
			// slider choices.
			var resolutionChoice = selectableResolutions[resolutionChoiceIndex];
			
			loadedData.screenResolutionWidth = (uint)resolutionChoice.width;
			loadedData.screenResolutionHeight = (uint)resolutionChoice.height;
			loadedData.screenRefreshRate = (uint)resolutionChoice.refreshRate;
			
			// A change is either a different width, height or refresh rate, or a window mode
			// mismatch. Wanting windowed while Screen.fullScreen is true makes the last test true.
			resolutionChanged = !(resolutionChoice.width == Screen.currentResolution.width
				&& resolutionChoice.height == Screen.currentResolution.height
				&& resolutionChoice.refreshRate == Screen.currentResolution.refreshRate)
				|| loadedData.runInWindowedMode == Screen.fullScreen;
			
			//apply screen resolution changes
			if (resolutionChanged)
			{
				// The old mode is stored before SetResolution, so a refusal or timeout can return
				// to it.
				previousResolution = Screen.currentResolution;
				previousFullscreen = Screen.fullScreen;
				Debug.Log("Applying new screen resolution: " + resolutionChoice.width + "x" + resolutionChoice.height + "@" + resolutionChoice.refreshRate + "Hz");
				Debug.Log("(Previous screen resolution: " + previousResolution.width + "x" + previousResolution.height + "@" + previousResolution.refreshRate + "Hz)");
				// The fullscreen argument is the inverse of the windowed choice.
				Screen.SetResolution(resolutionChoice.width, resolutionChoice.height, !loadedData.runInWindowedMode, resolutionChoice.refreshRate);
			}
		}

		//apply audio changes		
		loadedData.sfxVolume = (uint)sfxVolumeSlider.currentlySelectedContentIndex;
		// The slider index is stored as the volume itself, and ApplyAudioVolumes converts it to a
		// fraction.
		loadedData.musicVolume = (uint)musicVolumeSlider.currentlySelectedContentIndex;
		if (PlatformService.voiceComms.SupportsVoiceComms)
		{
			loadedData.voiceCommsVolume = (uint)voiceCommsVolumeSlider.currentlySelectedContentIndex;
		}
		ApplyAudioVolumes();
		
		//apply network changes
		if (PlatformService.networking.IsMatchmakingSupported && PlatformService.networking.IsCrossPlatformPlaySupported)
		{
			// An untouched row, one with no saved preference still at index 0, stays
			// NoPreferenceSet. A prior preference or a non-zero choice stores index + 1, so index
			// 2 becomes value 3.
			if (crossPlatformPreferenceSet || crossPlatformPlayTypeSlider.currentlySelectedContentIndex != 0)
			{
				loadedData.crossPlatformPlayType = (CrossPlatformPlayType)(crossPlatformPlayTypeSlider.currentlySelectedContentIndex + 1); //offset by 1 to not include NoPreferenceSet
			}
			else
			{
				loadedData.crossPlatformPlayType = CrossPlatformPlayType.NoPreferenceSet;
			}
		}
		else
		{
			// On platforms without cross-platform matchmaking, the stored preference is forced to
			// Disabled.
			loadedData.crossPlatformPlayType = CrossPlatformPlayType.Disabled;
		}

		if (PlatformService.networking.IsMatchmakingSupported)
		{
			loadedData.matchmakingRegion = ConvertFromIndexToCloudRegionCode(matchmakingRegionSlider.currentlySelectedContentIndex);
		}
		
		//apply standalone settings
		if (PlatformService.hardware.IsChangingGraphicsQualityAllowed)
		{
			loadedData.graphicsQuality = (uint)graphicsQualitySlider.currentlySelectedContentIndex;
			// The chosen quality index is passed on as a UserSelectedQualityLevel through
			// QualityManager.
			QualityManager.selectedStandaloneQualityLevel = (UserSelectedQualityLevel)loadedData.graphicsQuality;
		}
		
		//save new options
        var localPlayer = TrailsPlayerController.GetPlayerControllerWithUIControl();
        // The new preferences are saved before the prompt is shown. A later revert overwrites them
        // through revertToPreviousDisplaySettings.
        localPlayer.saveData.writeSystemPreferences(loadedData);
		
		//if resolution applied, and we haven't been told not to prompt for the confirmation, do that now
		if (PlatformService.hardware.IsChangeScreenResolutionAllowed && resolutionChanged && !resolutionPromptDisabled)
		{
			// The countdown figure shown is 10, the same number of seconds passed to the restore
			// coroutine below.
			var alertMessageStr = StringUtility.getLocalisedString("Options_KeepTheseDisplaySettingsPrompt")
							.Replace("{COUNTDOWN}", 10f.ToString());
			var acceptedDisplaySettingsStr = StringUtility.getLocalisedString("General_Yes");
			var refusedDisplaySettingsStr = StringUtility.getLocalisedString("General_No");
			AlertScreen.showAlertScreen(alertMessageStr, acceptedDisplaySettingsStr, acceptedNewDisplaySettings, refusedDisplaySettingsStr, refusedNewDisplaySettings);
			//10 second wait before we close the alert and restore the old resolution automatically
			restoreDisplaySettingsCoroutine = PersistentObjects.instance.StartCoroutine(waitThenRestoreOldDisplaySettings(10f));
			// Returning false keeps BackButtonPressed from changing state while the alert is up.
			return false;
		}
		return true;
	}

	/// <summary>
	/// Maps a region code to its slider index, 1 to 12. none and any unlisted code give 0, the
	/// first choice.
	/// </summary>
	public static int ConvertFromCloudRegionCodeToIndex(CloudRegionCode region)
	{
		int index = 0;
		switch (region)
		{
		case CloudRegionCode.eu:
			index = 1;
			break;
		case CloudRegionCode.us:
			index = 2;
			break;
		case CloudRegionCode.usw:
			index = 3;
			break;
		case CloudRegionCode.cae:
			index = 4;
			break;
		case CloudRegionCode.asia:
			index = 5;
			break;
		case CloudRegionCode.jp:
			index = 6;
			break;
		case CloudRegionCode.kr:
			index = 7;
			break;
		case CloudRegionCode.au:
			index = 8;
			break;
		case CloudRegionCode.ru:
			index = 9;
			break;
		case CloudRegionCode.sa:
			index = 10;
			break;
		case CloudRegionCode.@in:
			index = 11;
			break;
		case CloudRegionCode.rue:
			index = 12;
			break;
		default:
			index = 0;
			break;
		}
		return index;
	}

	/// <summary>
	/// Inverse of ConvertFromCloudRegionCodeToIndex, so any index from 0 to 12 survives a round
	/// trip. Indexes outside 1 to 12 give CloudRegionCode.none.
	/// </summary>
	public static CloudRegionCode ConvertFromIndexToCloudRegionCode(int index)
	{
		CloudRegionCode regionCode = CloudRegionCode.none;
		switch (index)
		{
		case 1:
			regionCode = CloudRegionCode.eu;
			break;
		case 2:
			regionCode = CloudRegionCode.us;
			break;
		case 3:
			regionCode = CloudRegionCode.usw;
			break;
		case 4:
			regionCode = CloudRegionCode.cae;
			break;
		case 5:
			regionCode = CloudRegionCode.asia;
			break;
		case 6:
			regionCode = CloudRegionCode.jp;
			break;
		case 7:
			regionCode = CloudRegionCode.kr;
			break;
		case 8:
			regionCode = CloudRegionCode.au;
			break;
		case 9:
			regionCode = CloudRegionCode.ru;
			break;
		case 10:
			regionCode = CloudRegionCode.sa;
			break;
		case 11:
			regionCode = CloudRegionCode.@in;
			break;
		case 12:
			regionCode = CloudRegionCode.rue;
			break;
		default:
			regionCode = CloudRegionCode.none;
			break;
		}
		return regionCode;
	}
	
	/// <summary>
	/// Gives the localisation key suffix for a region. none and any unlisted code give
	/// "BestAvailable".
	/// </summary>
	public static string ConvertFromCloudRegionToRegionName(CloudRegionCode region)
	{
		string regionName = "BestAvailable";
		switch (region)
		{
		case CloudRegionCode.eu:
			regionName = "Europe";
			break;
		case CloudRegionCode.us:
			regionName = "USAEastCoast";
			break;
		case CloudRegionCode.usw:
			regionName = "USAWestCoast";
			break;
		case CloudRegionCode.cae:
			regionName = "Canada";
			break;
		case CloudRegionCode.asia:
			regionName = "Singapore";
			break;
		case CloudRegionCode.jp:
			regionName = "Japan";
			break;
		case CloudRegionCode.kr:
			regionName = "SouthKorea";
			break;
		case CloudRegionCode.au:
			regionName = "Australia";
			break;
		case CloudRegionCode.ru:
			regionName = "Russia";
			break;
		case CloudRegionCode.sa:
			regionName = "SouthAmerica";
			break;
		case CloudRegionCode.@in:
			regionName = "India";
			break;
		case CloudRegionCode.rue:
			regionName = "RussiaEast";
			break;
		}
		return regionName;
	}

	/// <summary>
	/// Index to code to name, so the label keys in setupLocalisation follow the same order as the
	/// slider values.
	/// </summary>
	public string ConvertFromIndexToRegionName(int index)
	{
		CloudRegionCode regionCode = ConvertFromIndexToCloudRegionCode(index);
		return ConvertFromCloudRegionToRegionName(regionCode);
	}
	
	/// <summary>
	/// Stops the countdown on the object that started it, PersistentObjects.instance.
	/// </summary>
	void stopRestoreDisplaySettingsTimer()
	{
		if (restoreDisplaySettingsCoroutine != null)
		{
			PersistentObjects.instance.StopCoroutine(restoreDisplaySettingsCoroutine);
			// Nulling the handle makes a second call do nothing.
			restoreDisplaySettingsCoroutine = null;
		}
	}
	/// <summary>
	/// Keeping the new mode only needs the countdown stopped, because ApplyUserSettings has already
	/// saved the new preferences.
	/// </summary>
	void acceptedNewDisplaySettings()
	{
		stopRestoreDisplaySettingsTimer();
		GlobalGameState.ChangeState(GameState.MainMenu);
	}
	/// <summary>
	/// Stopping the timer first prevents it from reverting a second time after this revert.
	/// </summary>
	void refusedNewDisplaySettings()
	{
		//called when we don't want to keep the new display settings
		stopRestoreDisplaySettingsTimer();
		revertToPreviousDisplaySettings();
		GlobalGameState.ChangeState(GameState.Options);
	}
	
	/// <summary>
	/// Runs on PersistentObjects.instance, so deactivating this screen does not stop it. It waits
	/// in scaled time, through WaitForSeconds.
	/// </summary>
	System.Collections.IEnumerator waitThenRestoreOldDisplaySettings(float timeToWait)
	{
		yield return new WaitForSeconds(timeToWait);
		//if we're still on the prompt screen, exit the prompt and automatically revert to the old display settings
		if (GlobalGameState.current == GameState.AlertFrontend)
		{
			// Reverts only while the game state is still AlertFrontend, meaning neither alert
			// answer has been given.
			revertToPreviousDisplaySettings();
			GlobalGameState.ChangeState(GameState.Options);
		}
	}
	
	/// <summary>
	/// Restores the display mode captured in ApplyUserSettings and saves it, so the stored
	/// preferences match the restored screen.
	/// </summary>
	void revertToPreviousDisplaySettings()
	{
		Debug.Log("Restoring previous screen resolution: " + previousResolution.width + "x" + previousResolution.height + "@" + previousResolution.refreshRate + "Hz");
		loadedData.screenResolutionWidth = (uint)previousResolution.width;
		loadedData.screenResolutionHeight = (uint)previousResolution.height;
		loadedData.screenRefreshRate = (uint)previousResolution.refreshRate;
		// The windowed flag is the inverse of the captured fullscreen state.
		loadedData.runInWindowedMode = !previousFullscreen;
		Screen.SetResolution(previousResolution.width, previousResolution.height, previousFullscreen, previousResolution.refreshRate);
		TrailsPlayerController.GetPlayerControllerWithUIControl().saveData.writeSystemPreferences(loadedData);
	}
	
	/// <summary>
	/// Turns each slider index into a 0 to 1 fraction by dividing by the last index. Index 5 of
	/// eleven choices gives 5 / 10 = 0.5.
	/// </summary>
	void ApplyAudioVolumes()
	{
		MusicController.instance.musicVolume = musicVolumeSlider.currentlySelectedContentIndex / (musicVolumeSlider.content.Count - 1f);
		EffectManager.instance.SetGlobalSFXVolume(sfxVolumeSlider.currentlySelectedContentIndex / (sfxVolumeSlider.content.Count - 1f));
		if (PlatformService.voiceComms.SupportsVoiceComms)
		{
		    PlatformService.voiceComms.SetVolume(voiceCommsVolumeSlider.currentlySelectedContentIndex / (voiceCommsVolumeSlider.content.Count - 1f));
		}
	}
	
	/// <summary>
	/// Does nothing unless this screen is the active one. Cancel fires on release, not on press.
	/// </summary>
	void Update()
	{
		if (UIScreenManager.activeScreen != screenType) { return;}
		
		if (areScreenButtonsEnabled && InputModuleActionAdapter.uiActions.menuCancel.WasReleased)
		{
			BackButtonPressed();
		}
		handleAutoScroll();
	}
	
	/// <summary>
	/// Each frame, eases buttonContainer vertically according to where the selected object sits.
	/// Positions are measured in the scroll view's local space.
	/// </summary>
	void handleAutoScroll()
	{
		var currentSelected = PersistentObjects.eventSystem.currentSelectedGameObject;
		if (currentSelected != null)
		{
			var contentSpacePosition = optionsScrollView.transform.InverseTransformPoint(buttonContainer.position);
			var buttonSpacePosition = optionsScrollView.transform.InverseTransformPoint(currentSelected.transform.position);
			// The target y is the container's position minus the selected object's position. The x
			// value is replaced with the current anchored x, so only y moves.
			var direction = contentSpacePosition - buttonSpacePosition;
			direction.x = buttonContainer.anchoredPosition.x;
			// The blend factor is deltaTime times the speed setting. A factor of 0.1 closes a
			// tenth of the remaining gap on that frame.
			buttonContainer.anchoredPosition = Vector2.Lerp(buttonContainer.anchoredPosition, direction, Time.deltaTime * TrailsSettings.ui.optionsScreenAutoScrollSpeed);
		}
	}
	
	/// <summary>
	/// Resets through the platform's saved data service, and the result arrives later in
	/// SavedDataResetFinished. Without save data, it shows the error alert straight away.
	/// </summary>
	void resetSaveGameConfirmed()
	{
		var localPlayer = TrailsPlayerController.GetPlayerControllerWithUIControl();
		if (localPlayer.saveData != null && localPlayer.saveData.saveGameData != null)
		{
			PlatformService.savedData.ResetSavedData(localPlayer.saveData.saveGameData, SavedDataResetFinished);
		}
		else
		{
			Debug.LogError("Cannot reset saved data - no saved data was found");
			var alertMessageStr = StringUtility.getLocalisedString("Options_ErrorDuringResetSaveData");
			var okResetSaveGameStr = StringUtility.getLocalisedString("General_Ok");
			AlertScreen.showAlertScreen(alertMessageStr, okResetSaveGameStr, SavedDataResetFlowFinished);
		}
	}
	
	/// <summary>
	/// Shows a success or error alert. Its OK button returns to the Options state through
	/// SavedDataResetFlowFinished.
	/// </summary>
	void SavedDataResetFinished(bool success)
	{
		var alertMessageStr = string.Empty;
		if (success)
		{
			Debug.Log("Saved data reset successfully");
			alertMessageStr = StringUtility.getLocalisedString("Options_SuccessDuringResetSaveData");
		}
		else
		{
			Debug.LogError("Error whilst resetting saved data");
			alertMessageStr = StringUtility.getLocalisedString("Options_ErrorDuringResetSaveData");
		}
		var okResetSaveGameStr = StringUtility.getLocalisedString("General_Ok");
		AlertScreen.showAlertScreen(alertMessageStr, okResetSaveGameStr, SavedDataResetFlowFinished);
	}
	
	/// <summary>
	/// The shared end point of the reset flows, which returns to the Options state.
	/// </summary>
	void SavedDataResetFlowFinished()
	{
		GlobalGameState.ChangeState(GameState.Options);
	}
	
	void resetSaveGameRefused()
	{
		GlobalGameState.ChangeState(GameState.Options);
	}
	
	/// <summary>
	/// Clears the block list and returns to Options straight away, showing no success alert. An
	/// alert appears only when save data is missing.
	/// </summary>
	void resetCrossPlatformBlockListConfirmed()
	{
		if (!PlatformService.networking.IsCrossPlatformPlaySupported)
		{
			return;
		}

		var localPlayer = TrailsPlayerController.GetPlayerControllerWithUIControl();
		if (localPlayer != null && localPlayer.saveData != null && localPlayer.saveData.saveGameData != null)
		{
			localPlayer.saveData.clearCrossPlatformBlockList();
			SavedDataResetFlowFinished();
		}
		else
		{
			Debug.LogError("Cannot reset cross platform block list - no saved data was found");
			var alertMessageStr = StringUtility.getLocalisedString("Options_ErrorDuringResetSaveData");
			var okResetSaveGameStr = StringUtility.getLocalisedString("General_Ok");
			AlertScreen.showAlertScreen(alertMessageStr, okResetSaveGameStr, SavedDataResetFlowFinished);
		}
	}
	
	void resetCrossPlatformBlockListRefused()
	{
		GlobalGameState.ChangeState(GameState.Options);
	}
	
	/// <summary>
	/// Every button handler does nothing while areScreenButtonsEnabled is false.
	/// </summary>
	public void ShowCreditsButtonPressed()
	{
		if (!areScreenButtonsEnabled) { return; }
		PlayButtonSFX(ButtonPressType.SubmitFired);
		GlobalGameState.ChangeState(GameState.Credits);
	}
	
	/// <summary>
	/// Asks for confirmation first. The confirm and refuse callbacks both end by changing state to
	/// Options.
	/// </summary>
	public void ResetCrossPlatformBlockListButtonPressed()
	{
		if (!areScreenButtonsEnabled || !PlatformService.networking.IsCrossPlatformPlaySupported) { return; }
		PlayButtonSFX(ButtonPressType.SubmitFired);
		var alertMessageStr = StringUtility.getLocalisedString("Alert_AreYouSureResetCrossPlatformBlockList");
		var yesResetBlockListStr = StringUtility.getLocalisedString("General_Yes");
		var noResetBlockListStr = StringUtility.getLocalisedString("General_No");
		AlertScreen.showAlertScreen(alertMessageStr, yesResetBlockListStr, resetCrossPlatformBlockListConfirmed, noResetBlockListStr, resetCrossPlatformBlockListRefused);
	}
	
	/// <summary>
	/// The actual reset happens only in resetSaveGameConfirmed, after the player agrees.
	/// </summary>
	public void ResetSaveGameButtonPressed()
	{
		if (!areScreenButtonsEnabled) { return; }
		PlayButtonSFX(ButtonPressType.SubmitFired);
		var alertMessageStr = StringUtility.getLocalisedString("Options_AreYouSureResetSaveGame");
		var yesResetSaveGameStr = StringUtility.getLocalisedString("General_Yes");
		var noResetSaveGameStr = StringUtility.getLocalisedString("General_No");
		AlertScreen.showAlertScreen(alertMessageStr, yesResetSaveGameStr, resetSaveGameConfirmed, noResetSaveGameStr, resetSaveGameRefused);
	}
	
	public void BackButtonPressed()
	{
		if (!areScreenButtonsEnabled) { return; }
		PlayButtonSFX(ButtonPressType.CancelFired);
		// Leaves for the main menu only when no keep-display alert was raised. Otherwise the
		// alert's answers or the timeout choose the next state.
		bool settingsApplied = ApplyUserSettings();
		if (settingsApplied)
		{
			GlobalGameState.ChangeState(GameState.MainMenu);
		}
	}

	public override void ButtonSelectionChanged()
	{
		// Changes within the first half second after the screen became active, or while another
		// screen is active, are ignored with no footer update or sound.
		if (elapsedUnscaledTimeSinceScreenBecameActive < 0.5 || UIScreenManager.activeScreen != screenType) { return; }
		GameObject currentSelected = PersistentObjects.eventSystem.currentSelectedGameObject;
		// The select prompt is shown only on the three action buttons, because the sliders change
		// value without a submit.
		bool showSelectFooter = currentSelected == viewCreditsButton.gameObject ||
						currentSelected == resetCrossPlatformBlockListButton.gameObject ||
						currentSelected == resetSaveGameButton.gameObject;
		footerSelectPrompt.gameObject.SetActive(showSelectFooter);

		PlayButtonSFX(ButtonPressType.OptionsSelectionChanged);
	}
	
	/// <summary>
	/// Applies the volumes at once so a slider move can be heard. They are saved only when
	/// ApplyUserSettings runs, and it uses the same 0.5 second and active-screen guard.
	/// </summary>
	public void VolumeSliderSelectionChanged()
	{
		if (elapsedUnscaledTimeSinceScreenBecameActive < 0.5 || UIScreenManager.activeScreen != screenType) { return; }
		ApplyAudioVolumes();
		PlayButtonSFX(ButtonPressType.OptionsSelectionChanged);
	}
}
