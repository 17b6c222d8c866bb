/*
 * Picks how a pointer drags this object: a RectTransform marks it as UI and selects the pointer's
 * UI policy, otherwise its object policy. The drag plane comes from the pointer's optional
 * callback.
 */
using UnityEngine;

namespace Obbetia.Core.ObbetiaInput
{
    public class ObbetiaPointerInteractable : MonoBehaviour
    {
        public virtual ObbetiaPointer.DragPolicy GetDragPolicy(ObbetiaPointer pointer)
        {
            if (GetComponent<RectTransform>() != null)
            {
                return pointer.UIDragPolicy;
            }

            return pointer.ObjectDragPolicy;
        }

        public virtual Plane GetDragPlane(ObbetiaPointer pointer)
        {
            if (pointer.DefaultCustomDragPlane != null)
            {
                return pointer.DefaultCustomDragPlane(pointer);
            }
            else
            {
                // With no callback, a default Plane is returned.
                return default(Plane);
            }
        }
    }
}
