/*
 * Two condition tasks on the agent's paint: full when currentPaintRemaining is at least 1, empty
 * when it is 0 or less; any value in between makes both false.
 */
using UnityEngine;
using ParadoxNotion.Design;
using NodeCanvas.Framework;

[DescriptionAttribute("Has got full paint containers.")]
[CategoryAttribute("✫ Trails")]
public class FullPaintSupply : ConditionTask<RaceCar>
{
    protected override bool OnCheck()
    {
        return agent.painting.currentPaintRemaining >= 1f;
    }
}

[DescriptionAttribute("Has got empty paint containers.")]
[CategoryAttribute("✫ Trails")]
public class EmptyPaintSupply : ConditionTask<RaceCar>
{
    protected override bool OnCheck()
    {
        return agent.painting.currentPaintRemaining <= 0f;
    }
}
