/*
 * A serializable entry that pairs a delay, limited in the inspector to 0–600, with a UnityEvent,
 * plus a flag that exists only at runtime.
 */
using UnityEngine;

using UnityEngine.UI;

namespace CylaNo
{ // namespace CylaNo

  [System.Serializable]
  public class DelayEvent
  {
    [Range(0.0f, 600.0f)]
    public float m_delay                = 0.0f;

    public UnityEngine.Events.UnityEvent m_event;

    /// <summary>
    /// NonSerialized keeps this out of saved data, so it starts as false.
    /// </summary>
    [System.NonSerialized]
    public bool m_done                  = false;
  }

} // namespace CylaNo
