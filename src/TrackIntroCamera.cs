/*
 * A camera that is visible only in the intro, pre-race, post-race and results game states. It
 * keeps one static instance and toggles its own GameObject whenever the global game state changes.
 * It reapplies the chase camera's per-layer cull distances each time quality is registered or
 * changed. CreateIntroCamera instantiates it from the prefab once and gives it the track's intro
 * animation controller.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class TrackIntroCamera : BaseQualitySelector {
  public Animator animator;
  public Camera cameraRef;

  public static TrackIntroCamera instance { get; set; }

  public override void OnQualityRegistered() {
    setupLayerCullDistances();
  }

  public override void OnQualityChanged() {
    setupLayerCullDistances();
  }

  void Awake() {
    instance = this;
    // The listener is added in Awake rather than OnEnable, so it stays registered while the object
    // is inactive and can switch the object back on.
    GlobalGameState.OnStateChanged.AddListener(OnGlobalStateDidChange);
  }

  void OnDestroy() {
    GlobalGameState.OnStateChanged.RemoveListener(OnGlobalStateDidChange);
    // The static reference is cleared only if it still points to this object.
    if (instance == this) {
      instance = null;
    }
  }

  void OnEnable() {
    UpdateVisibility();
  }

  public static void CreateIntroCamera() {
    // While an instance exists, calling this creates nothing.
    if (instance != null) {
      return;
    }
    var prefab = TrailsSettings.chaseCamera.trackIntroCameraPrefab;
    var introCameraObj = Object.Instantiate(prefab);
    introCameraObj.name = prefab.name;
    SceneManager.MoveGameObjectToScene(instance.gameObject, LoadingController.dynamicObjectsScene);
    introCameraObj.animator.runtimeAnimatorController = TrackContainer.instance.trackIntroAnimationController;
    introCameraObj.setupLayerCullDistances();
  }

  void setupLayerCullDistances() {
    cameraRef.layerCullDistances = ChaseCamera.getLayerCulling();
  }

  void OnGlobalStateDidChange() {
    UpdateVisibility();
  }

  void UpdateVisibility() {
    var shouldBeActive =
          GlobalGameState.current == GameState.RacingTrackIntro
          || GlobalGameState.current == GameState.TournamentPreRaceDialogue
          || GlobalGameState.current == GameState.TournamentPreRaceTarget
          || GlobalGameState.current == GameState.RacingTeamIntro
          || GlobalGameState.current == GameState.TournamentPostRaceTarget
          || GlobalGameState.current == GameState.RaceResults
          || GlobalGameState.current == GameState.RaceFinished
          || GlobalGameState.current == GameState.TournamentPostRaceDialogue
          || GlobalGameState.current == GameState.LevelUpScreen;
    // Any state not listed here deactivates the camera object.
    gameObject.SetActive(shouldBeActive);
  }
}
