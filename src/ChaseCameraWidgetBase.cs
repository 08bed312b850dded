/*
 * Abstract base for panel widgets; panels call reloadUI when enabled and updateUI at their
 * throttled rate.
 */
using UnityEngine;

[RequireComponent(typeof(CanvasGroup))]
public abstract class ChaseCameraWidgetBase : MonoBehaviour {
    public CameraPanelBase parentPanel;
    public CanvasGroup canvasGroup;

    public abstract void reloadUI(bool isHidden = false);
    public abstract void updateUI();
    public abstract void updateLapUI();
}
