/*
 * Shows a localised wrong-way warning while the followed car's progress reports driving the wrong
 * way.
 */
using UnityEngine;
using TMPro;

public class WrongWayWidget : ChaseCameraWidgetBase
{
    public TextMeshProUGUI wrongWayLabel;

    void Awake()
    {
    }

    public override void reloadUI(bool isHidden = false)
    {
        canvasGroup.alpha = 0f;
        wrongWayLabel.text = StringUtility.getLocalisedString("ChaseCamera_WrongWay");
    }

    public override void updateUI()
    {
        Vector3 velocity = parentPanel.targetRaceCar.rigidbodyRef.velocity;
        Vector3 eulerVelocity = parentPanel.targetRaceCar.transform.InverseTransformDirection(velocity);
        // Velocity is converted to the car's local space, so this requires moving forward along
        // its own facing at more than 15 units per second.
        bool fastEnough = eulerVelocity.z > 15f;
        bool showWarning = parentPanel.targetRaceCar.progress.isGoingWrongWay && fastEnough;

        canvasGroup.alpha = (showWarning) ? 1f : 0f;
    }

    public override void updateLapUI()
    {
    }
}
