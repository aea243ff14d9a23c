using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The scene and the managers' instances are shared, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Loads the scene of example/Scene.cs afresh, with its own save folder, and plays it.</summary>
public abstract class Play : IDisposable
{
    protected readonly string saveFolder = Directory.CreateTempSubdirectory().FullName;

    protected Play() => Load();

    protected static UIManager Ui => UIManager.Instance;
    protected static AttributeManager Attributes => AttributeManager.Instance;
    protected static CardDragController Card => Host.Find("Card").GetComponent<CardDragController>();
    protected static AudioSource Music => AudioManager.Instance.BGMSource;

    protected void Load()
    {
        Host.Reset();
        UIManager.Instance = null;
        AudioManager.Instance = null;
        DecisionManager.Instance = null;
        SettingManager.Instance = null;
        Application.persistentDataPath = saveFolder;
        Scene.Load();
        Host.Step();
    }

    protected static bool Click(string name) => Host.Click(Host.Find(name).GetComponent<Button>());

    /// <summary>Start, one press a page of the two-page intro, and the hero's walk-in.</summary>
    protected static void StartGame()
    {
        Click("StartButton");
        Host.Run(1.6f);
        Host.Click(null);
        Host.Run(1.2f);
        Host.Click(null);
        Host.Run(4.2f);
    }

    /// <summary>Shows each page of the decision whole, until the card can be dragged.</summary>
    protected static void Read()
    {
        for (int i = 0; i < 6 && !Card.isDraggable; i++) Click("TextArea");
    }

    /// <summary>Reads the decision, swipes it past the threshold, and waits for what comes next.</summary>
    protected static void Swipe(float dx)
    {
        Read();
        Host.Drag(Card.gameObject, dx);
        Host.Drop();
        Host.Run(6.5f);
    }

    protected static int Value(int attribute) => Attributes.attributes[attribute].currentValue;

    public void Dispose()
    {
        Host.Reset();
        Directory.Delete(saveFolder, true);
    }
}
