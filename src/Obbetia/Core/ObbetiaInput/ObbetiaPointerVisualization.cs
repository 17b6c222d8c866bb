/*
 * Empty base hook; subclasses override Process to draw the given pointer at a world scale.
 */
using UnityEngine;

namespace Obbetia.Core.ObbetiaInput
{
    public class ObbetiaPointerVisualization : MonoBehaviour
    {
        public virtual void Process(ObbetiaPointer pointer, Vector3 worldScale)
        {
        }
    }
}
