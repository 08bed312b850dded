/*
 * Shows an edge-of-screen arrow for each other race car that is close to the target car's chase
 * camera and beside or behind it. reloadUI rebuilds the Indicator list from RaceCarService, with
 * one tinted icon instance per car. updateUI then runs UpdateIndicator on each entry every frame,
 * projecting the car through the chase camera's world camera to choose position, rotation, scale
 * and alpha. reloadUI must run before updateUI, since updateUI reads the list and the canvas
 * transform that reloadUI sets.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(CanvasGroup))]
public class RearIndicatorWidget : ChaseCameraWidgetBase
{
    public RearIndicatorIcon indicatorPrefab;
    private RectTransform parentCanvasTransform;

    /// <summary>
    /// Built only by reloadUI; holds one entry per tracked car.
    /// </summary>
    public List<Indicator> indicators;

    [System.Serializable]
    public class Indicator
    {
        public RaceCar raceCar;
        public RearIndicatorIcon icon;
        public RectTransform iconTransform;
        /// <summary>
        /// Mirrors the icon GameObject's active flag, so SetActive is called only when visibility
        /// changes.
        /// </summary>
        public bool enabled;
    }

    public override void reloadUI(bool isHidden = false)
    {
        // get canvas
        parentCanvasTransform = ((RectTransform)transform).GetCanvas();

        // delete all old indicators
        RearIndicatorIcon[] oldIndicators = transform.GetComponentsInChildren<RearIndicatorIcon>(true);
        // The true argument also finds inactive icons, as hidden indicators are. Destroy takes
        // effect at the end of the frame.
        for (int i = 0; i < oldIndicators.Length; i++)
        {
            Destroy(oldIndicators[i].gameObject);
        }

        List<RaceCar> cars = RaceCarService.Instance.raceCars;        
        indicators = new List<Indicator>();

        // generate new indicators for each non-player car
        for (int i = 0; i < cars.Count; i++)
        {
            RaceCar raceCar = cars[i];
            if (raceCar == null) continue;
            // Skips the car this panel follows, so a panel never points at its own car.
            if (raceCar == parentPanel.targetRaceCar) continue;          // don't care about ourselves

            Indicator indicator = new Indicator();
            indicator.raceCar = raceCar;

            indicator.icon = Instantiate(indicatorPrefab, transform);
            indicator.iconTransform = indicator.icon.transform as RectTransform;

            indicator.enabled = false;
            indicator.icon.gameObject.SetActive(indicator.enabled);           // start disabled

            int racerTeamIndex = raceCar.playerController.state.teamIndex;
            TeamSettings racerTeamSettings = RaceController.instance.getTeamSettingsForTeamIndex(racerTeamIndex);
            // Each icon takes its team's UI colour, looked up through the car's player controller.
            indicator.icon.icon.color = racerTeamSettings.uiColour;

            indicators.Add(indicator);
        }
    }

    public override void updateUI()
    {
        ChaseCameraSettings chaseCameraSettings = TrailsSettings.chaseCamera;
        Camera cam = parentPanel.parentCameraUI.chaseCamera.chaseCameraWorld.worldCamera;

        for (int i = 0; i < indicators.Count; i++)
        {
            UpdateIndicator(cam, indicators[i]);
        }
    }

    private void UpdateIndicator(Camera worldCamera, Indicator indicator)
    {
        bool indicatorEnabled = false;

        if (indicator.raceCar)
        {
            // Perform prospective calculations
            float maxDist = TrailsSettings.chaseCameraUI.rearIndicatorMaxDistance;
            Vector3 pos = worldCamera.WorldToViewportPoint(indicator.raceCar.transform.position);
            float distance = Vector3.Distance(worldCamera.transform.position, indicator.raceCar.transform.position);

            // Viewport z is depth along the camera's view direction and is negative behind it.
            // Cars more than 5 units ahead, or at least maxDist away, get no indicator.
            if (distance < maxDist && pos.z <= 5f)
            {
                // Calculate alpha
                float distanceScale = Mathf.InverseLerp(maxDist, 0f, distance);
                // alpha is the smaller of two 0-1 ramps: closeness (1 at the camera, 0 at maxDist)
                // and depth (0 at z = -maxDist, 1 at z = 5). With maxDist 50, distance 10 and z
                // -10 these are 0.8 and 40/55 ≈ 0.73, so alpha ≈ 0.73.
                float behindScale = Mathf.InverseLerp(-maxDist, 5f, pos.z);
                float alpha = Mathf.Clamp01(Mathf.Min(distanceScale, behindScale));

                // remap screenspace into -1 to +1 around the center of the screen
                pos.x = pos.x * 2f - 1f;
                pos.y = pos.y * 2f - 1f;

                // calculate whether the car is behind the camera or offscreen
                bool isOffscreen = (Mathf.Abs(pos.x) > 1f || Mathf.Abs(pos.y) > 1f);
                bool isBehindCamera = pos.z < 0f;

                // calculate the screen-space location of the indicator
                if (isOffscreen || isBehindCamera)
                {
                    // Cars already inside the screen get no indicator. Points behind the camera
                    // project mirrored through the centre, so their coordinates are negated to put
                    // the arrow on the side where the car really is.
                    if (isBehindCamera)
                    {
                        pos.x = -pos.x;
                        pos.y = -pos.y;
                    }

                    // clamp indicator to screen sides
                    Vector3 screenSpacePos = pos;
                    // After clamping, y is pulled toward the bottom edge by the factor Clamp01(z *
                    // 5). That factor is 0 for any car behind the camera, so those arrows sit at y
                    // = -1, while a car 0.1 units ahead ends halfway between -1 and its clamped y.
                    screenSpacePos.x = Mathf.Clamp(screenSpacePos.x, -1f, 1f);
                    screenSpacePos.y = Mathf.Clamp(screenSpacePos.y, -1f, 1f);

                    // lock to center a bit as the car nears the camera i.e. is behind the camera
                    screenSpacePos.y = Mathf.Lerp(-1f, screenSpacePos.y, Mathf.Clamp01(pos.z * 5.0f));

                    // position the indicator
                    Vector2 indicatorPos = parentCanvasTransform.sizeDelta * 0.5f;
                    // Half the canvas size maps the -1..1 range onto the canvas; for example, a
                    // 1920-wide canvas and x = 1 give an x offset of 960.
                    Vector2 indicatorOffset = Vector3.zero;
                    indicatorOffset.x = indicatorPos.x * screenSpacePos.x;
                    indicatorOffset.y = indicatorPos.y * screenSpacePos.y;

                    // calculate indicator rotation
                    Vector2 indicatorVector = screenSpacePos.normalized;
                    // Raising each component to the fifth power keeps its sign but bends the angle
                    // toward the nearest axis: (0.8, 0.6) becomes about (0.33, 0.08), roughly 13
                    // degrees instead of 37. The z component included by normalisation scales x
                    // and y alike, so it doesn't change the angle.
                    indicatorVector.x = indicatorVector.x * indicatorVector.x * indicatorVector.x * indicatorVector.x * indicatorVector.x;
                    indicatorVector.y = indicatorVector.y * indicatorVector.y * indicatorVector.y * indicatorVector.y * indicatorVector.y;
                    float indicatorAngle = Mathf.Atan2(indicatorVector.y, indicatorVector.x) * Mathf.Rad2Deg + 90f;

                    // set indicator transformation
                    indicator.iconTransform.anchoredPosition = indicatorOffset;
                    indicator.iconTransform.localRotation = Quaternion.AngleAxis(indicatorAngle, Vector3.forward);
                    // Scale and opacity both come from settings curves sampled at the same alpha.
                    indicator.iconTransform.localScale = Vector3.one * TrailsSettings.chaseCameraUI.rearIndicatorScaleCurve.Evaluate(alpha) * TrailsSettings.chaseCameraUI.rearIndicatorScaleBoost;
                    indicator.icon.canvasGroup.alpha = TrailsSettings.chaseCameraUI.rearIndicatorAlphaCurve.Evaluate(alpha);

                    indicatorEnabled = true;
                }
            }
        }

        // update state
        if (indicatorEnabled != indicator.enabled)
        {
            // Cars that fail the distance, depth or offscreen tests, or whose car reference is
            // gone, end with indicatorEnabled false and are hidden here.
            indicator.enabled = indicatorEnabled;
            indicator.icon.gameObject.SetActive(indicatorEnabled);
        }
    }

    public override void updateLapUI()
    {
    }
}
