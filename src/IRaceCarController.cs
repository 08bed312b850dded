/*
 * Supplies a car's inputs between OnPossession and OnRelinquish. Each Calculate method takes the
 * current value and returns the next one.
 */
using UnityEngine;

public interface IRaceCarController
{
    void OnPossession();

    float CalculateSteering(float currentSteering);
    float CalculatePitch(float currentPitch);
    float CalculateThrottle(float currentThrottle);
    float CalculateReverseBrake(float currentReverse);
    bool CalculatePainting(bool currentPainting);
    bool CalculateFirePuck(bool currentFirePuck);
    Vector2 CalculateCameraInput(Vector2 currentCameraInput);

    void OnRelinquish();
}
