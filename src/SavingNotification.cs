/*
 * Fades a notice in while platform save data is writing or loading, keeping it up for at least a
 * minimum time. Listeners are attached lazily in Update once the platform is initialized and
 * removed on disable; each start event resets the prompt and the timer, so a write that ends
 * before the next frame still shows for the full minimum time.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SavingNotification : MonoBehaviour {

	[ReadOnly]
	public CanvasGroup canvasGroup;

	public Image savingIcon;
	public TextMeshProUGUI savingPrompt;

	float startTime = 0.0f;

	bool wasVisibleLastFrame = false;
	bool isRegistered = false;

	public bool GetVisible() {
		return canvasGroup.alpha > 0.0f;
	}

	void OnEnable() {
		canvasGroup.alpha = 0.0f;

		wasVisibleLastFrame = false;
		// With startTime at zero the notice also targets visible while total unscaled time is
		// below the minimum.
		startTime = 0.0f;

		UIScreenBase.setupTextFontsUnderTransform(this.transform);
	}

	void OnDisable() {
		if (isRegistered && PlatformService.savedData != null) {
			PlatformService.savedData.OnLoadingStarted.RemoveListener(OnLoadingStarted);
			PlatformService.savedData.OnWritingStarted.RemoveListener(OnWritingStarted);
			isRegistered = false;
		}
	}

	/// <summary>
	/// Unscaled time keeps the fade running when the time scale is zero.
	/// </summary>
	void Update() {
		if (!PlatformService.isInitialized) {
			return;
		}

		if (!isRegistered) {
			PlatformService.savedData.OnLoadingStarted.AddListener(OnLoadingStarted);
			PlatformService.savedData.OnWritingStarted.AddListener(OnWritingStarted);
			isRegistered = true;
		}

		var isCurrentlyWriting = PlatformService.savedData.IsCurrentlyWriting;
		var isCurrentlyLoading = PlatformService.savedData.IsCurrentlyLoading;
		bool isCurrentlyVisible = isCurrentlyWriting || isCurrentlyLoading || (Time.unscaledTime - startTime) < TrailsSettings.ui.minimumTimeSavingNotificationIsOnscreen;
		float visible = isCurrentlyVisible ? 1.0f : 0.0f;
		// At 60 fps the factor is about 0.17, so alpha covers roughly a sixth of the remaining gap
		// each frame.
		canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha, visible, Time.unscaledDeltaTime * 10.0f);

		// On the rising edge the prompt is chosen, writing before loading, and the minimum-time
		// window restarts.
		if (isCurrentlyVisible && !wasVisibleLastFrame) {
			if (isCurrentlyWriting) {
				savingPrompt.text = StringUtility.getLocalisedString("UIScreen_SavingNotification");
			} else if (isCurrentlyLoading) {
				savingPrompt.text = StringUtility.getLocalisedString("UIScreen_LoadingNotification");
			}

			startTime = Time.unscaledTime;
		}

		wasVisibleLastFrame = isCurrentlyVisible;
	}

	void OnLoadingStarted() {
		savingPrompt.text = StringUtility.getLocalisedString("UIScreen_LoadingNotification");
		startTime = Time.unscaledTime;
	}

	void OnWritingStarted() {
		savingPrompt.text = StringUtility.getLocalisedString("UIScreen_SavingNotification");
		startTime = Time.unscaledTime;
	}

}
