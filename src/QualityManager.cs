/*
 * Chooses one TrailsQualitySettings asset and applies its graphics tier, shader LOD and named
 * Unity quality level, then tells every registered BaseQualitySelector about the change. Update
 * runs the choice each frame: one of the six standalone assets, picked from the user's level and
 * whether more than one chase camera exists, unless debugOverrideQuality is set, in which case the
 * override wins. The other platform assets take effect here only through that override, which the
 * static Force methods set before forcing a reapply. The class also holds debug helpers:
 * frame-rate and vSync presets, toggles that switch scene objects or components by type or name
 * pattern, and a rolling 30-frame timing average. Most static helpers reach the scene object
 * through instance, so they need Start to have run first.
 */
using FluffyUnderware.Curvy;
using FluffyUnderware.Curvy.Controllers;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class QualityManager : MonoBehaviour
{
  /// <summary>
  /// Assigned in Start. The static Force and ForceRefresh methods dereference it, so calling them
  /// before any QualityManager has started throws a NullReferenceException.
  /// </summary>
  public static QualityManager instance;

  /// <summary>
  /// RefreshQuality picks among these six assets by selectedStandaloneQualityLevel and by
  /// fullscreen versus splitscreen.
  /// </summary>
  [Header("Standalone")]
  [FormerlySerializedAs("normalQuality")]
  public TrailsQualitySettings standaloneLooksTheBestQualityFullscreen;
  [FormerlySerializedAs("multiplayerQuality")]
  public TrailsQualitySettings standaloneLooksTheBestQualitySplitscreen;
  public TrailsQualitySettings standaloneBalancedQualityFullscreen;
  public TrailsQualitySettings standaloneBalancedQualitySplitscreen;
  public TrailsQualitySettings standaloneRunsTheBestQualityFullscreen;
  public TrailsQualitySettings standaloneRunsTheBestQualitySplitscreen;

  [Header("Switch")]
  [FormerlySerializedAs("switchQuality")]
  public TrailsQualitySettings switchDockedQualityFullscreen;
  public TrailsQualitySettings switchDockedQualitySplitscreen;
  public TrailsQualitySettings switchHandheldQualityFullscreen;
  public TrailsQualitySettings switchHandheldQualitySplitscreen;

  [Header("PS4")]
  [FormerlySerializedAs("ps4Quality")]
  public TrailsQualitySettings ps4QualityFullscreen;
  public TrailsQualitySettings ps4QualitySplitscreen;

  [Header("Xbox One")]
  [FormerlySerializedAs("xBoxOneQuality")]
  public TrailsQualitySettings xboxOneQualityFullscreen;
  public TrailsQualitySettings xboxOneQualitySplitscreen;

  [Header("Debug")]
  public TrailsQualitySettings debugOverrideQuality;
  public bool showFrameRate;
  /// <summary>
  /// prevTimeSinceStartup, sumFrameTime, nextFrameTimeSlot and frameTimes form a ring buffer of the
  /// last 30 frame durations. sumFrameTime is kept equal to the sum of the slots, and
  /// nextFrameTimeSlot points at the oldest sample, which is overwritten next.
  /// </summary>
  private float prevTimeSinceStartup;
  private float sumFrameTime;
  private int nextFrameTimeSlot;
  private float[] frameTimes = new float[30];
  /// <summary>
  /// Static list shared by every selector. Destroyed selectors compare equal to null and are
  /// squeezed out in Update.
  /// </summary>
  private static List<BaseQualitySelector> qualitySelectors = new List<BaseQualitySelector>();
  /// <summary>
  /// Null until the first RefreshQuality. A different asset from the one chosen here is what
  /// triggers ApplyNewQuality.
  /// </summary>
  public static TrailsQualitySettings currentQuality = null;
  /// <summary>
  /// Read on every Update, so a new value takes effect on the next frame without any explicit
  /// refresh.
  /// </summary>
  public static UserSelectedQualityLevel selectedStandaloneQualityLevel = UserSelectedQualityLevel.LooksTheBest;
  /// <summary>
  /// Each toggle flag records only how many times its Toggle method ran, odd or even. Objects
  /// loaded after a call are not touched until the method is called again.
  /// </summary>
  private static bool cosmeticsDisabled = false;
  private static bool uiDisabled = false;
  private static bool animatorsDisabled = false;
  private static bool raceCarCosmeticsDisabled = false;
  private static bool raceCarCosmeticsMagnetsDisabled = false;
  private static bool raceCarCosmeticsJetsDisabled = false;
  private static bool allBarriersDisabled = false;
  private static bool holoBarriersDisabled = false;
  private static bool smallSceneryObjectsDisabled = false;
  private static bool bigSceneryObjectsDisabled = false;
  private static bool paintGatesDisabled = false;
  private static bool lightsDisabled = false;
  private static bool terrainDisabled = false;
  private static bool flagsDisabled = false;
  private static bool trackSurfaceDisabled = false;
  private static bool splineControllersDisabled = false;

  /// <summary>
  /// Average milliseconds per frame over the 30 slots. Example: a sum of 0.5 s gives 1000 × 0.5 /
  /// 30 ≈ 16.7 ms. During the first 30 frames the unfilled slots are zero, so this reads low.
  /// </summary>
  public float avMspf
  {
    get
    {
      return (float) (1000.0 * this.sumFrameTime / this.frameTimes.Length);
    }
  }

  /// <summary>
  /// Frames per second over the window. Example: 30 / 0.5 s = 60. Before any sample is stored the
  /// sum is zero and the float division gives infinity.
  /// </summary>
  public float avFps
  {
    get
    {
      return this.frameTimes.Length / this.sumFrameTime;
    }
  }

  /// <summary>
  /// Selectors are not checked for duplicates, so registering twice means two notifications.
  /// OnQualityChanged is called here only if a quality is already applied. Selectors registered
  /// earlier get their first change call from ApplyNewQuality.
  /// </summary>
  public static void Register(BaseQualitySelector selector)
  {
    QualityManager.qualitySelectors.Add(selector);
    selector.OnQualityRegistered();
    if (!(QualityManager.currentQuality != null))
      return;
    selector.OnQualityChanged();
  }

  /// <summary>
  /// Reapplies even when the chosen asset is unchanged, which the per-frame refresh skips. Use it
  /// after editing the contents of the current asset.
  /// </summary>
  public static void ForceRefresh()
  {
    QualityManager.instance.RefreshQuality(true);
  }

  /// <summary>
  /// vSync is turned off first because Unity ignores targetFrameRate while vSyncCount is non-zero.
  /// The fixed physics step is set to 1/30 s, the same as in SetToFPS30.
  /// </summary>
  public static void SetToFPS15()
  {
    Debug.Log("Setting to FPS15");
    QualitySettings.vSyncCount = 0;
    Application.targetFrameRate = 15;
    Time.fixedDeltaTime = 0.0333333351f;
  }

  public static void SetToFPS30()
  {
    Debug.Log("Setting to FPS30");
    QualitySettings.vSyncCount = 0;
    Application.targetFrameRate = 30;
    Time.fixedDeltaTime = 0.0333333351f;
  }

  public static void SetToFPS60()
  {
    Debug.Log("Setting to FPS60");
    QualitySettings.vSyncCount = 0;
    Application.targetFrameRate = 60;
    Time.fixedDeltaTime = 1f / 60f;
  }

  /// <summary>
  /// Only the frame cap changes here. The physics step stays at 1/60 s, as in SetToFPS60.
  /// </summary>
  public static void SetToFPSFree()
  {
    Debug.Log("Setting to free FPS");
    QualitySettings.vSyncCount = 0;
    Application.targetFrameRate = 0;
    Time.fixedDeltaTime = 1f / 60f;
  }

  /// <summary>
  /// These three presets change only vSyncCount. With 1 or 2, Unity waits for every vertical blank
  /// or every second one, and targetFrameRate is ignored.
  /// </summary>
  public static void SetToVSync0()
  {
    Debug.Log("Setting to vSync 0");
    QualitySettings.vSyncCount = 0;
  }

  public static void SetToVSync1()
  {
    Debug.Log("Setting to vSync 1");
    QualitySettings.vSyncCount = 1;
  }

  public static void SetToVSync2()
  {
    Debug.Log("Setting to vSync 2");
    QualitySettings.vSyncCount = 2;
  }

  /// <summary>
  /// Each Force method stores an asset as the override and forces a reapply. The override then also
  /// wins on every later Update. A null field gives a null override, which falls back to the
  /// standalone choice.
  /// </summary>
  public static void ForceStandaloneLooksTheBestFullscreenQuality()
  {
    Debug.Log("Switching to Standalone Looks The Best Fullscreen quality");
    QualityManager.instance.debugOverrideQuality = QualityManager.instance.standaloneLooksTheBestQualityFullscreen;
    QualityManager.ForceRefresh();
  }

  public static void ForceStandaloneLooksTheBestSplitscreenQuality()
  {
    Debug.Log("Switching to Standalone Looks The Best Splitscreen quality");
    QualityManager.instance.debugOverrideQuality = QualityManager.instance.standaloneLooksTheBestQualitySplitscreen;
    QualityManager.ForceRefresh();
  }

  public static void ForceStandaloneBalancedFullscreenQuality()
  {
    Debug.Log("Switching to Standalone Balanced Fullscreen quality settings");
    QualityManager.instance.debugOverrideQuality = QualityManager.instance.standaloneBalancedQualityFullscreen;
    QualityManager.ForceRefresh();
  }

  public static void ForceStandaloneBalancedSplitscreenQuality()
  {
    Debug.Log("Switching to Standalone Balanced Splitscreen quality settings");
    QualityManager.instance.debugOverrideQuality = QualityManager.instance.standaloneBalancedQualitySplitscreen;
    QualityManager.ForceRefresh();
  }

  public static void ForceStandaloneRunsTheBestFullscreenQuality()
  {
    Debug.Log("Switching to Standalone Runs The Best Fullscreen quality");
    QualityManager.instance.debugOverrideQuality = QualityManager.instance.standaloneRunsTheBestQualityFullscreen;
    QualityManager.ForceRefresh();
  }

  public static void ForceStandaloneRunsTheBestSplitscreenQuality()
  {
    Debug.Log("Switching to Standalone Runs The Best Splitscreen quality");
    QualityManager.instance.debugOverrideQuality = QualityManager.instance.standaloneRunsTheBestQualitySplitscreen;
    QualityManager.ForceRefresh();
  }

  public static void ForceSwitchDockedFullscreenSettings()
  {
    Debug.Log("Switching to Switch Docked Fullscreen quality");
    QualityManager.instance.debugOverrideQuality = QualityManager.instance.switchDockedQualityFullscreen;
    QualityManager.ForceRefresh();
  }

  public static void ForceSwitchDockedSplitscreenSettings()
  {
    Debug.Log("Switching to Switch Docked Splitscreen quality");
    QualityManager.instance.debugOverrideQuality = QualityManager.instance.switchDockedQualitySplitscreen;
    QualityManager.ForceRefresh();
  }

  public static void ForceSwitchHandheldFullscreenSettings()
  {
    Debug.Log("Switching to Switch Handheld Fullscreen quality");
    QualityManager.instance.debugOverrideQuality = QualityManager.instance.switchHandheldQualityFullscreen;
    QualityManager.ForceRefresh();
  }

  public static void ForceSwitchHandheldSplitscreenSettings()
  {
    Debug.Log("Switching to Switch Handheld Splitscreen quality");
    QualityManager.instance.debugOverrideQuality = QualityManager.instance.switchHandheldQualitySplitscreen;
    QualityManager.ForceRefresh();
  }

  public static void ForcePS4FullscreenSettings()
  {
    Debug.Log("Switching to PS4 Fullscreen quality");
    QualityManager.instance.debugOverrideQuality = QualityManager.instance.ps4QualityFullscreen;
    QualityManager.ForceRefresh();
  }

  public static void ForcePS4SplitscreenSettings()
  {
    Debug.Log("Switching to PS4 Splitscreen quality");
    QualityManager.instance.debugOverrideQuality = QualityManager.instance.ps4QualitySplitscreen;
    QualityManager.ForceRefresh();
  }

  public static void ForceXboxOneFullscreenSettings()
  {
    Debug.Log("Switching to Xbox One Fullscreen quality");
    QualityManager.instance.debugOverrideQuality = QualityManager.instance.xboxOneQualityFullscreen;
    QualityManager.ForceRefresh();
  }

  public static void ForceXboxOneSplitscreenSettings()
  {
    Debug.Log("Switching to Xbox One Splitscreen quality");
    QualityManager.instance.debugOverrideQuality = QualityManager.instance.xboxOneQualitySplitscreen;
    QualityManager.ForceRefresh();
  }

  /// <summary>
  /// Passing null clears the override and reapplies the normal standalone choice at once.
  /// </summary>
  public static void ForceCustomSettings(TrailsQualitySettings settings)
  {
    QualityManager.instance.debugOverrideQuality = settings;
    QualityManager.ForceRefresh();
  }

  public static void ToggleFrameRate()
  {
    QualityManager.instance.showFrameRate = !QualityManager.instance.showFrameRate;
  }

  /// <summary>
  /// FXAA switches to TAA, and any other method switches to FXAA. The settings are read into a
  /// local, edited and assigned back so that the change reaches the profile asset.
  /// </summary>
  public static void ToggleAntiAliasingType()
  {
    foreach (PostProcessingController processingController in Object.FindObjectsOfType<PostProcessingController>())
    {
      AntialiasingModel.Settings settings = processingController.sourceProfileAsset.antialiasing.settings;
      settings.method = settings.method != AntialiasingModel.Method.Fxaa ? AntialiasingModel.Method.Fxaa : AntialiasingModel.Method.Taa;
      processingController.sourceProfileAsset.antialiasing.settings = settings;
      Debug.Log("Changed anti-aliasing method to " + processingController.sourceProfileAsset.antialiasing.settings.method.ToString());
    }
  }

  /// <summary>
  /// Every root object of each cosmetic scene named in the current track settings is activated or
  /// deactivated to match the flipped flag.
  /// </summary>
  public static void ToggleCosmeticsScenes()
  {
    QualityManager.cosmeticsDisabled = !QualityManager.cosmeticsDisabled;
    Debug.Log("Cosmetic scenes disabled: " + QualityManager.cosmeticsDisabled);
    using (List<string>.Enumerator sceneNameEnumerator = TrackContainer.instance.trackSettings.cosmeticScenes.ToList().GetEnumerator())
    {
      while (sceneNameEnumerator.MoveNext())
      {
        Scene sceneByName = SceneManager.GetSceneByName(sceneNameEnumerator.Current);
        using (IEnumerator<GameObject> rootObjectEnumerator = sceneByName.GetRootGameObjects().AsEnumerable<GameObject>().GetEnumerator())
        {
          while (rootObjectEnumerator.MoveNext())
            rootObjectEnumerator.Current.SetActive(!QualityManager.cosmeticsDisabled);
        }
      }
    }
  }

  /// <summary>
  /// Only the Canvas component is disabled, so the GameObjects stay active. GameObject.Find, which
  /// searches active objects only, can then find them again when toggling back. Canvases that are
  /// not found are skipped.
  /// </summary>
  public static void ToggleUI()
  {
    QualityManager.uiDisabled = !QualityManager.uiDisabled;
    Debug.Log("UI disabled: " + QualityManager.uiDisabled);
    GameObject frontendUICanvas = GameObject.Find("FrontendUICanvas");
    if (frontendUICanvas)
      frontendUICanvas.GetComponent<Canvas>().enabled = !QualityManager.uiDisabled;
    GameObject inGameUICanvas = GameObject.Find("InGameUICanvas");
    if (inGameUICanvas)
      inGameUICanvas.GetComponent<Canvas>().enabled = !QualityManager.uiDisabled;
    GameObject loadingUICanvas = GameObject.Find("LoadingUICanvas");
    if (loadingUICanvas)
      loadingUICanvas.GetComponent<Canvas>().enabled = !QualityManager.uiDisabled;
    GameObject sharedUICanvas = GameObject.Find("SharedUICanvas");
    if (sharedUICanvas)
      sharedUICanvas.GetComponent<Canvas>().enabled = !QualityManager.uiDisabled;
    foreach (ChaseCameraUI chaseCameraUi in Object.FindObjectsOfType<ChaseCameraUI>())
      chaseCameraUi.canvas.enabled = !QualityManager.uiDisabled;
  }

  /// <summary>
  /// FindObjectsOfType returns only components on active objects, so animators on inactive objects
  /// keep their state.
  /// </summary>
  public static void ToggleAllAnimators()
  {
    QualityManager.animatorsDisabled = !QualityManager.animatorsDisabled;
    Debug.Log("Animators disabled: " + QualityManager.animatorsDisabled);
    foreach (Behaviour behaviour in Object.FindObjectsOfType<Animator>())
      behaviour.enabled = !QualityManager.animatorsDisabled;
  }

  /// <summary>
  /// Needs RaceCarService.Instance to be available. Each car's whole cosmetics object is set active
  /// or inactive.
  /// </summary>
  public static void ToggleRaceCarCosmetics()
  {
    QualityManager.raceCarCosmeticsDisabled = !QualityManager.raceCarCosmeticsDisabled;
    Debug.Log("RaceCar cosmetics disabled: " + QualityManager.raceCarCosmeticsDisabled);
    foreach (RaceCar raceCar in RaceCarService.Instance.raceCars)
      raceCar.raceCarCosmetics.gameObject.SetActive(!QualityManager.raceCarCosmeticsDisabled);
  }

  /// <summary>
  /// Transform.Find looks for a child at that exact name. If a car's cosmetics has no "Magnets"
  /// child, Find returns null and the following .gameObject throws, so every car needs one.
  /// </summary>
  public static void ToggleRaceCarCosmeticsMagnets()
  {
    QualityManager.raceCarCosmeticsMagnetsDisabled = !QualityManager.raceCarCosmeticsMagnetsDisabled;
    Debug.Log("RaceCar magnets disabled: " + QualityManager.raceCarCosmeticsMagnetsDisabled);
    foreach (RaceCar raceCar in RaceCarService.Instance.raceCars)
      raceCar.raceCarCosmetics.transform.Find("Magnets").gameObject.SetActive(!QualityManager.raceCarCosmeticsMagnetsDisabled);
  }

  /// <summary>
  /// Same rule as the magnets toggle: each car's cosmetics must have a child named "RaceCarJets".
  /// </summary>
  public static void ToggleRaceCarCosmeticsJets()
  {
    QualityManager.raceCarCosmeticsJetsDisabled = !QualityManager.raceCarCosmeticsJetsDisabled;
    Debug.Log("RaceCar jets disabled: " + QualityManager.raceCarCosmeticsJetsDisabled);
    foreach (RaceCar raceCar in RaceCarService.Instance.raceCars)
      raceCar.raceCarCosmetics.transform.Find("RaceCarJets").gameObject.SetActive(!QualityManager.raceCarCosmeticsJetsDisabled);
  }

  /// <summary>
  /// Resources.FindObjectsOfTypeAll also returns inactive objects and project assets. The
  /// loaded-scene check keeps only scene objects, so a later call can find and reactivate objects
  /// an earlier call deactivated.
  /// </summary>
  public static void ToggleAllBarriers()
  {
    QualityManager.allBarriersDisabled = !QualityManager.allBarriersDisabled;
    Debug.Log("Barriers disabled: " + QualityManager.allBarriersDisabled);
    string[] namePatterns = new string[5]
    {
      "CosmeticsBarriers",
      "CosmeticBarriers",
      "CosmeticTrackJoins",
      "CosmeticDecorations",
      "CosmeticArrows"
    };
    foreach (Transform resource in Resources.FindObjectsOfTypeAll(typeof (Transform)))
    {
      // Matching is a case-sensitive substring test. The break means each object is set once even
      // when several patterns match its name.
      if (resource.gameObject.scene.IsValid() && resource.gameObject.scene.isLoaded)
      {
        foreach (string namePattern in namePatterns)
        {
          if (resource.gameObject.name.Contains(namePattern))
          {
            resource.gameObject.SetActive(!QualityManager.allBarriersDisabled);
            break;
          }
        }
      }
    }
  }

  /// <summary>
  /// Same scan as ToggleAllBarriers, with its own flag. An object whose name matches both lists
  /// ends up in the state set by whichever toggle ran last.
  /// </summary>
  public static void ToggleHoloBarriers()
  {
    QualityManager.holoBarriersDisabled = !QualityManager.holoBarriersDisabled;
    Debug.Log("Holo barriers disabled: " + QualityManager.holoBarriersDisabled);
    string[] namePatterns = new string[3]
    {
      "BarriersHolo",
      "HoloWall",
      "TrackHolo"
    };
    foreach (Transform resource in Resources.FindObjectsOfTypeAll(typeof (Transform)))
    {
      if (resource.gameObject.scene.IsValid() && resource.gameObject.scene.isLoaded)
      {
        foreach (string namePattern in namePatterns)
        {
          if (resource.gameObject.name.Contains(namePattern))
          {
            resource.gameObject.SetActive(!QualityManager.holoBarriersDisabled);
            break;
          }
        }
      }
    }
  }

  public static void ToggleSmallSceneryObjects()
  {
    QualityManager.smallSceneryObjectsDisabled = !QualityManager.smallSceneryObjectsDisabled;
    Debug.Log("Small scenery objects disabled: " + QualityManager.smallSceneryObjectsDisabled);
    // "Signs" is in both this list and the big-scenery list, so objects with that in their name
    // follow whichever of the two toggles ran last. Short patterns such as "Water" also match
    // longer names like "Waterfall".
    string[] namePatterns = new string[19]
    {
      "Rocks",
      "Boulders",
      "Foliage",
      "Waterfall",
      "Water",
      "Particles",
      "Lamps",
      "Holograms",
      "HexIsland",
      "Parasols",
      "Signs",
      "Billboard",
      "Grass",
      "Splitter",
      "SidePole",
      "Decals",
      "Spotlight",
      "barrierSplit",
      "pipes"
    };
    foreach (Transform resource in Resources.FindObjectsOfTypeAll(typeof (Transform)))
    {
      if (resource.gameObject.scene.IsValid() && resource.gameObject.scene.isLoaded)
      {
        foreach (string namePattern in namePatterns)
        {
          if (resource.gameObject.name.Contains(namePattern))
          {
            resource.gameObject.SetActive(!QualityManager.smallSceneryObjectsDisabled);
            break;
          }
        }
      }
    }
  }

  public static void ToggleBigSceneryObjects()
  {
    QualityManager.bigSceneryObjectsDisabled = !QualityManager.bigSceneryObjectsDisabled;
    Debug.Log("Big scenery objects disabled: " + QualityManager.bigSceneryObjectsDisabled);
    // Substring matching makes broad patterns such as "Arch" or "Posts" catch any name that
    // contains them.
    string[] namePatterns = new string[23]
    {
      "Goliath",
      "Cogs",
      "Cranes",
      "Obstruction",
      "StartLine",
      "AdvertBlock",
      "speaker",
      "Arch",
      "Trees",
      "Palms",
      "Slabs",
      "Signs",
      "Pillar",
      "Colosseum",
      "Posts",
      "Building",
      "Bridge",
      "SmogLayer",
      "CityBelow",
      "SkyRail",
      "Debris",
      "Orbs",
      "HugeDome"
    };
    foreach (Transform resource in Resources.FindObjectsOfTypeAll(typeof (Transform)))
    {
      if (resource.gameObject.scene.IsValid() && resource.gameObject.scene.isLoaded)
      {
        foreach (string namePattern in namePatterns)
        {
          if (resource.gameObject.name.Contains(namePattern))
          {
            resource.gameObject.SetActive(!QualityManager.bigSceneryObjectsDisabled);
            break;
          }
        }
      }
    }
  }

  public static void TogglePaintGates()
  {
    QualityManager.paintGatesDisabled = !QualityManager.paintGatesDisabled;
    Debug.Log("Paint gates disabled: " + QualityManager.paintGatesDisabled);
    // Only the mesh renderers are switched, so the gates stay active and their other components
    // keep running. GetComponentsInChildren here skips inactive children.
    foreach (PaintGate paintGate in Object.FindObjectsOfType<PaintGate>())
    {
      foreach (Renderer meshRenderer in paintGate.GetComponentsInChildren<MeshRenderer>())
        meshRenderer.enabled = !QualityManager.paintGatesDisabled;
    }
  }

  public static void ToggleLights()
  {
    QualityManager.lightsDisabled = !QualityManager.lightsDisabled;
    Debug.Log("Lights disabled: " + QualityManager.lightsDisabled);
    foreach (Behaviour behaviour in Object.FindObjectsOfType<Light>())
      behaviour.enabled = !QualityManager.lightsDisabled;
  }

  /// <summary>
  /// Any scene object whose name contains "Terrain" is switched, including child objects with that
  /// text in their names.
  /// </summary>
  public static void ToggleTerrain()
  {
    QualityManager.terrainDisabled = !QualityManager.terrainDisabled;
    Debug.Log("Terrain disabled: " + QualityManager.terrainDisabled);
    string[] namePatterns = new string[1]{ "Terrain" };
    foreach (Transform resource in Resources.FindObjectsOfTypeAll(typeof (Transform)))
    {
      if (resource.gameObject.scene.IsValid() && resource.gameObject.scene.isLoaded)
      {
        foreach (string namePattern in namePatterns)
        {
          if (resource.gameObject.name.Contains(namePattern))
          {
            resource.gameObject.SetActive(!QualityManager.terrainDisabled);
            break;
          }
        }
      }
    }
  }

  public static void ToggleFlags()
  {
    QualityManager.flagsDisabled = !QualityManager.flagsDisabled;
    Debug.Log("Flags disabled: " + QualityManager.flagsDisabled);
    string[] namePatterns = new string[1]{ "Flags" };
    foreach (Transform resource in Resources.FindObjectsOfTypeAll(typeof (Transform)))
    {
      if (resource.gameObject.scene.IsValid() && resource.gameObject.scene.isLoaded)
      {
        foreach (string namePattern in namePatterns)
        {
          if (resource.gameObject.name.Contains(namePattern))
          {
            resource.gameObject.SetActive(!QualityManager.flagsDisabled);
            break;
          }
        }
      }
    }
  }

  /// <summary>
  /// Needs a TrackSurfaceHexManager in the scene. FindObjectOfType returns null otherwise, and the
  /// call then throws. Unlike the other toggles, this one logs nothing.
  /// </summary>
  public static void ToggleTrackSurface()
  {
    QualityManager.trackSurfaceDisabled = !QualityManager.trackSurfaceDisabled;
    foreach (Renderer meshRenderer in Object.FindObjectOfType<TrackSurfaceHexManager>().transform.GetComponentsInChildren<MeshRenderer>())
      meshRenderer.enabled = !QualityManager.trackSurfaceDisabled;
  }

  /// <summary>
  /// Enables or disables every active Curvy SplineController.
  /// </summary>
  public static void ToggleSplineControllers()
  {
    QualityManager.splineControllersDisabled = !QualityManager.splineControllersDisabled;
    foreach (Behaviour behaviour in Object.FindObjectsOfType<SplineController>())
      behaviour.enabled = !QualityManager.splineControllersDisabled;
  }

  /// <summary>
  /// Sets an absolute state from args.isEnabled rather than flipping one. It does nothing for null
  /// args or an empty pattern. Matching ignores case because both the name and the pattern are
  /// lowered, so "rock" matches "Rocks_01".
  /// </summary>
  public static void ToggleObjectsByName(QualityManager.ToggleByNameArgs args)
  {
    if (args == null || string.IsNullOrEmpty(args.objectSearchPattern))
      return;
    if (args.isEnabled)
      Debug.Log("Enabling all objects with a name that contains: " + args.objectSearchPattern);
    else
      Debug.Log("Disabling all objects with a name that contains: " + args.objectSearchPattern);
    string lowerSearchPattern = args.objectSearchPattern.ToLower();
    foreach (Transform resource in Resources.FindObjectsOfTypeAll(typeof (Transform)))
    {
      if (resource.gameObject.scene.IsValid() && resource.gameObject.scene.isLoaded && resource.gameObject.name.ToLower().Contains(lowerSearchPattern))
      {
        Debug.Log((args.isEnabled ? "Enabling " : "Disabling ") + resource.gameObject.name);
        resource.gameObject.SetActive(args.isEnabled);
      }
    }
  }

  /// <summary>
  /// Only Behaviour components are switched, since only they have enabled. Renderers and colliders
  /// are not affected. The object filter is optional and case-sensitive, while the component test
  /// matches against the full type name.
  /// </summary>
  public static void ToggleComponentsByName(QualityManager.ToggleByNameArgs args)
  {
    if (args == null || string.IsNullOrEmpty(args.componentSearchPattern))
      return;
    if (args.isEnabled)
      Debug.Log("Enabling all components with a name that contains: " + args.componentSearchPattern);
    else
      Debug.Log("Disabling all components with a name that contains: " + args.componentSearchPattern);
    foreach (Transform resource in Resources.FindObjectsOfTypeAll(typeof (Transform)))
    {
      if (resource.gameObject.scene.IsValid() && resource.gameObject.scene.isLoaded && (string.IsNullOrEmpty(args.objectSearchPattern) || resource.gameObject.name.Contains(args.objectSearchPattern)))
      {
        foreach (Behaviour component in resource.gameObject.GetComponents<Behaviour>())
        {
          // GetType().ToString() includes the namespace. For example, a SplineController yields
          // "FluffyUnderware.Curvy.Controllers.SplineController", so the pattern "Curvy" also
          // matches it.
          string typeName = component.GetType().ToString();
          if (typeName.Contains(args.componentSearchPattern))
          {
            Debug.Log((args.isEnabled ? "Enabling " : "Disabling ") + typeName + " on " + resource.gameObject.name);
            component.enabled = args.isEnabled;
          }
        }
      }
    }
  }

  /// <summary>
  /// Applies the first quality at once and seeds the timer, so the first frame sample measures from
  /// Start rather than from application start.
  /// </summary>
  private void Start()
  {
    QualityManager.instance = this;
    this.RefreshQuality();
    this.prevTimeSinceStartup = Time.realtimeSinceStartup;
  }

  /// <summary>
  /// The sample leaving the window is subtracted before its slot is overwritten and the new one
  /// added, which keeps the sum correct without summing all 30. Unscaled realtime is used, so time
  /// scale does not affect the figures.
  /// </summary>
  private void UpdateFrameRate()
  {
    float realtimeSinceStartup = Time.realtimeSinceStartup;
    this.sumFrameTime -= this.frameTimes[this.nextFrameTimeSlot];
    this.frameTimes[this.nextFrameTimeSlot] = realtimeSinceStartup - this.prevTimeSinceStartup;
    this.prevTimeSinceStartup = Time.realtimeSinceStartup;
    this.sumFrameTime += this.frameTimes[this.nextFrameTimeSlot];
    this.nextFrameTimeSlot = (this.nextFrameTimeSlot + 1) % this.frameTimes.Length;
  }

  /// <summary>
  /// The refresh runs every frame but only applies when the chosen asset changes. For example, it
  /// applies when a second chase camera appears and the splitscreen asset is selected.
  /// </summary>
  private void Update()
  {
    this.UpdateFrameRate();
    this.RefreshQuality();
    // Compacts the list in place and keeps the order. Example: [A, null, B] copies A to 0 and B to
    // 1, then removes the one slot from index 2.
    int readIndex = 0;
    int writeIndex = 0;
    for (; readIndex < QualityManager.qualitySelectors.Count; ++readIndex)
    {
      if (QualityManager.qualitySelectors[readIndex] != null)
      {
        QualityManager.qualitySelectors[writeIndex] = QualityManager.qualitySelectors[readIndex];
        ++writeIndex;
      }
    }
    if (writeIndex == QualityManager.qualitySelectors.Count)
      return;
    QualityManager.qualitySelectors.RemoveRange(writeIndex, QualityManager.qualitySelectors.Count - writeIndex);
  }

  private void OnGUI()
  {
  }

  /// <summary>
  /// Exact, case-sensitive linear search of Unity's quality level names. If no name matches it
  /// throws, so ApplyNewQuality stops before notifying selectors, with the tier and LOD already
  /// set.
  /// </summary>
  private void SetUnityQuality(string name)
  {
    for (int qualityLevel = 0; qualityLevel < QualitySettings.names.Length; ++qualityLevel)
    {
      if (QualitySettings.names[qualityLevel] == name)
      {
        QualitySettings.SetQualityLevel(qualityLevel);
        return;
      }
    }
    throw new System.Exception("Invalid quality name");
  }

  /// <summary>
  /// Splitscreen means more than one chase camera. A null list counts as fullscreen. Unknown enum
  /// values fall to the default branch, which is LooksTheBest.
  /// </summary>
  private void RefreshQuality(bool force = false)
  {
    TrailsQualitySettings qualitySettings;
    bool isSplitscreen = ChaseCamera.chaseCameras != null && ChaseCamera.chaseCameras.Count > 1;
    switch (QualityManager.selectedStandaloneQualityLevel)
    {
      case UserSelectedQualityLevel.LooksTheBest:
      default:
        qualitySettings = isSplitscreen ? this.standaloneLooksTheBestQualitySplitscreen : this.standaloneLooksTheBestQualityFullscreen;
        break;
      case UserSelectedQualityLevel.Balanced:
        qualitySettings = isSplitscreen ? this.standaloneBalancedQualitySplitscreen : this.standaloneBalancedQualityFullscreen;
        break;
      case UserSelectedQualityLevel.RunsTheBest:
        qualitySettings = isSplitscreen ? this.standaloneRunsTheBestQualitySplitscreen : this.standaloneRunsTheBestQualityFullscreen;
        break;
    }
    if (this.debugOverrideQuality != null)
      qualitySettings = this.debugOverrideQuality;
    // The same asset without force is skipped, so edits to that asset's fields need ForceRefresh.
    // currentQuality is updated before applying, so a throw in ApplyNewQuality is not retried on
    // later frames.
    if (!(qualitySettings != QualityManager.currentQuality) && !force)
      return;
    QualityManager.currentQuality = qualitySettings;
    this.ApplyNewQuality();
  }

  /// <summary>
  /// The log shows the new asset name but the previous Unity level, tier and LOD, because it runs
  /// before they are changed. A null chosen asset would throw here on .name.
  /// </summary>
  private void ApplyNewQuality()
  {
    Debug.LogFormat("Updating quality level to {0} (name={1}, tier={2}, lod={3})", QualityManager.currentQuality.name, QualitySettings.names[QualitySettings.GetQualityLevel()], Graphics.activeTier, Shader.globalMaximumLOD);
    Graphics.activeTier = QualityManager.currentQuality.graphicsTier;
    Shader.globalMaximumLOD = QualityManager.currentQuality.shaderLod;
    this.SetUnityQuality(QualityManager.currentQuality.qualityName);
    // Null entries are skipped because destroyed selectors stay in the list until the next Update
    // compacts it.
    for (int index = 0; index < QualityManager.qualitySelectors.Count; ++index)
    {
      if (QualityManager.qualitySelectors[index] != null)
        QualityManager.qualitySelectors[index].OnQualityChanged();
    }
  }

  /// <summary>
  /// Carries the arguments for ToggleObjectsByName and ToggleComponentsByName. objectSearchPattern
  /// is the required, case-insensitive pattern in the first method and an optional, case-sensitive
  /// filter in the second.
  /// </summary>
  [System.Serializable]
  public class ToggleByNameArgs
  {
    public string objectSearchPattern;
    public string componentSearchPattern;
    public bool isEnabled;
  }
}
