/*
 * Base for the chase camera's full-screen panels, each tagged with a CameraPanelType by its
 * subclass constructor. Awake enables the panel only if it matches the parent UI's active panel,
 * and parks the others off screen. Enabling and disabling then toggle input on the CanvasGroup and
 * play the in or out animation. OnEnable also records the start time that
 * elapsedTimeSincePanelBecameActive measures from.
 */
using UnityEngine;
using TMPro;

[RequireComponent(typeof(CanvasGroup))]
public abstract class CameraPanelBase : MonoBehaviour {
	public ChaseCameraUI parentCameraUI;
	public RectTransform rectTransform;
	public Animator animator;

	public CameraPanelType cameraPanelType { get; private set; }
	public float panelStartTime { get; private set; }
	public float elapsedTimeSincePanelBecameActive { get { return Time.time - this.panelStartTime; } }

	/// <summary>
	/// Null when the parent UI or its chase camera is missing.
	/// </summary>
	public RaceCar targetRaceCar { get { return (parentCameraUI && parentCameraUI.chaseCamera) ? parentCameraUI.chaseCamera.targetRaceCar : null; } }

	protected CameraPanelBase(CameraPanelType panelType) {
		this.cameraPanelType = panelType;
	}

	public virtual void Awake() {
		bool enablePanel = parentCameraUI.activePanel == this.cameraPanelType;
		togglePanel(enablePanel);

		this.enabled = enablePanel;
		this.rectTransform = GetComponent<RectTransform>();
		this.rectTransform.localPosition = enablePanel ? Vector3.zero : UIScreenManager.cOffscreenPos;

		this.animator = GetComponent<Animator>();
	}

	public virtual void OnEnable() {
		animateIn();
		togglePanel(true);
		setupLocalisation();
		panelStartTime = Time.time;
	}

	public virtual void OnDisable() {
		animateOut();
		togglePanel(false);
	}

	private void togglePanel(bool isInteractable) {
		CanvasGroup canvasGroup = this.transform.GetComponent<CanvasGroup>();
		canvasGroup.interactable = canvasGroup.blocksRaycasts = isInteractable;
	}

	private void animateIn() {
		if(this.animator) {
			this.animator.SetBool(UIScreenManager.isVisibleHash, true);
			this.animator.Play(UIScreenManager.animateInHash);
		}
		else {
			Debug.LogWarning("No animator found on UIScreen when trying to animate in: " + gameObject.name);
		}
		// animateIn always recentres the panel, with or without an animator.
		this.rectTransform.localPosition = Vector3.zero;
	}

	private void animateOut() {
		if(this.animator) {
			this.animator.SetBool(UIScreenManager.isVisibleHash, false);
			this.animator.Play(UIScreenManager.animateOutHash);
		}
		else {
			Debug.LogWarning("No animator found on UIScreen when trying to animate out: " + gameObject.name);
			// Without an animator the panel is moved off screen directly; with one, the position
			// is left unchanged here.
			this.rectTransform.localPosition = UIScreenManager.cOffscreenPos;
		}
	}

	protected abstract void setupLocalisation();
}
