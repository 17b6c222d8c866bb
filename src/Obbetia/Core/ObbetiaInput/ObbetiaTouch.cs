/*
 * Turns screen touches into a two-button pointer: one finger holds button 0 and exactly two
 * fingers hold button 1. The pointer pose is a ray from the event camera through the first touch,
 * or through the mouse position when nothing touches. Each Update recomputes the two-finger
 * average movement and the vector between the fingers. ProcessButtonState turns the touch count
 * into pressed, became-pressed and became-released flags in _buttonState, and fires the press and
 * release handlers only on changes.
 */
using System.Collections.Generic;
using Obbetia.Core.Extensions;
using Obbetia.Core.StereoCore;
using UnityEngine;

namespace Obbetia.Core.ObbetiaInput
{
    public class ObbetiaTouch : ObbetiaPointer
    {
        public override bool IsTouchPointer
        {
            get
            {
                return true;
            }
        }

        public override int Id
        {
            get
            {
                return 2000;
            }
        }

        public override int ButtonCount
        {
            get
            {
                return 2;
            }
        }

        public override Vector2 ScrollDelta => Vector2.zero;

        public override bool IsVisible => true;

        
        Vector2 touchDelta;
        public override Vector2 TouchAverageMovement => _twoFingerAverageMovement;

        public override Vector2 TwoFingerMovement => betweenFingersMovement;

        /// <summary>
        /// One finger, or any count other than zero and two, holds button 0; exactly two fingers
        /// hold only button 1, so going from one finger to two switches which button is down.
        /// </summary>
        public override bool GetButton(int id)
        {
            return Input.touches.Length == 2 ? id == 1 : (id == 0 && Input.touches.Length != 0);
        }

        /// <summary>
        /// Reports a press only on the frame the relevant touch begins: the second touch when two
        /// are down, the first when only one is.
        /// </summary>
        public override bool GetButtonDown(int id)
        {
            if (Input.touches.Length == 2 && id == 1)
            {
                return Input.GetTouch(1).phase == TouchPhase.Began;
            }

            if (id == 0 && Input.touches.Length == 1)
            {
                return Input.GetTouch(0).phase == TouchPhase.Began;
            }

            return false;
        }

        /// <summary>
        /// Casts the ray through the first touch's screen position, falls back to the mouse
        /// position when there are no touches, and passes the camera's up direction to the pose
        /// conversion.
        /// </summary>
        protected override Pose ComputeWorldPose()
        {
            if (Input.touches.Length > 0)
            {
                return EventCamera.Camera.ScreenPointToRay(Input.GetTouch(0).position).ToPose(EventCamera.transform.up);
            }

            return EventCamera.Camera.ScreenPointToRay(Input.mousePosition).ToPose(EventCamera.transform.up);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
        }

        protected override void Start()
        {
            base.Start();

            
            // A camera assigned beforehand is kept; otherwise the first ObbetiaCamera found in
            // the scene is used.
            if (EventCamera == null)
            {
                EventCamera = FindObjectOfType<ObbetiaCamera>();
            }
        }

        /// <summary>
        /// Position of the single finger on the previous frame; it is reset to zero when there are
        /// no fingers or more than two.
        /// </summary>
        Vector2 _lastPosition;

        /// <summary>
        /// Finger positions from the last two-finger frame. The first frame of a new two-finger
        /// gesture starts them where its fingers are, so it reports no movement.
        /// </summary>
        Vector2 _finger1LastPosition, _finger2LastPosition;
        Vector2 _twoFingerAverageMovement = new Vector2();
        Vector2 betweenFingersMovement;
        protected override void Update()
        {
            base.Update();

            if (Input.touches.Length == 1)
            {
                // A single finger clears both two-finger values, so they do not carry over into
                // one-finger dragging.
                _twoFingerAverageMovement = Vector2.zero;
                betweenFingersMovement = Vector2.zero;


                var position = GetCurrentPointerPosition(0);

                touchDelta = position - _lastPosition;
                _lastPosition = position;
            }
            else if (Input.touches.Length == 2)
            {
                var finger1Pos = GetCurrentPointerPosition(0);
                var finger2Pos = GetCurrentPointerPosition(1);

                if (_buttonState[1].BecamePressed)
                {
                    _finger1LastPosition = finger1Pos;
                    _finger2LastPosition = finger2Pos;
                }

                var finger1Delta = finger1Pos - _finger1LastPosition;
                var finger2Delta = finger2Pos - _finger2LastPosition;
                // Example: finger 1 moves from (100,100) to (110,100) and finger 2 from (200,100)
                // to (200,120), giving deltas (10,0) and (0,20) and an average of (5,10).
                _twoFingerAverageMovement = (finger1Delta + finger2Delta) / 2;

                // This is the vector from finger 2 to finger 1 at their current positions, not its
                // change since the last frame: (110,100) minus (200,120) gives (-90,-20) in the
                // example above.
                betweenFingersMovement = finger1Pos - finger2Pos;

                _finger1LastPosition = finger1Pos;
                _finger2LastPosition = finger2Pos;
            }
            else
            {
                // With no touches or more than two, both two-finger values are cleared as well.
                _twoFingerAverageMovement = Vector2.zero;
                betweenFingersMovement = Vector2.zero;
                _lastPosition = Vector3.zero;
            }
        }

        Vector2 GetCurrentPointerPosition()
        {
            var touch = Input.GetTouch(0);
            return touch.phase == TouchPhase.Ended
                    ? Vector2.zero
                    : touch.position;
        }

        Vector2 GetCurrentPointerPosition(int fingerIndex)
        {
            var touch = Input.GetTouch(fingerIndex);
            return touch.position;
        }



        List<bool> _bools = new List<bool>();
        public override void ProcessButtonState()
        {
            int count = ButtonCount;
            _bools.Clear();

            for (int i = 0; i < count; i++)
            {
                _bools.Add(GetButton(i));
            }

            if (Input.touches.Length == 1)
            {
                bool touchOnButton1 = true;
                bool wasPressed = _buttonState[0].IsPressed;
                // A press counts only when the button was not already down, so holding one finger
                // fires ProcessButtonPress(0) on the first frame and never again until it is
                // released.
                _buttonState[0].BecamePressed = touchOnButton1 && !wasPressed;
                _buttonState[0].BecameReleased = !touchOnButton1 && wasPressed;
                _buttonState[0].IsPressed = touchOnButton1;

                if (_buttonState[0].BecamePressed)
                    ProcessButtonPress(0);
                if (_buttonState[0].BecameReleased)
                    ProcessButtonRelease(0);

                bool touchOnButton2 = false;

                bool wasPressed2 = _buttonState[1].IsPressed;
                _buttonState[1].BecamePressed = touchOnButton2 && !wasPressed2;
                _buttonState[1].BecameReleased = !touchOnButton2 && wasPressed2;
                _buttonState[1].IsPressed = touchOnButton2;

                if (_buttonState[1].BecamePressed)
                    ProcessButtonPress(1);
                if (_buttonState[1].BecameReleased)
                    ProcessButtonRelease(1);
            }
            else if (Input.touches.Length == 2)
            {
                // Going from one finger to two releases button 0 and presses button 1 in the same
                // call, and the release fires before the press.
                bool touchOnButton1 = false;
                bool wasPressed = _buttonState[0].IsPressed;
                _buttonState[0].BecamePressed = touchOnButton1 && !wasPressed;
                _buttonState[0].BecameReleased = !touchOnButton1 && wasPressed;
                _buttonState[0].IsPressed = touchOnButton1;

                if (_buttonState[0].BecamePressed)
                    ProcessButtonPress(0);
                if (_buttonState[0].BecameReleased)
                    ProcessButtonRelease(0);

                bool touchOnButton2 = true;

                bool wasPressed2 = _buttonState[1].IsPressed;
                _buttonState[1].BecamePressed = touchOnButton2 && !wasPressed2;
                _buttonState[1].BecameReleased = !touchOnButton2 && wasPressed2;
                _buttonState[1].IsPressed = touchOnButton2;

                if (_buttonState[1].BecamePressed)
                    ProcessButtonPress(1);
                if (_buttonState[1].BecameReleased)
                    ProcessButtonRelease(1);
            }
            else
            {
                // Zero touches, or three or more, release both buttons; a release fires only for a
                // button that was down.
                bool touchOnButton1 = false;
                bool wasPressed = _buttonState[0].IsPressed;
                _buttonState[0].BecamePressed = touchOnButton1 && !wasPressed;
                _buttonState[0].BecameReleased = !touchOnButton1 && wasPressed;
                _buttonState[0].IsPressed = touchOnButton1;

                if (_buttonState[0].BecamePressed)
                    ProcessButtonPress(0);
                if (_buttonState[0].BecameReleased)
                    ProcessButtonRelease(0);

                bool touchOnButton2 = false;

                bool wasPressed2 = _buttonState[1].IsPressed;
                _buttonState[1].BecamePressed = touchOnButton2 && !wasPressed2;
                _buttonState[1].BecameReleased = !touchOnButton2 && wasPressed2;
                _buttonState[1].IsPressed = touchOnButton2;

                if (_buttonState[1].BecamePressed)
                    ProcessButtonPress(1);
                if (_buttonState[1].BecameReleased)
                    ProcessButtonRelease(1);
            }

        }

        
    }

}
