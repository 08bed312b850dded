/*
 * Animates a stacked bar graph one stack layer at a time. setGraphData colours each row's bars and
 * stores the values. DoSetup clears fills and labels and sets the stack index to -1.
 * StartAnimation then moves to layer 0. A caller must run DoUpdate every frame: it grows the
 * current layer's fill with a bounce ease and counts each row's label up. When a layer's time is
 * over, the next layer starts, and after the last one the graph disables itself and raises
 * OnAllStackAnimationsFinished.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class CalneliaGraph : MonoBehaviour
{
	[Header("Object References")]
	public CalneliaGraphRow[] rows;
	
	[Header("Events")]
	public UnityEvent OnStackAnimationStarted;
	public UnityEvent OnAllStackAnimationsFinished;
	
	public bool graphEnabled { get; private set; }
	public int[][] graphData { get; private set; }
	public int numOfStackTypes { get; private set; }
	
	public int currentStackIndex { get; private set; }
	public float currentStackStartTime { get; private set; }
	
	
	List<float> barDurationOffsets = new List<float>();
	
	
	private void Awake ()
	{
	}	
	
	public void DoSetup ()
	{
	    if (graphData == null || graphData.Length <= 0)
	    {
	        Debug.LogError( "Cannot setup graph - must supply graphData first");
	        return;
	    }
		
	    graphEnabled = false;
		resetScales();
		currentStackIndex = -1;
	}
	
	public void StartAnimation ()
	{
		animateNextStack();
		graphEnabled = true;
	}
	
	
	public void setGraphData (int[][] newData, Color[] newColours)
	{
		int max = 0;
		
		for (int i = 0; i < newData.Length; i++)
		{
			if (newData[i].Length > max)
			{
				max = newData[i].Length;
			}
			
			for (int j = 0; j < newData[i].Length; j++)
			{
				// With a darkening amount of 0.1, bar 0 gets 0.9, bar 1 gets 1.0 and bar 2 gets
				// 1.1, so each later layer is brighter. Alpha is reset on the next line because
				// multiplying a Color also scales alpha.
				float mult = 1f + (j * TrailsSettings.ui.graphDarkeningAmountPerStack) - TrailsSettings.ui.graphDarkeningAmountPerStack;
				Color newCol = newColours[i] * mult;
				newCol.a = 1f;
				
				rows[i].bars[j].color = newCol;
			}
		}
		
		// This is the length of the longest row; shorter rows are skipped in DoUpdate once the
		// index passes their length.
		numOfStackTypes = max;
		graphData = newData;
	}
	
	
	void resetScales ()
	{
		for (int i = 0; i < rows.Length; i++)
		{
			for (int j = 0; j < rows[i].bars.Length; j++)
			{
				rows[i].bars[j].fillAmount = 0;
				rows[i].dataLabel.text = "0";
			}
		}
	}
	
	void animateNextStack ()
	{
		// Starting from -1 after DoSetup, the first call lands on layer 0.
		currentStackIndex++;
		
		
		if (currentStackIndex >= numOfStackTypes)
		{
			graphEnabled = false;
			OnAllStackAnimationsFinished.Invoke();
		}
		else
		{
			if (currentStackIndex == 0)
			{
				resetScales();
			}
			
			currentStackStartTime = Time.time;
			barDurationOffsets.Clear();
			
			for (int i = 0; i < graphData.Length; i++)
			{
				// randomize animation times
				if (TrailsSettings.ui.shouldAnimateStacksInRandomOrder)
				{
					float newBarOffset = Random.Range(0f, TrailsSettings.ui.barAnimationDurationRandomExtraDuration);
					// The second draw lies between the first draw and the extra duration, so each
					// bar takes the base duration plus a value from 0 to the extra.
					float newBarDur = Random.Range(newBarOffset, TrailsSettings.ui.barAnimationDurationRandomExtraDuration);
					barDurationOffsets.Add(TrailsSettings.ui.baseBarAnimationDuration + newBarDur);
				}
				// make them smoothly increase between bars
				else
				{
					// With 4 rows and an extra of 1, the rows take base+0, base+0.25, base+0.5 and
					// base+0.75 seconds.
					float newBarDur = ((float)i / (float)graphData.Length) * TrailsSettings.ui.barAnimationDurationRandomExtraDuration;
					barDurationOffsets.Add(TrailsSettings.ui.baseBarAnimationDuration + newBarDur);
				}
			}
			
			OnStackAnimationStarted.Invoke();
		}
	}
	
	
	public void DoUpdate ()
	{
		if (!graphEnabled)
		{
			return;
		}

		float elapsedTime = Time.time - currentStackStartTime;

		float totalScaleAmount = 0;

		// The largest row sum becomes the full scale. If the row sums are 6 and 10, a value of 3
		// fills 0.3 of the bar.
		for (int i = 0; i < graphData.Length; i++)
		{
			float max = 0;
			for (int j = 0; j < graphData[i].Length; j++)
			{
				max += graphData[i][j];
			}

			totalScaleAmount = Mathf.Max(max, totalScaleAmount);
		}

		for (int i = 0; i < graphData.Length; i++)
		{
			if (currentStackIndex >= graphData[i].Length)
			{
				continue;
			}

			float barAnimationLength = barDurationOffsets[i];

			float normalizedTime = Mathf.Clamp01(elapsedTime / barAnimationLength);
			float easedTime = Easings.Interpolate(normalizedTime, Easings.Functions.BounceEaseOut);

			easedTime *= graphData[i][currentStackIndex] / totalScaleAmount;
			
			// Fills are cumulative: each layer starts where the previous layer's bar ended.
			float lastStackValue = currentStackIndex > 0 ? rows[i].bars[currentStackIndex - 1].fillAmount : 0;

			rows[i].bars[currentStackIndex].fillAmount = lastStackValue + easedTime;

			int sumOfPreviousStacks = 0;
			
			for (int j = 0; j < currentStackIndex; j++)
			{
				sumOfPreviousStacks += graphData[i][j];
			}

			// The label uses linear time rather than the eased time, so the number climbs steadily
			// while the bar bounces.
			float valueCalc = graphData[i][currentStackIndex] * normalizedTime;
			
			rows[i].dataLabel.text = Mathf.FloorToInt(sumOfPreviousStacks + valueCalc).ToString();
		}

		// The wait uses the longest possible bar duration plus a gap, whatever durations were
		// actually drawn.
		float totalAnimDuration = TrailsSettings.ui.baseBarAnimationDuration + TrailsSettings.ui.barAnimationDurationRandomExtraDuration + TrailsSettings.ui.timeBetweenStackAnimations;
		
		if (elapsedTime > totalAnimDuration)
		{
			animateNextStack();
		}
	}
}
