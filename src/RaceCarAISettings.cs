using System.Collections;
using UnityEngine;

[CreateAssetMenu(menuName = "Trails/RaceCarAISettings")]
public class RaceCarAISettings : TrailsSettingsBase
{
  [Header("Behaviour")]
  public NodeCanvas.BehaviourTrees.BehaviourTree behaviourTree;
  public BehaviourPlannerType behaviourPlannerType;

  [Header("Performance")]

  [Range(4, 64)]
  public int maxCorridorLength             = 16;
  
  public int steeringCorridorPortalActionFrameSkip;
  public int corridorPortalActionFrameSkip;
  public int trackNavigationIterationsPerFrame;

  [Header("Wip")]
  [Range(1.0f, 100.0f)]
  public float steeringConstant;
  public float avoidanceSteeringConstraint = 2.0f;

  [Range(0.0f, 3.0f)]
  public float pathingLookahead;

  [Header("Toggles")]
  public bool isPaintingEnabled;
  public bool isPaintAttackingEnabled;

  [Header("Avoidance")]
  public bool useAvoidance3;
  [Range(0.0f, 1.0f)]
  public float avoidanceBias;
  public float avoidanceRadius;
  [Range(0.01f, 1.0f)]
  public float avoidanceBarriers;
  [Range(0.01f, 1.0f)]
  public float avoidanceHorizon;
  public float avoidanceDistance;
  public float avoidanceMaxspeed;

  [Header("Trail Painting")]

  // How far into the race must the player drive before paint emitting is enabled for this AI Race Car?
  [Range(0.0f, 1.0f)]
  public float distanceToDriveAtStartOfRaceBeforePaintingIsEnabled;

  [Header("Paint Puck Firing")]

  // This defines the distance within which the AI will consider a racer as a potential target for a paint puck/attack
  [Tooltip("This defines the distance within which the AI will consider a racer as a potential target for a paint puck/attack")]
  public float maxPaintPuckDistance;  // ~15.0f

  // This defines the radius of the 'circle' in front of the racer within which the AI will consider a shot viable
  [Tooltip("This defines the radius of the 'circle' in front of the racer within which the AI will consider a shot viable")]
  public float assumedTargetAreaRadius;  // ~0.3f

  [Tooltip("The minimum time between ANY paint puck Attempt")]
  public float intervalBetweenPossiblePuckAttempts; // (Increment this to target one racer for a while)

  [Tooltip("The minimum time between paint puck attempts on recurring player who has NOT been attacked yet")]
  public float intervalBetweenPuckAttemptsOnUnAttackedPlayer; // When AI has a target that hasn't been attacked ever

  [Tooltip("The minimum time between paint puck attempts on recurring player who has been attacked once")]
  public float intervalBetweenPuckAttemptsOnOnceAttackedPlayer; // When AI has a target that has been attacked a single time

  [Tooltip("The minimum time between paint puck attempts on recurring player who has been attacked twice or more")]
  public float intervalBetweenPuckAttemptsOnTwiceOrMoreAttackedPlayer; // When AI has a target that has been attacked a few times


  protected override void ValidateReferences()
  {
    
  }

  protected override IEnumerator LinkReferencesFromAssetBundles()
  {
    if(!behaviourTree)
    {
      yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle("racecars", "DefaultRacing", (NodeCanvas.BehaviourTrees.BehaviourTree result) =>
      {
        behaviourTree = result;
      }, false));
    }
  }
}
