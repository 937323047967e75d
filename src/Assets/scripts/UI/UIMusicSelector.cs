/*
 * Holds a music name, loop flag and volume on a GameObject. The static Play reads them from a
 * given object and passes them to the game's sound player, together with the restart flag, unless
 * music is turned off in settings. Objects without this component are ignored.
 */
using UnityEngine;

namespace CylaNo
{ // namespace CylaNo

  public class UIMusicSelector : MonoBehaviour
  {
    public string m_name                = "";
    public bool m_loop                  = true;

    [Range( 0.0f, 1.0f )]
    public float m_volume               = 1.0f;

    
    public static void Play( GameObject obj, bool restart = false )
    {
      if( false == Setting.m_use_music )
      {
        return;
      }

      var music = obj.GetComponent<UIMusicSelector>();
      if( null != music )
      {
        GameSystem.Get().Sound.PlayMusic( music.m_name, music.m_loop, restart, music.m_volume );
      }
    }

  } // class UIMusicSelector

} // namespace CylaNo
