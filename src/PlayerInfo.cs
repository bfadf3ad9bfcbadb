/*
 * Keeps the player's settings and progress in PlayerPrefs, one key per property, so every getter
 * reads storage and every setter writes it at once, with nothing cached in the class. Update is
 * meant to run at startup: it stamps the first launch time once, and when the stored data version
 * differs from the one passed in, it calls Clear to reset settings and progress to defaults. Some
 * getters fill in a missing value on first read and write it back, taking it from the car list,
 * the location list or the current quality setting. XP and PlayerLevel move together: assigning XP
 * can raise the level, and the level's setter is private.
 */
using RALNEDEX;
using UnityEngine;

public class PlayerInfo
{
    /// <summary>
    /// LevelReached holds this value when no level has been reached, and Clear resets it to this.
    /// </summary>
    public const int LEVEL_REACHED_NONE = 0;

    public enum ControlType : int
    {
        ARROWS_RIGHT,
        VISUAL_WHEEL_RIGHT,
        ACCELEROMETER,
        ARROWS_LEFT,
        VISUAL_WHEEL_LEFT
    }

    public enum ControlTypeOption : int
    {
        LEFT,
        RIGHT
    }

    /// <summary>
    /// These strings are the PlayerPrefs keys, so renaming one leaves the value stored under the
    /// old key unread.
    /// </summary>
    private const string INFO_VERSION_TAG = "info_version";
    private const string CONTROL_TYPE_TAG = "control_type";
    private const string QUALITY_LEVEL_TAG = "quality_level";
    private const string LEVEL_COUNT_TAG = "level_count";
    private const string LEVEL_REACHED_TAG = "level_reached";
    private const string CURRENT_CAR_NAME_TAG = "current_car";
    private const string CURRENT_CAR_INDEX_TAG = "current_car_index";
    private const string ALL_INCLUSIVE_TAG = "all_inclusive";
    private const string FIRST_LAUNCH_DATE_TAG = "first_launch_date";
    private const string RATING_TAG = "rating";
    private const string WIN_COUNT_TAG = "win_count";
    private const string LOOSE_COUNT_TAG = "loose_count";
    private const string PLAYER_XP_COUNT_TAG = "player_xp";
    private const string PLAYER_LEVEL_TAG = "player_level";
    private const string PLAYER_NICKNAME_TAG = "player_nickname";
    private const string GARAGE_TUTORIAL_TAG = "tutorial_garage";
    private const string MENU_TUTORIAL_TAG = "tutorial_menu";

    /// <summary>
    /// Resets settings and progress to defaults, leaving Nickname, MenuTutorialViewed and
    /// FirstLaunchDate as stored. A null car name and a level count of -1 are what those getters
    /// treat as missing, so they derive fresh values on the next read. Setting QualityLevel also
    /// applies it to QualitySettings right away.
    /// </summary>
    static public void Clear()
    {
        CurrentCarName = null;
        CurrentCarIndex = 0;
        SelectedControlType = ControlType.ACCELEROMETER;
        QualityLevel = 2;
        LevelsCount = -1;
        LevelReached = LEVEL_REACHED_NONE;
        GarageTutorialViewed = false;
        OnlineRating = 0;
        OnlineWins = 0;
        OnlineLooses = 0;
        XP = 0;
        PlayerLevel = 0;
    }

    /// <summary>
    /// The first launch stamp is taken before any Clear, which does not touch it. With no stored
    /// version the getter reports 1, so Update(1) on a fresh install clears nothing, while
    /// Update(2) resets everything and then stores 2.
    /// </summary>
    static public void Update(int version)
    {
        if (FirstLaunchDate == 0)
        {
            FirstLaunchDate = System.DateTime.UtcNow.Ticks;
        }
        if (Version != version)
        {
            Clear();
        }
        Version = version;
    }

    static public int Version
    {
        get { return PlayerPrefs.GetInt(INFO_VERSION_TAG, 1); }
        internal set { PlayerPrefs.SetInt(INFO_VERSION_TAG, value); }
    }

    /// <summary>
    /// Stored as a string because PlayerPrefs has no long storage. A missing or unparsable value
    /// reads as 0, which Update treats as never launched. When set by Update, the value is UTC
    /// DateTime ticks.
    /// </summary>
    static public long FirstLaunchDate
    {
        get
        {
            long date = 0;
            if (long.TryParse(PlayerPrefs.GetString(FIRST_LAUNCH_DATE_TAG, "0"), out date))
            {
                return date;
            }
            return 0;
        }
        set { PlayerPrefs.SetString(FIRST_LAUNCH_DATE_TAG, value.ToString()); }
    }

    static public string CurrentCarName
    {
        get
        {
            // When no name is stored, the car at CurrentCarIndex is looked up and its name is
            // saved so later reads skip the lookup. The index must lie within the car list.
            string name = PlayerPrefs.GetString(CURRENT_CAR_NAME_TAG, null);
            if (string.IsNullOrEmpty(name))
            {
                name = OGResources.Cars.GetAll()[CurrentCarIndex].name;
                CurrentCarName = name;
            }
            return name;
        }
        set { PlayerPrefs.SetString(CURRENT_CAR_NAME_TAG, value); }
    }

    static public int CurrentCarIndex
    {
        get { return PlayerPrefs.GetInt(CURRENT_CAR_INDEX_TAG, 0); }
        set { PlayerPrefs.SetInt(CURRENT_CAR_INDEX_TAG, value); }
    }

    static public ControlType SelectedControlType
    {
        get { return (ControlType)PlayerPrefs.GetInt(CONTROL_TYPE_TAG, (int)ControlType.ACCELEROMETER); }
        set { PlayerPrefs.SetInt(CONTROL_TYPE_TAG, (int)value); }
    }

    static public int QualityLevel
    {
        get
        {
            // -1 means nothing is stored. The engine's current quality level is then adopted and
            // saved, without being reapplied.
            int level = PlayerPrefs.GetInt(QUALITY_LEVEL_TAG, -1);
            if (level == -1)
            {
                level = QualitySettings.GetQualityLevel();
                PlayerPrefs.SetInt(QUALITY_LEVEL_TAG, level);
            }
            return level;
        }
        set
        {
            PlayerPrefs.SetInt(QUALITY_LEVEL_TAG, value);
            QualitySettings.SetQualityLevel(value);
        }
    }

    static public int LevelsCount
    {
        get
        {
            // -1 means not yet counted. The location list length is then taken and cached, and
            // Clear writes -1 to force a recount.
            int value = PlayerPrefs.GetInt(LEVEL_COUNT_TAG, -1);
            if (value == -1)
            {
                value = OGResources.Locations.GetAll().Length;
                PlayerPrefs.SetInt(LEVEL_COUNT_TAG, value);
            }
            return value;
        }
        set { PlayerPrefs.SetInt(LEVEL_COUNT_TAG, value); }
    }

    static public int LevelReached
    {
        get { return PlayerPrefs.GetInt(LEVEL_REACHED_TAG, LEVEL_REACHED_NONE); }
        set { PlayerPrefs.SetInt(LEVEL_REACHED_TAG, value); }
    }

    static public bool GarageTutorialViewed
    {
        // Flags are stored as ints, with 1 for true and 0 for anything else.
        get { return PlayerPrefs.GetInt(GARAGE_TUTORIAL_TAG, 0) == 1; }
        set { PlayerPrefs.SetInt(GARAGE_TUTORIAL_TAG, value ? 1 : 0); }
    }

    static public bool MenuTutorialViewed
    {
        get { return PlayerPrefs.GetInt(MENU_TUTORIAL_TAG, 0) == 1; }
        set { PlayerPrefs.SetInt(MENU_TUTORIAL_TAG, value ? 1 : 0); }
    }

    /// <summary>
    /// Not persisted, so it lasts only for the current run. TuningController reads it to drop all
    /// color locks.
    /// </summary>
    static public bool IsAdmin { get; set; }

    static public float OnlineRating
    {
        get { return PlayerPrefs.GetFloat(RATING_TAG, 0); }
        set { PlayerPrefs.SetFloat(RATING_TAG, value); }
    }

    static public int OnlineWins
    {
        get { return PlayerPrefs.GetInt(WIN_COUNT_TAG, 0); }
        set { PlayerPrefs.SetInt(WIN_COUNT_TAG, value); }
    }

    static public int OnlineLooses
    {
        get { return PlayerPrefs.GetInt(LOOSE_COUNT_TAG, 0); }
        set { PlayerPrefs.SetInt(LOOSE_COUNT_TAG, value); }
    }

    static public string Nickname
    {
        get { return PlayerPrefs.GetString(PLAYER_NICKNAME_TAG, null); }
        set { PlayerPrefs.SetString(PLAYER_NICKNAME_TAG, value); }
    }

    static public int XP
    {
        get { return PlayerPrefs.GetInt(PLAYER_XP_COUNT_TAG, 0); }
        // Reaching the next level's threshold raises the level by one and keeps only the surplus.
        // For example, at level 2 with XPToLevel(3) = 100, assigning 130 stores level 3 and XP 30.
        // Each assignment checks a single threshold.
        set
        {
            int level = PlayerLevel;
            int nextLevelXP = XPSystem.XPToLevel(level + 1);
            if (value >= nextLevelXP)
            {
                PlayerLevel++;
                value -= nextLevelXP;
            }
            PlayerPrefs.SetInt(PLAYER_XP_COUNT_TAG, value);
        }
    }
    static public long XPToNextLevel
    {
        // XP counts progress within the current level, so the remainder is the next threshold
        // minus XP. For example, a threshold of 100 and XP of 30 gives 70.
        get { return XPSystem.XPToLevel(PlayerLevel + 1) - XP; }
    }

    static public int PlayerLevel
    {
        get { return PlayerPrefs.GetInt(PLAYER_LEVEL_TAG, 0); }
        // Private, so outside this class the level changes only through the XP setter.
        private set { PlayerPrefs.SetInt(PLAYER_LEVEL_TAG, value); }
    }
}
