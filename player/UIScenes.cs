// The UI scenes: "LoadingUI" (the screen manager, the loading screen and the camera shown while loading) and "FrontendUI"
// (the frontend screens on their canvas).
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    // A screen object: RectTransform, CanvasGroup, Animator and the screen component, its own references set.
    static T Screen<T>(GameObject canvas, string name) where T : UIScreenBase
    {
        var go = UIChild(canvas, name, typeof(CanvasGroup), typeof(Animator));
        var screen = go.AddComponent<T>();
        screen.rectTransform = (RectTransform)go.transform;
        screen.animator = go.GetComponent<Animator>();
        return screen;
    }

    static TextMeshProUGUI Label(GameObject parent, string name) => UIChild(parent, name, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();

    static Button LabelledButton(GameObject parent, string name)
    {
        var button = UIChild(parent, name, typeof(Image), typeof(Button));
        Label(button, "Label");
        return button.GetComponent<Button>();
    }

    // "LoadingUI": kept across loads; its camera is on while the game is loading.
    static void BuildLoadingUI()
    {
        var root = new GameObject("LoadingUI", typeof(RectTransform), typeof(Canvas), typeof(LoadingUI));
        root.GetComponent<LoadingUI>().dummyCamera = new GameObject("LoadingUICamera", typeof(Camera)).GetComponent<Camera>();
        root.AddComponent<UIScreenManager>();
        // The UI actions need PlatformService (OnEnable), so they cannot sit in PersistentObjects, loaded before it; their
        // required input module brings its EventSystem, and the actions drive PersistentObjects.inputModule.
        UIChild(root, "InputModuleActionAdapter", typeof(InputModuleActionAdapter));

        var loading = Screen<LoadingScreen>(root, "LoadingScreen");
        loading.bgImage = UIChild(loading.gameObject, "Background", typeof(Image)).GetComponent<Image>();
        var bar = UIChild(loading.gameObject, "LoadingBar", typeof(CanvasGroup));
        loading.loadingBarContainer = bar.GetComponent<CanvasGroup>();
        loading.loadingIcon = UIChild(bar, "LoadingIcon", typeof(Image)).GetComponent<Image>();
        loading.loadingLabel = Label(bar, "LoadingLabel");
        var hints = UIChild(loading.gameObject, "Hints", typeof(CanvasGroup));
        loading.hintsContainer = hints.GetComponent<CanvasGroup>();
        loading.hintsLabel = Label(hints, "HintsLabel");
    }

    // A footer prompt: a transform whose child label the code fills with the button's name.
    static Transform FooterPrompt(GameObject parent, string name)
    {
        var prompt = UIChild(parent, name);
        Label(prompt, "Label");
        return prompt.transform;
    }

    // "SharedUI": the UI of both frontend and race: the alert screen, the saving notification and the prompt shown while
    // a player's controller is disconnected.
    static void BuildSharedUI()
    {
        var root = new GameObject("SharedUI", typeof(RectTransform), typeof(Canvas));

        var alert = Screen<AlertScreen>(root, "AlertScreen");
        alert.promptLabel = Label(alert.gameObject, "PromptLabel");
        alert.yesButton = LabelledButton(alert.gameObject, "YesButton");
        alert.yesButtonLabel = alert.yesButton.GetComponentInChildren<TextMeshProUGUI>();
        alert.noButton = LabelledButton(alert.gameObject, "NoButton");
        alert.noButtonLabel = alert.noButton.GetComponentInChildren<TextMeshProUGUI>();
        alert.okButton = LabelledButton(alert.gameObject, "OkButton");
        alert.okButtonLabel = alert.okButton.GetComponentInChildren<TextMeshProUGUI>();
        alert.footerSelectPrompt = FooterPrompt(alert.gameObject, "FooterSelectPrompt");
        alert.footerBackPrompt = FooterPrompt(alert.gameObject, "FooterBackPrompt");

        var saving = UIChild(root, "SavingNotification", typeof(CanvasGroup), typeof(SavingNotification)).GetComponent<SavingNotification>();
        saving.canvasGroup = saving.GetComponent<CanvasGroup>();
        saving.savingIcon = UIChild(saving.gameObject, "SavingIcon", typeof(Image)).GetComponent<Image>();
        saving.savingPrompt = Label(saving.gameObject, "SavingPrompt");

        var disconnected = new GameObject("InputDeviceDisconnectedNotification", typeof(RectTransform), typeof(Canvas));
        disconnected.transform.SetParent(root.transform, false);
        var notification = disconnected.AddComponent<InputDeviceDisconnectedNotification>();
        notification.canvas = disconnected.GetComponent<Canvas>();
        notification.disconnectionPrompt = Label(disconnected, "DisconnectionPrompt");
        notification.footerBackPrompt = FooterPrompt(disconnected, "FooterBackPrompt");
    }

    // "FrontendUI": the frontend screens.
    static void BuildFrontendUI()
    {
        var root = new GameObject("FrontendUI", typeof(RectTransform), typeof(Canvas));

        var title = Screen<TitleScreen>(root, "TitleScreen");
        title.startButton = LabelledButton(title.gameObject, "StartButton");
        title.startButtonWide = LabelledButton(title.gameObject, "StartButtonWide");
        title.startButtonWide.gameObject.SetActive(false);
        title.progressIcon = UIChild(title.gameObject, "ProgressIcon", typeof(Image)).GetComponent<Image>();
        title.copyrightLabel = Label(title.gameObject, "CopyrightLabel");
    }
}
