/*
 * Applies and persists a car's paint choice. On Awake it reads the state string stored under tag,
 * sets both the active and saved color from it, paints colorRenderers, settles each ColorState's
 * lock and then notifies apply listeners. Color changes go to the active state at once. Save
 * copies the active state to the saved one and, with saveInPrefs, writes it to PlayerPrefs, while
 * Reset restores the saved state. ColorState keeps a per-color unlock flag in PlayerPrefs under a
 * key built from its ID.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

using Debug = UnityEngine.Debug;
using String = System.String;

public class TuningController : MonoBehaviour
{
    public delegate void ApplyedDelegate();

    public string tag = "tuning";

    public bool saveInPrefs = true;

    public ColorState[] colors = new ColorState[] { };

    [System.Serializable]
    public class ColorState
    {
        public enum LockType
        {
            NONE,
            Time,
            Ad
        }

        public string ID;
        [Space]
        public Material material;

        [Space]
        public Color color;

        public Sprite preview;

        [Space]
        public LockType lockType;
        /// <summary>
        /// A Time lock lasts this many hours after first launch, from 0 to 168.
        /// </summary>
        [Range(0, 168)]
        public int lockTimeHours = 1;

        /// <summary>
        /// Admins get every color unlocked. A lock that is already satisfied, by elapsed time or a
        /// stored unlock, is dropped so later checks return false without reading prefs.
        /// </summary>
        public void Init()
        {
            if (PlayerInfo.IsAdmin)
            {
                lockType = LockType.NONE;
            }

            switch (lockType)
            {
                case LockType.Ad:
                case LockType.Time:
                    if (!Locked)
                        lockType = LockType.NONE;
                    break;
            }
        }

        public bool Locked
        {
            get
            {
                switch (lockType)
                {
                    case LockType.NONE:
                        return false;
                    case LockType.Time:
                        // One hour is 36,000,000,000 ticks (10,000,000 per second times 3600).
                        // With lockTimeHours of 24, the color stays locked for 864,000,000,000
                        // ticks after first launch unless it is unlocked earlier.
                        return (DateTime.UtcNow.Ticks - PlayerInfo.FirstLaunchDate) < lockTimeHours*36000000000L && PlayerPrefs.GetInt(PrefsTag, 0) == 0;
                    case LockType.Ad:
                        return PlayerPrefs.GetInt(PrefsTag, 0) == 0;
                    // Any other lock value counts as locked.
                    default:
                        return true;
                }
            }
        }

        private string PrefsTag
        {
            // Built from the hash of ID, so colors with the same ID share one flag.
            get { return "color_" + ID.GetHashCode(); }
        }

        /// <summary>
        /// Only Ad and Time locks are recorded. The stored 1 keeps the color unlocked in later
        /// sessions.
        /// </summary>
        public void Unlock()
        {
            switch (lockType)
            {
                case LockType.Ad:
                case LockType.Time:
                    PlayerPrefs.SetInt(PrefsTag, 1);
                    lockType = LockType.NONE;
                    break;
            }
        }
    }

    private TuningState ActiveState = new TuningState();
    private TuningState SavedState = new TuningState();

    public int Color
    {
        get { return ActiveState.Color; }
        set
        {
            SetColor(value);
        }
    }

    [Header("Colors")]
    [Space]
    public Renderer[] colorRenderers;
    public Material defaultColorMaterial;
    public int defaultColor;

    /// <summary>
    /// color indexes the colors array, so it must be in range.
    /// </summary>
    private void SetColor(int color)
    {
        ActiveState.Color = color;
        ColorState colorState = colors[color];

        // A color's own material is cloned, so tinting leaves the shared asset unchanged. Without
        // one, defaultColorMaterial itself is tinted and shared by all renderers.
        Material mat = colorState.material ? Instantiate(colorState.material) : defaultColorMaterial;

        // Shaders whose name contains ColorMask take one color per channel, so the same color is
        // set on all four.
        if (mat.shader.name.Contains("ColorMask"))
        {
            mat.SetColor("_RedColor", colorState.color);
            mat.SetColor("_BlueColor", colorState.color);
            mat.SetColor("_GreenColor", colorState.color);
            mat.SetColor("_AlphaColor", colorState.color);
        }
        else
        {
            mat.color = colorState.color;
        }

        foreach (Renderer rend in colorRenderers)
        {
            rend.material = mat;
        }
    }

    void Awake()
    {
        // With nothing saved the string is empty, so Deserialize fails to parse it, logs the error
        // and leaves Color at its current value.
        Debug.LogFormat("Applying state from TuningController {0} : {1}", this.gameObject.name, GetSerializedStateString());
        ApplyState(GetSerializedStateString());

        foreach (ColorState state in colors)
        {
            state.Init();
        }

        // Set before notifying, so listeners added from now on are called immediately by
        // AddApplyListener.
        applyed = true;
        if (onTuningStateApplyed != null) onTuningStateApplyed();
    }

    public void ApplyState(string state)
    {
        DeserializeState(state);
        ApplyState();
    }

    private void ApplyState()
    {
        SetColor(ActiveState.Color);
    }

    /// <summary>
    /// Discards unsaved changes and repaints with the saved color.
    /// </summary>
    void Reset()
    {
        ActiveState = SavedState.Clone();
        ApplyState();
    }

    public void Save()
    {
        SavedState = ActiveState.Clone();
        if (saveInPrefs)
        {
            PlayerPrefs.SetString(tag, SavedState.Serialize());
        }
    }

    private event ApplyedDelegate onTuningStateApplyed;
    private bool applyed = false;

    /// <summary>
    /// Late subscribers are called at once instead of waiting for an event that has already fired;
    /// earlier ones are called once from Awake.
    /// </summary>
    public void AddApplyListener(ApplyedDelegate listener)
    {
        if (applyed)
        {
            listener();
        }
        else
        {
            onTuningStateApplyed += listener;
        }
    }

    public void RemoveApplyListener(ApplyedDelegate listener)
    {
        onTuningStateApplyed -= listener;
    }

    public string GetSerializedStateString()
    {
        return PlayerPrefs.GetString(tag, String.Empty);
    }

    private string SerializeState()
    {
        return SavedState.Serialize();
    }

    /// <summary>
    /// Both states take the input, so a later Reset returns to it.
    /// </summary>
    private void DeserializeState(string input)
    {
        ActiveState.Deserialize(input);
        SavedState.Deserialize(input);
    }

    [System.Serializable]
    class TuningState
    {
        private const int SERIALIZED_TUNING_PARAMETERS = 1;

        public int Color;

        public string Serialize()
        {
            List<string> parts = new List<string>();
            parts.Add(Color.ToString());
            return String.Join("|", parts.ToArray());
        }

        /// <summary>
        /// Fields are read in order from a '|'-separated list, so "3" sets Color to 3, and input
        /// with fewer parts than expected is ignored. A parse error is logged and leaves Color
        /// unchanged.
        /// </summary>
        public void Deserialize(string input)
        {
            try
            {
                Queue<string> queue = new Queue<string>(input.Split('|'));
                if (queue.Count < SERIALIZED_TUNING_PARAMETERS)
                {
                    return;
                }

                Color = int.Parse(queue.Dequeue());
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
                return;
            }
        }

        public TuningState Clone()
        {
            return new TuningState()
            {
                Color = this.Color
            };
        }
    }
}
