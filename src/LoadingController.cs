/*
 * Runs every scene and asset-bundle transition in the game as one coroutine pipeline that is
 * triggered by global game-state changes. OnGlobalStateDidChange starts StartNewLoadingFlow for
 * each loading trigger state. That flow runs fixed stages in order: tear down loaded components
 * and race objects, load persistent bundles, gather the target scenes and bundles for frontend or
 * backend, unload whatever is no longer wanted, load new bundles and scenes, spawn AI player
 * controllers and race cars, then notify ILoadingEvents components and move the game state on.
 * Each stage checks the static isCurrentlyLoading flag, and cancelLoading stops the flow by
 * clearing that flag and stopping this component's coroutines. The static lists and dictionary of
 * loaded scenes, components and bundles carry what is loaded from one flow to the next, and the
 * manifest from the platform bundle decides which bundle dependencies are loaded and kept.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using FluffyUnderware.Curvy;
using FluffyUnderware.Curvy.Generator;
using FluffyUnderware.DevTools;
using Calnelia;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Only one of these components may sit on a GameObject, and other code reaches it through the
/// static instance property. Awake calls DontDestroyOnLoad on it, so the coroutines it hosts keep
/// running while the scenes around it are unloaded.
/// </summary>
[DisallowMultipleComponent]
public class LoadingController : MonoBehaviour
{
    /// <summary>
    /// doLoadingError shows these values to the player by inserting the enum name into a localised
    /// message. Within this class only CouldNotLoadTrackContainer and RaceCarsDidNotLoad are
    /// raised.
    /// </summary>
    public enum LoadingError
    {
        CouldNotLoadScene,
        StallDuringObjectUnload,
        StallDuringSceneLoad,
        StallDuringClientSync,
        CouldNotLoadActiveScene,
        CouldNotLoadTrackContainer,
        ServersDidNotSpawn,
        RaceCarsDidNotLoad,
        RaceCarsDidNotSpawn,
    }
    
    /// <summary>
    /// GatherAssetsToLoad rebuilds this list on every flow. It holds the track's bundle names plus
    /// fixed UI texture bundles, and DoAssetBundleUnloading lowercases the names before comparing
    /// them with the dictionary keys.
    /// </summary>
    static List<String> assetBundlesToLoad = new List<string>();
    /// <summary>
    /// Holds the persistent scene names followed by the target track's scenes. DoSceneUnloading
    /// keeps any open scene named here, and DoSceneLoading loads only the names that are not
    /// already open.
    /// </summary>
    static List<String> scenesToLoad = new List<string>();
    /// <summary>
    /// FinishLoading adds a component right after calling its OnLoaded, and CleanupExistingState
    /// removes it right after calling its OnUnload. Together they keep each ILoadingEvents
    /// component to one OnUnload for each OnLoaded.
    /// </summary>
    public static List<Component> loadedComponents = new List<Component>();  // Keep track of which components are currently loaded, so we can group load/unload events
    /// <summary>
    /// Holds scenes loaded through loadNextScene or registered by AddOpenScenesToLoadedCache.
    /// DoSceneUnloading only unloads scenes in this list, so other open scenes stay loaded. The
    /// exception is the dynamic objects scene, which is unloaded separately.
    /// </summary>
    public static List<Scene> loadedScenes = new List<Scene>();
    /// <summary>
    /// Keys are lowercased bundle names. The dictionary is created only in Awake when the
    /// AssetBundles folder exists, so it stays null in scene-by-name mode, and the bundle stages
    /// check isUsingAssetBundles before using it.
    /// </summary>
    public static Dictionary<string, AssetBundle> loadedAssetBundles;

    /// <summary>
    /// These names are always put at the front of scenesToLoad, so once they are open they stay
    /// open across every transition, and DoSceneLoading skips them as already open.
    /// </summary>
    public static string[] persistentSceneNames = {
        "Start",
        "PersistentObjects",
        "PlatformService",
        "TrailsSettings",
        "Controllers",
        "SharedUI",
        "LoadingUI",
        "RaceCarPrefabs"
    };

    /// <summary>
    /// Loaded at the start of every flow; bundles already loaded return at once from
    /// LoadAssetBundle. DoAssetBundleUnloading never unloads these bundles or any bundle the
    /// manifest lists as one of their dependencies, and it lowercases the names before comparing
    /// them.
    /// </summary>
    public static string[] persistentAssetBundles = {
        "scenes/controllers",
        "scenes/persistentobjects",
        "scenes/platformservice",
        "scenes/trailssettings",
        "scenes/racecarprefabs",
        "general",
        "scenes/ui/frontendui",
        "scenes/ui/ingameui",
        "scenes/ui/loadingui",
        "scenes/ui/sharedui",
        "animations/cameras",
        "animations/chasecameraui",
        "animations/frontendui",
        "animations/gameplayelements",
        "animations/ingameui",
        "animations/sharedui",
        "uitextures/loading",
        "uitextures/shared",
        "uitextures/ingame",
        "textures/gameplayelements",
        "textures/particles",
        "textures/scenery",
        "textures/speedlines",
        "textures/track",
        "textures/trackelements",
        "textures/trackracification",
        "characters/boo",
        "characters/empress",
        "characters/galaxos",
        "characters/jetstream",
        "characters/kiara",
        "characters/lucas",
        "characters/sid",
        "characters/volta",
        "materials/frontend",
        "materials/gameplayelements",
        "materials/particles",
        "materials/racification",
        "materials/scenery",
        "materials/speedtree",
        "materials/track",
        "materials/trackelements",
        "materials/ui",
        "materials/water",
        "racecars/arrow",
        "racecars/buggy",
        "racecars/caddie",
        "racecars/hotrod",
        "racecars/muscle",
        "racecars/pickup",
        "racecars/regal",
        "racecars/shared",
        "racecars/speedster",
        "meshes/environment",
        "meshes/gameplayelements",
        "meshes/obstructions",
        "meshes/racification",
        "meshes/startingline",
        "meshes/universal",
        "prefabs/audio",
        "prefabs/cameras",
        "prefabs/frontendui",
        "prefabs/gameplayelements",
        "prefabs/ingameui",
        "prefabs/networking",
        "prefabs/probes",
        "prefabs/sharedui",
        "effects/car",
        "effects/collision",
        "effects/default",
        "effects/environment",
        "effects/racetrack",
        "effects/ui",
        "settings/characterprofiles",
        "settings/chasecameras",
        "settings/general",
        "settings/music",
        "settings/narrativeprofiles",
        "settings/quality",
        "settings/racecar",
        "settings/racecarprofiles",
        "settings/racemodes",
        "settings/system",
        "settings/teamprofiles",
        "settings/tournamentchapters",
        "settings/tracks",
    };

    /// <summary>
    /// Name of the scene created at runtime in DoSceneLoading. DoSceneUnloading unloads it first on
    /// each flow, and DoSceneLoading creates it again when the stored handle is no longer valid.
    /// </summary>
    private const string cDynamicObjectsSceneName = "DynamicObjects";
    /// <summary>
    /// disableCurvyComponents leaves only CurvyController components with this tag enabled and
    /// disables every other one it finds.
    /// </summary>
    private const string cRuntimeControllerTag = "RuntimeControllers";

    /// <summary>
    /// The gather methods set this to the target track's lighting scene, and DoSceneLoading makes
    /// that scene the active one once the scenes are loaded.
    /// </summary>
    private static string activeSceneName = string.Empty;

    static LoadingController _instance;
    public static LoadingController instance
    {
        get
        {
            // If no instance exists yet, a new GameObject carrying this component is created.
            // Awake runs as part of that creation, so the bundle mode is decided before the getter
            // returns.
            if (_instance == null)
            {
                _instance = new GameObject("LoadingController", typeof(LoadingController)).GetComponent<LoadingController>();
            }
            return _instance;
        }
    }
    
    /// <summary>
    /// Set at the start of StartNewLoadingFlow and cleared at its end or by cancelLoading. Every
    /// stage returns at once while it is false, and AdvanceToPostLoadingState does nothing without
    /// it.
    /// </summary>
    public static bool isCurrentlyLoading;
    /// <summary>
    /// DoRaceLoadingSetup recomputes these destination flags from the current game state.
    /// isLoadingToBackend is set exactly when none of the six frontend flags is.
    /// </summary>
    public static bool isLoadingToBackend { get; private set; }
    public static bool isUnloadingToJoinRemoteSessionScreen { get; private set; }
    public static bool isUnloadingToLobby { get; private set; }
    public static bool isUnloadingToMainMenu { get; private set; }
    public static bool isUnloadingToTournamentSelect { get; private set; }
    public static bool isUnloadingToCustomRace { get; private set; }
    public static bool isLoadingToTitleScreen { get; private set; }
    
    /// <summary>
    /// Scene created at runtime for objects spawned during a session; DoSceneLoading waits one
    /// frame after creating it before going on.
    /// </summary>
    public static Scene dynamicObjectsScene;

    private void Awake()
    {
        // Asset bundle mode is decided once, from whether StreamingAssets contains an AssetBundles
        // folder. Without that folder, scenes load by name from the build and the bundle stages
        // return at once.
        DontDestroyOnLoad(this);
        string AssetBundlesPath = Application.streamingAssetsPath + "/AssetBundles";
        isUsingAssetBundles = Directory.Exists(AssetBundlesPath);
        if (isUsingAssetBundles)
        {
            loadedAssetBundles = new Dictionary<string, AssetBundle>();
        }
        Debug.Log("Using Asset Bundles: " + isUsingAssetBundles);
    }
    
    /// <summary>
    /// Other code must call this once PlatformService.networking exists, because this method
    /// dereferences it. The global state listener is also added here, so no loading flow starts
    /// before this call.
    /// </summary>
    public void StartListening()
    {
        // Listen for disconnection (or being kicked) from the network
        PlatformService.networking.OnDisconnectedFromNetwork.AddListener(OnDisconnectedFromNetwork);
        PlatformService.networking.OnDisconnectedFromGame.AddListener(OnDidLeaveGame);
        GlobalGameState.OnStateChanged.AddListener(OnGlobalStateDidChange);
    }

    public void OnDisable()
    {
        // The network listeners are removed only while PlatformService is initialised, but the
        // game-state listener is always removed.
        if (PlatformService.isInitialized)
        {
            PlatformService.networking.OnDisconnectedFromNetwork.RemoveListener(OnDisconnectedFromNetwork);
            PlatformService.networking.OnDisconnectedFromGame.RemoveListener(OnDidLeaveGame);
        }
        GlobalGameState.OnStateChanged.RemoveListener(OnGlobalStateDidChange);
    }

    public void OnDestroy()
    {
        // Puts the arrow barrier materials back to their forward-mode scroll values, undoing any
        // negation applied for reverse mode.
        resetMirrorOrReverseModeAssetsToNormal();
    }

    public static bool isUsingAssetBundles { get; private set; }

    public static AssetBundleManifest mainManifest { get; private set; }

    void OnGlobalStateDidChange()
    {
        // Watch for various loading triggers - which trigger us to run the load/unload logic
        switch (GlobalGameState.current)
        {
            case GameState.StartupStartLoadingToFirstScreen:
            case GameState.LoadingStartLoadingToBackend:
            case GameState.LoadingToNextTournamentTrack:
            case GameState.LoadingStartUnloadingToJoinRemoteSessionScreen:
            case GameState.LoadingStartUnloadingToCustomRace:
            case GameState.LoadingStartUnloadingToLobby:
            case GameState.LoadingStartUnloadingToMainMenu:
            case GameState.LoadingStartUnloadingToTournamentSelect:
            case GameState.LoadingStartUnloadingToTitleScreen:
                Debug.Log("Starting loading flow...");
                StartCoroutine(StartNewLoadingFlow());
                break;
        }
    }

    public void doLoadingError(LoadingError error)
    {
        // Stops the current flow and drops any network connection. It then shows a localised alert
        // whose {ERRORMESSAGE} placeholder becomes the enum name, such as
        // "CouldNotLoadTrackContainer". Dismissing the alert calls goBackToMainMenu, which starts
        // a fresh unload to the main menu.
        cancelLoading();
        if (PlatformService.networking.IsConnectedToNetwork)
        {
            PlatformService.networking.DisconnectFromNetwork();
        }
        string errorMessage = StringUtility.getLocalisedString("Alert_LoadingError").Replace("{ERRORMESSAGE}", error.ToString());
        string closeText = StringUtility.getLocalisedString("General_Ok");
        AlertScreen.showAlertScreen(errorMessage, closeText, goBackToMainMenu);
    }

    private static void goBackToMainMenu()
    {
        GlobalGameState.ChangeState(GameState.LoadingStartUnloadingToMainMenu);
    }

    private void loadNextScene(string sceneToLoad)
    {
        Debug.Log("Loading new scene: " + sceneToLoad);
        // An additive LoadScene finishes in a later frame. The handle found by name is recorded in
        // loadedScenes anyway, so DoSceneUnloading can later recognise the scene as one this class
        // loaded.
        SceneManager.LoadScene(sceneToLoad, LoadSceneMode.Additive);
        Scene loadedScene = SceneManager.GetSceneByName(sceneToLoad);
        loadedScenes.Add(loadedScene);
    }

    public void cancelLoading()
    {
        // StopAllCoroutines stops every coroutine started on this component, including nested
        // stages and bundle loads. Clearing the flag also makes any remaining stage or
        // AdvanceToPostLoadingState do nothing.
        isCurrentlyLoading = false;
        Application.backgroundLoadingPriority = ThreadPriority.Low;
        StopAllCoroutines();
    }

    /* LOADING FLOW */

    IEnumerator StartNewLoadingFlow()
    {
        // The flag is set before the 1.5 second pause and must still be true when the stages and
        // AdvanceToPostLoadingState run.
        isCurrentlyLoading = true;
        yield return new WaitForSeconds(1.5f);

        // Max priority to prioritise loading speed
        Application.backgroundLoadingPriority = ThreadPriority.High;


        // Run the loading process
        yield return StartCoroutine(CleanupExistingState());
        // Persistent bundles load before gathering because gathering reads TrailsSettings, and
        // TrailsSettings.instance.DoSetup runs at the end of that stage.
        yield return StartCoroutine(LoadPersistentAssetBundles());
        yield return StartCoroutine(GatherAssetsToLoad());
        // Scenes unload before bundles, because Unload(true) also destroys objects loaded from a
        // bundle, which an open scene would otherwise lose. Both unloads finish before anything
        // new is loaded.
        yield return StartCoroutine(DoSceneUnloading());
        yield return StartCoroutine(DoAssetBundleUnloading());
        // Bundles load before scenes, because a scene stored in a bundle can only be loaded by
        // name once its bundle is loaded.
        yield return StartCoroutine(DoAssetBundleLoading());
        yield return StartCoroutine(DoSceneLoading());
        // Race setup needs the track scenes in place, since it waits for TrackContainer.instance
        // before spawning anything.
        yield return StartCoroutine(DoRaceLoadingSetup());
        yield return StartCoroutine(FinishLoading());

        // Reset priority now loading is complete
        Application.backgroundLoadingPriority = ThreadPriority.Low;


        // We are officially done loading now
        AdvanceToPostLoadingState();
        // Cleared only after advancing, because AdvanceToPostLoadingState returns early when the
        // flag is false.
        isCurrentlyLoading = false;
    }

    IEnumerator CleanupExistingState()
    {
        // Tears down what the previous screen or race left behind, choosing the steps by the
        // trigger state that started the flow.
        if (!isCurrentlyLoading) { yield break; }
        Debug.Log("Cleaning up existing state...");

        // First unload any components that register OnUnload (must be before racing ends)
        List<Component> allComponentsInScene = FindObjectsOfTypeAll<Component>(true);
        for (int i = 0; i < allComponentsInScene.Count; i++)
        {
            Component componentInScene = allComponentsInScene[i];
            if (componentInScene is ILoadingEvents && loadedComponents.Contains(componentInScene))
            {
                (componentInScene as ILoadingEvents).OnUnload();
                loadedComponents.Remove(componentInScene);
            }
        }

        switch (GlobalGameState.current)
        {
            case GameState.LoadingStartLoadingToBackend:
                // Unload start scene cleanly
                AnalyticsManager.LogFrontendFinished();
                // Moving from the frontend into a race disables each active frontend world camera.
                FrontendWorldCamera[] cameras = FindObjectsOfType<FrontendWorldCamera>();
                for (int i = 0; i < cameras.Length; i++)
                {
                    cameras[i].worldCamera.enabled = false;
                }
                break;
            case GameState.LoadingToNextTournamentTrack:
            case GameState.LoadingStartUnloadingToJoinRemoteSessionScreen:
            case GameState.LoadingStartUnloadingToMainMenu:
            case GameState.LoadingStartUnloadingToLobby:
            case GameState.LoadingStartUnloadingToTournamentSelect:
            case GameState.LoadingStartUnloadingToCustomRace:
            case GameState.LoadingStartUnloadingToTitleScreen:
                // The later stall checks compare Time.time, which does not advance while the time
                // scale is 0, so the scale is forced back to 1 before any waiting starts.
                Time.timeScale = 1.0f; // Race controller should've done this...
                AnalyticsManager.LogBackendFinished();
                RaceController.instance.DestroyAllRaceCars();
                ChaseCamera.setAllCamerasEnabled(false);
                break;
            // On first start-up this returns early, so AI player controllers are not removed in
            // this case.
            case GameState.StartupStartLoadingToFirstScreen:
                // Do nothing!
                yield break;
            default:
                Debug.LogError("Uncaught existing state in CleanupExistingState: " + GlobalGameState.current);
                break;
        }
        TrailsPlayerController.RemoveAIPlayerControllers(); // All AI player controllers are destroyed 
    }

    IEnumerator LoadPersistentAssetBundles()
    {
        // When asset bundles are not in use, this early return also skips
        // TrailsSettings.instance.DoSetup.
        if (!isCurrentlyLoading || !isUsingAssetBundles) { yield break; }
        Debug.Log("Loading persistent asset bundles...");

        for (int i = 0; i < persistentAssetBundles.Length; i++)
        {
            string bundleName = persistentAssetBundles[i];
            // Bundles load one after another, each with its direct dependencies. On later flows
            // most are already in loadedAssetBundles and return at once.
            yield return StartCoroutine(instance.LoadAssetBundle(bundleName));
        }
        TrailsSettings.instance.DoSetup();
    }

    IEnumerator GatherAssetsToLoad()
    {
        // Builds scenesToLoad and assetBundlesToLoad for the destination. An unrecognised state
        // logs an error and leaves just the persistent scenes and no bundles.
        if (!isCurrentlyLoading) { yield break; }
        Debug.Log("Gathering new assets to load...");

        //always add these
        scenesToLoad.Clear();
        scenesToLoad.AddRange(persistentSceneNames);
        assetBundlesToLoad.Clear();
        
        switch (GlobalGameState.current)
        {
            case GameState.LoadingStartUnloadingToJoinRemoteSessionScreen:
            case GameState.LoadingStartUnloadingToMainMenu:
            case GameState.LoadingStartUnloadingToLobby:
            case GameState.LoadingStartUnloadingToTournamentSelect:
            case GameState.LoadingStartUnloadingToCustomRace:
            case GameState.LoadingStartUnloadingToTitleScreen:
            case GameState.StartupStartLoadingToFirstScreen:
                // Cleared before the frontend gather, which then sets it to the chosen track's
                // lighting scene.
                activeSceneName = string.Empty;
                // The lists are passed by ref, but the gather methods only append to them; the
                // lists keep their identity.
                getFrontendAssetsToLoad(ref scenesToLoad, ref assetBundlesToLoad);
                yield break;
            case GameState.LoadingToNextTournamentTrack:
            case GameState.LoadingStartLoadingToBackend:
                getBackendAssetsToLoad(ref scenesToLoad, ref assetBundlesToLoad);
                yield break;
            default:
                Debug.LogError("Uncaught existing state in GatherAssetsToLoad: " + GlobalGameState.current);
                yield break;
        }
    }

    IEnumerator DoSceneUnloading()
    {
        // Unloads the dynamic objects scene, then every scene this class loaded that the
        // destination no longer needs.
        if (!isCurrentlyLoading) { yield break; }
        Debug.Log("Unloading scenes...");
        
        
        //order matters, for below dont unload scenes to load later, 
        //dynamic objects, and activeSceneName scene are retained
        if(dynamicObjectsScene.IsValid())
        {
            Debug.Log("Unloading dynamic objects scene");
            yield return SceneManager.UnloadSceneAsync(dynamicObjectsScene);     
        }
        
        // A copy of scenesToLoad is used for the checks, so the loop reads a fixed list while it
        // yields.
        List<String> scenesToLoadCopy = new List<string>(scenesToLoad);
        // Walks backwards because each unload removes a scene from the SceneManager list and
        // shifts the indices after it. For example, with five open scenes, unloading index 3
        // leaves indices 0 to 2 unchanged for the next steps.
        for (int i = SceneManager.sceneCount -1; i >= 0; i--)
        {
            Scene scene = SceneManager.GetSceneAt(i);
            // A scene is unloaded only if it is open, was loaded by this class and is not wanted
            // again. For example, going from one tournament track to the next keeps "InGameUI"
            // open while the old gameplay scene is unloaded.
            if(scene.IsValid() && scene.isLoaded && loadedScenes.Contains(scene) && !scenesToLoadCopy.Contains(scene.name))
            {
                bool isPersistent = false;
                for(int l=0; l<persistentSceneNames.Length; l++)
                {
                    if(scene.name == persistentSceneNames[l])
                    {
                        isPersistent = true;
                        break;
                    }
                }
                if(isPersistent) continue;

                Debug.Log("Unloading scene " + scene.name);
                loadedScenes.Remove(scene); // so we dont try one again
                // Each unload is awaited before the next index is read, so sceneCount and
                // GetSceneAt reflect the removal.
                yield return SceneManager.UnloadSceneAsync(scene);     
            }
        }
    }

    IEnumerator DoAssetBundleUnloading()
    {
        // Unloads every loaded bundle that is not the platform bundle, not persistent or needed by
        // a persistent bundle, not listed for the destination, and not needed by a listed bundle.
        if (!isCurrentlyLoading || !isUsingAssetBundles) { yield break; }
        Debug.Log("Unloading asset bundles...");

        // Keys and values are copied up front because the loop removes entries, and removing from
        // a Dictionary while enumerating it would throw. The two copies line up because both come
        // from the same unchanged dictionary.
        List<String> bundlesLoadedKeys = new List<string>(loadedAssetBundles.Keys);
        List<AssetBundle> bundlesLoadedValues = new List<AssetBundle>(loadedAssetBundles.Values);
        // Lowercased to match the dictionary keys, which LoadAssetBundle stores lowercased.
        List<String> bundlesToLoadCopy = new List<string>(assetBundlesToLoad);
        for (int i = 0; i < bundlesToLoadCopy.Count; i++)
        {
            bundlesToLoadCopy[i] = bundlesToLoadCopy[i].ToLower();
        }
        
        // The platform bundle holds the manifest and is always kept. On Windows its name "Windows"
        // becomes the key "windows".
        string MainBundleName = GetMainAssetBundleName().ToLower();
        
        for(int i=0; i<bundlesLoadedKeys.Count; i++)
        {
            String key = bundlesLoadedKeys[i];
            AssetBundle value = bundlesLoadedValues[i];
            
            if(key == MainBundleName) continue;
                        
            //dont unload persistent
            bool refers2Persistent = false;
            // GetAllDependencies returns the full dependency chain of each persistent bundle, so
            // anything a persistent bundle depends on, directly or indirectly, is kept.
            for(int l=0; l<persistentAssetBundles.Length; l++)
            {
                String persistentStr = persistentAssetBundles[l].ToLower();
                if(persistentStr == key) //easy this is a persistent bundle
                {
                    refers2Persistent = true;
                    break;
                }
                
                String[] deps = mainManifest.GetAllDependencies(persistentStr);
                
                if(deps.Length > 0) // persistent bundle has dependencies
                {
                    for(int d=0; d<deps.Length; d++)
                    {
                        if(deps[d].ToLower() == key) // dependency to be kept
                        {
                            refers2Persistent = true;
                            break;
                        }
                    }    
                }
                
                if(refers2Persistent) break;
            }

            if(refers2Persistent) continue;
            
            // Bundles listed for the destination are kept as they are. Any other bundle is kept
            // only if a listed bundle depends on it. For example, a bundle not listed for the next
            // track but required by one of that track's bundles stays loaded.
            if (!bundlesToLoadCopy.Contains(key))
            {
                bool refers2Remaining = false;
                List<string> assetBundlesToLoadCopy = new List<string>(assetBundlesToLoad);
                for(int d=0; d<assetBundlesToLoadCopy.Count; d++)
                {
                   if(mainManifest != null)
                   {
                       String[] deps = mainManifest.GetAllDependencies(assetBundlesToLoadCopy[d]);
                       if(deps.Length > 0) // has dependencies
                       {
                            for(int k=0; k<deps.Length; k++)
                            {
                                if(deps[k].ToLower() == key) // dependency to be kept
                                {
                                    refers2Remaining = true;
                                    break;
                                }
                            }    
                        }                       
                   }
                   
                   if(refers2Remaining) break;
                }

                if (!refers2Remaining)
                {    
                    Debug.Log("Unloading AssetBundle: " + key);
                    loadedAssetBundles.Remove(key);
                    // Unload(true) also destroys every asset already loaded from this bundle, not
                    // only the bundle file itself.
                    value.Unload(true);
                }
            }
        }
    }

    IEnumerator DoAssetBundleLoading()
    {
        // Loads the destination's bundles one at a time, each pulling in its direct dependencies
        // recursively through LoadAssetBundle.
        if (!isCurrentlyLoading || !isUsingAssetBundles) { yield break; }
        Debug.Log("Loading asset bundles for scenes...");

        for (int i = 0; i < assetBundlesToLoad.Count; i++)
        {
            yield return instance.StartCoroutine(instance.LoadAssetBundle(assetBundlesToLoad[i]));
        }
        
        // Link up all persistent object child references
        yield return StartCoroutine(LinkAllReferences());
    }

    IEnumerator DoSceneLoading()
    {
        // Loads each wanted scene that is not already open, creates the dynamic objects scene if
        // needed, then sets the lighting scene active.
        if (!isCurrentlyLoading) { yield break; }
        Debug.Log("Loading scenes...");

        // Open scene names are taken once before loading, so persistent scenes and any track scene
        // shared with the previous screen are not loaded twice.
        List<string> activeScenes = new List<string>();
        for (int i = 0; i < SceneManager.sceneCount; i++)
        {
            activeScenes.Add(SceneManager.GetSceneAt(i).name);
        }

        for (int i = 0; i < scenesToLoad.Count; i++)
        {
            if (activeScenes.Contains(scenesToLoad[i])) 
            { 
                // Then skip loading of it
                continue; 
            }
            loadNextScene(scenesToLoad[i]);
        }

        // Created only when the stored handle is not valid, which is the case on the first flow
        // and after DoSceneUnloading has unloaded it.
        if(!dynamicObjectsScene.IsValid())
            dynamicObjectsScene = SceneManager.CreateScene(cDynamicObjectsSceneName);
        yield return null; // wait a frame for it to be created to parent to it!    

        // The active scene decides which scene's lighting settings apply and where newly
        // instantiated objects go. If the lighting scene cannot be found, an error is logged and
        // the previous active scene stays.
        if (!string.IsNullOrEmpty(activeSceneName))
        {
            Scene activeScene = SceneManager.GetSceneByName(activeSceneName); 
            if (activeScene.IsValid())
            {
                Debug.Log("Setting active scene: " + activeSceneName);
                SceneManager.SetActiveScene(activeScene);
            }
            else
            {
                Debug.LogError("Error setting active scene (" + activeSceneName + ") - it is not loaded.");
            }
        }
    }

    public IEnumerator DoRaceLoadingSetup()
    {
        // Spawns player controllers and race cars for the destination and steps the game state
        // through the loading states. Networked backend loads wait at each step until all remote
        // clients reach the same state.
        if (!isCurrentlyLoading) { yield break; }
        Debug.Log("Doing race loading setup...");
        // Resetting this flag lets the disconnection handlers treat any drop during this load as
        // unintended.
        RaceController.instance.didChooseToDisconnect = false;

        RaceCarService raceCarService = RaceCarService.Instance;

        isUnloadingToJoinRemoteSessionScreen = GlobalGameState.current == GameState.LoadingStartUnloadingToJoinRemoteSessionScreen;
        isUnloadingToLobby = GlobalGameState.current == GameState.LoadingStartUnloadingToLobby;
        isUnloadingToMainMenu = GlobalGameState.current == GameState.LoadingStartUnloadingToMainMenu;
        isUnloadingToTournamentSelect = GlobalGameState.current == GameState.LoadingStartUnloadingToTournamentSelect;
        isUnloadingToCustomRace = GlobalGameState.current == GameState.LoadingStartUnloadingToCustomRace;
        // Besides the title-screen unload state, any state ordered at or before
        // StartupStartLoadingToFirstScreen in GameState counts as loading to the title screen.
        isLoadingToTitleScreen = GlobalGameState.current <= GameState.StartupStartLoadingToFirstScreen || GlobalGameState.current == GameState.LoadingStartUnloadingToTitleScreen;

        // The backend is the fallback destination, so both LoadingStartLoadingToBackend and
        // LoadingToNextTournamentTrack set it.
        isLoadingToBackend = !isUnloadingToJoinRemoteSessionScreen &&
                             !isUnloadingToLobby &&
                             !isUnloadingToMainMenu &&
                             !isUnloadingToTournamentSelect &&
                             !isUnloadingToCustomRace &&
                             !isLoadingToTitleScreen;

        // Check that what we are loading to is exclusively either Backend or Frontend. Should never be broken.
        var count = 0;
        if (isLoadingToBackend) count++;
        if (isUnloadingToJoinRemoteSessionScreen) count++;
        if (isUnloadingToLobby) count++;
        if (isUnloadingToMainMenu) count++;
        if (isUnloadingToTournamentSelect) count++;
        if (isUnloadingToCustomRace) count++;
        if (isLoadingToTitleScreen) count++;

        // Polls each frame for the gameplay scene's TrackContainer. If none appears within
        // timeBeforeLoadingScreenStalls seconds of game time, the flow is cancelled with
        // CouldNotLoadTrackContainer. For example, with a limit of 10, no container after 10.1
        // seconds ends the load.
        float startTime = Time.time;
        while (!TrackContainer.instance)
        {
            if (Time.time - startTime > TrailsSettings.ui.timeBeforeLoadingScreenStalls)
            {
                instance.doLoadingError(LoadingError.CouldNotLoadTrackContainer);
                yield break;
            }
            // A zero-second wait resumes on a later frame, so the loop checks again once per
            // frame.
            yield return new WaitForSeconds(0);
        }

        // Wait until end of frame so all Start/Awake methods are called, BEFORE we start spawning player controllers and race cars.
        yield return new WaitForEndOfFrame();

        #region Racificators and PlayerControllers

        // Note: all racificators must be spawned post Racificator.StartRacing() has been called. (in PlayerController.OnGameplaySceneLoaded)
        // Hence why we wait for FinishedLoadingLevel before creating race cars.
        GlobalGameState.ChangeState(GameState.LoadingFinishedLoadingLevel);
        // Only online backend loads synchronise with the other clients; local play and the
        // frontend move straight on.
        if (isLoadingToBackend && PlatformService.networking.IsConnectedToNetwork)
        {
            yield return StartCoroutine(GlobalGameState.WaitForAllRemoteClientsToReachState(GameState.LoadingFinishedLoadingLevel));
        }

        #endregion

        // AI controllers are added first so that resetRaceSettings also clears their points and
        // gives them grid slots.
        yield return StartCoroutine(addAIPlayerControllers());
        yield return StartCoroutine(resetRaceSettings());

        GlobalGameState.ChangeState(GameState.LoadingHasSpawnedPlayerControllers);

        #region RaceCars

        if (isLoadingToBackend && PlatformService.networking.IsConnectedToNetwork)
        {
            yield return StartCoroutine(GlobalGameState.WaitForAllRemoteClientsToReachState(GameState.LoadingHasSpawnedPlayerControllers));
        }

        // On a client without authority in an online race, createRaceCars returns without
        // spawning, and the wait below runs until the expected count is reached.
        createRaceCars();

        // Wait until we have the expected number of RaceCars before proceeding
        startTime = Time.time;
        // In a race every player controller needs a car. In the frontend only AI controllers with
        // authority get one, matching createRaceCars skipping humans. For example, a frontend with
        // 2 humans and 6 AI expects 6 cars.
        var expectedRaceCarCount = TrailsPlayerController.playerControllers.Count;
        if (!isLoadingToBackend)
        {
            var nonHumanCount = 0;
            for (int i = 0; i < TrailsPlayerController.playerControllers.Count; i++)
            {
                TrailsPlayerController ptr = TrailsPlayerController.playerControllers[i];
                if (!ptr.state.isHuman && ptr.hasAuthority)
                {
                    nonHumanCount++;
                }
            }
            expectedRaceCarCount = nonHumanCount;
        }
        // The counts must match exactly, so too many cars also keeps this waiting until the stall
        // time, after which the flow ends with RaceCarsDidNotLoad.
        while (expectedRaceCarCount != RaceCarService.Instance.raceCars.Count)
        {
            if (Time.time - startTime > TrailsSettings.ui.timeBeforeLoadingScreenStalls)
            {
                Debug.LogError("Stall during RaceCars loading");
                instance.doLoadingError(LoadingError.RaceCarsDidNotLoad);
                yield break;
            }
            yield return new WaitForSeconds(0);
        }

        GlobalGameState.ChangeState(GameState.LoadingHasSpawnedRaceCars);
        if (isLoadingToBackend && PlatformService.networking.IsConnectedToNetwork)
        {
            yield return StartCoroutine(GlobalGameState.WaitForAllRemoteClientsToReachState(GameState.LoadingHasSpawnedRaceCars));
        }

        #endregion

        #region UI

        if (isLoadingToBackend)
        {
            // We can't do this any earlier, as the UI relies on teams which aren't setup until after everyone has spawned
            TrackIntroCamera.CreateIntroCamera();
            // Chase cameras are created and set up for split screen, then left disabled.
            ChaseCamera.createChaseCameras();
            ChaseCamera.setupSplitScreenCameras();
            ChaseCamera.setAllCamerasEnabled(false);
            AnalyticsManager.LogRaceStart();
        }

        #endregion

        #region Misc

        // The paint effect caches are cleared on every load, whatever the destination.
        PaintPuck.clearCache();
        PaintShockwave.clearCache();

        #endregion

        // Proceed to next loading state
        if (isLoadingToBackend)
        {
            GlobalGameState.ChangeState(GameState.LoadingToBackendFinished);
            if (PlatformService.networking.IsConnectedToNetwork)
            {
                yield return StartCoroutine(GlobalGameState.WaitForAllRemoteClientsToReachState(GameState.LoadingToBackendFinished));
            }
        }
        else if (isUnloadingToJoinRemoteSessionScreen)
        {
            GlobalGameState.ChangeState(GameState.LoadingToJoinRemoteSessionScreenFinished);
        }
        else if (isUnloadingToLobby)
        {
            GlobalGameState.ChangeState(GameState.LoadingToLobbyScreenFinished);
        }
        else if (isUnloadingToMainMenu)
        {
            GlobalGameState.ChangeState(GameState.LoadingToMainMenuFinished);
        }
        else if (isUnloadingToTournamentSelect)
        {
            GlobalGameState.ChangeState(GameState.LoadingToTournamentSelectFinished);
        }
        else if (isUnloadingToCustomRace)
        {
            GlobalGameState.ChangeState(GameState.LoadingToCustomRaceFinished);
        }
        else
        {
            // The title screen, which also covers any state the earlier checks missed.
            GlobalGameState.ChangeState(GameState.LoadingToTitleScreenFinished);
        }
    }


    IEnumerator FinishLoading()
    {
        // Freezes the Curvy components, applies reverse-mode material values and object
        // availability, then notifies ILoadingEvents components. After that it frees unused assets
        // and checks settings references.
        if (!isCurrentlyLoading) { yield break; }
        Debug.Log("Finishing loading...");
        
        disableCurvyComponents(); // else runtime generator component tries to auto-clear() stuff!
        processSceneForMirrorOrReverseMode();
        disableOrEnableObjectsInScenesThatNeedIt();

        // Every ILoadingEvents component found, active or inactive, that has not yet been notified
        // gets OnLoaded once and is recorded, so components in scenes kept from the last flow are
        // not notified again.
        List<Component> componentsInScene = FindObjectsOfTypeAll<Component>(true);
        for (int i = 0; i < componentsInScene.Count; i++)
        {
            Component componentInScene = componentsInScene[i];
            if (componentInScene is ILoadingEvents && !loadedComponents.Contains(componentInScene))
            {
                (componentInScene as ILoadingEvents).OnLoaded();
                loadedComponents.Add(componentInScene);
            }
        }

        {
            // Waiting on UnloadUnusedAssets frees the assets left unreferenced by the unloaded
            // scenes and bundles before the managed heap is collected.
            yield return Resources.UnloadUnusedAssets();	
            System.GC.Collect();	
        }	    
        // Runs after everything is loaded and linked, so CheckReferences sees the final state of
        // each settings object.
        CheckAllReferences();
    }
    
    // Advance again to a final state
    void AdvanceToPostLoadingState()
    {
        // Maps each Finished loading state to the screen or race phase that follows it; any other
        // state logs an error and the game state is left as it is.
        if (!isCurrentlyLoading) { return; }
        Debug.Log("Advancing to post-loading state...");

        switch (GlobalGameState.current)
        {
            case GameState.LoadingToTitleScreenFinished:
            case GameState.LoadingToJoinRemoteSessionScreenFinished:
                // The title-screen and join-remote-session destinations both go to
                // JoinRemoteSessionScreen while an invite is pending or being joined, and to
                // TitleScreen otherwise.
                bool isRemoteSession = PlatformService.networking.RemoteInviteState == RemoteInviteState.NewInvitePending || PlatformService.networking.RemoteInviteState == RemoteInviteState.JoiningInvite;
                if (isRemoteSession)
                {
                    GlobalGameState.ChangeState(GameState.JoinRemoteSessionScreen);
                }
                else
                {
                    GlobalGameState.ChangeState(GameState.TitleScreen);
                }
                break;
            case GameState.LoadingToMainMenuFinished:
                GlobalGameState.ChangeState(GameState.MainMenu);
                break;
            case GameState.LoadingToLobbyScreenFinished:
                GlobalGameState.ChangeState(GameState.LobbyIntermission);
                break;
            case GameState.LoadingToTournamentSelectFinished:
                GlobalGameState.ChangeState(GameState.TournamentSelect);
                break;
            case GameState.LoadingToCustomRaceFinished:
                GlobalGameState.ChangeState(GameState.CustomRaceSetup);
                break;
            case GameState.LoadingToBackendFinished:
                // A restarted race skips straight to the pre-race intro. A tournament event with
                // the condensed UI flow goes to its pre-race dialogue, and any other race starts
                // with the track intro.
                if (RaceController.isRestartingRace)
                {
                    GlobalGameState.ChangeState(GameState.RacingPreRaceIntro);
                }
                else if (TournamentController.instance.isTournamentActive && TournamentController.instance.currentRaceEvent.doCondensedUIFlow)
                {
                    GlobalGameState.ChangeState(GameState.TournamentPreRaceDialogue);
                }
                else
                {
                    GlobalGameState.ChangeState(GameState.RacingTrackIntro);
                }
                break;
            default:
                Debug.LogError("Cannot proceed to next loading state - uncaught state in Loading Screen: " + GlobalGameState.current);
                break;
        }
    }

    private static void disableCurvyComponents()
    {
        // Object.FindObjectsOfType only returns components on active GameObjects, so any Curvy
        // component on an inactive object keeps its current enabled state.
        PoolManager[] poolManagers = FindObjectsOfType<PoolManager>();
        for (int i = 0; i < poolManagers.Length; i++) { poolManagers[i].enabled = false; }

        CGModule[] cgModules = FindObjectsOfType<CGModule>();
        for (int i = 0; i < cgModules.Length; i++) { cgModules[i].enabled = false; }

        CurvyGlobalManager[] curvyGlobalManagers = FindObjectsOfType<CurvyGlobalManager>();
        for (int i = 0; i < curvyGlobalManagers.Length; i++) { curvyGlobalManagers[i].enabled = false; }

        ComponentPool[] componentPools = FindObjectsOfType<ComponentPool>();
        for (int i = 0; i < componentPools.Length; i++) { componentPools[i].enabled = false; }

        foreach (CurvySpline spline in FindObjectsOfType<CurvySpline>())
        {
            // Each spline is marked fully dirty and refreshed once, so its cached data is rebuilt
            // before it is disabled.
            spline.SetDirtyAll(true, true);
            spline.Refresh();
            spline.enabled = false;
        }

        CurvyController[] curveControllers = FindObjectsOfType<CurvyController>();
        // A controller stays enabled only if its GameObject has the RuntimeControllers tag; every
        // other controller found is disabled.
        for (int i = 0; i < curveControllers.Length; i++) { curveControllers[i].enabled = curveControllers[i].CompareTag(cRuntimeControllerTag); }

        // There may be other types not listed here that need disabling...
        CurvyGenerator[] curvyGenerators = FindObjectsOfType<CurvyGenerator>();
        for (int i = 0; i < curvyGenerators.Length; i++) { curvyGenerators[i].enabled = false; }
    }

    public void AddOpenScenesToLoadedCache()
    {
        // Add all existing scenes
        for (int i = 0; i < SceneManager.sceneCount; i++)
        {
            Scene scene = SceneManager.GetSceneAt(i);
            Debug.Log("Adding " + scene.name + " scene to loaded cache");

            if (!loadedScenes.Contains(scene))
            {
                loadedScenes.Add(scene);
            }
        }
    }

    void processSceneForMirrorOrReverseMode()
    {
        // The scroll value comes from the reverse-mode flag on the race state and is negated in
        // reverse mode. For example, a forward value of 0.5 becomes -0.5. Missing materials are
        // skipped.
        InteractiveTrackElementSettings settings = TrailsSettings.interactiveTrackElement;
        bool mirrorModeEnabled = RaceController.instance.state.isReverseModeEnabled;
        if (settings.leftHandSideArrowBarrierMaterial != null)
        {
            settings.leftHandSideArrowBarrierMaterial.SetFloat("_ScrollHorizontal", mirrorModeEnabled ? -1.0f * settings.forwardModeLeftSideShaderValue : settings.forwardModeLeftSideShaderValue);
        }
        if (settings.rightHandSideArrowBarrierMaterial != null)
        {
            settings.rightHandSideArrowBarrierMaterial.SetFloat("_ScrollHorizontal", mirrorModeEnabled ? -1.0f * settings.forwardModeRightSideShaderValue : settings.forwardModeRightSideShaderValue);
        }
    }

    void resetMirrorOrReverseModeAssetsToNormal()
    {
        // Writes the forward-mode scroll values back unchanged, whatever mode was last applied.
        InteractiveTrackElementSettings settings = TrailsSettings.interactiveTrackElement;
        if (settings == null) { return; }   // If the TrailsSettings object has already been destroyed
        if (settings.leftHandSideArrowBarrierMaterial != null)
        {
            settings.leftHandSideArrowBarrierMaterial.SetFloat("_ScrollHorizontal", settings.forwardModeLeftSideShaderValue);
        }
        if (settings.rightHandSideArrowBarrierMaterial != null)
        {
            settings.rightHandSideArrowBarrierMaterial.SetFloat("_ScrollHorizontal", settings.forwardModeRightSideShaderValue);
        }
    }

    void disableOrEnableObjectsInScenesThatNeedIt()
    {
        // Every ObjectDisabler in the loaded scenes or the PersistentObjects hierarchy, including
        // inactive ones, runs its availability check.
        List<ObjectDisabler> objectDisablers = FindObjectsOfTypeAll<ObjectDisabler>(true);
        for(int i=0; i<objectDisablers.Count; i++)
        {
            objectDisablers[i].checkAvailability();
        }
    }

    IEnumerator addAIPlayerControllers()
    {
        // Waits frame by frame until the race controller and its state exist, because everything
        // below reads the state.
        while (RaceController.instance == null || RaceController.instance.state == null)
        {
            yield return new WaitForSeconds(0);
        }

        var isOnlineMultiplayer = GlobalGameState.gameTypeSelection == GameTypeSelection.OnlineRace;
        // Only add AI on host
        if (isOnlineMultiplayer && isLoadingToBackend && !RaceController.instance.hasAuthority)
        {
            yield break;    // This code always runs per client, even when we don't want AI player controllers
        }

        if(RaceController.instance.state.isAIDisabled) { yield break; }
        
        // Tournaments are really important - as AI configurations and profiles are set in the race controller
        if(TournamentController.instance.isTournamentActive && isLoadingToBackend)
        {
            TournamentSettings chapter = TournamentController.instance.currentTournament;
            Debug.Log("Adding AI playerControllers for tournament chapter: " + chapter.GUID);

            TrailsPlayerController player = TrailsPlayerController.GetPrimaryPlayerController();
            // We already know which team the player is on, but we don't have a TPC for them - give the TPC data to the.
            for (int i = 0; i < TournamentController.instance.currentRaceEvent.racers.Length; i++)
            {
                TournamentRacerSlot racer = TournamentController.instance.currentRaceEvent.racers[i];
                if (racer.isPlayer)   // The player
                {
                    if (!chapter.playerCanPickAnyCharacter)
                    {
                        player.state.characterGUID = racer.character.GUID;
                    }
                    player.state.teamIndex = racer.teamIndex;
                }
                else    // AI
                {
                    // The prefab is deactivated before cloning so that the copy starts inactive
                    // and its Awake and OnEnable run only when it is activated after setup. The
                    // prefab itself is reactivated straight away.
                    GameObject existingPlayerControllerPrefab = TrailsSettings.networking.playerControllerPrefab.gameObject;
                    existingPlayerControllerPrefab.SetActive(false);
                    GameObject playerControllerInstance = Instantiate(existingPlayerControllerPrefab);
                    existingPlayerControllerPrefab.SetActive(true);

                    TrailsPlayerController playerController = playerControllerInstance.GetComponent<TrailsPlayerController>();
                    playerController.state.characterGUID = racer.character.GUID;
                    playerController.state.teamIndex = racer.teamIndex;

                    // Copies used offline or in the frontend have their network sync and
                    // PhotonView components destroyed.
                    if (!PlatformService.networking.IsConnectedToGame || !isLoadingToBackend)
                    {
                        Destroy(playerControllerInstance.GetComponent<TrailsPlayerStateNetworkSync>());
                        Destroy(playerControllerInstance.GetComponent<PhotonView>());
                    }

                    playerController.updateGameObjectName();
                    Debug.Log("Added AI playerController: " + playerControllerInstance.name, playerControllerInstance);

                    playerControllerInstance.SetActive(true);
                }
            }
            yield break; // Don't run the rest of the code
        }


        Debug.Log("Adding AI playerControllers...");

        // Builds the character indices 0 to n-1 and shuffles them, so the AI characters come out
        // in random order.
        List<int> shuffledCharacters = new List<int>();
        int numOfChars = TrailsSettings.game.characterProfiles.Length;
        for (int i = 0; i < numOfChars; i++)
        {
            shuffledCharacters.Add(i);
        }
        Arrayx.shuffleArray(ref shuffledCharacters);

        // The race mode's car total starts as the AI count. Races subtract the human controllers,
        // so 8 cars with 1 human gives 7 AI, while the frontend fills all 8 places with AI and the
        // team counts start at zero.
        int numOfAIToAdd = RaceController.instance.state.raceMode.maxNumOfCarsInGame;
        int[] playerCountPerTeam = new int[RaceController.instance.state.raceMode.numOfTeams];

        if (isLoadingToBackend)
        {
            // Add AI up to the CarsInGame number (e.g.: 2 human players in hotseat mode, need to add 6 AI).
            for(int i=0; i<playerCountPerTeam.Length; i++)
            {
                playerCountPerTeam[i] =  LobbyController.instance.getNumOfHumanPlayersOnTeam(i);
            }

            // Then remove player count from the total
            numOfAIToAdd -= TrailsPlayerController.humanPlayerControllers.Count;
        }

        if (PlatformService.networking.IsConnectedToGame && isLoadingToBackend)
        {
            // Online races hand AI creation to the race controller's network sync, together with
            // the shuffled characters and per-team counts.
            RaceController.instance.networkSync.AddAIPlayerControllers((uint)numOfAIToAdd, ref shuffledCharacters, ref playerCountPerTeam);
        }
        else //local play or frontend
        {
            var sequentialTeamIndex = 0;
            for (int i = 0; i < numOfAIToAdd; i++)
            {
                GameObject existingPlayerControllerPrefab = TrailsSettings.networking.playerControllerPrefab.gameObject;
                existingPlayerControllerPrefab.SetActive(false);
                GameObject playerControllerInstance = Instantiate(existingPlayerControllerPrefab);
                existingPlayerControllerPrefab.SetActive(true);

                TrailsPlayerController playerController = playerControllerInstance.GetComponent<TrailsPlayerController>();

                // Indices wrap around the character list. With 8 profiles and 10 AI, the 9th and
                // 10th AI reuse the first two shuffled characters.
                int idx = i % TrailsSettings.game.characterProfiles.Length;
                CharacterProfile profile = CharacterProfile.getCharacterProfileFromLocalIndex(shuffledCharacters[idx]);
                playerController.state.characterGUID = profile.GUID;
                
                // For local play, add team index - just assign  based on ordering
                while(playerCountPerTeam[sequentialTeamIndex] >= RaceController.instance.state.raceMode.numOfCarsPerTeam)
                    sequentialTeamIndex++;
                    
                if (!PlatformService.networking.IsConnectedToGame || !isLoadingToBackend)
                {
                    Destroy(playerControllerInstance.GetComponent<TrailsPlayerStateNetworkSync>());
                    Destroy(playerControllerInstance.GetComponent<PhotonView>());
                    
                    playerController.state.teamIndex = sequentialTeamIndex;
                }
                else
                {
                    playerController.state.networkSync.SetTeamIndex(sequentialTeamIndex);
                }

                // Counting the new car keeps the full-team check correct for the next AI.
                playerCountPerTeam[sequentialTeamIndex]++;

                playerControllerInstance.SetActive(true);
            }
        }
    }


    void createRaceCars()
    {
        // On an online race, a client without authority spawns nothing, since the cars come
        // through the network.
        if (isLoadingToBackend && PlatformService.networking.IsConnectedToGame && !RaceController.instance.hasAuthority)
        {
            return;     // This code always runs per client, even when we don't want to spawn a race car
        }

        bool isOnlineMultiplayer = PlatformService.networking.IsConnectedToGame && isLoadingToBackend;
        if (isOnlineMultiplayer)
        {
            Debug.Log("Creating RaceCars and spawning on network...");
        }
        else
        {
            Debug.Log("Creating RaceCars...");
        }
        // One car per player controller, except human controllers in the frontend. Each car is
        // cloned inactive, linked to its controller, stripped of network components when offline,
        // then activated.
        for (int i = 0; i < TrailsPlayerController.playerControllers.Count; i++)
        {
            TrailsPlayerController playerController = TrailsPlayerController.playerControllers[i];

            if (!isLoadingToBackend && playerController.state.isHuman)
            {
                continue;      // Don't spawn race cars for human players (local splitscreen etc)
            }

            GameObject raceCarPrefab = TrailsSettings.networking.raceCarPrefab.gameObject;
            // Same inactive-clone pattern as the AI controllers, so the car's Awake runs only once
            // it is linked and configured.
            raceCarPrefab.SetActive(false);
            GameObject raceCarInstance = Instantiate(raceCarPrefab);
            raceCarPrefab.SetActive(true);

            RaceCar raceCar = raceCarInstance.GetComponent<RaceCar>();
            playerController.raceCar = raceCar;
            raceCar.playerController = playerController;
            // Runs after both links are set, so the car can read its controller's profile while
            // configuring.
            raceCar.configureProfileDependencies();

            if (!isOnlineMultiplayer)
            {

                Destroy(raceCarInstance.GetComponent<RaceCarNetworkSync>());
                Destroy(raceCarInstance.GetComponent<PhotonView>());
            }

            raceCarInstance.SetActive(true);

            // RaceController only spawns the car on the network
            if (isOnlineMultiplayer)
            {
                // Online cars are activated locally first and then spawned on the network by the
                // race controller.
                RaceController.instance.networkSync.SpawnRaceCarOnNetwork(playerController, raceCar);
            }
        }
    }

    IEnumerator resetRaceSettings()
    {
        // Every controller's banked points and combos are cleared on every client. Only the host
        // or an offline game goes on to reset the lap record and deal grid slots.
        for (int i = 0; i < TrailsPlayerController.playerControllers.Count; i++)
        {
            TrailsPlayerController playerController = TrailsPlayerController.playerControllers[i];

            playerController.state.totalBankedRacePoints = 0;
            playerController.state.totalBankedPaintPoints = 0;
            playerController.state.totalBankedBoostPoints = 0;
            if (playerController.state.raceCombos != null)
            {
                playerController.state.raceCombos.Clear();
            }
        }

        // This is just for client-side
        if (isLoadingToBackend && !RaceController.instance.hasAuthority) { yield break; }

        Debug.Log("Resetting race settings");

        // Starts at float.MaxValue so that any real lap time recorded will be lower.
        RaceController.instance.fastestOverallLapTime = float.MaxValue;
        RaceController.instance.firstRaceCarFinishTime = -1;

        List<TrailsPlayerController> playerControllers;
        // Races deal grid slots to all controllers; the frontend deals them only to AI controllers
        // with authority.
        if (isLoadingToBackend)
        {
            playerControllers = TrailsPlayerController.playerControllers;
        }
        else
        {
            playerControllers = new List<TrailsPlayerController>();
            for (int i = 0; i < TrailsPlayerController.playerControllers.Count; i++)
            {
                TrailsPlayerController ptr = TrailsPlayerController.playerControllers[i];
                if (ptr.hasAuthority && !ptr.state.isHuman)
                {
                    playerControllers.Add(ptr);
                }
            }
        }

        // Randomly allocated each Race Controller a starting grid position
        int[] startingGridIndicies = new int[playerControllers.Count];
        // Deals a shuffled permutation of grid slots. For example, with 4 controllers the list
        // 0,1,2,3 might shuffle to 2,0,3,1, so the first controller starts in slot 2.
        for (int i = 0; i < startingGridIndicies.Length; i++)
        {
            startingGridIndicies[i] = i;
        }

        Arrayx.shuffleArray(ref startingGridIndicies);

        for (int i = 0; i < playerControllers.Count; i++)
       {
            TrailsPlayerController playerController = playerControllers[i];

            // Online races set the slot through network sync; otherwise it is written straight
            // into the controller state.
            if (PlatformService.networking.IsConnectedToGame && isLoadingToBackend)
            {
                playerController.state.networkSync.SetStartingGridIndex(startingGridIndicies[i]);
            }
            else
            {
                playerController.state.startingGridIndex = startingGridIndicies[i];
            }
        }
    }

    
    private string GetMainAssetBundleName() {
        // Returns the platform bundle name, which is also the bundle holding the manifest. Unknown
        // platforms log an error and return an empty string.
        switch (Application.platform)
        {
            case RuntimePlatform.WindowsEditor:
            case RuntimePlatform.WindowsPlayer:
                return "Windows";
            case RuntimePlatform.OSXEditor:
            case RuntimePlatform.OSXPlayer:
            case RuntimePlatform.OSXDashboardPlayer:
                 return "MacOS";
            case RuntimePlatform.LinuxEditor:
            case RuntimePlatform.LinuxPlayer:
                return "Linux";
            case RuntimePlatform.PS4:
                return "PS4";
            case RuntimePlatform.XboxOne:
                return "XboxOne";
            case RuntimePlatform.Switch:
                return "Switch";
            default:
                Debug.LogError("Cannot find AssetBundle path: unknown or unsupported platform: " + UnityEngine.Application.platform.ToString());
                return string.Empty;
        }
    }
        
    public IEnumerator LoadAssetBundle(string assetBundleName, Action<AssetBundle> callback = null, String dependeeName = null)
    {
        if (!isUsingAssetBundles) { yield break; }
        
        // Bundles are cached under their lowercased name, so a second request returns the cached
        // bundle at once and reaches the callback without reloading it.
        if(loadedAssetBundles.ContainsKey(assetBundleName.ToLower()))
        {
            if (callback != null) { callback(loadedAssetBundles[assetBundleName.ToLower()]); }
            yield break;
        }
        
        // Bundles are read from StreamingAssets/AssetBundles using the lowercased name as the file
        // name.
        string fullPath = Application.streamingAssetsPath + "/AssetBundles/" + assetBundleName.ToLower();
        
        if(String.IsNullOrEmpty(dependeeName))
        {
             Debug.Log("Loading new AssetBundle '" + assetBundleName + "'");
         }
         else
         {
             Debug.Log("Loading new AssetBundle '" + assetBundleName + "' due to dependency on '" + dependeeName + "'");    
         }
        
        AssetBundle bundle = null;
        var loadRequest = AssetBundle.LoadFromFileAsync(fullPath);
        yield return loadRequest;
        bundle = loadRequest.assetBundle;
        // On failure the error is logged, nothing is cached and the callback is not called, so
        // callers see their bundle variable still null.
        if (bundle == null) 
        {
            Debug.LogError("An error occured whilst loading an asset bundle: " + assetBundleName);
            yield break;
        }  
        
        // The bundle is cached before its dependencies load, so any chain that leads back to it
        // finds it in the cache instead of loading it again.
        loadedAssetBundles.Add(assetBundleName.ToLower(), bundle);
        
        string MainBundleName = GetMainAssetBundleName();
        // The platform bundle skips dependency loading; this lets loading the manifest from it
        // avoid needing the manifest first.
        if(assetBundleName != MainBundleName)
        {
            // load their deps as well
            if (mainManifest == null)
            {
                // The manifest is loaded once, from the platform bundle, and reused by every later
                // call and by DoAssetBundleUnloading.
                yield return instance.StartCoroutine(instance.LoadAssetFromBundle<AssetBundleManifest>(MainBundleName, "AssetBundleManifest", (result) =>
                {
                    mainManifest = result;
                }));    
            }

            var startTime = Time.time;
            // Polls for up to 30 seconds of game time for mainManifest to be set. If it is still
            // null, the load stops with an error and the callback is not called, although the
            // bundle stays cached.
            while (Time.time - startTime < 30) // will grab it anyway as soon as a scene is unloaded
            {
                if (mainManifest != null)
                {
                    break;
                }
                yield return new WaitForSeconds(0);
            }

            if (mainManifest == null)
            {
                Debug.LogError("Time out occured whilst trying to load main manifest file. Fatal error, cannot continue.");
                yield break;
            }                
            
            // Only direct dependencies are loaded here, but each recursive call loads its own, so
            // the whole chain is covered. The dependee name is only used in the log.
            String[] dependents = mainManifest.GetDirectDependencies(assetBundleName.ToLower()); // load deps!
            if(dependents.Length > 0)
            {
                for (int i = 0; i < dependents.Length; i++)
                {
                    yield return instance.StartCoroutine(instance.LoadAssetBundle(dependents[i],null,assetBundleName));
                }
            }
        }
        
        // Dependancies are now loaded, so the asset may be loadd
        if (callback != null) { callback(bundle); }
    }
    
    public IEnumerator LoadAllAssetsFromBundle(string assetBundleName, Action<AssetBundle> callback = null)
    {
        // Loads the bundle, then all of its assets unless it is a scene bundle, from which assets
        // cannot be loaded. The callback is still called, with null, when the bundle could not be
        // loaded.
        AssetBundle bundle = null;
        yield return StartCoroutine(instance.LoadAssetBundle(assetBundleName, b => bundle = b));

        if (bundle && !bundle.isStreamedSceneAssetBundle)
        {
            Debug.Log("Loading all assets in " + bundle.name + " bundle");
            yield return bundle.LoadAllAssetsAsync();
        }

        if (callback != null) { callback(bundle); }
    }
    
    public IEnumerator LoadAssetFromBundle<T>(string assetBundleName, string assetName, Action<T> callback = null, bool alsoLoadSubassets=false) where T : UnityEngine.Object
    {
        // Loads the bundle with its dependencies, then one asset of type T by name. The callback
        // is called only when the asset was found and cast; bundle mode off, a missing bundle and
        // a missing asset all return without it.
        if (!isUsingAssetBundles) { yield break; }
        AssetBundle bundle = null;

        yield return instance.StartCoroutine(instance.LoadAssetBundle(assetBundleName, (result) =>
        {
            bundle = result;
        }));

        if (bundle == null)
        {
            Debug.LogError("Could not load AssetBundle: " + assetBundleName + " (whilst attempting to load asset with name: " + assetName + ")");
            yield break;
        }

        T objFromBundle = null;
        if(alsoLoadSubassets)
        {
            var loadRequest = bundle.LoadAssetWithSubAssetsAsync<T>(assetName);
            yield return loadRequest;
            // With sub-assets requested, the first entry of allAssets is taken as the result; an
            // empty result leaves it null and hits the error below.
            UnityEngine.Object[] objsFromBundle = loadRequest.allAssets;
            if (objsFromBundle.Length > 0)
            {
                objFromBundle = objsFromBundle[0] as T;
            }
        }
        else
        {
            var loadRequest = bundle.LoadAssetAsync<T>(assetName);
            yield return loadRequest;
            objFromBundle = loadRequest.asset as T;
        }

        if (objFromBundle == null)
        {
            Debug.LogError("Could not load object with name: " + assetName + " from asset bundle: " + assetBundleName);
            yield break;
        }

        if (callback != null)
        {
            callback(objFromBundle);
        }
    }

    private void OnDisconnectedFromNetwork()
    {
        // Should only continue if state is a loading state
        if (!GlobalGameState.IsInAnyLoadingState) { return; }

        // Shouldn't run this code if the player intended to disconnect
        if (RaceController.instance.didChooseToDisconnect) { return; }

        cancelLoading();

        showDisconnectionAlert();
    }

    private void OnDidLeaveGame()
    {
        // Should only continue if state is a loading state
        if (!GlobalGameState.IsInAnyLoadingState) { return; }

        // Shouldn't run this code if the player intended to disconnect
        if (RaceController.instance.didChooseToDisconnect) { return; }

        // We were disconnected from the room (not the network) - so someone else must have disconnected - we likely timed out, and were kicked
        if (!PlatformService.networking.IsConnectedToNetwork) { return; }

        Debug.LogWarning("We were disconnected from the room - we likely timed out and were kicked");

        cancelLoading();

        showDisconnectionAlert();
    }

    public void showDisconnectionAlert()
    {
        // The alert uses localised text, and its dismissal goes through
        // disconnectionAlertDismissed.
        String message = StringUtility.getLocalisedString("Alert_DisconnectedFromMatch");
        String close = StringUtility.getLocalisedString("General_Ok");
        AlertScreen.showAlertScreen(message, close, disconnectionAlertDismissed);
    }

    private void disconnectionAlertDismissed()
    {
        // Disconnects any remaining network session before asking for the main menu. That state
        // change starts a new loading flow through OnGlobalStateDidChange.
        if (PlatformService.networking.IsConnectedToNetwork)
        {
            PlatformService.networking.DisconnectFromNetwork();
        }

        GlobalGameState.ChangeState(GameState.LoadingStartUnloadingToMainMenu);
    }

    void getBackendAssetsToLoad(ref List<string> scenes, ref List<string> assetBundles)
    {
        // Builds the race destination from the race controller's current track: its bundles plus
        // fixed UI texture bundles in bundle mode, and narrative character assets during
        // tournaments. It then adds the gameplay, cosmetic, audio and lighting scenes and the
        // in-game UI scene, with the lighting scene made active later.
        List<string> ScenesToLoad = new List<string>();
        List<string> AssetBundlesToLoad = new List<string>();

        // 1) Get the track from the current RaceControllerState
        TrackSettings track = RaceController.instance.state.track;

        // 2) Get scenes to Load
        if(isUsingAssetBundles)
        {
            for (int i = 0; i < track.assetBundlesToLoad.Length; i++)
            {
                AssetBundlesToLoad.Add(track.assetBundlesToLoad[i]);
            }

            AssetBundlesToLoad.Add("uitextures/frontend");
            AssetBundlesToLoad.Add("uitextures/ingame");
            AssetBundlesToLoad.Add("uitextures/shared");
            AssetBundlesToLoad.Add("uitextures/loading");
            
            if (TournamentController.instance.isTournamentActive)
            {
                // Add in narrative character assets
                AssetBundlesToLoad.Add("narrativecharacters");
            }
        }

        ScenesToLoad.Add(track.gameplayScene);
        for (int i = 0; i < track.cosmeticScenes.Length; i++) { ScenesToLoad.Add(track.cosmeticScenes[i]); }
        
        // handle race specific load
        ScenesToLoad.AddRange(track.audioScenes);
        activeSceneName = track.lightingScene;
        ScenesToLoad.Add(track.lightingScene);
        ScenesToLoad.Add("InGameUI");

        scenes.AddRange(ScenesToLoad);
        assetBundles.AddRange(AssetBundlesToLoad);
    }

    void getFrontendAssetsToLoad(ref List<string> scenes, ref List<string> assetBundles)
    {
        // Builds the frontend destination around a background track, applies a fresh race state
        // for it, then lists the track's bundles and scenes with the frontend UI. Its lighting
        // scene is made active later.
        List<string> ScenesToLoad = new List<string>();
        List<string> AssetBundlesToLoad = new List<string>();

        // Setup RaceControllerState to be passed to RaceController on load
        TrackSettings randomTrack;
        // On first start-up a random track is chosen; Random.Range with integers excludes the
        // upper bound, so the index is always below allTracks.Count.
        if (GlobalGameState.current == GameState.StartupStartLoadingToFirstScreen)
        {
            int randomTrackID = UnityEngine.Random.Range(0, TrailsSettings.game.allTracks.Count);
            randomTrack = TrailsSettings.game.allTracks[randomTrackID];
        }
        else    // reload the same track
        {
            randomTrack = RaceController.instance.state.track;
        }
        Debug.Log("Using '" + randomTrack.displayName + "' as frontend background track");

        RaceMode randomMode = TrailsSettings.game.raceModeForUseInFrontend;
        
        // Each of the two random flags comes from Random.Range(0, 2) == 0, which is true for
        // result 0 out of the possible 0 and 1. The AI difficulty is fixed at VeryEasy and the
        // race mode at the frontend mode.
        RaceControllerState newState = new RaceControllerState(TrailsSettings.game.defaultNumOfLaps, true, false, UnityEngine.Random.Range(0, 2) == 0, UnityEngine.Random.Range(0, 2) == 0, randomTrack, randomMode, RubberBandingSettings.AIDifficulty.VeryEasy, null);
        RaceController.instance.ApplyNewState(newState);

        // Add asset bundles
        if (isUsingAssetBundles)
        {
            for (int i = 0; i < randomTrack.assetBundlesToLoad.Length; i++)
                AssetBundlesToLoad.Add(randomTrack.assetBundlesToLoad[i]);

            AssetBundlesToLoad.Add("uitextures/frontend");
            AssetBundlesToLoad.Add("uitextures/shared");
            AssetBundlesToLoad.Add("uitextures/loading");
        }

        // Add scenes
        ScenesToLoad.Add(randomTrack.gameplayScene);
        for (int i = 0; i < randomTrack.frontendScenes.Length; i++) { ScenesToLoad.Add(randomTrack.frontendScenes[i]); }
        for (int i = 0; i < randomTrack.cosmeticScenes.Length; i++) { ScenesToLoad.Add(randomTrack.cosmeticScenes[i]); }
        
        // handle race specific load
        ScenesToLoad.AddRange(randomTrack.audioScenes);
        activeSceneName = randomTrack.lightingScene;
        ScenesToLoad.Add(randomTrack.lightingScene);
        ScenesToLoad.Add("FrontendUI");

        scenes.AddRange(ScenesToLoad);
        assetBundles.AddRange(AssetBundlesToLoad);
    }
    
    IEnumerator LinkAllReferences()
    {
        // Resources.FindObjectsOfTypeAll also returns loaded assets and inactive objects. Each
        // LinkReferences coroutine runs to completion before the next starts.
        TrailsSettingsBase[] settings = Resources.FindObjectsOfTypeAll<TrailsSettingsBase>();
        for(int i=0; i<settings.Length; i++)
        {
            yield return StartCoroutine(settings[i].LinkReferences());
        }
    }
    
    void CheckAllReferences()
    {
        // Runs CheckReferences on every TrailsSettingsBase object found, including loaded assets
        // and inactive objects.
        TrailsSettingsBase[] settings = Resources.FindObjectsOfTypeAll<TrailsSettingsBase>();
        for(int i=0; i<settings.Length; i++)
        {
            settings[i].CheckReferences();
        }        
    }
    
    public static List<T> FindObjectsOfTypeAll<T>(bool IncludeInactive)
    {
        // Collects components of type T from the root objects of each loaded scene and their
        // children, plus the PersistentObjects.instance hierarchy when it exists. Unlike
        // Resources.FindObjectsOfTypeAll, it returns no assets. T may be an interface, as with
        // ILoadingEvents.
        List<T> all =  new List<T>();
        for(int i=0; i<SceneManager.sceneCount; i++)
        {
            Scene scene = SceneManager.GetSceneAt(i);
            if(scene.isLoaded)
            {
                var gameObjects = scene.GetRootGameObjects();
                foreach(var obj in gameObjects)
                {
                    all.AddRange(obj.GetComponentsInChildren<T>(IncludeInactive));
                }
            }
        }
                        
        if(PersistentObjects.instance != null)
            all.AddRange(PersistentObjects.instance.GetComponentsInChildren<T>(IncludeInactive));

        return all;	
    }
}
