/*
 * True while currentLapNum is below 1, so lap 0 and any negative lap number both count.
 */
using UnityEngine;
using ParadoxNotion.Design;
using NodeCanvas.Framework;

[DescriptionAttribute("Is on opening lap.")]
[CategoryAttribute("✫ Trails")]
public class IsOpeningLap : ConditionTask<RaceCar>
{
    protected override bool OnCheck()
    {
        return agent.playerController.state.currentLapNum < 1;
    }
}
