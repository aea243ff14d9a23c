// Stand-in for Unity (UnityEngine), which can't run here: time, input, the application, logging,
// JSON, the editor attributes, and the animator, audio and canvas group components. There is no
// art or sound: sprites and clips are named placeholders, and audio is printed as it happens.
using System;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime => Host.deltaTime;
    }

    public static class Input
    {
        public static bool GetMouseButtonDown(int button) => button == 0 && Host.mousePressed;
    }

    public static class Screen
    {
        public static int width => 1920;
    }

    public static class Application
    {
        private static string dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CardGame");

        // The host may point it elsewhere; the folder is made when it is asked for.
        public static string persistentDataPath
        {
            get => Directory.CreateDirectory(dataPath).FullName;
            set => dataPath = value;
        }

        public static event Action quitting;

        public static void Quit() => quitting?.Invoke();
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.WriteLine("error: " + message);
    }

    public static class JsonUtility
    {
        private static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

        public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), options);
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class TextAreaAttribute : Attribute
    {
        public TextAreaAttribute() { }
        public TextAreaAttribute(int minLines, int maxLines) { }
    }

    public class Sprite : Object { }

    public class AudioClip : Object { }

    public class CanvasGroup : Component
    {
        public float alpha = 1;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }

    public class Animator : Component
    {
        internal string trigger;

        public void SetTrigger(string name) => trigger = name;
    }

    public class AudioSource : Component
    {
        public AudioClip clip;
        public bool loop;
        public float volume = 1;
        public float pitch = 1;
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
            Console.WriteLine($"♪ {name} plays {clip?.name}{(loop ? " (loop)" : "")}");
        }

        public void Stop()
        {
            isPlaying = false;
            Console.WriteLine($"♪ {name} stops");
        }

        public void PlayOneShot(AudioClip clip) => Console.WriteLine($"♪ {name} plays {clip.name} once");
    }
}
