/*
 * Builds game objects in code for scenes and prefabs. Root and Canvas make inactive top-level
 * objects and record them in a shared static list. Activate later switches all of them on
 * together, so every component added in between, with its fields set, exists before any script
 * wakes. Child and Ui attach objects under a parent and add the listed component types. Label,
 * Picture and Click put a Text, Image or Button on a new Ui object, and Paint, Art, Body and Box
 * make materials, sprites, renderers and box colliders with the given settings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Makes objects the way a scene or prefab file holds them: scene roots stay inactive until the
/// whole scene is built, so every script wakes with its fields already set, as the engine does.
/// Art is blank: plain materials, empty sprites, silent clips.
/// </summary>
public static class Build
{
    /// <summary>
    /// Roots made since the last Activate, in creation order. The list is shared by every caller,
    /// so anything built before Activate is switched on by that one call.
    /// </summary>
    static readonly List<GameObject> roots = new List<GameObject>();

    public static GameObject Root(string name)
    {
        GameObject root = new GameObject(name);
        // Stays inactive until Activate, so children and components added after this line don't
        // wake before their fields are set.
        root.SetActive(false);
        roots.Add(root);
        return root;
    }

    /// <summary>
    /// The scene's UI root.
    /// </summary>
    public static GameObject Canvas()
    {
        // The RectTransform is given at creation. The Canvas component is added only after
        // SetActive(false), so it also waits for Activate.
        GameObject canvas = new GameObject("Canvas", typeof(RectTransform));
        canvas.SetActive(false);
        roots.Add(canvas);
        canvas.AddComponent<Canvas>();
        return canvas;
    }

    public static void Activate()
    {
        // The list is copied and cleared before anything is switched on. A script that wakes
        // inside the loop and builds new roots then adds them to an empty list for the next
        // Activate, and the list being walked is not changed.
        GameObject[] built = roots.ToArray();
        roots.Clear();
        foreach (GameObject root in built)
        {
            root.SetActive(true);
        }
    }

    public static GameObject Child(GameObject parent, string name, Vector3 position, params Type[] components)
    {
        GameObject go = new GameObject(name);
        // Passing false keeps local values while parenting. The world position is then set from
        // position, so position is in world space even under a moved parent.
        go.transform.SetParent(parent.transform, false);
        go.transform.position = position;
        return With(go, components);
    }

    public static GameObject Ui(GameObject parent, string name, bool active = true, params Type[] components)
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent.transform, false);
        // An object made with active false stays off after its root is activated. The hidden
        // panels that a Toggle button shows are built this way.
        go.SetActive(active);
        return With(go, components);
    }

    static GameObject With(GameObject go, Type[] components)
    {
        foreach (Type type in components)
        {
            go.AddComponent(type);
        }
        return go;
    }

    public static Text Label(GameObject parent, string name, string text)
    {
        Text label = Ui(parent, name).AddComponent<Text>();
        label.text = text;
        return label;
    }

    public static Image Picture(GameObject parent, string name)
    {
        Image image = Ui(parent, name).AddComponent<Image>();
        // The sprite takes the object's name, so Picture(track, "Preview") gets a sprite called
        // Preview.
        image.sprite = Art(name);
        return image;
    }

    public static Button Click(GameObject parent, string name, UnityAction action)
    {
        // The Image is added before the Button, so the button object also has something to draw.
        GameObject go = Ui(parent, name, true, typeof(Image));
        Button button = go.AddComponent<Button>();
        // With a null action the button has no listeners, and clicking it does nothing.
        if (action != null)
        {
            button.onClick.AddListener(action);
        }
        return button;
    }

    /// <summary>
    /// A button that shows or hides a panel.
    /// </summary>
    public static Button Toggle(GameObject parent, string name, GameObject panel, bool show)
    {
        // The lambda captures panel and show, so every click sets the same state instead of
        // flipping it. Showing and hiding one panel takes two Toggle buttons, one with true and
        // one with false.
        return Click(parent, name, () => panel.SetActive(show));
    }

    public static Material Paint(string name, Color color)
    {
        // Each call makes a new material, so two calls with the same name give two separate
        // materials.
        Material material = new Material(Shader.Find("Standard"));
        material.name = name;
        material.color = color;
        return material;
    }

    public static Sprite Art(string name)
    {
        return new Sprite() { name = name };
    }

    public static Renderer Body(GameObject go, Material material)
    {
        Renderer renderer = go.AddComponent<Renderer>();
        renderer.material = material;
        return renderer;
    }

    public static BoxCollider Box(GameObject go, Vector3 size, bool trigger)
    {
        // Each call adds another BoxCollider, even when the object already has one.
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.size = size;
        box.isTrigger = trigger;
        return box;
    }
}
