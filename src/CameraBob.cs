/*
 * Sways the menu camera from side to side around its starting local position, using unscaled time
 * so the sway continues while the game is paused.
 */
using System.Collections;
using UnityEngine;
using PhotonHashtable = ExitGames.Client.Photon.Hashtable;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using UnityEngine.Audio;

public class CameraBob : MonoBehaviour
{
    // needs to be on root menu camera GO, the one with parallax and/or lens ajustments

    public static CameraBob instance;
    public Camera worldCamera;
    private Vector3 cameraPosition;

    void Awake()
    {
        instance = this;
        // The rest position is captured once, so later changes to the local position never move
        // the center of the sway.
        cameraPosition = transform.localPosition;
    }

    void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    void LateUpdate()
    {
        // The sine value lies between -1 and 1, so the target swings up to the displacement
        // distance either way along the camera's right axis.
        Vector3 newPosition = cameraPosition + transform.right * Mathf.Sin(Time.unscaledTime * TrailsSettings.ui.cameraBobSpeed) * TrailsSettings.ui.cameraBobDisplacement;
        // Easing toward the target each frame smooths the motion instead of snapping to it.
        transform.localPosition = Vector3.Lerp(transform.localPosition, newPosition, Time.unscaledDeltaTime * TrailsSettings.ui.cameraBobMoveSpeed);
    }
}
