/*
 * Keeps a networked race car in step with the client that owns it, over Photon. On the sending
 * side, OnPhotonSerializeView writes the car's steering, throttle, boost level and rigidbody
 * state; on the receiving side it stores them as targets, snapping the rigidbody outright when it
 * has drifted past a configured distance. Once data has arrived, FixedUpdate extrapolates from the
 * last received state and pushes the rigidbody toward it with velocity-change forces and torques.
 * As a controller, it feeds received steering and throttle into the car and passes the other
 * inputs through unchanged.
 */
using UnityEngine;

[DisallowMultipleComponent]
public class RaceCarDeadReckoning : MonoBehaviour, IRaceCarController, IPunObservable
{
  private RaceCar m_RaceCar;

  /// <summary>
  /// Last received inputs; steering and throttle are returned by CalculateSteering and
  /// CalculateThrottle, and boosting is exposed through targetSyncBoosting.
  /// </summary>
  private float   m_TargetSyncSteering;
  private float   m_TargetSyncThrottle;
  private int     m_TargetSyncBoosting;

  /// <summary>
  /// Time.fixedTime of the last received inputs and physics; both at zero means nothing has arrived
  /// since enable, and FixedUpdate then does nothing.
  /// </summary>
  private float   m_LastSyncTimeInput;
  private float   m_LastSyncTimePhysics;

  /// <summary>
  /// Last received rigidbody state, which CalculateReckoning extrapolates from.
  /// </summary>
  private Vector3 m_TargetSyncPosition        = Vector3.zero;
  private Vector3 m_TargetSyncVelocity        = Vector3.zero;
  private Quaternion m_TargetSyncRotation     = Quaternion.identity;
  private Vector3 m_TargetSyncAngularVelocity = Vector3.zero;

  public int targetSyncBoosting { get { return m_TargetSyncBoosting; } }

  public RaceCar raceCar
  { get { return m_RaceCar; } }

  private bool hasPlayerAuthority
  {
    // True only when connected to a game and the car's network sync reports local authority; such
    // a car sends its state and does not apply received data.
    get { return  PlatformService.networking.IsConnectedToGame && raceCar != null && raceCar.playerController != null && raceCar.playerController.state.networkSync.hasLocalAuthority; }
  }

  private void Awake()
  {
    m_RaceCar = GetComponent<RaceCar>();

  }

  private void OnEnable()
  {  // starting up
    // Reset so that after a re-enable no reckoning runs until fresh data arrives.
    m_LastSyncTimeInput   = 0;
    m_LastSyncTimePhysics = 0;
  }

  public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
  {
    if (stream.isWriting)
    {
      // Inputs go before physics, and the reading side takes values in the same order: three input
      // values, then four physics values.
      SerializeInputs(stream);
      SerializePhysics(stream);
    }
    else
    {
      DeserializeInputs(stream);
      DeserializePhysics(stream);
    }
  }

  private void SerializeInputs(PhotonStream stream)
  {
    stream.SendNext(m_RaceCar.driver.steeringInput);
    stream.SendNext(m_RaceCar.driver.throttleInput);
    // Sent as an int, BoostLevel.None whenever the car is not boosting.
    stream.SendNext((int)(m_RaceCar.boosting.isCurrentlyBoosting ? m_RaceCar.boosting.currentBoostLevel : BoostLevel.None));
  }

  private void SerializePhysics(PhotonStream stream)
  {
    stream.SendNext(raceCar.rigidbodyRef.position);
    stream.SendNext(raceCar.rigidbodyRef.velocity);
    stream.SendNext(raceCar.rigidbodyRef.rotation);
    stream.SendNext(raceCar.rigidbodyRef.angularVelocity);
  }

  private void DeserializeInputs(PhotonStream stream)
  {
    if (hasPlayerAuthority)
    {
      return;
    }

    m_TargetSyncSteering = (float)stream.ReceiveNext();
    m_TargetSyncThrottle = (float)stream.ReceiveNext();
    m_TargetSyncBoosting = (int)stream.ReceiveNext();

    m_LastSyncTimeInput = Time.fixedTime;
  }

  private void DeserializePhysics(PhotonStream stream)
  {
    if (hasPlayerAuthority)
    {
      return;
    }

    m_TargetSyncPosition        = (Vector3)stream.ReceiveNext();
    m_TargetSyncVelocity        = (Vector3)stream.ReceiveNext();
    m_TargetSyncRotation        = (Quaternion)stream.ReceiveNext();
    m_TargetSyncAngularVelocity = (Vector3)stream.ReceiveNext();

    if (m_RaceCar == null)
    { // this is a hack, dead reckoning getting serialized before RaceCar.Awake()
      return;
    }

    float positionDelta = (m_RaceCar.rigidbodyRef.position - m_TargetSyncPosition).magnitude;
    // Past the threshold the car is teleported rather than steered; e.g. with a threshold of 5 and
    // a 7 m gap, all four rigidbody values are overwritten.
    if (positionDelta > TrailsSettings.networking.deadReckoningSnapThreshold)
    {
      m_RaceCar.rigidbodyRef.position        = m_TargetSyncPosition;
      m_RaceCar.rigidbodyRef.velocity        = m_TargetSyncVelocity;
      m_RaceCar.rigidbodyRef.rotation        = m_TargetSyncRotation;
      m_RaceCar.rigidbodyRef.angularVelocity = m_TargetSyncAngularVelocity;
    }

    // This stamp is the start time for the extrapolation in CalculateReckoning.
    m_LastSyncTimePhysics = Time.fixedTime;
  }

  private void FixedUpdate()
  {
    if (m_LastSyncTimePhysics == 0 && m_LastSyncTimeInput == 0)
    {
      return;
    }

    if (!PlatformService.networking.IsConnectedToGame)
    {
      return;
    }

    if (!raceCar.playerController.state.networkSync.hasBeenSpawnedOnNetwork)
    {
      return;
    }

    if (hasPlayerAuthority)
    {
      return;
    }

    if (m_RaceCar == null)
    { // this is a hack, dead reckoning getting serialized before RaceCar.Awake()
      return;
    }

    CalculateReckoning();
  }

  /// <summary>
  /// t is the time since the last physics packet, clamped to 0..1 s so prediction stops growing a
  /// second after data stops; e.g. 0.25 s after a packet with velocity (8,0,0), the predicted
  /// position is 2 m ahead along x.
  /// </summary>
  private void CalculateReckoning()
  {
    // t = time since the last update
    float t = Mathf.Clamp01(Time.fixedTime - m_LastSyncTimePhysics);

    // predict the position of the car using the last syncd data and extrapolating
    Vector3 predictPosition = m_TargetSyncPosition + m_TargetSyncVelocity * t;

    // predict the angular position
    Quaternion predictRotation = m_TargetSyncRotation;
    // Near-zero spin (below 0.01 rad/s) keeps the received rotation and avoids dividing by a tiny
    // magnitude.
    if (m_TargetSyncAngularVelocity.sqrMagnitude > 0.0001f)
    {
      float size = m_TargetSyncAngularVelocity.magnitude;
      float invSize = 1 / size;
      Vector3 axis = m_TargetSyncAngularVelocity * invSize;
      // Magnitude is in rad/s, so times t gives the angle turned; e.g. 2 rad/s over 0.5 s is 1
      // rad, about 57.3 degrees about the unit axis.
      float rad = size * t;
      
      Quaternion extrapolatedRotation = Quaternion.AngleAxis(rad * Mathf.Rad2Deg, axis);
      // Multiplying on the left applies the extra turn in world space after the received rotation.
      predictRotation = extrapolatedRotation * m_TargetSyncRotation;
    }

    // make up a force according to Guerilla's method
    // it isn't a real force, but serves to reorient the car according to predicted position
    // then make up a torque that reorients the car according to predicted rotation around center of mass
    ////////////////////////////////////////////////////////////////////////////////////////////////////////
    
    // (1) velocity correction
    Vector3 velocityDelta = (m_TargetSyncVelocity - m_RaceCar.rigidbodyRef.velocity);
    // remove the normal component from the velocity delta to stop car snapping to ground
    Vector3 projectedVelocity = Vector3.Project(velocityDelta, m_RaceCar.ground.groundNormal);
    // apply the rest as a force
    m_RaceCar.rigidbodyRef.AddForce(velocityDelta - projectedVelocity, ForceMode.VelocityChange);

    // (2) position correction
    Vector3 positionDelta = predictPosition - m_RaceCar.rigidbodyRef.position;
    // remove the surface normal component from the position delta
    Vector3 projectedPositionDelta = Vector3.Project(positionDelta, m_RaceCar.ground.groundNormal);
    // apply the rest as a force
    m_RaceCar.rigidbodyRef.AddForce(positionDelta - projectedPositionDelta, ForceMode.VelocityChange);    

    // (3) angular velocity correction
    Vector3 angularVelocityDelta = (m_TargetSyncAngularVelocity - m_RaceCar.rigidbodyRef.angularVelocity);
    // Unlike the linear corrections, the whole angular velocity difference is applied, with
    // nothing removed along the ground normal.
    m_RaceCar.rigidbodyRef.AddTorque(angularVelocityDelta, ForceMode.VelocityChange);

    // (4) rotation correction
    Vector3 targetHeadingPrime = predictRotation * Vector3.forward;
    Vector3 currentHeadingPrime = m_RaceCar.rigidbodyRef.rotation * Vector3.forward;
    // The cross product points along the axis turning the current heading toward the target, with
    // length equal to the sine of the angle between them, so the torque is zero when aligned; roll
    // about the forward axis is not corrected here.
    Vector3 crossHeadings = Vector3.Cross(currentHeadingPrime, targetHeadingPrime);
    m_RaceCar.rigidbodyRef.AddTorque(crossHeadings, ForceMode.VelocityChange);
  }

  public void OnPossession()
  { }

  /// <summary>
  /// Remote cars steer and accelerate from received values; every other Calculate method returns
  /// its argument unchanged.
  /// </summary>
  public float CalculateSteering(float currentSteering)
  { return m_TargetSyncSteering; }

  public float CalculatePitch(float currentPitch)
  { return currentPitch; }

  public float CalculateThrottle(float currentThrottle)
  { return m_TargetSyncThrottle; }

  public float CalculateReverseBrake(float currentReverse)
  { return currentReverse; }

  public bool CalculatePainting(bool currentPainting)
  { return currentPainting; }

  public bool CalculateFirePuck(bool currentFirePuck)
  { return currentFirePuck; }

  public float CalculateStrafingLeft(float currentStrafingLeft)
  { return currentStrafingLeft; }

  public float CalculateStrafingRight(float currentStrafingRight)
  { return currentStrafingRight; }

  public Vector2 CalculateCameraInput(Vector2 currentCameraInput)
  { return currentCameraInput; }

  public void OnRelinquish()
  { }
}
