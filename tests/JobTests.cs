/*
 * These tests drive the whole scene through its jobs: the menu fade-in, the intro, paged decision
 * text, swipes, endings, saving, settings, going home, quitting and sound. The Play base class
 * reloads the scene with fresh manager instances and its own temporary save folder before each
 * test. Each test then advances time with Host.Run, which takes seconds, or Host.Step, and sends
 * input with Click, Host.Click(null), Host.Drag and Host.Drop. The waits are sized to the scene's
 * fades and animations, so changing those durations means changing the waits here. Sound is
 * checked through the lines the audio code writes to the console.
 */
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

/// <summary>One test a job of the game, played as the scene joins the scripts.</summary>
public class JobTests : Play
{
    [Fact]
    public void StartMenuFadesInFromBlackWithMenuMusic()
    {
        // The constructor has run only one Host.Step, so the fade image is still opaque; 0.6
        // seconds later it must be fully clear.
        Assert.Equal(1, Ui.fadeImage.color.a);
        Host.Run(0.6f);
        Assert.Equal(0, Ui.fadeImage.color.a);
        Assert.True(Ui.startPanel.activeInHierarchy);
        Assert.False(Ui.gamePanel.activeSelf);
        Assert.All(Ui.endingImages, image => Assert.False(image.gameObject.activeSelf));
        Assert.True(Music.isPlaying);
        Assert.Equal("menu-music", Music.clip.name);
    }

    [Fact]
    public void NewGameShowsTheIntroThenTheFirstDecision()
    {
        Click("StartButton");
        // After 1.6 seconds the menu is gone and the first intro page is shown. Another second
        // leaves it unchanged, which shows that a page waits for a press; Host.Click(null) is a
        // press on no button.
        Host.Run(1.6f);
        Assert.False(Ui.startPanel.activeSelf);
        Assert.Equal(Ui.transitionDataList[0].text, Ui.transitionText.text);
        Host.Run(1f);
        Assert.Equal(Ui.transitionDataList[0].text, Ui.transitionText.text);
        Host.Click(null);
        Host.Run(1.2f);
        Assert.Equal(Ui.transitionDataList[1].text, Ui.transitionText.text);
        Host.Click(null);
        // The 4.2 seconds cover the intro fading out and the hero walking in, which ends with the
        // hero at x 150.
        Host.Run(4.2f);

        Assert.False(Ui.transitionPanel.activeSelf);
        Assert.True(Ui.gamePanel.activeSelf);
        Assert.All(Attributes.attributes, attribute => Assert.Equal("50", attribute.valueText.text));
        Assert.Equal("Year 1", Ui.yearText.text);
        Assert.Equal("game-music", Music.clip.name);
        Assert.Equal(150, Host.Find("Hero").transform.position.x);
    }

    [Fact]
    public void DecisionTextIsPagedAndTypedUntilTheLastPageFreesTheCard()
    {
        StartGame();
        string text = DecisionManager.Instance.currentDecision.decisionText;
        string typed = Ui.decisionText.text;
        // Three frames after StartGame the text is longer than before, so the decision is typed
        // out frame by frame.
        Host.Step();
        Host.Step();
        Host.Step();
        Assert.True(Ui.decisionText.text.Length > typed.Length);

        // The first press completes the typing of page one rather than turning the page. The page
        // is a strict prefix of the whole text, and the card stays locked while a next page
        // remains.
        Click("TextArea");
        string firstPage = Ui.decisionText.text;
        Assert.True(firstPage.Length < text.Length && text.StartsWith(firstPage));
        Assert.True(Ui.nextPageIndicator.activeSelf);
        Assert.False(Card.isDraggable);

        // The second press opens page two, which starts typing again, so it is still shorter than
        // the rest of the text. The third press completes it, and the two pages joined give the
        // whole decision.
        Click("TextArea");
        Assert.True(Ui.decisionText.text.Length < text.Length - firstPage.Length);
        Click("TextArea");
        Assert.Equal(text, firstPage + Ui.decisionText.text);
        Assert.False(Ui.nextPageIndicator.activeSelf);
        Assert.True(Card.isDraggable);
    }

    [Fact]
    public void SwipeTiltsShowsMarkersAndAppliesThatSide()
    {
        StartGame();
        Read();
        // Dragging 300 to the right tilts the card 15 degrees and marks only the attributes that
        // this side changes, which are 0 and 1.
        Host.Drag(Card.gameObject, 300);
        var rect = Card.GetComponent<RectTransform>();
        Assert.Equal(15, rect.localEulerAngles.z, 3);
        Assert.True(Attributes.attributes[0].changedPoint.gameObject.activeSelf);
        Assert.True(Attributes.attributes[1].changedPoint.gameObject.activeSelf);
        Assert.False(Attributes.attributes[2].changedPoint.gameObject.activeSelf);

        Host.Drop();
        // Dropping applies the right side: 50 to 40, 50 to 75, and the third stays at 50. The fill
        // for 75 is 0.75, a value out of 100.
        Assert.Equal(new[] { 40, 75, 50 }, new[] { Value(0), Value(1), Value(2) });
        Assert.Equal(0.75f, Attributes.attributes[1].fillImage.fillAmount);
        Assert.False(Attributes.attributes[0].changedPoint.gameObject.activeSelf);
        Assert.Contains("trigger Reaction", Host.Screen());

        // 6.5 seconds covers the reaction, the year change and the card returning to centre with
        // the hero back at x 150.
        Host.Run(6.5f);
        Assert.Equal("Year 2", Ui.yearText.text);
        Assert.Equal(0, rect.anchoredPosition.x);
        Assert.Equal(150, Host.Find("Hero").transform.position.x);
        Assert.Equal(0, Ui.fadeImage.color.a);

        // The scene loaded again leaves the kept DecisionManager's card on screen.
        Scene.Load();
        Host.Step();
        Assert.Equal("Year 2", Ui.yearText.text);
    }

    [Fact]
    public void AttributeAtMaxGivesItsEndingRecordedAndSaved()
    {
        // A left swipe and then a right swipe bring attribute 0 to max, which gives ending 0.
        StartGame();
        Swipe(-300);
        Swipe(300);

        Assert.True(Ui.endingPanel.activeInHierarchy);
        Assert.Equal(Attributes.endings[0].endingText, Ui.endingText.text);
        Assert.Equal("ending-strength", Ui.endingImage.sprite.name);
        Assert.Equal("ending-music", Music.clip.name);
        Assert.True(Ui.endingImages[0].gameObject.activeSelf);
        // The save is read from saveFolder, which Load set as Application.persistentDataPath.
        var save = JsonUtility.FromJson<SaveData>(File.ReadAllText(Path.Combine(saveFolder, "SaveData.json")));
        Assert.Equal(new[] { true, false, false }, save.attributesReachedMax);
        Assert.Equal(new[] { true, false, false, false, false }, save.endingImagesState);
    }

    [Fact]
    public void RecordsComeBackAtTheNextStart()
    {
        StartGame();
        Swipe(-300);
        Swipe(300);
        // Load reloads the scene with new instances but the same save folder, so the records can
        // only come from the file.
        Load();

        Assert.True(Ui.endingImages[0].gameObject.activeSelf);
        Assert.False(Ui.endingImages[1].gameObject.activeSelf);
        Assert.Equal(new[] { true, false, false }, Attributes.attributesReachedMax);
    }

    [Fact]
    public void ResetDeletesTheSaveAndHidesTheRecords()
    {
        // The file is written before Load so that loading reads it; ending 3 is one of the saved
        // true states.
        File.WriteAllText(Path.Combine(saveFolder, "SaveData.json"),
            "{\"attributesReachedMax\":[true,true,false],\"endingImagesState\":[true,true,false,true,false]}");
        Load();
        Assert.True(Ui.endingImages[3].gameObject.activeSelf);

        Assert.True(Click("ResetButton"));
        Assert.False(File.Exists(Path.Combine(saveFolder, "SaveData.json")));
        Assert.All(Ui.endingImages, image => Assert.False(image.gameObject.activeSelf));
        Assert.Equal(new[] { false, false, false }, Attributes.attributesReachedMax);
    }

    [Fact]
    public void SettingsSlideInLockTheMenuAndSetTheMixer()
    {
        // Opening settings slides the panel from -400 to 400 in 0.6 seconds. While the panel is
        // open, Click returns false for StartButton and the menu stays.
        var panel = SettingManager.Instance.settingPanel;
        Assert.True(Click("MenuSettingButton"));
        Host.Run(0.6f);
        Assert.Equal(400, panel.anchoredPosition.y);
        Assert.False(Click("StartButton"));
        Assert.True(Ui.startPanel.activeSelf);

        // Setting each slider value fires its onValueChanged, which passes the value on to the
        // mixer's exposed parameter.
        SettingManager.Instance.bgmSlider.value = -20;
        SettingManager.Instance.fxSlider.value = -5;
        AudioMixer mixer = SettingManager.Instance.mixer;
        Assert.True(mixer.GetFloat("BGMVolume", out float music) && music == -20);
        Assert.True(mixer.GetFloat("FXVolume", out float effects) && effects == -5);

        Assert.True(Click("CloseButton"));
        Host.Run(0.6f);
        Assert.Equal(-400, panel.anchoredPosition.y);
        Assert.True(Click("StartButton"));
    }

    [Fact]
    public void HomeReturnsToTheMenuAndStopsTheGame()
    {
        StartGame();
        Read();
        Assert.True(Click("HomeButton"));
        Host.Run(1.8f);

        Assert.True(Ui.startPanel.activeSelf);
        Assert.False(Ui.gamePanel.activeSelf);
        Assert.True(Ui.startPanelGroup.interactable);
        Assert.False(Card.isDraggable);
        Assert.Equal("menu-music", Music.clip.name);
        Assert.Equal(0, Ui.fadeImage.color.a);
    }

    [Fact]
    public void EndingPanelStartsAFreshRunOrReturnsToTheMenu()
    {
        StartGame();
        Swipe(-300);
        Swipe(300);
        // The ending's NewGameButton skips the intro, so after one second the run is back at Year
        // 1 with all values at 50.
        Assert.True(Click("NewGameButton"));
        Host.Run(1f);
        Assert.False(Ui.endingPanel.activeSelf);
        Assert.False(Ui.transitionPanel.activeSelf);
        Assert.Equal("Year 1", Ui.yearText.text);
        Assert.Equal(new[] { 50, 50, 50 }, new[] { Value(0), Value(1), Value(2) });
        Assert.False(Attributes.gameEnded);

        Host.Run(3f);
        Swipe(-300);
        Swipe(300);
        // ReturnButton goes to the menu in 1.8 seconds, and the ending recorded in the first run
        // stays shown there.
        Assert.True(Click("ReturnButton"));
        Host.Run(1.8f);
        Assert.True(Ui.startPanel.activeSelf);
        Assert.False(Ui.gamePanel.activeSelf);
        Assert.False(Ui.endingPanel.activeSelf);
        Assert.True(Ui.endingImages[0].gameObject.activeSelf);
    }

    [Fact]
    public void ExitFadesAndQuits()
    {
        // The handler is removed before the asserts so that it does not stay subscribed to the
        // shared Application.quitting for later tests.
        bool quit = false;
        Action onQuit = () => quit = true;
        Application.quitting += onQuit;
        // The 0.6 seconds let the menu fade-in end; after exit, an alpha above 0 shows that the
        // fade-out has begun.
        Host.Run(0.6f);
        Click("ExitButton");
        Application.quitting -= onQuit;

        Assert.True(quit);
        Assert.True(Ui.fadeImage.color.a > 0);
    }

    [Fact]
    public void TotemSpinsOnlyWhileActive()
    {
        var totem = Host.Find("Totem").transform;
        float before = totem.localEulerAngles.z;
        Host.Run(1f);
        // While the menu is shown, the totem turns 50 degrees a second; once the game starts and
        // the totem is hidden, its angle stays fixed.
        Assert.Equal(before + 50, totem.localEulerAngles.z, 1);

        Click("StartButton");
        Host.Run(1f);
        float hidden = totem.localEulerAngles.z;
        Host.Run(1f);
        Assert.Equal(hidden, totem.localEulerAngles.z);
    }

    [Fact]
    public void SoundFollowsMenuGameAndEnding()
    {
        var printed = new StringWriter();
        var console = Console.Out;
        // The audio code reports playback on the console, so output is captured here and restored
        // in finally, even when an assert fails.
        Console.SetOut(printed);
        try
        {
            Host.Run(0.1f);
            // At 0.1 seconds the menu music is still fading in, so its volume is below 1.
            Assert.True(Music.volume < 1);
            Click("StartButton");
            Host.Run(1.6f);
            Host.Click(null);
            Host.Run(1.2f);
            Host.Click(null);
            Host.Run(3f);
            // Three seconds into the walk-in the footsteps loop is playing; by 4.5 seconds it has
            // stopped.
            Assert.True(AudioManager.Instance.LoopingFXSource.isPlaying);
            Host.Run(1.5f);
            Assert.False(AudioManager.Instance.LoopingFXSource.isPlaying);
            Swipe(300);
        }
        finally
        {
            Console.SetOut(console);
        }
        string heard = printed.ToString();
        Assert.Contains("FX plays click once", heard);
        Assert.Contains("BGM plays game-music", heard);
        Assert.Contains("LoopingFX plays footsteps", heard);
        Assert.Contains("FX plays reaction once", heard);
        Assert.Equal(1, Music.volume);
    }
}
