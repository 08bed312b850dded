/*
 * Shows a countdown until the race ends. It stays hidden and idle until the race controller
 * signals that the end timer has started. After that, each frame it refreshes the localised label
 * and fades in while time remains, then fades out once the time reaches zero.
 */
using UnityEngine;
using UnityEngine.Scripting;
using TMPro;

public class RaceEndTimerWidget : MonoBehaviour, ILoadingEvents
{
	public TextMeshProUGUI raceTimeLabel;
    public CanvasGroup canvasGroup;

    public RaceEndTimerWidget()
    {

    }

    void Awake()
    {
        // Update stays off until OnRaceEndTimerStarted enables it.
        enabled = false;
        canvasGroup.alpha = 0;
    }

    public void OnLoaded()
	{
		RaceController.instance.OnRaceEndTimerStarted.AddListener(OnRaceEndTimerStarted);
	}

    public void OnUnload()
    {
        RaceController.instance.OnRaceEndTimerStarted.RemoveListener (OnRaceEndTimerStarted);
    }

	private void OnRaceEndTimerStarted()
	{
		string timerText = StringUtility.getFormattedTime(0);
		raceTimeLabel.text = StringUtility.getLocalisedString("WaitingForRaceEnd_RaceEndsInX", CalneliaSystemLanguage.Unknown).Replace("{COUNTDOWN}", timerText); 

		float endTimer = RaceController.instance.timeBeforeRaceEnds;

        canvasGroup.alpha = endTimer > 0? 1 : 0;
        enabled = true;
	}

	void Update()
	{
		if (isActiveAndEnabled)
        {
			float endTimer = RaceController.instance.timeBeforeRaceEnds;
            float newAlpha = 0;

			if (endTimer > 0)
			{
				string timerText = StringUtility.getFormattedTime(endTimer);
				raceTimeLabel.text = StringUtility.getLocalisedString ("WaitingForRaceEnd_RaceEndsInX", CalneliaSystemLanguage.Unknown).Replace ("{COUNTDOWN}", timerText);
                newAlpha = 1;
			}
			else
			{
			    newAlpha = 0;
			}

            // Eases a fraction of the gap each frame. At 60 fps the factor is 0.05, so alpha
            // covers 5% of the remaining distance per frame.
            canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha, newAlpha, Time.deltaTime * 3.0f);
		}
	}
}
