using System.Collections.Generic;

using UnityEngine;

namespace CylaNo
{ // namespace CylaNo

  // 뒤로 키(Escape, 안드로이드의 백 버튼)와 엔터 키를 맨 앞의 패널(OnEscKey / OnEnterKey)에 전달한다.
  public class UIKeyInput : MonoBehaviour
  {
    // 아래에 있는 키 핸들러를 가진 패널들.
    List<MonoBehaviour> m_panels        = new List<MonoBehaviour>();

    // 표시된 패널들, 표시된 순서대로 (마지막이 맨 앞).
    List<MonoBehaviour> m_shown         = new List<MonoBehaviour>();

    void Start()
    {
      foreach( var panel in GetComponentsInChildren<MonoBehaviour>( true ) )
      {
        var type = panel.GetType();

        if( null != type.GetMethod( "OnEscKey" ) || null != type.GetMethod( "OnEnterKey" ) )
        {
          m_panels.Add( panel );
        }
      }
    }

    void Update()
    {
      m_shown.RemoveAll( panel => !panel.isActiveAndEnabled );

      for( int i = 0; i < m_panels.Count; ++i )
      {
        if( m_panels[i].isActiveAndEnabled && !m_shown.Contains( m_panels[i] ) )
        {
          m_shown.Add( m_panels[i] );
        }
      }

      if( 0 == m_shown.Count )
      {
        return;
      }

      // 한 번 누른 키는 맨 앞의 패널 하나에만. 핸들러가 없으면 아무것도 하지 않는다.
      var front = m_shown[ m_shown.Count - 1 ].gameObject;

      if( Input.GetKeyDown( KeyCode.Escape ) )
      {
        front.SendMessage( "OnEscKey", null, SendMessageOptions.DontRequireReceiver );
      }
      else if( Input.GetKeyDown( KeyCode.Return ) )
      {
        front.SendMessage( "OnEnterKey", null, SendMessageOptions.DontRequireReceiver );
      }
    }
  }
}
