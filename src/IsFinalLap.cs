/*
 * True on the last lap of a finite race: with numOfLaps 3, only when currentLapNum is 2; never in
 * an infinite race.
 */
using UnityEngine;
using ParadoxNotion.Design;
using NodeCanvas.Framework;

[DescriptionAttribute("Is on final lap.")]
[CategoryAttribute("✫ Trails")]
public class IsFinalLap : ConditionTask<RaceCar>
{
    protected override bool OnCheck()
    {
        return !RaceController.instance.state.isInfiniteRace &&
            agent.playerController.state.currentLapNum == (RaceController.instance.state.numOfLaps-1);
    }
}
