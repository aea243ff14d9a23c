// Stand-in for Unity, which can't run here: the host's side of the engine, not Unity API. The
// player program and the tests drive it: a frame step with a fixed deltaTime, input as Unity's
// EventSystem delivers it (mouse press, button click, drag), and a text print of the screen.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Host
    {
        /// <summary>
        /// Time.deltaTime reads this, so every frame lasts exactly 0.02 seconds. In Unity,
        /// deltaTime is the measured length of the last frame.
        /// </summary>
        public const float deltaTime = 0.02f;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> starting = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<GameObject> destroying = new List<GameObject>();
        internal static readonly List<(MonoBehaviour target, string method, double at)> invokes = new List<(MonoBehaviour, string, double)>();
        internal static int frame;
        internal static double time;
        internal static bool mousePressed;
        private static GameObject dragged;

        /// <summary>One frame: Start where due, Update, coroutines, Invoke, then destroys.</summary>
        public static void Step()
        {
            frame++;
            time += deltaTime;
            foreach (var behaviour in starting.ToArray())
            {
                if (!behaviour.gameObject.activeInHierarchy) continue;
                starting.Remove(behaviour);
                behaviour.started = true;
                behaviour.Call("Start");
            }
            // Update goes to each behaviour on an active object, because this stub has no enabled
            // flag. Unity also skips behaviours whose enabled is false.
            foreach (var behaviour in Object.FindObjectsOfType<MonoBehaviour>())
                if (behaviour.gameObject.activeInHierarchy) behaviour.Call("Update");
            foreach (var coroutine in coroutines.ToArray())
                if (!coroutine.done && Ready(coroutine)) Advance(coroutine);
            foreach (var call in invokes.Where(i => i.at <= time + 1e-4).ToArray())
            {
                invokes.Remove(call);
                call.target.Call(call.method);
            }
            foreach (var gameObject in destroying.ToArray())
            {
                // Deactivating runs OnDisable and stops the object's coroutines, but OnDestroy is
                // never called. Unity calls OnDestroy on each script of a destroyed object.
                gameObject.SetActive(false);
                gameObject.transform.parent = null;
                Forget(gameObject);
            }
            destroying.Clear();
            mousePressed = false;
        }

        public static void Run(float seconds)
        {
            for (int n = (int)Math.Round(seconds / deltaTime); n > 0; n--) Step();
        }

        /// <summary>A mouse press on the button, or on empty space for null; false when it can't reach the button.</summary>
        public static bool Click(Button button)
        {
            bool reached = button != null && Reaches(button.gameObject, true);
            mousePressed = true;
            if (reached) button.onClick.Invoke();
            Step();
            return reached;
        }

        /// <summary>Presses on the target if no drag is held, and moves it by dx.</summary>
        public static bool Drag(GameObject target, float dx)
        {
            if (dragged != target && !Reaches(target, false)) return false;
            var data = new PointerEventData { delta = new Vector2(dx, 0) };
            if (dragged != target)
            {
                dragged = target;
                mousePressed = true;
                foreach (var handler in target.components.OfType<IBeginDragHandler>().ToArray()) handler.OnBeginDrag(data);
            }
            foreach (var handler in target.components.OfType<IDragHandler>().ToArray()) handler.OnDrag(data);
            Step();
            return true;
        }

        public static void Drop()
        {
            if (dragged != null)
                foreach (var handler in dragged.components.OfType<IEndDragHandler>().ToArray()) handler.OnEndDrag(new PointerEventData());
            dragged = null;
            Step();
        }

        public static GameObject Find(string name) => objects.FirstOrDefault(o => o.name == name);

        /// <summary>Unloads everything, so that a scene can be loaded afresh.</summary>
        public static void Reset()
        {
            foreach (var root in objects.Where(o => o.transform.parent == null).ToArray()) root.SetActive(false);
            objects.Clear();
            starting.Clear();
            coroutines.Clear();
            destroying.Clear();
            invokes.Clear();
            frame = 0;
            time = 0;
            mousePressed = false;
            dragged = null;
        }

        /// <summary>Each object active in the hierarchy, indented, with what it shows.</summary>
        public static string Screen()
        {
            var text = new StringBuilder();
            foreach (var root in objects.Where(o => o.transform.parent == null)) Print(root, "", text);
            return text.ToString();
        }

        internal static void Advance(Coroutine coroutine)
        {
            // A coroutine stopped while it runs goes on to its next yield and ends there.
            if (!coroutine.routine.MoveNext() || coroutine.done)
            {
                coroutine.done = true;
                coroutines.Remove(coroutine);
                if (coroutine.waiter is { done: false } waiter && waiter.wait == coroutine) Advance(waiter);
                return;
            }
            coroutine.wait = coroutine.routine.Current;
            coroutine.frame = frame;
            coroutine.since = time;
            if (coroutine.wait is Coroutine inner) inner.waiter = coroutine;
        }

        internal static void Stop(Coroutine coroutine)
        {
            coroutine.done = true;
            coroutines.Remove(coroutine);
        }

        private static bool Ready(Coroutine coroutine) => coroutine.wait switch
        {
            WaitForSeconds wait => time - coroutine.since >= wait.seconds - 1e-4,
            WaitUntil wait => wait.predicate(),
            Coroutine inner => inner.done,
            _ => frame > coroutine.frame,
        };

        private static void Forget(GameObject gameObject)
        {
            objects.Remove(gameObject);
            foreach (var child in gameObject.transform.children) Forget(child.gameObject);
        }

        private static bool Reaches(GameObject target, bool click)
        {
            if (target == null || !target.activeInHierarchy) return false;
            // Every CanvasGroup up to the root counts here. In Unity, a group with
            // ignoreParentGroups set stops the groups above it from applying.
            for (var t = target.transform; t != null; t = t.parent)
                foreach (var group in t.gameObject.components.OfType<CanvasGroup>())
                    if (!group.blocksRaycasts || click && !group.interactable) return false;
            return true;
        }

        private static void Print(GameObject gameObject, string indent, StringBuilder text)
        {
            if (!gameObject.activeSelf) return;
            text.Append(indent).Append(gameObject.name);
            foreach (var component in gameObject.components) text.Append(Show(component));
            text.AppendLine();
            foreach (var child in gameObject.transform.children) Print(child.gameObject, indent + "  ", text);
        }

        private static string Show(Component component) => component switch
        {
            RectTransform t => At(t.anchoredPosition) + Turn(t),
            Transform t => At(t.position) + Turn(t),
            Image image => (image.sprite != null ? $" [{image.sprite.name}]" : "")
                + (image.color.a < 1 ? $" alpha {image.color.a:0.00}" : "")
                + (image.fillAmount < 1 ? $" fill {image.fillAmount:0.00}" : ""),
            TextMeshProUGUI label => $" \"{label.text?.Replace("\n", " / ")}\"",
            CanvasGroup group => (group.alpha < 1 ? $" alpha {group.alpha:0.00}" : "")
                + (group.interactable && group.blocksRaycasts ? "" : " (locked)"),
            Slider slider => $" value {slider.value:0.##}",
            AudioSource source => source.isPlaying ? $" playing {source.clip?.name} at volume {source.volume:0.00}" : "",
            Animator animator => animator.trigger != null ? $" trigger {animator.trigger}" : "",
            Button => " (button)",
            _ => "",
        };

        private static string At(Vector2 p) => p.x != 0 || p.y != 0 ? $" at ({p.x:0}, {p.y:0})" : "";

        private static string Turn(Transform t) => t.localEulerAngles.z != 0 ? $" turned {t.localEulerAngles.z:0}°" : "";
    }
}
