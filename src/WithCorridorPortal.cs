using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;
using Calnelia.Trails.Ai.Navigation;
#if DEVELOPMENT_BUILD || UNITY_EDITOR
using Debug = Calnelia.Trails.Util.Debug;
#endif

[DescriptionAttribute("Try and construct a policy based corridor and post it onto the blackboard.")]
[CategoryAttribute("✫ Trails")]
public class WithCorridorPortal : ActionTask<RaceCar>
{
    private CorridorPortalBuilder builder;

    public string blackboardKeyCorridor = "corridor";

    private Variable<CorridorPortal> output;
    private int currentFrameCount;

    public NavigationPolicy defaultPolicy;

    protected override string OnInit()
    {
        builder = new CorridorPortalBuilder(agent);
        builder.init(defaultPolicy);
        return base.OnInit();
    }

    protected override void OnExecute()
    {
        base.OnExecute();

        builder.init(defaultPolicy);

        output = blackboard.AddVariable<CorridorPortal>(blackboardKeyCorridor);
        output.value = builder.results;
    }

    protected override void OnUpdate()
    {
        if (currentFrameCount > TrailsSettings.raceCarAI.corridorPortalActionFrameSkip)
        {
            builder.update();
            currentFrameCount = 0;
        }
        else
        {
            currentFrameCount++;
        }
    }

    protected override void OnStop()
    {
        blackboard.RemoveVariable(blackboardKeyCorridor);
    }
}
