/*
 * Tracks one play session in an instance that its constructor registers as the singleton. Start
 * bumps the session id, copies the selected stage from GameData and clears the rating, timer and
 * flags, so GameData must exist first. Update adds frame time only while IsPlaying is true. End
 * clears the flags but keeps the elapsed time.
 */
using UnityEngine;

namespace CylaNo
{
  public class GameProperty
  {
    private static GameProperty ms_instance = null;

    private static int          m_dead_behaviour_hash = "dead".GetHashCode();
    private int                 m_game_id;
    private float               m_play_time;
    private bool                m_playing;
    private bool                m_goal;
    private bool                m_dead;

    //------------------------------------------------.
    public int GameID { get { return m_game_id; } }
    public bool IsPlaying { get { return m_playing; } set { m_playing = value; } }
    public bool IsGoal { get { return m_goal; } set { m_goal = value; } }
    public bool IsDead { get { return m_dead; } set { m_dead = value; } }
    public float PlayTime { get { return m_play_time; } }

    //------------------------------------------------.
    public static GameProperty Get() { return ms_instance; }
    public CryptInt m_stage = new CryptInt(0);
    public CryptInt m_rating = new CryptInt(0);

    //------------------------------------------------.
    public GameProperty()
    {
      ms_instance = this;
    }

    public void Start()
    {
      // The id grows with each Start, so sessions can be told apart.
      m_game_id++;
      m_stage.Set( GameData.Get().SelectedStage().Get() );
      m_rating.Set(0);
      m_play_time = 0f;
      m_playing = false;
      m_goal = false;
      m_dead = false;
    }

    public void End()
    {
      m_playing = false;
      m_goal = false;
      m_dead = false;
    }

    /// <summary>
    /// As a plain class this is not called by Unity; its owner must call it every frame for
    /// PlayTime to advance.
    /// </summary>
    public void Update()
    {
      if( !m_playing )
      {
        return;
      }

      m_play_time += Time.deltaTime;
    }
  }
}
