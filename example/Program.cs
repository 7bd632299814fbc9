// The host's part of the example: settings, the frame loop, typed input and the screen printed.
// Usage: dotnet run --project example -- [--api URL] [--data FOLDER], then one command a line (see README).
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using LanbeVan.VR.SDK;
using UnityEngine;
using UnityEngine.UI;

// Drives the app from the console. It reads the API address and the data folder from the
// arguments, builds the main scene, and lets the host run its first frames. It then reads one
// command per line, applies it to the named object, and runs the host a further 0.5 before reading
// the next line. Setting returns the word after a flag, so "--data out" gives "out". A missing
// flag, or one with nothing after it, gives the fallback. The data folder is created if absent,
// and its full path goes to the host.
string Setting(string name, string fallback) => args.SkipWhile(a => a != name).Skip(1).FirstOrDefault() ?? fallback;

Server.domain = Setting("--api", "http://127.0.0.1:5080/api");
Host.DataPath = Directory.CreateDirectory(Setting("--data", "appdata")).FullName;
MainScene.Load();
Host.Run(1);

string line;
while (!Host.QuitRequested && (line = Console.ReadLine()) != null)
{
    // The split makes at most three parts, so the last part keeps its spaces: "type FullName Ann
    // Lee" gives ["type", "FullName", "Ann Lee"].
    string[] words = line.Trim().Split(' ', 3);
    try
    {
        switch (words[0])
        {
            // Leaving out the text clears the field instead of failing.
            case "type": Host.Find(words[1]).GetComponent<InputField>().text = words.Length > 2 ? words[2] : ""; break;
            // The third part is split again at its first space: "click Login SignIn" calls SignIn
            // with a null argument, and "click X Open a b" passes "a b". If the third part is
            // missing, indexing throws, and the catch below reports it.
            case "click": Click(Host.Find(words[1]), words[2].Split(' ')[0], words[2].Split(' ', 2).Skip(1).FirstOrDefault()); break;
            case "scroll": Host.Find(words[1]).GetComponent<ScrollRect>().normalizedPosition = new Vector2(0, float.Parse(words[2])); break;
            case "key": Host.Press(Enum.Parse<KeyCode>(words[1])); break;
            case "net": Host.Reachability = words[1] == "off" ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork; break;
            case "wait": Host.Run(float.Parse(words[1])); break;
            case "show": Show(); break;
            case "quit": return;
            default: Console.WriteLine("commands: type, click, scroll, key, net, wait, show, quit"); break;
        }
        // This runs after every command except quit, including unknown ones and show, so
        // coroutines and web replies started by the command can move on.
        Host.Run(0.5f);
    }
    catch (Exception e)
    {
        // A bad command prints its message after "?" and the loop goes on. Typical causes are a
        // missing word, an unparsable number, or an unknown name whose Find result is then used.
        Console.WriteLine("? " + e.Message);
    }
}

// Calls a component's public method as a button or field event would; the argument is text, a number or an object's path.
void Click(GameObject obj, string method, string arg)
{
    // The first component that has a public method of that name is called. An overloaded name
    // makes GetMethod throw, which the caller's catch reports.
    foreach (Component component in obj.GetComponents<Component>())
    {
        MethodInfo info = component.GetType().GetMethod(method);
        if (info != null)
        {
            Type type = info.GetParameters().FirstOrDefault()?.ParameterType;
            // Only the first parameter is filled. A parameterless method gets no arguments, a
            // GameObject parameter is looked up by name, and a component parameter takes the first
            // matching component on that object. Any other type goes through Convert.ChangeType,
            // so "3" becomes 3 for an int.
            object value = type == null ? null : type == typeof(string) ? arg : type == typeof(GameObject) ? Host.Find(arg)
                : typeof(Component).IsAssignableFrom(type) ? Host.Find(arg).GetComponents<Component>().First(type.IsInstanceOfType) : Convert.ChangeType(arg, type);
            info.Invoke(component, type == null ? null : new[] { value });
            return;
        }
    }
    Console.WriteLine("? no " + method + " on " + obj.name);
}

void Show()
{
    foreach (GameObject root in Host.Roots.Where(o => o.activeInHierarchy))
    {
        Print(root.transform, "");
    }
    Console.WriteLine("orientation " + Screen.orientation + (SceneLoader.loadedScene == null ? "" : ", scene " + SceneLoader.loadedScene + (SceneLoader.vrMode ? " in VR mode" : "")));
}

void Print(Transform item, string indent)
{
    string shown = string.Concat(item.gameObject.GetComponents<Component>().Select(c => c switch
    {
        Text text => " \"" + text.text + "\"" + (text.alignment == TextAnchor.UpperLeft ? "" : " (" + text.alignment + ")"),
        InputField field => " [" + field.text + "]",
        Image image => image.sprite == null ? (image.fillAmount < 1 ? $" fill {image.fillAmount:0.##}" : "") : image.sprite.texture == null ? " image " + image.sprite.name : $" image {image.sprite.rect.width}x{image.sprite.rect.height}",
        Button button => button.interactable ? " (button)" : " (button, disabled)",
        AudioSource audio => audio.isPlaying ? " (playing)" : " (silent)",
        _ => ""
    }));
    Console.WriteLine(indent + item.gameObject.name + shown);
    for (int i = 0; i < item.childCount; i++)
    {
        // An inactive child is skipped along with its whole subtree.
        if (item.GetChild(i).gameObject.activeSelf)
        {
            Print(item.GetChild(i), indent + "  ");
        }
    }
}
