using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;
using Calnelia.Trails.Ai.Navigation;
#if DEVELOPMENT_BUILD || UNITY_EDITOR
using Debug = Calnelia.Trails.Util.Debug;
#endif

[DescriptionAttribute("Perform steering behaviour on portal based corridor.")]
[CategoryAttribute("✫ Trails")]
public class DoSteeringCorridorPortal : ActionTask<RaceCar>
{
    #if DEVELOPMENT_BUILD || UNITY_EDITOR
    public string debugBehaviourMessage = "portal";
    #endif

    public string blackboardKeyCorridor = "corridor";
    public string blackboardKeyControls = "controls";

    public bool applyAvoidance = true;

    private Vector3 steeringTarget;

    private CorridorPortal corridor;
    private RaceCarAIControls controls;

    // Parameters
    public float distanceToSelectNextPortal = 10f;
    public float lossOfTractionThrottleLimit = 1.0f;
    public float lossOfTractionThrottleRelease = 0.5f;

    private int currentFrameCount;

    protected override void OnExecute()
    {
        corridor = blackboard.GetValue<CorridorPortal>(blackboardKeyCorridor);
        controls = blackboard.GetValue<RaceCarAIControls>(blackboardKeyControls);
    }

    protected override void OnUpdate()
    {
        if (blackboard == null)
        {
            return;
        }

        if (controls == null)
        {
            return;
        }

        // Apply update logic
        if (currentFrameCount > TrailsSettings.raceCarAI.steeringCorridorPortalActionFrameSkip)
        {
            // Apply steering
            updateSteering();

            // Apply throttle
            updateThrottle();

            // Reset the counter
            currentFrameCount = 0;
        }
        else
        {
            currentFrameCount++;
        }
    }

    private void updateSteering()
    {
        // Select next target
        steeringTarget = corridor.steeringTarget;
        
        // Update inputs to neutral before calculating
        controls.brakingInput = 0f;
        controls.tightTurnInput = 0f;
        controls.strafingInput = 0f;
        controls.steeringInput = 0f;
        
        // Align the target inside reach of the car - Same plane as car wheels
        Plane p = new Plane(agent.cachedData.localToWorld.MultiplyVector(Vector3.up), agent.cachedData.localToWorldPosition);
        float numline = p.GetDistanceToPoint(steeringTarget);
        steeringTarget = steeringTarget - numline * p.normal;
        
        // Calculate vector to steering target in new plane
        var vectorToTarget = (steeringTarget - agent.cachedData.localToWorldPosition).normalized;

        // Apply Avoidance
        agent.avoidance.calculateAvoidance(corridor, vectorToTarget*TrailsSettings.raceCarMovement.npThrust);
        var vectorToApply = applyAvoidance ? agent.avoidance.avoidance.normalized : vectorToTarget;
        
        // Calculate angle between car vector (as a constant) and the target vector
        float cosAngle = Vector3.Dot(vectorToApply, agent.cachedData.localToWorldForward);
        var angle = Mathf.Clamp01(cosAngle);

        // If very wrong side, flag get out a hair pin
        if (cosAngle < 0f) controls.tightTurnInput = 1f;

        // Apply steering using power curve
        controls.steeringInput = 1f-Mathf.Pow(angle, TrailsSettings.raceCarAI.steeringConstant);

        // Apply braking after overly sharp turn
        if (controls.steeringInput >= 0.75f) controls.brakingInput = 1f;

        // Calculate whether to invert direction (is it left or right of current vector)
        Vector3 perp = Vector3.Cross(vectorToApply, agent.cachedData.localToWorldForward);
        var invert = Vector3.Dot(perp, agent.cachedData.localToWorldUp) > 0.0f;

        // Apply inversion to angle
        if (invert) controls.steeringInput *= -1f;
    }



    public bool WantsToStopPainting()
    {
        return agent.cachedData.isPainting && !controls.painting;
    }

    public bool WantsToTurnAround()
    {
        return controls.tightTurnInput >= 0.9999f;
    }

    private void updateThrottle()
    {
        // Apply throttle brakining
        controls.throttleInput = 1.0f;

        // Apply dynamic braking
        if (WantsToStopPainting() || WantsToTurnAround())
        {
            controls.throttleInput = 0f;
        }
    }
}
