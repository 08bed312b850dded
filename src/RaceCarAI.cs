using System.Collections.Generic;
using Calnelia;
using NodeCanvas.BehaviourTrees;
using NodeCanvas.Framework;
using UnityEngine;

/// <summary>
///     The AI controller of a RaceCar. While it possesses the car it runs the racing behaviour tree on the car,
///     whose tasks set the controls on the blackboard, and it hands those controls to the car's driver.
/// </summary>
[AddComponentMenu("")]
[DisallowMultipleComponent]
public class RaceCarAI : RaceCarBehaviour, IRaceCarController
{
    #region Fields
    private RaceCarAIControls controls = new RaceCarAIControls();
    private BehaviourTreeOwner behaviourTreeOwner;
    #endregion
    #region Functions
    public void Awake()
    {
        enabled = false;
    }

    void OnEnable()
    {
        if (behaviourTreeOwner)
        {
            behaviourTreeOwner.enabled = true;
            return;
        }

        // The tree's tasks take the RaceCar as agent, so the tree runs on the car root
        behaviourTreeOwner = owner.gameObject.AddComponent<BehaviourTreeOwner>();
        behaviourTreeOwner.behaviour = TrailsSettings.raceCarAI.behaviourTree;

        // The blackboard the tasks read, filled before the first tick
        IBlackboard blackboard = behaviourTreeOwner.blackboard;
        blackboard.SetValue("controls", controls);
        blackboard.SetValue("perRacerPuckMemory", new Dictionary<RaceCar, PaintPuckAIMemory>());
        blackboard.SetValue("timeOfLastPaintPuck", new GeneralPaintPuckMemory());
    }

    void OnDisable()
    {
        if (behaviourTreeOwner)
            behaviourTreeOwner.enabled = false;

        controls.Reset();
    }

    /// <summary>
    ///     The lane of the navigation portal closest to the car, for the AI's corridor to start from.
    ///     The portal is null when there is none.
    /// </summary>
    public TrackNavigationPortalChoice FindClosestPortalChoice()
    {
        TrackNavigationPortal portal = owner.progress.findClosestPortal();
        if (portal == null || portal.annotations.Count == 0)
            return new TrackNavigationPortalChoice(null);

        float tween = Vectorx.calculateSegmentTween(portal.Left, portal.Right, owner.transform.position);

        int index = portal.annotations.Count - 1;
        for (int i = 0; i < portal.annotations.Count; i++)
        {
            if (tween <= portal.annotations[i].tmax)
            {
                index = i;
                break;
            }
        }

        return new TrackNavigationPortalChoice(portal, index);
    }
    #endregion
    #region IRaceCarController
    public void OnPossession()
    {
        enabled = true;
    }

    public float CalculateSteering(float currentSteering)
    {
        return controls.steeringInput;
    }

    public float CalculatePitch(float currentPitch)
    {
        return currentPitch;
    }

    public float CalculateThrottle(float currentThrottle)
    {
        return controls.throttleInput;
    }

    public float CalculateReverseBrake(float currentReverse)
    {
        return controls.brakingInput;
    }

    public bool CalculatePainting(bool currentPainting)
    {
        return controls.painting;
    }

    public bool CalculateFirePuck(bool currentFirePuck)
    {
        return controls.puckFiring;
    }

    public Vector2 CalculateCameraInput(Vector2 currentCameraInput)
    {
        return currentCameraInput;
    }

    public void OnRelinquish()
    {
        enabled = false;
    }
    #endregion
}
