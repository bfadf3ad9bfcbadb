/*
 * Drives a level's parking stages: the end points are visited in order, and only the current one
 * is active and carries the shared indicator. Each frame, when the player car is within
 * updateDistance of that point, the point turns active-coloured and OnPointReached fires while the
 * car overlaps it facing the right way. SetPointReached then hides that point and moves to the
 * next one. Awake instantiates the indicator and sets up stage 0, Start calls Reset, and optional
 * tutorial hints guide shifting into drive and parking.
 */
using System;
using RALNEDEX;
using UnityEngine;

public class LevelController : MonoBehaviour {
    public OGScene levelScene = OGScene.GAME;
    public DayNightController.LocationTime time;

    [Space]
    public Transform[] endPoints;
    public Transform startPoint;

	public Color[] availableCarColors = new Color[0];
	public Sprite levelPreviewImage;

	public Color activeEndPointColor = Color.green;
	public Color inactiveEndPointColor = Color.white;
	public Color unavailableEndPointColor = Color.white;

	public GameObject endPointIndicator;

    [Space]
    public float updateDistance = 10f;

    [Header("Point indicators")]
    public Transform indicatorsContainer;
    public UnityEngine.Object indicatorPrefab;

    [Space]
    public GameObject playerCar;

    [Header("Tutorial")]
    public bool showTutorial;
    [Space]
    public GameObject parkingHelpIndicator;
    [Space]
    public GameObject driveHelpIndicator;

    public VehicleMobileInput mobileInput;

    bool isDriveTutorialComplete = false;

    public int CurrentStageIndex { get; private set; }
    public CollidersDetector CurrentEndPointDetector { get; private set; }
	public float TimeSinceStart { get; private set; }

    public delegate void PointReachDelegate(int index);
    public PointReachDelegate OnPointReached;

    /// <summary>
    /// Returns 0 when no end points are assigned, so Reset's loop does nothing.
    /// </summary>
    public int TotalStages
    {
        get
        {
            return endPoints != null ? endPoints.Length : 0;
        }
    }

    private void Awake()
    {
        // Replaces the assigned prefab reference with a scene copy, which UpdateEndPoint moves
        // onto the current point.
        endPointIndicator = Instantiate(endPointIndicator) as GameObject;
        CurrentStageIndex = 0;
        UpdateEndPoint();
    }

    void Start () {
        Reset();
	}

	/// <summary>
	/// Gives every CarColorChanger in the scene a random colour from the list; an empty list leaves
	/// colours unchanged.
	/// </summary>
	public void ChangeCarColors() 
	{
		if (availableCarColors.Length > 0) {
			CarColorChanger[] carsColorsChangers = (CarColorChanger[])FindObjectsOfType(typeof(CarColorChanger));

			for (int i = 0; i < carsColorsChangers.Length; i++) {
				carsColorsChangers[i].SetColor(availableCarColors[UnityEngine.Random.Range(0, availableCarColors.Length)]);
			}
		}
	}

    BasicColorChanger endPointColorChanger;

    /// <summary>
    /// For example, with 3 end points, reaching stage 2 raises CurrentStageIndex to 3, which is not
    /// below 3, so OnPointReached fires with 3, the stage count, instead of a next point being
    /// activated.
    /// </summary>
    public void SetPointReached(int index)
    {
        CurrentEndPointDetector.gameObject.SetActive(false);
        CurrentStageIndex ++;
        if (CurrentStageIndex < TotalStages)
        {
            UpdateEndPoint();
        }
        else
        {
            if (OnPointReached != null)
            {
                OnPointReached(CurrentStageIndex);
            }
        }
    }

    void Update()
    {
        // The drive hint stays up until the transmission is in D; after that it is not shown again
        // until Reset.
        if (showTutorial && !isDriveTutorialComplete)
        {
            if (mobileInput && mobileInput.TransInput != VehicleMobileInput.Transmission.D)
            {
                if (driveHelpIndicator)
                {
                    driveHelpIndicator.SetActive(true);
                }
            }
            else
            {
                isDriveTutorialComplete = true;
                if (driveHelpIndicator)
                {
                    driveHelpIndicator.SetActive(false);
                }
            }
        }

        // The check runs only within updateDistance of the point; farther away, the point keeps
        // its last colour.
        if (playerCar != null && CurrentEndPointDetector != null && Vector3.Distance(playerCar.transform.position, CurrentEndPointDetector.transform.position) < updateDistance)
        {
            if (CurrentEndPointDetector.IsCollided() && AreCarInSameDirectionWithPoint())
            {
                if (parkingHelpIndicator && showTutorial)
                {
                    parkingHelpIndicator.SetActive(true);
                }
                SetEndPointColor(activeEndPointColor);
                // This is called again on every frame the car stays parked, so subscribers receive
                // the current stage index repeatedly.
                if (OnPointReached != null)
                {
                    OnPointReached(CurrentStageIndex);
                }
                else
                {
                    Debug.Log("Level success delegate is MISSING");
                }
            }
            else
            {
                if (parkingHelpIndicator && showTutorial)
                {
                    parkingHelpIndicator.SetActive(false);
                }
                SetEndPointColor(inactiveEndPointColor);
            }
        }
    }

    private void SetEndPointColor(Color color)
    {
        if (endPointColorChanger != null)
        {
            endPointColorChanger.SetEmissionColor(color);
        }
    }

    /// <summary>
    /// Both vectors are unit length, so a dot product above 0.7 means the car's forward is within
    /// about 45.6 degrees of the point's right axis; a car facing the opposite way fails.
    /// </summary>
    private bool AreCarInSameDirectionWithPoint()
    {
        return Vector3.Dot(playerCar.transform.forward, CurrentEndPointDetector.transform.right) > 0.7f;
    }

    public void OnDestroyLevel()
    {
        if(showTutorial)
        {
            if (parkingHelpIndicator)
            {
                parkingHelpIndicator.SetActive(false);
            }

            if (driveHelpIndicator)
            {
                driveHelpIndicator.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Restarts from stage 0: points after the current one get the unavailable colour and stage 0
    /// gets the inactive colour. Every detector is cleared and every point hidden before
    /// UpdateEndPoint reactivates stage 0.
    /// </summary>
    public void Reset()
    {
        // Stores the real-time clock reading at reset, not an elapsed time.
        TimeSinceStart = Time.realtimeSinceStartup;

        CurrentStageIndex = 0;

        for (int i = 0; i < TotalStages; i++)
        {
            Transform p = endPoints[i];

            BasicColorChanger changer = p.GetComponent<BasicColorChanger>();
            CollidersDetector detector = p.GetComponent<CollidersDetector>();

            if (changer)
            {
                if (i > CurrentStageIndex)
                {
                    changer.SetEmissionColor(unavailableEndPointColor);
                }
                else
                {
                    changer.SetEmissionColor(inactiveEndPointColor);
                }
            }

            if (detector)
            {
                detector.Reset();
            }

            p.gameObject.SetActive(false);
        }

        UpdateEndPoint();

        if (showTutorial)
        {
            isDriveTutorialComplete = false;

            if (parkingHelpIndicator)
            {
                parkingHelpIndicator.SetActive(false);
            }

            if (driveHelpIndicator)
            {
                driveHelpIndicator.SetActive(true);
            }    
        }
        else
        {
            if (driveHelpIndicator)
            {
                driveHelpIndicator.SetActive(false);
            }
        }
    }

	/// <summary>
	/// Out-of-range stages leave the previous detector and indicator in place.
	/// </summary>
	private void UpdateEndPoint()
	{
		if (CurrentStageIndex >= 0 && CurrentStageIndex < endPoints.Length)
		{
			CurrentEndPointDetector = endPoints[CurrentStageIndex].GetComponent<CollidersDetector>();
			endPointColorChanger = endPoints[CurrentStageIndex].GetComponent<BasicColorChanger>();
			CurrentEndPointDetector.gameObject.SetActive(true);
			// worldPositionStays false puts the indicator at the same local offset on each point.
			endPointIndicator.transform.SetParent(CurrentEndPointDetector.transform, false);
		}
	}
}
