/*
 * Boots the game once per session. Start preloads a fixed set of asset bundles when bundles are in
 * use. Then waitThenContinueLoading loads the persistent scenes one at a time and waits for
 * PersistentObjects and the race, lobby and tournament singletons. It loads the loading-screen UI,
 * switches the global state to the first-screen load and destroys the startup-only objects, this
 * one included. The static flag shared by Awake and Start makes any later EntryPoint skip all of
 * this.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class EntryPoint : MonoBehaviour
{
    /// <summary>
    /// Static, so it outlives this component; the first Start sets it, and every later Awake and
    /// Start that sees it returns early.
    /// </summary>
    private static bool initialLoadInProgress = false;

    void Awake()
    {
        // only called once at game startup

        if(initialLoadInProgress)
        {   // when in the editor, enter play-mode however many times you like!
            return;
        }

        Debug.Log("----- NEW SESSION START -----");

        PlatformService.DoEarlyInitialisation();
    }

    IEnumerator Start()
    {
        // Runs before the flag check, so logging is configured and the session-start event is sent
        // on every Start, not only the first.
        Debug.logger.logEnabled = Debug.isDebugBuild;

        AnalyticsManager.LogSessionStart();

        if(initialLoadInProgress == true)      // when in the editor, enter play-mode however many times you like!
        {
            yield break;
        }

        initialLoadInProgress = true;

        LoadingController.instance.AddOpenScenesToLoadedCache();

        if(LoadingController.isUsingAssetBundles == true)
        {
            string[] bundleNames = new string[] {"scenes/controllers", "scenes/persistentobjects",
                                                 "scenes/platformservice", "scenes/racecarprefabs",
                                                 "scenes/trailssettings"};

            foreach (string bundleName in bundleNames)
            {
                AssetBundle bundle = null;
                // LoadAssetBundle hands its bundle back through the callback, and a null bundle is
                // skipped. Scene bundles cannot have their assets loaded this way, so only
                // non-scene bundles are fully preloaded here.
                yield return StartCoroutine(LoadingController.instance.LoadAssetBundle(bundleName, (b) =>
                {
                    bundle = b;
                }, null));

                if (bundle != null && !bundle.isStreamedSceneAssetBundle)
                {
                    Debug.Log("Loading all assets in " + bundle.name + " bundle");
                    yield return bundle.LoadAllAssetsAsync();
                }
            }
        }

        StartCoroutine(waitThenContinueLoading());
    }

    IEnumerator waitThenContinueLoading()
    {
        // wait briefly to make sure all the scripts' loaded assets are referenced

        yield return new WaitForSeconds(0.5f);

        //open persistent scenes like controllers, trailssettings etc
        string[] scenesNeeded = new string[] {"PersistentObjects", "PlatformService", "TrailsSettings" , "Controllers"};

        for(int i=0; i < scenesNeeded.Length; ++i)
        {
            var scene = scenesNeeded[i];

            if (scene == "Start")
                continue;

            Debug.Log("Loading scene: " + scene);

            // Each scene finishes loading before the next one starts; yielding 0 waits one frame
            // per poll.
            AsyncOperation instruction = SceneManager.LoadSceneAsync(scene, LoadSceneMode.Additive);
            while (instruction.isDone == false)
            {
                yield return 0;
            }
        }

        // PersistentObjects sets its static instance in Awake, so this waits until that scene
        // object is live.
        while(PersistentObjects.instance == null)
        {
            yield return 0;
        }

        if(LoadingController.isUsingAssetBundles == true)
        {
            //Load the assets required for the ui canvas which is used to loadingscreen and wlcome screen
            string[] bundles = new string[] {"scenes/ui/loadingui" };

            foreach (string bundleName in bundles)
            {
                AssetBundle bundle = null;
                yield return StartCoroutine(LoadingController.instance.LoadAssetBundle(bundleName, (b) =>
                {
                    bundle = b;
                }, null));

                if (bundle != null && !bundle.isStreamedSceneAssetBundle)
                {
                    Debug.Log("Loading all assets in " + bundle.name + " bundle");
                    yield return bundle.LoadAllAssetsAsync();
                }
            }
        }

        Debug.Log("Loading scene 'LoadingUI'");
        AsyncOperation loadingUISceneInstruction = SceneManager.LoadSceneAsync("LoadingUI", LoadSceneMode.Additive);
        while(loadingUISceneInstruction.isDone == false)
            yield return 0;

        //start TrailsSettings early so CarController can assume getting all data if its made
        StartCoroutine(TrailsSettings.instance.DoEarlySetup());

        CalneliaSystemLanguage lang = PlatformService.hardware.CurrentSystemLanguage;

        Debug.Log("Running in {LANGUAGE} language...".Replace( "{LANGUAGE}", lang.ToString()) );

        // wait for controllers & singletons to load
        while(!RaceController.instance || !LobbyController.instance || !TournamentController.instance)
            yield return 0;

        LoadingController.instance.StartListening();

        // changing state ...
        GlobalGameState.ChangeState(GameState.StartupStartLoadingToFirstScreen, false);

        LoadingScreen loadingUI = UIScreenManager.getScreen<LoadingScreen>(UIScreen.LoadingScreen);
        // Normalised time 1.0 jumps to the end of the animate-in clip, so the loading screen
        // appears fully shown at once.
        loadingUI.animator.Play(UIScreenManager.animateInHash, 0, 1.0f);

        string[] tempObjectNames = new string[] {"StartupLoadingUICanvas", "StartupUIDummyCamera", "EntryPoint"};
        foreach (var objName in tempObjectNames)
        {
            GameObject tempObj = GameObject.Find(objName);
            // Each name is polled at the end of every frame until it exists. Destroying
            // EntryPoint's own object also ends this coroutine, which is why it comes last in the
            // list.
            while(tempObj == null)
            {
                // after loading, on certain platforms the entrypoint object isn't ready yet?
                yield return new WaitForEndOfFrame();
                tempObj = GameObject.Find(objName);
            }
            Destroy(tempObj);        // ... destroy temporary objects
        }
    }
}
