// The player program: does the host's part on the Unity stand-in. It loads the scene, then reads
// one command a line from standard input, passes it on as input and prints the screen after it.
using UnityEngine;
using UnityEngine.UI;

bool quit = false;
Application.quitting += () => quit = true;
Scene.Load();
Host.Step();
Console.Write(Host.Screen());

string line;
while (!quit && (line = Console.ReadLine()) != null)
{
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    string command = words.Length > 0 ? words[0] : "";
    string name = words.Length > 1 ? words[1] : null;
    float number = 0;
    bool hasNumber = words.Length > 1 && float.TryParse(words[^1], out number);
    switch (command)
    {
        case "click" when name == null:
            Host.Click(null);
            break;
        case "click" when Host.Find(name)?.GetComponent<Button>() is Button button:
            if (!Host.Click(button)) Console.WriteLine($"{name} can't be clicked now");
            break;
        case "drag" when hasNumber:
            if (!Host.Drag(Host.Find("Card"), number)) Console.WriteLine("the card can't be dragged now");
            break;
        case "drop":
            Host.Drop();
            break;
        case "slide" when words.Length > 2 && hasNumber && Host.Find(name)?.GetComponent<Slider>() is Slider slider:
            slider.value = number;
            Host.Step();
            break;
        case "wait" when hasNumber:
            Host.Run(number);
            break;
        case "":
            Host.Step();
            break;
        default:
            Console.WriteLine($"unknown: {line.Trim()} (commands: click [NAME], drag DX, drop, slide NAME VALUE, wait SECONDS)");
            continue;
    }
    Console.Write(Host.Screen());
}
