/*
 * Serves actor and world sprites by enum value from arrays set in the inspector, through a static
 * instance that Awake sets. If several exist, the last one to wake is used.
 */
using UnityEngine;

using UnityEngine.UI;

namespace CylaNo
{ // namespace CylaNo

  public class UIResources : MonoBehaviour
  {
    static UIResources ms_instance      = null;

    public Sprite[] m_sprite_actor      = null;
    public Sprite[] m_sprite_world      = null;

    void Awake()
    {
      ms_instance = this;
    }

    public static Sprite GetActorSprite( Type.EActor type )
    {
      // The enum value is the array index, and any out-of-range value, including a negative one,
      // returns null, e.g. value 5 with 3 sprites.
      var index = (int)type;

      if( 0 <= index && index < ms_instance.m_sprite_actor.Length )
      { // ok.
        return ms_instance.m_sprite_actor[index];
      }

      return null;
    }

    public static Sprite GetWorldSprite( Type.EWorld type )
    {
      var index = (int)type;

      if( 0 <= index && index < ms_instance.m_sprite_world.Length )
      { // ok.
        return ms_instance.m_sprite_world[index];
      }

      return null;
    }

  } // class UIResources

} // namespace CylaNo
