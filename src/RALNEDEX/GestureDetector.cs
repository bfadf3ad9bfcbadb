/*
 * Turns pointer input into swipe, move and pinch-zoom callbacks and exposes the enabled detector
 * through a static Instance. While the pointer is held, each frame reports the movement since the
 * previous frame to onMove or, with two touches and a zoom subscriber, the pinch change to onZoom.
 * Releasing reports a final swipe. An optional overlay inside a Canvas limits input to that
 * overlay's screen area.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RALNEDEX
{
    public class GestureDetector : MonoBehaviour
    {
        public delegate void SwipeDelegate(Vector2 swipeVector);
        public delegate void MoveDelegate(Vector2 swipeVector);
        public delegate void ZoomDelegate(float zoomDelta);

        public SwipeDelegate onSwipe;
        public MoveDelegate onMove;
        public ZoomDelegate onZoom;

        public Graphic touchOverlay;

        static GestureDetector instance;

        Vector3 prevTouchPosition;
        bool isPressed = false;

        Canvas canvas;

        /// <summary>
        /// Set in Awake and OnEnable and cleared in OnDisable, so it is null while the detector is
        /// disabled.
        /// </summary>
        public static GestureDetector Instance
        {
            get { return instance; }
        }

        void Awake()
        {
            instance = this;

            canvas = GetComponentInParent<Canvas>();
            if (canvas == null && touchOverlay != null)
            {
                Debug.Log("GestureDetector have to be a child of Canvas for access to extended touch functionality.");
            }
        }

        void Update()
        {
            if (touchOverlay != null && canvas != null)
            {
                Vector3 overlayPosition = touchOverlay.gameObject.transform.position;
                Rect overlayRect = touchOverlay.rectTransform.rect;

                Vector3 mousePos = Input.mousePosition;
                // Treats the overlay position as its top-left corner and scales its canvas size to
                // pixels; for example, width 400 at scale factor 1.5 spans 600 pixels to the
                // right. Leaving this area drops the press.
                if (mousePos.x < overlayPosition.x ||
                    mousePos.x > overlayPosition.x + overlayRect.width * canvas.scaleFactor ||
                    mousePos.y > overlayPosition.y || 
                    mousePos.y < overlayPosition.y - overlayRect.height * canvas.scaleFactor)
                {
                    isPressed = false;
                    return;
                }
            }

            if (Input.GetMouseButtonDown(0) && !isPressed)
            {
                isPressed = true;
                prevTouchPosition = Input.mousePosition;
            }

            if (Input.GetMouseButtonUp(0) && isPressed)
            {
                //swipe
                if (onSwipe != null)
                {
                    // prevTouchPosition is refreshed at the end of every pressed frame, so the
                    // swipe vector is the last frame's movement, not the whole drag.
                    onSwipe(Input.mousePosition - prevTouchPosition);
                }
                isPressed = false;
            }

            if (!isPressed)
                return;

            if (Input.touchCount == 2 && onZoom != null)
            {
                Touch t1 = Input.GetTouch(0);
                Touch t2 = Input.GetTouch(1);

                Vector2 prevPosition1 = t1.position - t1.deltaPosition;
                Vector2 prevPosition2 = t2.position - t2.deltaPosition;

                float prevMagnitude = (prevPosition1 - prevPosition2).magnitude;
                float magnitude = (t1.position - t2.position).magnitude;

                // zoom
                float zoomDelta = prevMagnitude - magnitude;
                // Positive when the fingers move together; for example, fingers 300 pixels apart
                // before and 250 now give 50.
                onZoom(zoomDelta);
            }
            else
            {
                //move
                if(onMove != null)
                    onMove(Input.mousePosition - prevTouchPosition);
            }
            
            prevTouchPosition = Input.mousePosition;
        }

        void OnEnable()
        {
            instance = this;
        }

        void OnDisable()
        {
            instance = null;
        }
    }
}
