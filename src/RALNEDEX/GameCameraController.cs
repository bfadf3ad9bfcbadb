/// <summary>
/// Game camera controller.
/// Controll different camera modes and switch betveen them.
/// </summary>

using UnityEngine;
using DG.Tweening;

namespace RALNEDEX
{
	/// <summary>
	/// Keeps one active CameraState, chosen by ChangeCameraMode, and forwards Unity's Update to it
	/// each frame. A state gets the main camera and target only when it is selected, while
	/// SetConfig pushes the vehicle's view points into all four states at once. SetTransmissionType
	/// and ChangeView move between modes, using the cached gear to pick the forward or reverse
	/// third-person view.
	/// </summary>
	public class GameCameraController : MonoBehaviour
	{
		/// <summary>
		/// Defines a set of states in which camera can be.
		/// </summary>
		public enum CameraMode
		{
			/// <summary>
			/// The integer values of these members are used directly by ChangeCameraMode(int), so
			/// reordering them changes which view a number passed to it selects.
			/// </summary>
			FP_Main, //First person main camera
			TP_Main, //Third person camera
			TP_Back, //Third person reverse camera
			TP_Free,
		}

		/// <summary>
		/// Represents a delegate which will be called when request change camera.
		/// </summary>
		public delegate void RequestChangeCamera(int mode);

		/// <summary>
		/// Passed to a state only inside ChangeCameraMode, so a state's Camera stays null until it
		/// has been selected once.
		/// </summary>
		public Camera mainCamera;

		public Transform target;

		public CameraMode cameraMode;

		/// <summary>
		/// Cached by SetTransmissionType so ChangeView can choose TP_Back instead of TP_Main when
		/// leaving the free view in reverse.
		/// </summary>
		public VehicleMobileInput.Transmission currentTransmissionType;

		[Space]
		public ThirdPersonCameraState thirdPerson = new ThirdPersonCameraState();
		public ThirdPersonCameraState reverseThirdPerson = new ThirdPersonCameraState();
		public ThirdPersonFreeCameraState freeThirdPerson = new ThirdPersonFreeCameraState();
		public FirstPersonCameraState firstPerson = new FirstPersonCameraState();

		[Space]
		public RectTransform freeTPSCameraIndicator;

		/// <summary>
		/// Null until the first ChangeCameraMode call; OnEnable uses that null to decide whether
		/// the third-person state starts enabled.
		/// </summary>
		private CameraState currentState;

		#region Abstract classes

		/// <summary>
		/// Abstract camera state for inheritance.
		/// </summary>
		public abstract class CameraState
		{
			/// <summary>
			/// Public setter, protected getter: the controller assigns the camera, and only the
			/// states themselves read it.
			/// </summary>
			public Camera Camera { protected get; set; }
			public Transform target;

			[Space]
			public bool enabled;

			[Space]
			public float changeCameraDuration = 0.5f;

			protected Vector3 targetOffset = Vector3.zero;

			public virtual void SetEnabled(bool value) { enabled = value; }

			public virtual void SetViewConfig(VehicleConfig config) { }

			/// <summary>
			/// Update this instance.
			/// </summary>
			public virtual void Update() { }

			/// <summary>
			/// Used to reset camera position after restart level or respawn.
			/// </summary>
			public virtual void MoveCameraToStartPosition() 
			{
				if (target == null || !enabled)
					return;

				// Tweens over changeCameraDuration instead of snapping, so a mode switch glides to
				// the new pose.
				Camera.transform.DOMove(target.position, changeCameraDuration);
				Camera.transform.DORotate(target.rotation.eulerAngles, changeCameraDuration);
			}
		}

		/// <summary>
		/// Base state for mirrors camera views
		/// </summary>
		[System.Serializable]
		public class MirrorCameraState : CameraState
		{
			public Transform cameraPosition;
			public CameraMode targetMode;

			/// <summary>
			/// Invoked with FP_Main when the player taps while this view is active, if a handler is
			/// set.
			/// </summary>
			public RequestChangeCamera onRequestCameraChange;

			public MirrorCameraState(CameraMode mode)
			{
				targetMode = mode;
			}

			public override void Update()
			{
				if (cameraPosition == null || !enabled)
					return;

				// Snapped each frame rather than tweened, so the view stays pinned to its mount
				// point.
				Camera.transform.position = cameraPosition.position;
				Camera.transform.rotation = cameraPosition.rotation;

				//Quick return to default view by taping on mirror view
				if (Input.GetMouseButtonDown(0) && onRequestCameraChange != null) {
					onRequestCameraChange((int)CameraMode.FP_Main);
				}
			}

			public override void MoveCameraToStartPosition()
			{
				if (cameraPosition == null || !enabled)
					return;

				Camera.transform.DOMove(cameraPosition.position, changeCameraDuration);
				Camera.transform.DORotate(cameraPosition.rotation.eulerAngles, changeCameraDuration);
			}
		}
		#endregion

		#region Monbehaviour Events
		void Start()
		{
			if (freeTPSCameraIndicator) freeTPSCameraIndicator.gameObject.SetActive (false);
		}

		void OnEnable()
		{
			// Only the current state, or the third-person state before any mode is chosen, starts
			// enabled, so at most one state reacts to input at a time.
			thirdPerson.SetEnabled (currentState == null);
			reverseThirdPerson.SetEnabled (false);
			freeThirdPerson.SetEnabled (false);
			firstPerson.SetEnabled (false);
			if (currentState != null)
				currentState.SetEnabled (true);
		}

		void OnDisable()
		{

		}

		/// <summary>
		/// Hides the free-view hint as soon as the player drags, so it is shown only until the
		/// first gesture.
		/// </summary>
		void OnCameraMove(Vector2 moveVector) {
			if (freeTPSCameraIndicator) freeTPSCameraIndicator.gameObject.SetActive (false);
		}
		#endregion

		#region Public methods

		/// <summary>
		/// Cycles views: FP_Main goes to TP_Free, TP_Main or TP_Back go to FP_Main, and TP_Free
		/// returns to the third-person view matching the gear.
		/// </summary>
		public void ChangeView()
		{
			if (GestureDetector.Instance) {
				// Removing before adding keeps exactly one subscription however many times
				// ChangeView runs.
				GestureDetector.Instance.onMove -= OnCameraMove;
				GestureDetector.Instance.onMove += OnCameraMove;
			}

			switch (cameraMode) {
			case CameraMode.FP_Main:
				{
					ChangeCameraMode ((int)CameraMode.TP_Free);
					break;
				}
			case CameraMode.TP_Main:
			case CameraMode.TP_Back:
				{
					ChangeCameraMode((int)CameraMode.FP_Main);
					break;
				}
			case CameraMode.TP_Free:
				{
					if (currentTransmissionType == VehicleMobileInput.Transmission.R)
						ChangeCameraMode ((int)CameraMode.TP_Back);
					else
						ChangeCameraMode ((int)CameraMode.TP_Main);
					break;
				}
			}
		}

		/// <summary>
		/// Only the current state is updated here; the other states receive the target when
		/// ChangeCameraMode selects them.
		/// </summary>
		public void SetTarget(Transform target)
		{
			this.target = target;

			if (currentState != null)
				currentState.target = target;
		}

		/// <summary>
		/// The int is cast without a range check. A value outside 0–3 matches no case, so the
		/// previous state, just disabled, is re-enabled below while cameraMode holds the unmatched
		/// value.
		/// </summary>
		public void ChangeCameraMode(int mode)
		{
			// Hidden first on every switch; only the TP_Free branch shows it again.
			if (freeTPSCameraIndicator) freeTPSCameraIndicator.gameObject.SetActive (false);

			cameraMode = (CameraMode)mode;

			//Disable current camera state
			if (currentState != null)
				currentState.SetEnabled(false);

			switch (cameraMode) {
			case CameraMode.FP_Main: 
				{
					currentState = firstPerson;
					break;
				}
			case CameraMode.TP_Main: 
				{
					currentState = thirdPerson; 
					break;
				}
			case CameraMode.TP_Back: 
				{
					currentState = reverseThirdPerson; 
					break;
				}
			case CameraMode.TP_Free: 
				{
					if (freeTPSCameraIndicator) freeTPSCameraIndicator.gameObject.SetActive (true);
					currentState = freeThirdPerson; 
					break;
				}
			}

			// Camera and target are assigned before SetEnabled and MoveCameraToStartPosition,
			// because both read them.
			if (currentState != null)
			{
				currentState.target = target;
				currentState.Camera = mainCamera;
				currentState.SetEnabled(true);
				currentState.MoveCameraToStartPosition();
			}
		}

		/// <summary>
		/// Swaps only between TP_Main and TP_Back; the first-person and free views ignore gear
		/// changes.
		/// </summary>
		public void SetTransmissionType(VehicleMobileInput.Transmission type)
		{
			currentTransmissionType = type;

			if (type == VehicleMobileInput.Transmission.R) {
				if (cameraMode == CameraMode.TP_Main)
					ChangeCameraMode ((int)CameraMode.TP_Back);
			} else {
				if (cameraMode == CameraMode.TP_Back)
					ChangeCameraMode ((int)CameraMode.TP_Main);
			}
		}

		public void SetConfig(VehicleConfig config)
		{
			thirdPerson.SetViewConfig(config);
			reverseThirdPerson.SetViewConfig(config);
			freeThirdPerson.SetViewConfig(config);
			firstPerson.SetViewConfig(config);
		}

		void Update()
		{
			if (currentState != null)
				currentState.Update();
		}
		#endregion

		#region Camera States
		//Third person camera state
		[System.Serializable]
		public class ThirdPersonCameraState : CameraState
		{
			public Vector3 cameraOffsetDirection = Vector3.back;

			public Vector3 cameraRotation = Vector3.zero;

			[Space(5.0f)]
			public float distance = 10f;

			public float height = 5f;

			[Space]
			public float cameraFollowSpeed = 0.5f;

			public override void SetViewConfig (VehicleConfig config)
			{
				distance = config.viewDistance;
			}

			public override void Update()
			{
				if (target == null || !enabled)
					return;

				// With the defaults (back direction, distance 10, height 5) the camera sits 10
				// units behind the car along its heading and 5 units above it.
				Vector3 newPosition = target.transform.position + target.transform.rotation * cameraOffsetDirection * distance + new Vector3(0.0f, height);
				Vector3 newRotation = target.transform.rotation.eulerAngles + cameraRotation;
				// Zeroing z keeps the camera level when the car rolls.
				newRotation.z = 0.0f;

				// A new tween toward the freshly computed pose starts each frame, which makes the
				// camera trail the car rather than lock onto it.
				Camera.transform.DOMove(newPosition, cameraFollowSpeed);
				Camera.transform.DORotate(newRotation, cameraFollowSpeed);
			}

			public override void MoveCameraToStartPosition()
			{
				// Reuses the follow logic, so entering this view tweens over cameraFollowSpeed,
				// not changeCameraDuration.
				Update();
			}
		}

		[System.Serializable]
		public class ThirdPersonFreeCameraState : CameraState
		{
			public Vector3 cameraOffsetDirection = Vector3.back;

			public Vector3 cameraRotation = Vector3.zero;

			[Space]
			public float distance = 10f;
			/// <summary>
			/// orbitDistance starts as a copy of distance, and Update clamps it to 3–8, so the
			/// default distance of 10 takes effect as 8.
			/// </summary>
			public float maxDistance = 8f;
			public float minDistance = 3f;

			[Space]
			public float cameraSpeed = 1f;

			public float zoomSpeed = 1f;

			[Space]
			public float maxVerticalAngle = 80f;

			public float minVerticalAngle = 5f;

			[Space]
			public float cameraFollowSpeed = 0.5f;

			private float angleX = 0f;
			private float angleY = 0f;
			private float orbitDistance;

			/// <summary>
			/// Ignores the vehicle config; it only resets the orbit radius to the inspector
			/// distance.
			/// </summary>
			public override void SetViewConfig (VehicleConfig config)
			{
				orbitDistance = distance;
			}

			/// <summary>
			/// Gesture handlers are attached only while enabled. ChangeCameraMode disables the old
			/// state before enabling the new one, so reselecting TP_Free unsubscribes and then
			/// subscribes once.
			/// </summary>
			public override void SetEnabled(bool value)
			{
				base.SetEnabled (value);

				// ChangeCameraMode then calls MoveCameraToStartPosition, which sets both angles to
				// zero, so on that path this seed does not persist.
				if (value && Camera != null) {
					angleX = cameraRotation.x; angleY = cameraRotation.y;
				}

				GestureDetector inputDetector = GestureDetector.Instance;
				if (inputDetector == null) {
					Debug.Log("OrbitCamera : Missing instance of GestureDetector");
					return;
				}

				if (enabled) {
					inputDetector.onMove += OnCameraMove;
					inputDetector.onZoom += OnCameraZoom;
				} else {
					inputDetector.onMove -= OnCameraMove;
					inputDetector.onZoom -= OnCameraZoom;
				}
			}

			public void OnCameraMove(Vector2 moveVector) {
				// Example: a 100-pixel upward drag at cameraSpeed 1 lowers angleX by 2 degrees,
				// then clamps it to 5–80. The clamp applies only on a drag, so the zero set by
				// MoveCameraToStartPosition holds until the first gesture.
				angleX -= moveVector.y * cameraSpeed *  0.02f;
				angleY += moveVector.x * cameraSpeed *  0.02f;

				angleX = Mathf.Clamp(angleX, minVerticalAngle, maxVerticalAngle);
			}

			public void OnCameraZoom (float zoomDelta) {
				// Scaled by Time.deltaTime, so the zoom rate does not depend on gesture event
				// frequency; the radius stays within 3–8.
				orbitDistance = Mathf.Clamp(orbitDistance + zoomDelta * zoomSpeed * Time.deltaTime, minDistance, maxDistance);
			}

			public override void MoveCameraToStartPosition()
			{
				angleX = 0.0f;
				angleY = 0.0f;

				Update();
			}

			public override void Update()
			{
				if (target == null || !enabled)
					return;

				// The orbit ignores the car's rotation. Example: angleX 30, zero cameraRotation
				// and orbitDistance 5 place the camera 2.5 units above and about 4.33 behind the
				// target on world axes.
				Quaternion rotation = Quaternion.Euler(cameraRotation + new Vector3(angleX, angleY, 0f));
				orbitDistance = Mathf.Clamp(orbitDistance, minDistance, maxDistance);
				Vector3 position = rotation * Vector3.back * orbitDistance + target.position;
				Camera.transform.DORotateQuaternion(rotation, cameraFollowSpeed);
				Camera.transform.DOMove(position, cameraFollowSpeed);
			}
		}
		#endregion

		//FirstPerson camera state
		[System.Serializable]
		public class FirstPersonCameraState : MirrorCameraState
		{
			public LayerMask myLayerMask;

			[Space]
			public Camera leftCamera;
			public Camera rightCamera;
			public Camera backCamera;

			[Space]
			public float cameraSpeed = 0.5f;
			
			private Transform leftCameraPosition;
			private Transform rightCameraPosition;
			private Transform backCameraPosition;

			public float maxVerticalAngle = 10.0f;
			public float maxHorizontalAngle = 45.0f;

			public FirstPersonCameraState() : base(CameraMode.FP_Main) { }

			public override void SetEnabled (bool value)
			{
				base.SetEnabled(value);

				// All three mirror cameras must be assigned, and they switch on and off together
				// with the driver view.
				leftCamera.enabled = value;
				rightCamera.enabled = value;
				backCamera.enabled = value;
			}

			public override void SetViewConfig (VehicleConfig config)
			{
				cameraPosition = config.driverView;  
				leftCameraPosition = config.leftMirrorView;
				rightCameraPosition = config.rightMirrorView;
				backCameraPosition = config.backView;
			}

			public override void Update()
			{
				if (cameraPosition == null || !enabled)
					return;

				// Position snaps to the seat while rotation is tweened over cameraSpeed, so head
				// motion is smoothed without drifting away from the driver view.
				Camera.transform.position = cameraPosition.position;
				Camera.transform.DORotate(cameraPosition.rotation.eulerAngles, cameraSpeed);

				// Relies on SetViewConfig having filled the mirror transforms; only cameraPosition
				// is null-checked above.
				leftCamera.transform.position = leftCameraPosition.position;
				leftCamera.transform.rotation = leftCameraPosition.rotation;

				rightCamera.transform.position = rightCameraPosition.position;
				rightCamera.transform.rotation = rightCameraPosition.rotation;

				backCamera.transform.position = backCameraPosition.position;
				backCamera.transform.rotation = backCameraPosition.rotation;
			}

			public override void MoveCameraToStartPosition()
			{
				// Finishes any tweens still running on the main camera, such as third-person
				// follow moves, so they stop pulling it once the driver view takes over.
				Camera.transform.DOComplete();
				Update();
			}
		}
	}
}
