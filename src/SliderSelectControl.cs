/*
 * Drives a horizontal carousel: selecting an item computes a target scroll that centres it, and
 * each frame eases the slider toward it while scaling the selected item to its original scale and
 * the others down. Until the layout gives items a width, scrolling waits, then reselects and snaps
 * once. Left and right input is read only while the arrow button holds focus, with a first-repeat
 * and a held-repeat delay. During tournament select, selection cannot pass one beyond the highest
 * unlocked chapter.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class SliderSelectControl : MonoBehaviour {

	public RectTransform rectTransform;

	public RectTransform slider;
	public List<RectTransform> content;
	public float scrollSpeed;
	public HorizontalLayoutGroup horizontalLayoutGroup;

	public bool areArrowsVisible;
	public Button arrowButton;
	public CanvasGroup arrowButtonCanvasGroup;

	public UnityEvent currentSelectionDidChange;

	int _currentlySelectedContentIndex;
	public int currentlySelectedContentIndex {
		get { return _currentlySelectedContentIndex; }
		private set { _currentlySelectedContentIndex = value; }
	}

	float currentScroll = 0.0f;
	float targetScroll = 0.0f;

	[Range(0f, 1f)] public float unselectedSizeMultiplier;

	public bool isInteractionDisabled = false;

	bool isMovingLeft;
	bool isMovingRight;

	float timeUntilNextInput = 0.0f;

	float lastInputTime;

	/// <summary>
	/// Must hold one entry per content item in the same order, since scaling indexes it by content
	/// index; call gatherOriginalObjectScales again after changing content.
	/// </summary>
	[System.NonSerialized]
	public List<Vector3> originalContentScales;

	// When true the script waits until the layout has been rebuilt before scrolling
	bool waitingToStart = false;

	void Awake() {
		waitingToStart = true;
		gatherOriginalObjectScales();
	}

	public void gatherOriginalObjectScales() {
		if (originalContentScales == null) {
			originalContentScales = new List<Vector3>();
		} else {
			originalContentScales.Clear();
		}
		
		for (int i = 0; i < content.Count; i++) {
			originalContentScales.Add(content[i].localScale);
		}
	}

	void OnEnable() {
		if (!areArrowsVisible) {
			arrowButtonCanvasGroup.alpha = 0.0f;
		}
	}

	void Update() {
		handleScrolling();
		handleControllingPlayerInput();
	}

	public void handleScrolling(bool doInstantUpdate = false) {

		// if the needed x dimensions are not currently available (ie, if the
		// first element's width is 0) reset so we attempt to calculate the
		// scroll again once the layout has been set up, on a later update.
		if ((content[0].GetSize().x <= 0) || (originalContentScales == null) || (originalContentScales.Count <= 0)) {
			waitingToStart = true;
			return;
		} else if (waitingToStart) {
			waitingToStart = false;
			// Reselecting recomputes the target with real widths, and the instant pass snaps to it
			// without animation.
			selectContentWithIndex(currentlySelectedContentIndex);
			handleScrolling(true);
		}

		// handle scrolling
		var isScrolling = Mathf.Abs(currentScroll - targetScroll) > 0.1f;
		if (doInstantUpdate) {
			currentScroll = targetScroll;
		}
		// Scales are eased only while the scroll is more than 0.1 from its target or on an instant
		// update.
		if (isScrolling || doInstantUpdate) {
			if (!doInstantUpdate) {
				currentScroll = Mathf.Lerp(currentScroll, targetScroll, Time.deltaTime * scrollSpeed);
			}

			var rectWidth = rectTransform.GetSize().x;
			// Example: rect width 400 and currentScroll 170 give xPos 30, putting the selected
			// item's centre at the rect's centre.
			float xPos = rectWidth * 0.5f - currentScroll;
			slider.SetPositionX(xPos);

			for (int i = 0; i < content.Count; i++) {
				var scale = (i == currentlySelectedContentIndex ? originalContentScales[i] : originalContentScales[i] * unselectedSizeMultiplier);
				if (doInstantUpdate) {
					content[i].localScale = scale;
				} else {
					content[i].localScale = Vector3.Lerp(content[i].localScale, scale, Time.deltaTime * scrollSpeed);
				}

			}
		}

		if (areArrowsVisible) {
			var isArrowButtonSelected = PersistentObjects.eventSystem.currentSelectedGameObject == arrowButton.gameObject;
			arrowButtonCanvasGroup.alpha = isArrowButtonSelected ? 1.0f : 0.0f;
		}
	}

	void handleControllingPlayerInput() {
		if (PersistentObjects.eventSystem.enabled && PersistentObjects.eventSystem.currentSelectedGameObject == arrowButton.gameObject && !isInteractionDisabled) {
			// This is computed before the new input is read, so the delay applies from the
			// previous accepted move.
			bool didntMoveRecently = Time.time - lastInputTime > timeUntilNextInput;
			bool oldIsMovingLeft = isMovingLeft;
			bool oldIsMovingRight = isMovingRight;
			isMovingLeft = InputModuleActionAdapter.uiActions.menuLeft.Value > PersistentObjects.inputModule.analogMoveThreshold;
			isMovingRight = InputModuleActionAdapter.uiActions.menuRight.Value > PersistentObjects.inputModule.analogMoveThreshold;

			if (didntMoveRecently) {
				if (isMovingLeft) {
					selectPreviousContent();
					if (!oldIsMovingLeft) {
						// A fresh press waits the longer first-repeat duration; a held direction
						// repeats at the shorter delay.
						timeUntilNextInput = PersistentObjects.inputModule.moveRepeatFirstDuration;
					} else {
						timeUntilNextInput = PersistentObjects.inputModule.moveRepeatDelayDuration;
					}
					lastInputTime = Time.time;
				} else if (isMovingRight) {
					selectNextContent();
					if (!oldIsMovingRight) {
						timeUntilNextInput = PersistentObjects.inputModule.moveRepeatFirstDuration;
					} else {
						timeUntilNextInput = PersistentObjects.inputModule.moveRepeatDelayDuration;
					}
					lastInputTime = Time.time;
				}
			}

			// Zeroing the delay lets the next press act on the first frame.
			if (!isMovingLeft && !isMovingRight) {
				// released button, reset the time until first/next move
				timeUntilNextInput = 0.0f;
			}
		}
	}

	public void selectNextContent() {
		if (isInteractionDisabled) {
			return;
		}
		if (currentlySelectedContentIndex < content.Count - 1) {
			selectContentWithIndex(currentlySelectedContentIndex + 1);
		}
	}

	public void selectPreviousContent() {
		if (isInteractionDisabled) {
			return;
		}
		if (currentlySelectedContentIndex > 0) {
			selectContentWithIndex(currentlySelectedContentIndex - 1);
		}
	}

	public void selectContentWithIndex(int contentIndex) {
		if (contentIndex < 0 || contentIndex >= content.Count) {
			Debug.LogWarning("Cannot select content with index " + contentIndex + " (max: " + (content.Count - 1) + "). Clamping...");
			contentIndex = Mathf.Clamp(contentIndex, 0, content.Count - 1);
		}

		// With six tournaments and chapter 2 the highest unlocked, a request for 5 becomes 3; when
		// every chapter is unlocked, no clamp applies.
		if (GlobalGameState.current == GameState.TournamentSelect && contentIndex > 0) {
			TournamentSelectScreen tournamentSelectScreen = UIScreenManager.getScreen<TournamentSelectScreen>(UIScreen.TournamentSelectScreen);
			int highestUnlockedTournamentChapterIndex = tournamentSelectScreen.getHighestUnlockedTournamentChapterIndex();
			if (highestUnlockedTournamentChapterIndex < TrailsSettings.game.tournaments.Length - 1) {
				contentIndex = Mathf.Clamp(contentIndex, 0, highestUnlockedTournamentChapterIndex + 1);
			}
		}

		currentlySelectedContentIndex = contentIndex;
		// The target is the sum of earlier widths plus spacing, plus half the selected width:
		// widths 100 and 120 with spacing 10 at index 1 give 110 + 60 = 170.
		targetScroll = 0.0f;
		for (int i = 0; i < contentIndex; i++) {
			var width = content[i].GetSize().x;
			targetScroll += width + horizontalLayoutGroup.spacing;
		}
		var currentWidth = content[currentlySelectedContentIndex].GetSize().x;
		targetScroll += currentWidth * 0.5f;

		currentSelectionDidChange.Invoke();
	}

}
