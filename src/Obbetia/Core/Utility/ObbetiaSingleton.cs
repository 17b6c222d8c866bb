/*
 * The SDK's name for Evvalix's one-instance MonoBehaviour base: ObbetiaPlugin derives from it, and
 * callers reach the plugin through ObbetiaSingleton<ObbetiaPlugin>.Instance.
 */
using Evvalix;
using UnityEngine;

namespace Obbetia.Core.Utility
{
    public class ObbetiaSingleton<T> : EvvalixMonoSingleton<T> where T : Component
    {
    }
}
