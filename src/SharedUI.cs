/*
 * Keeps the shared notifications across scene loads and hides the internal-use-only label at
 * startup.
 */
using UnityEngine;
using TMPro;

public class SharedUI : MonoBehaviour {

	public SavingNotification savingNotification;

	public InputDeviceDisconnectedNotification inputDisconnectedNotification;

	public TextMeshProUGUI internalUseOnlyText;

	void Awake() {
		DontDestroyOnLoad(this);
		internalUseOnlyText.enabled = false;
	}

}
