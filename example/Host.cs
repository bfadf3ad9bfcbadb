/*
 * Drives the program from typed command lines. Start resets the engine, the network, the ad flag
 * and the scene transaction, builds the prefabs and loads the first scene. Run splits each later
 * line into words and sends it to wait, click, slide, type, steer, tilt, drag, pinch, show or
 * remote. Commands name objects by slash paths, which Find and Need resolve. Any exception a
 * command throws is caught and printed as one error line, so a bad line never ends the session.
 * The remote commands play a second networked player, kept in static fields between lines.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using RALNEDEX;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>
/// Does the engine's part: builds the prefabs and each scene that is loaded, runs the frames and
/// plays the typed commands, the stand-in for the touch screen.
/// </summary>
public static class Host
{
    /// <summary>
    /// Set once the sceneLoaded handler is added. Repeated Start calls then don't add it again,
    /// which would build each scene twice.
    /// </summary>
    static bool listening;
    /// <summary>
    /// The player made by remote host or remote join. It is null after Start and after remote
    /// leave, and Other refuses to go on while it is null.
    /// </summary>
    static PhotonPlayer remote;
    /// <summary>
    /// The room that remote host made or remote join entered, used by remote room. Start clears it,
    /// but remote leave does not.
    /// </summary>
    static Room remoteRoom;

    /// <summary>
    /// A clean engine and network, the prefabs, and scene 0 loaded.
    /// </summary>
    public static void Start()
    {
        Engine.Reset();
        PhotonServer.Reset();
        AdsManager.AdsEnabled = true;
        SceneTransaction.Instance.Clear();
        remote = null;
        remoteRoom = null;
        if (!listening)
        {
            // Every loaded scene is built by Scenes.Create, which gets the scene's build index
            // cast to OGScene.
            SceneManager.sceneLoaded += (scene, mode) => Scenes.Create((OGScene)scene.buildIndex);
            listening = true;
        }
        // Prefabs are built before the first scene loads, so the Resources.Load calls made while
        // building scenes can find them.
        Prefabs.Create();
        SceneManager.LoadScene((int)OGScene.INIT);
        // One frame runs so the first scene can start before any command is read.
        Engine.Frame(Engine.FrameTime);
    }

    public static void Run(string line)
    {
        // Runs of spaces collapse, so "click  A/B" gives the two words click and A/B.
        string[] words = line.Trim().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return;
        }
        try
        {
            switch (words[0])
            {
                case "wait": Engine.Run(Number(words[1])); break;
                case "click": Click(words[1]); break;
                case "slide": Need<Slider>(words[1]).value = Number(words[2]); break;
                // The text is the rest of the line from the third word on, so it may hold spaces:
                // "type Canvas/Nickname/Name Big Bob" sets the text to Big Bob.
                case "type": Need<InputField>(words[1]).text = Rest(line, 2); break;
                case "steer": Steer(Number(words[1])); break;
                // Only the x axis is set, and y and z become zero.
                case "tilt": Input.acceleration = new Vector3(Number(words[1]), 0f, 0f); break;
                case "drag": Drag(Number(words[1]), Number(words[2]), Number(words[3]), Number(words[4])); break;
                case "pinch": Pinch(Number(words[1])); break;
                // With no path, show starts at Canvas. The path is taken with Rest, so it may
                // contain spaces.
                case "show": Console.Write(Show(words.Length > 1 ? Rest(line, 1) : "Canvas")); break;
                case "remote": Remote(words); break;
                default: throw new ArgumentException("unknown command " + words[0]);
            }
        }
        catch (Exception e)
        {
            // A missing word shows up as an index out of range and is reported as a missing
            // argument. Every other failure, such as a number float.Parse rejects, prints its own
            // message.
            Console.WriteLine("error: " + (e is IndexOutOfRangeException ? "missing argument to " + words[0] : e.Message));
        }
    }

    /// <summary>
    /// An active object by its path from a root; "#N" stands for the Nth child (from 0).
    /// </summary>
    public static GameObject Find(string path)
    {
        // The first part goes to GameObject.Find, which only finds active objects. Each later part
        // is a child name or a #N index, so Canvas/Lobby/#0 is Lobby's first child. A part that
        // matches nothing ends the walk with null, and the last check also turns away a match that
        // is inactive in the hierarchy.
        string[] parts = path.Split('/');
        GameObject current = GameObject.Find(parts[0]);
        for (int i = 1; current != null && i < parts.Length; i++)
        {
            Transform t = current.transform;
            // An index at or past the child count gives null, through Child, instead of throwing.
            Transform next = parts[i].StartsWith("#") ? Child(t, int.Parse(parts[i].Substring(1))) : t.Find(parts[i]);
            current = next == null ? null : next.gameObject;
        }
        return current != null && current.activeInHierarchy ? current : null;
    }

    static Transform Child(Transform parent, int index)
    {
        return index < parent.childCount ? parent.GetChild(index) : null;
    }

    /// <summary>
    /// Both failures throw ArgumentException, and Run prints it as an error line.
    /// </summary>
    static T Need<T>(string path) where T : Component
    {
        GameObject go = Find(path);
        if (go == null)
        {
            throw new ArgumentException("no active object at " + path);
        }
        T component = go.GetComponent<T>();
        if (component == null)
        {
            throw new ArgumentException(path + " has no " + typeof(T).Name);
        }
        return component;
    }

    static float Number(string text)
    {
        // Invariant culture, so the decimal separator is '.' whatever the machine's locale.
        return float.Parse(text, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Drops skipWords words by cutting at each first space and trimming the start of what is left.
    /// Spacing inside the rest is kept. Example: Rest("type A/B  hi there", 2) gives "A/B  hi
    /// there" after the first cut and "hi there" after the second. When there are too few words,
    /// the result is empty.
    /// </summary>
    static string Rest(string line, int skipWords)
    {
        string rest = line.Trim();
        for (int i = 0; i < skipWords; i++)
        {
            int space = rest.IndexOf(' ');
            rest = space < 0 ? string.Empty : rest.Substring(space + 1).TrimStart();
        }
        return rest;
    }

    static void Click(string path)
    {
        Button button = Need<Button>(path);
        // A button that isn't interactable is refused with an error instead of having its
        // listeners run.
        if (!button.interactable)
        {
            throw new ArgumentException(path + " is disabled");
        }
        // Runs the onClick listeners directly, with no pointer events.
        button.onClick.Invoke();
    }

    static void Steer(float value)
    {
        // Of the input prefabs, only the arrow and wheel ones carry an ArrowsInput. With the
        // accelerometer input none is found, hence the hint to use tilt.
        ArrowsInput arrows = UnityEngine.Object.FindObjectOfType<ArrowsInput>();
        if (arrows == null)
        {
            throw new ArgumentException("no steering arrows in this control type; use tilt");
        }
        // The sign picks the side. Steer 0.5 sets right to 0.5 and left to 0, steer -0.5 sets
        // right to 0 and left to 0.5, and steer 0 clears both.
        arrows.RightSteering = Math.Max(value, 0f);
        arrows.LeftSteering = Math.Max(-value, 0f);
    }

    /// <summary>
    /// One finger pressed at (x, y), moved by (dx, dy) over ten frames, then lifted.
    /// </summary>
    static void Drag(float x, float y, float dx, float dy)
    {
        // One press frame, ten move frames and one release frame: twelve frames in all. Example:
        // drag 100 200 50 0 moves x through 105, 110 and so on up to 150, while y stays at 200.
        Input.Press(new Vector3(x, y, 0f));
        Engine.Frame(Engine.FrameTime);
        for (int i = 1; i <= 10; i++)
        {
            Input.mousePosition = new Vector3(x + dx * i / 10f, y + dy * i / 10f, 0f);
            Engine.Frame(Engine.FrameTime);
        }
        Input.Release();
        Engine.Frame(Engine.FrameTime);
    }

    /// <summary>
    /// Two fingers either side of the screen's middle spreading apart by distance pixels.
    /// </summary>
    static void Pinch(float distance)
    {
        // The screen's middle is taken as (960, 540).
        Vector2 middle = new Vector2(960f, 540f);
        Input.Press(middle);
        Engine.Frame(Engine.FrameTime);
        // Each finger starts 100 pixels from the middle, plus half the distance when pinching in.
        // Each of the ten steps moves each finger by distance/20, so the gap between the fingers
        // changes by distance in all. Example: pinch -80 goes from 140 to 100 on each side (gap
        // 280 to 200), and pinch 80 goes from 100 to 140.
        float spread = 100f + Math.Max(0f, -distance / 2f);
        for (int i = 1; i <= 10; i++)
        {
            Vector2 step = new Vector2(distance / 20f, 0f);
            spread += distance / 20f;
            Input.SetTouches(
                new Touch() { position = middle - new Vector2(spread, 0f), deltaPosition = new Vector2(-step.x, 0f) },
                new Touch() { position = middle + new Vector2(spread, 0f), deltaPosition = step });
            Engine.Frame(Engine.FrameTime);
        }
        // Called with no touches, so the two-finger state ends before the release frame.
        Input.SetTouches();
        Input.Release();
        Engine.Frame(Engine.FrameTime);
    }

    /// <summary>
    /// The scene, then every active object under path: texts, buttons, sliders and fields with
    /// their values, and the position of world objects.
    /// </summary>
    public static string Show(string path)
    {
        GameObject root = Find(path);
        if (root == null)
        {
            throw new ArgumentException("no active object at " + path);
        }
        StringBuilder text = new StringBuilder();
        // The first line names the active scene by its OGScene value.
        text.AppendLine("scene " + (OGScene)SceneManager.GetActiveScene().buildIndex);
        Describe(root, path, text);
        return text.ToString();
    }

    /// <summary>
    /// Writes one line per object: its path, then notes for an enabled Text, a Button, a Slider or
    /// an InputField, and the world position when there is no RectTransform. It then recurses only
    /// into children whose activeSelf is true, so a hidden panel and everything under it are left
    /// out. Child paths use names, not #N, so two siblings with the same name print the same path.
    /// </summary>
    static void Describe(GameObject go, string path, StringBuilder text)
    {
        List<string> notes = new List<string>();
        Text label = go.GetComponent<Text>();
        if (label != null && label.enabled)
        {
            notes.Add("\"" + label.text + "\"");
        }
        Button button = go.GetComponent<Button>();
        if (button != null)
        {
            notes.Add(button.interactable ? "[button]" : "[button, disabled]");
        }
        Slider slider = go.GetComponent<Slider>();
        if (slider != null)
        {
            notes.Add("[slider " + slider.value + "]");
        }
        InputField field = go.GetComponent<InputField>();
        if (field != null)
        {
            notes.Add("[input \"" + field.text + "\"]");
        }
        if (!(go.transform is RectTransform))
        {
            notes.Add("at " + go.transform.position);
        }
        text.AppendLine(path + (notes.Count > 0 ? " " + string.Join(" ", notes.ToArray()) : string.Empty));
        for (int i = 0; i < go.transform.childCount; i++)
        {
            GameObject child = go.transform.GetChild(i).gameObject;
            if (child.activeSelf)
            {
                Describe(child, path + "/" + child.name, text);
            }
        }
    }

    /// <summary>
    /// The other player, played by the server's part: host [NAME], join [NAME], set KEY VALUE,
    /// room KEY VALUE (or visible true|false), rpc PATH METHOD [ARGS], place PREFAB X Y Z, leave.
    /// </summary>
    static void Remote(string[] words)
    {
        // For host and join, the optional third word names the player, and Rival is used without
        // it.
        string name = words.Length > 2 ? words[2] : "Rival";
        switch (words[1])
        {
            case "host":
                remote = PhotonServer.NewRemotePlayer(name, PlayerProperties());
                // The room starts on track 0. The name property is set only when a name was typed,
                // and the room is called the name plus the player's ID.
                Hashtable properties = new Hashtable() { { RoomProperty.TRACK_PROPERTY, 0 } };
                if (words.Length > 2)
                {
                    properties[RoomProperty.NAME_PROPERTY] = name;
                }
                remoteRoom = PhotonServer.HostRoom(remote, name + remote.ID, properties, new string[] { RoomProperty.NAME_PROPERTY });
                break;
            case "join":
                // The remote player joins the room the local player is already in, so the local
                // player must enter a room first.
                if (PhotonNetwork.room == null)
                {
                    throw new ArgumentException("join a room first");
                }
                remote = PhotonServer.NewRemotePlayer(name, PlayerProperties());
                remoteRoom = PhotonNetwork.room;
                PhotonServer.Join(remote, remoteRoom);
                break;
            case "set":
                // The new value takes the type of the one it replaces, through Value. So "set KEY
                // 3" on a float property stores 3 as a float, not as an int.
                Other().SetCustomProperties(new Hashtable() { { words[2], Value(Other().customProperties[words[2]], words[3]) } });
                break;
            case "room":
                // Called only so that the command fails when there is no remote player.
                Other();
                if (words[2] == "visible")
                {
                    // The key visible sets the room's visible flag instead of a custom property.
                    remoteRoom.visible = bool.Parse(words[3]);
                }
                else
                {
                    remoteRoom.SetCustomProperties(new Hashtable() { { words[2], Value(remoteRoom.customProperties[words[2]], words[3]) } });
                }
                break;
            case "rpc":
                Other();
                // Words from the fifth on are passed as string arguments without conversion. With
                // only PATH and METHOD, the array is empty.
                object[] args = new object[words.Length - 4];
                Array.Copy(words, 4, args, 0, args.Length);
                // The target must be an active object with a PhotonView, found through Need.
                PhotonServer.SendRpc(Need<PhotonView>(words[2]), words[3], args);
                break;
            case "place":
                // The prefab is placed at X Y Z with no rotation, on behalf of the remote player.
                PhotonServer.Place(Other(), words[2], new Vector3(Number(words[3]), Number(words[4]), Number(words[5])), Quaternion.identity);
                break;
            case "leave":
                PhotonServer.Leave(Other());
                // Only the player is cleared here; remoteRoom keeps its room.
                remote = null;
                break;
            default:
                throw new ArgumentException("unknown remote command " + words[1]);
        }
    }

    static PhotonPlayer Other()
    {
        if (remote == null)
        {
            throw new ArgumentException("no remote player: remote host or remote join first");
        }
        return remote;
    }

    /// <summary>
    /// The full set of player properties that the multiplayer menu reads.
    /// </summary>
    static Hashtable PlayerProperties()
    {
        // Each remote player gets new starting values: zeros for the numbers, the string "0" for
        // tuning state, and not ready.
        return new Hashtable()
        {
            { PlayerProperty.RATING_PROPERTY, 0f },
            { PlayerProperty.WINS_PROPERTY, 0 },
            { PlayerProperty.LOOSES_PROPERTY, 0 },
            { PlayerProperty.CAR_PROPERTY, 0 },
            { PlayerProperty.TUNING_STATE_PROPERTY, "0" },
            { PlayerProperty.PLAYER_LEVEL_PROPERTY, 0 },
            { PlayerProperty.PLAYER_READY_PROPERTY, false }
        };
    }

    /// <summary>
    /// Text as the type of the value it replaces, else as a bool, a whole number, a number or text.
    /// </summary>
    static object Value(object current, string text)
    {
        bool flag;
        int whole;
        float number;
        if (current != null)
        {
            // With a current value, the text is converted to that value's type, so a current int 0
            // and the text "5" give the int 5. Text that can't be converted throws, and Run prints
            // the error.
            return Convert.ChangeType(text, current.GetType(), CultureInfo.InvariantCulture);
        }
        // Without a current value, the checks run in order: bool, then int, then float, then text.
        // So "true" becomes a bool, "7" an int, "7.5" a float and "abc" stays a string.
        if (bool.TryParse(text, out flag))
        {
            return flag;
        }
        if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out whole))
        {
            return whole;
        }
        if (float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
        {
            return number;
        }
        return text;
    }
}
