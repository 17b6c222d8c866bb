/*
 * Base of the SDK's pointers (the stylus, touch). Each frame its Update computes the world pose,
 * updates the button states, telling listeners of each press and release, and hands the pointer to
 * the visualizations on its object with the world scale.
 */
using System;
using Obbetia.Core.StereoCore;
using Obbetia.Core.Utility;
using UnityEngine;

namespace Obbetia.Core.ObbetiaInput
{
    public abstract class ObbetiaPointer : MonoBehaviour
    {
        public enum DragPolicy
        {
            None,
            LockToSurface,
            LockToScreenAlignedPlane,
            LockToCustomPlane
        }

        public class ButtonState
        {
            public bool IsPressed;
            public bool BecamePressed;
            public bool BecameReleased;
        }

        public DragPolicy ObjectDragPolicy = DragPolicy.LockToScreenAlignedPlane;
        public DragPolicy UIDragPolicy = DragPolicy.LockToSurface;

        /// <summary>Gives the plane that an interactable is dragged on; may be null.</summary>
        public Func<ObbetiaPointer, Plane> DefaultCustomDragPlane;

        /// <summary>The camera whose view the pointer's rays start from.</summary>
        public ObbetiaCamera EventCamera;

        public event Action<ObbetiaPointer, int> ButtonPressed;
        public event Action<ObbetiaPointer, int> ButtonReleased;

        protected ButtonState[] _buttonState;

        public abstract int Id { get; }

        public abstract bool IsVisible { get; }

        public abstract int ButtonCount { get; }

        public abstract Vector2 ScrollDelta { get; }

        public virtual bool IsTouchPointer => false;

        public virtual Vector2 TouchAverageMovement => Vector2.zero;

        public virtual Vector2 TwoFingerMovement => Vector2.zero;

        /// <summary>The pose that Update last computed.</summary>
        public Pose WorldPose { get; private set; }

        public abstract bool GetButton(int id);

        public virtual bool GetButtonDown(int id)
        {
            return _buttonState[id].BecamePressed;
        }

        protected abstract Pose ComputeWorldPose();

        protected virtual void Awake()
        {
            _buttonState = new ButtonState[ButtonCount];
            for (int i = 0; i < ButtonCount; i++)
            {
                _buttonState[i] = new ButtonState();
            }
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void Start()
        {
        }

        protected virtual void Update()
        {
            WorldPose = ComputeWorldPose();
            ProcessButtonState();

            Vector3 worldScale = ObbetiaProvider.ViewerScale * Vector3.one;
            foreach (ObbetiaPointerVisualization visualization in GetComponents<ObbetiaPointerVisualization>())
            {
                visualization.Process(this, worldScale);
            }
        }

        /// <summary>Turns GetButton into each button's pressed, became-pressed and became-released flags.</summary>
        public virtual void ProcessButtonState()
        {
            for (int i = 0; i < ButtonCount; i++)
            {
                bool isPressed = GetButton(i);
                bool wasPressed = _buttonState[i].IsPressed;
                _buttonState[i].BecamePressed = isPressed && !wasPressed;
                _buttonState[i].BecameReleased = !isPressed && wasPressed;
                _buttonState[i].IsPressed = isPressed;

                if (_buttonState[i].BecamePressed)
                    ProcessButtonPress(i);
                if (_buttonState[i].BecameReleased)
                    ProcessButtonRelease(i);
            }
        }

        protected void ProcessButtonPress(int id)
        {
            ButtonPressed?.Invoke(this, id);
        }

        protected void ProcessButtonRelease(int id)
        {
            ButtonReleased?.Invoke(this, id);
        }
    }
}
