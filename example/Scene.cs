// Stands in for the game's scene file, which is not written: it builds the scene inactive, fills
// the serialized fields that the scripts read, then activates it, as Unity does on loading a
// scene. The art and sound are blank, named placeholders.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

/// <summary>
/// Builds every object, component and serialized field the game's scripts read, entirely in code,
/// and hands the caller the root object.
/// </summary>
public static class Scene
{
    public static GameObject Load()
    {
        var scene = new GameObject("Scene");
        // This must come before the first AddComponent of a behaviour. On an object that is active
        // in the hierarchy, AddComponent enables the behaviour at once, and its Awake would see
        // null fields.
        scene.SetActive(false);
        // The canvas holds the five panels and the top fade. The managers sit beside it under the
        // root, so their objects have plain Transforms and no place in the UI tree.
        var canvas = Ui("Canvas", scene);

        var ui = Make("UIManager", scene).AddComponent<UIManager>();
        ui.startPanel = Ui("StartPanel", canvas);
        ui.startPanelGroup = ui.startPanel.AddComponent<CanvasGroup>();
        // Host.Find and the player's "click NAME" match the first object with the name, in
        // creation order, so button names must not repeat. That is why the two settings buttons
        // are MenuSettingButton and GameSettingButton.
        ui.startPanel_StartButton = Add<Button>("StartButton", ui.startPanel);
        ui.startPanel_ResetButton = Add<Button>("ResetButton", ui.startPanel);
        ui.startPanel_SettingButton = Add<Button>("MenuSettingButton", ui.startPanel);
        ui.startPanel_ExitButton = Add<Button>("ExitButton", ui.startPanel);
        var records = Ui("Records", ui.startPanel);
        // Attribute endings in the lower slots, then Normal, then AllMax (UpdateEndingRecordUI).
        ui.endingImages = new[] { "Strength", "Wisdom", "Wealth", "Normal", "AllMax" }
            .Select(name => Picture("Record" + name, records, "record-" + name.ToLower())).ToArray();
        Picture("Totem", ui.startPanel, "totem").gameObject.AddComponent<TotemRotationAnimation>();

        ui.transitionPanel = Ui("TransitionPanel", canvas);
        // The panel stays inactive after the root is activated, because its own activeSelf is
        // false. Until something sets it active, Screen skips it and its children.
        ui.transitionPanel.SetActive(false);
        ui.transitionImage = ui.transitionPanel.AddComponent<Image>();
        ui.TextGroup = Add<CanvasGroup>("TextGroup", ui.transitionPanel);
        // The text is a child of the TextGroup object, not of the panel itself, so the
        // CanvasGroup's alpha and lock apply to it.
        ui.transitionText = Add<TextMeshProUGUI>("TransitionText", ui.TextGroup.gameObject);
        ui.transitionDataList = new List<TransitionData>
        {
            new TransitionData { image = Blank("intro-1"), text = "The old king is gone, and the throne is yours." },
            new TransitionData { image = Blank("intro-2"), text = "Each year brings a question. Swipe the card left or right to answer it." },
        };

        ui.gamePanel = Ui("GamePanel", canvas);
        ui.gamePanelGroup = ui.gamePanel.AddComponent<CanvasGroup>();
        ui.backgroundImage = Picture("Background", ui.gamePanel, "background");
        ui.groundImage = Picture("Ground", ui.gamePanel, "ground");
        ui.npcImage = Picture("NpcImage", ui.gamePanel, "npc");
        ui.yearText = Add<TextMeshProUGUI>("Year", ui.gamePanel);
        ui.decisionText = Add<TextMeshProUGUI>("DecisionText", ui.gamePanel);
        // A RectTransform's rect is centred on this size: 300 by 80 gives x -150, y -40, width
        // 300, height 80.
        ui.decisionText.rectTransform.sizeDelta = new Vector2(300, 80);
        ui.decisionText.fontSize = 20;
        ui.decisionTextClickArea = Add<Button>("TextArea", ui.gamePanel);
        ui.nextPageIndicator = Picture("NextPage", ui.gamePanel, "triangle").gameObject;
        // Program's drag command finds the card by the name "Card". Host.Reaches refuses the drag
        // if the CanvasGroup here, or one on GamePanel above it, has blocksRaycasts off.
        var card = Ui("Card", Ui("CardHolder", ui.gamePanel));
        card.AddComponent<CanvasGroup>();
        ui.cardImage = card.AddComponent<Image>();
        var cardDrag = card.AddComponent<CardDragController>();

        var attributes = Make("AttributeManager", scene).AddComponent<AttributeManager>();
        // This order fixes the indexes 0, 1 and 2. The Attribute endings below refer to them by
        // attributeIndex, and each decision's change arrays also have three entries.
        attributes.attributes = new[] { "Strength", "Wisdom", "Wealth" }.Select(name =>
        {
            var bar = Ui(name, ui.gamePanel);
            var marker = Picture(name + "Marker", bar, "dot");
            // Each marker starts hidden under its bar. The bar, its fill and its value text are
            // all printed, but the marker is not printed until it is shown.
            marker.gameObject.SetActive(false);
            return new AttributeData
            {
                attributeName = name,
                fillImage = Picture(name + "Fill", bar, "bar"),
                valueText = Add<TextMeshProUGUI>(name + "Value", bar),
                changedPoint = marker,
            };
        }).ToArray();
        // Only the three Attribute endings carry an index. Normal and AllMax pass -1 because they
        // belong to no single attribute. The image name is built from the third argument, for
        // example ending-wealth.
        attributes.endings = new[]
        {
            Ending(EndingType.Attribute, 0, "strength", "The realm is held by the sword, and by nothing else."),
            Ending(EndingType.Attribute, 1, "wisdom", "The scholars rule now; you keep their books."),
            Ending(EndingType.Attribute, 2, "wealth", "The treasury overflows, and the gold owns the crown."),
            Ending(EndingType.Normal, -1, "normal", "The years pass quietly, and the realm forgets your name."),
            Ending(EndingType.AllMax, -1, "allmax", "Every road has been walked: sword, book and gold."),
        };

        ui.gamePanel_SettingButton = Add<Button>("GameSettingButton", ui.gamePanel);
        ui.gamePanel_HomeButton = Add<Button>("HomeButton", ui.gamePanel);
        var animation = Make("AnimationManager", scene).AddComponent<AnimationManager>();
        // The fade has no sprite and is opaque black. Screen prints an Image's alpha only below 1,
        // so at first this line shows just the name SceneFade.
        animation.fadePanel = Picture("SceneFade", ui.gamePanel, null);
        animation.fadePanel.color = new Color(0, 0, 0, 1);
        ui.endingPanel = Ui("EndingPanel", canvas);
        ui.endingPanelGroup = ui.endingPanel.AddComponent<CanvasGroup>();
        ui.endingImage = Picture("EndingImage", ui.endingPanel, null);
        ui.endingText = Add<TextMeshProUGUI>("EndingText", ui.endingPanel);
        ui.endingPanel_ReturnButton = Add<Button>("ReturnButton", ui.endingPanel);
        ui.endingPanel_NewGameButton = Add<Button>("NewGameButton", ui.endingPanel);

        var settings = Make("SettingManager", scene).AddComponent<SettingManager>();
        // GetComponent<RectTransform> finds the panel's transform because Ui replaced the plain
        // Transform with a RectTransform. A 600 by 400 size gives a rect from (-300, -200).
        settings.settingPanel = Ui("SettingPanel", canvas).GetComponent<RectTransform>();
        settings.settingPanel.sizeDelta = new Vector2(600, 400);
        settings.settingPanel.gameObject.AddComponent<CanvasGroup>();
        settings.bgmSlider = Add<Slider>("BGMSlider", settings.settingPanel.gameObject);
        settings.fxSlider = Add<Slider>("FXSlider", settings.settingPanel.gameObject);
        settings.settingCloseButton = Add<Button>("CloseButton", settings.settingPanel.gameObject);
        settings.mixer = new AudioMixer("BGMVolume", "FXVolume") { name = "Mixer" };

        // This is added as the canvas's last child, after every panel, so Screen prints it below
        // them all. It starts fully opaque.
        ui.fadeImage = Picture("Fade", canvas, null);
        ui.fadeImage.color = new Color(0, 0, 0, 1);

        // Hero and Npc are plain objects, not UI. Screen therefore prints their Transform position
        // instead of an anchored one, and an Animator's last trigger once one is set.
        animation.hero = Make("Hero", scene).transform;
        animation.heroAnimator = animation.hero.gameObject.AddComponent<Animator>();
        animation.npc = Make("Npc", scene).transform;
        animation.npcAnimator = animation.npc.gameObject.AddComponent<Animator>();
        animation.leftEntryPoint = Point("LeftEntry", scene, -700);
        animation.npcFrontPoint = Point("NpcFront", scene, 150);
        animation.rightExitPoint = Point("RightExit", scene, 1100);
        // The hero starts at the left entry point, so Screen shows "Hero at (-700, 0)". The NPC
        // starts at x 400, which is none of the three points.
        animation.hero.position = animation.leftEntryPoint.position;
        animation.npc.position = new Vector3(400, 0, 0);
        animation.cardDragController = cardDrag;

        var decisions = Make("DecisionManager", scene).AddComponent<DecisionManager>();
        decisions.animationManager = animation;
        decisions.decisionPool = new List<DecisionData>
        {
            Decision("Year 1", "A stranger reaches the gate at dusk with a sealed letter and a sword that is not his own. "
                + "Left: take him into the guard. Right: read the letter with him.", new[] { 25, -10, 0 }, new[] { -10, 25, 0 }),
            Decision("Year 2", "Merchants offer gold to cross the valley. Left: take their gold. Right: send soldiers with them.",
                new[] { 0, -10, 25 }, new[] { 25, 0, -10 }),
            Decision("Year 3", "The scholars ask for a library. Left: build it. Right: sell their books.",
                new[] { -10, 25, 0 }, new[] { 0, 0, 25 }),
        };

        var audio = Make("AudioManager", scene).AddComponent<AudioManager>();
        audio.BGMSource = Add<AudioSource>("BGM", audio.gameObject);
        // Only the BGM source loops. Play in Engine.cs then prints, for example, "♪ BGM plays
        // game-music (loop)", while FX and LoopingFX keep loop false unless a script sets it.
        audio.BGMSource.loop = true;
        audio.FXSource = Add<AudioSource>("FX", audio.gameObject);
        audio.LoopingFXSource = Add<AudioSource>("LoopingFX", audio.gameObject);
        audio.mainMenuBGM = Clip("menu-music");
        audio.gameBGM = Clip("game-music");
        audio.endingBGM = Clip("ending-music");
        audio.buttonClickFX = Clip("click");
        audio.heroWalkFX = Clip("footsteps");
        audio.heroReactFX = Clip("reaction");

        // Activation walks the tree depth first in creation order. So the TotemRotationAnimation
        // and CardDragController inside the canvas wake first, then UIManager and the other
        // managers in the order they were made. Each behaviour gets Awake and then OnEnable before
        // the next one is reached.
        scene.SetActive(true);
        return scene;
    }

    private static GameObject Make(string name, GameObject parent)
    {
        var gameObject = new GameObject(name);
        gameObject.transform.parent = parent.transform;
        return gameObject;
    }

    /// <summary>
    /// The RectTransform takes the place of the plain Transform on the object, so Screen prints its
    /// anchoredPosition rather than position.
    /// </summary>
    private static GameObject Ui(string name, GameObject parent)
    {
        var gameObject = new GameObject(name);
        gameObject.AddComponent<RectTransform>();
        gameObject.transform.parent = parent.transform;
        return gameObject;
    }

    /// <summary>
    /// Every component placed here gets its own named child object, which is what Host.Find and the
    /// screen print show.
    /// </summary>
    private static T Add<T>(string name, GameObject parent) where T : Component, new() => Ui(name, parent).AddComponent<T>();

    /// <summary>
    /// A null sprite leaves the image without one, and Screen then prints no bracketed name for it.
    /// </summary>
    private static Image Picture(string name, GameObject parent, string sprite)
    {
        var image = Add<Image>(name, parent);
        image.sprite = sprite == null ? null : Blank(sprite);
        return image;
    }

    private static Transform Point(string name, GameObject parent, float x)
    {
        var point = Make(name, parent).transform;
        point.position = new Vector3(x, 0, 0);
        return point;
    }

    /// <summary>
    /// The sprite carries only a name. That name is all Screen prints, inside brackets.
    /// </summary>
    private static Sprite Blank(string name) => new Sprite { name = name };

    private static AudioClip Clip(string name) => new AudioClip { name = name };

    private static EndingData Ending(EndingType type, int attributeIndex, string name, string text) =>
        new EndingData { endingType = type, attributeIndex = attributeIndex, endingImage = Blank("ending-" + name), endingText = text };

    /// <summary>
    /// The year label must have a second space-separated word, or Split(' ')[1] throws
    /// IndexOutOfRangeException. "Year 3" gives card-3 and npc-3.
    /// </summary>
    private static DecisionData Decision(string year, string text, int[] left, int[] right) => new DecisionData
    {
        yearText = year,
        decisionText = text,
        leftAttributeChanges = left,
        rightAttributeChanges = right,
        cardSprite = Blank("card-" + year.Split(' ')[1]),
        npcSprite = Blank("npc-" + year.Split(' ')[1]),
    };
}
