/*
 * Scales the stereo root every frame by ViewerScale times ObbetiaProvider.DisplayScaleFactor, in
 * edit mode as well as play mode. It exposes a world pose that goes to a child
 * ObbetiaDisplayAligner when Awake finds one, and to this object's own transform otherwise. Code
 * elsewhere reads DisplayAligner directly, so it stays null until Awake runs and when no aligner
 * exists in the hierarchy below.
 */
using UnityEngine;
using UnityEngine.UI;
using Obbetia.Core.Extensions;

namespace Obbetia.Core.Utility
{
    /// <summary>
    /// Root frame of the stereo view, scaled by the viewer scale and the display scale factor.
    /// </summary>
    [ExecuteInEditMode]
    public class ObbetiaFrame : MonoBehaviour
    {
        /// <summary>
        /// The Inspector limits this to 1–1000; with DisplayScaleFactor 1.5 and this value at 2,
        /// Update applies a uniform scale of 3.
        /// </summary>
        [Range(1.0f, 1000.0f)]
        [Tooltip("The scale of the user's current view. At a value of 1, one Unity world unit is equal to one meter.")]
        public float ViewerScale = 1.0f;

        /* MEMBERS */
        private ObbetiaDisplayAligner _displayAligner;

        /* PROPERTIES */
        public Vector3 WorldPosition
        {
            get
            {
                if (_displayAligner != null)
                {
                    return _displayAligner.transform.position;
                }

                return transform.position;
            }
            set
            {
                // The setter mirrors the getter, so while an aligner exists, writes move the
                // aligner and leave this root in place.
                if (_displayAligner != null)
                {
                    _displayAligner.transform.position = value;
                }
                else
                {
                    transform.position = value;
                }
            }
        }
        public Quaternion WorldRotation
        {
            get
            {
                if (_displayAligner != null)
                {
                    return _displayAligner.transform.rotation;
                }

                return transform.rotation;
            }
            set
            {
                if (_displayAligner != null)
                {
                    _displayAligner.transform.rotation = value;
                }
                else
                {
                    transform.rotation = value;
                }
            }
        }
        public ObbetiaDisplayAligner DisplayAligner
        {
            get { return _displayAligner; }
        }

        /* METHODS */
        void Awake()
        {
            // GetComponentInChildren also checks this object itself, and returns null when no
            // aligner exists, which sends WorldPosition and WorldRotation to this transform.
            _displayAligner = GetComponentInChildren<ObbetiaDisplayAligner>();
        }

        void Update()
        {
            transform.SetUniformScale(ViewerScale * ObbetiaProvider.DisplayScaleFactor);
        }
    }
}
