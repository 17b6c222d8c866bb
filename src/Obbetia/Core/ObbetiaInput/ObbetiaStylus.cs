/*
 * Exposes a tracked stylus as pointer 0, with three buttons and no scrolling. It reads pose, tip
 * and hat points, visibility and button state from a ObbetiaTarget created in Awake. Light and
 * vibration calls go to the same target. Members check that the target exists and fall back to not
 * visible, unpressed or a default pose.
 */
using Obbetia.Core.Extensions;
using Obbetia.Core.Utility;
using UnityEngine;

namespace Obbetia.Core.ObbetiaInput
{
    public class ObbetiaStylus : ObbetiaPointer
    {
        public ObbetiaTarget _target;

        /// <summary>
        /// Index 0 of the target's points is the tip and index 1 the hat end.
        /// </summary>
        public Vector3 TipPoint => this._target.Points[0];

        public Vector3 HatPoint => this._target.Points[1];

        protected override void Awake()
        {
            base.Awake();

            // The target is created before the plugin's stylus setup is called.
            _target = new ObbetiaTarget();

            ObbetiaSingleton<ObbetiaPlugin>.Instance.InitStylus();
        }

        // ---------- OVERRIDES ----------

        public override int Id => 0;

        public override bool IsVisible => this._target != null && _target.IsVisible;

        public override int ButtonCount => 3;

        public override Vector2 ScrollDelta => Vector2.zero;

        public Pose TrackerPose
        {
            get
            {
                return this._target != null ? this._target.Pose : default;
            }
        }

        // ---------- FUNCTIONS ----------

        public override bool GetButton(int id)
        {
            return this._target != null && this._target.IsButtonPressed(id);
        }

        protected override Pose ComputeWorldPose()
        {
            if (this._target == null)
            {
                // With no target, the stylus reports its own transform's pose.
                return this.transform.ToPose();
            }

            return this._target.Pose;
        }

        public void SetRedColor(bool isOn)
        {
            if (_target != null)
            {
                _target.SetRedColor(isOn);
            }
        }

        public void SetBlueColor(bool isOn)
        {
            if (_target != null)
            {
                _target.SetBlueColor(isOn);
            }
        }

        public void StartVibration(VibrationIntensity intensity, float duration = 0.2f)
        {
            if (_target != null)
            {
                _target.StartVibration(intensity, duration);
            }
        }

        /// <summary>
        /// Works like the enum overload but passes a plain integer intensity to the target.
        /// </summary>
        public void StartVibration(int intensity, float duration = 0.2f)
        {
            if (_target != null)
            {
                _target.StartVibration(intensity, duration);
            }
        }

    }
}
