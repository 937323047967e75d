/*
 * Holds the player's saved progress, purchases and selections in one instance that the constructor
 * registers as the singleton, and writes it to a local file or a cloud memory stream in a fixed
 * binary layout. Stage progress is kept separately for Normal and TimeAttack modes: selected
 * stage, unlocked stage and one rating byte per stage. Accessors pick the set for the mode they
 * are passed or for the currently selected mode. A rating byte r counts as min(r-1, 3) stars, and
 * star totals gate chapter advance and the TimeAttack mode. Load must read fields in exactly the
 * order Save writes them, removing the per-save salt that Save adds to most integers.
 */
using UnityEngine;
using System;
using System.IO;

namespace CylaNo
{
  public class GameData
  {
    /// <summary>
    /// Fixed capacity of each rating array, independent of the current stage count; Load keeps at
    /// most this many ratings and skips the rest.
    /// </summary>
    public const int m_stage_rating_array_size = 500;

    //----------------------------------------------.
    private static GameData ms_instance;

    /// <summary>
    /// Returns the most recently constructed instance, or null before any GameData is constructed.
    /// </summary>
    public static GameData Get() { return ms_instance; }

    //----------------------------------------------.
    public long m_daily_reward_get_day;
    public Type.ESocialAutoLogin m_social_auto_login;
    public bool m_freegift_get;
    public bool m_rate_us_done;

    public CryptInt     m_stage_clear_count = new CryptInt(0);
    public bool         m_iap_no_ads;
    public bool         m_iap_special_pack;
    public Type.EGameMode m_selected_game_mode;
    public Type.EActor  m_selected_actor = Setting.m_default_character;
    public Type.EWorld  m_selected_world;
    public CryptInt     m_coin = new CryptInt(0);
    /// <summary>
    /// Arrays are sized by the enum Max values; Save writes the actor and world arrays with those
    /// counts, and Load tolerates files with other counts.
    /// </summary>
    public CryptInt[]   m_actor_card_num = new CryptInt[(int)Type.EActor.Max];
    public bool[]       m_actor_used = new bool[(int)Type.EActor.Max];
    public bool[]       m_actor_unlock_with_coin = new bool[(int)Type.EActor.Max];
    public bool[]       m_unlocked_world = new bool[(int)Type.EWorld.Max];

    // EStage 下3つを、
    // モードに応じて取得すること。
    // 各モードでは stage を、0 start で計算している
    private CryptInt    m_selected_stage = new CryptInt(0);
    private CryptInt    m_selected_stage_ta = new CryptInt(0);
    /// <summary>
    /// Count of unlocked Normal stages; for saves older than version 106, Load rebuilds it from the
    /// ratings.
    /// </summary>
    private CryptInt    m_unlocked_stage = new CryptInt(0);
    private CryptInt    m_unlocked_stage_ta = new CryptInt(0);

    // m_selected_stage などと独立させて、とにかく余裕ある配列を用意している為、
    // m_stage_rating_array_size 以下の stage 数なら、互換性は問題ない
    private byte[] m_stage_ratings = new byte[m_stage_rating_array_size];
    /// <summary>
    /// A rating of 0 means not cleared; 1 means cleared with no stars; 4 or more counts as 3 stars.
    /// </summary>
    private byte[] m_stage_ratings_ta  = new byte[m_stage_rating_array_size];
    
    /// <summary>
    /// Registers this object as the singleton first, then gives every card counter its own object
    /// so none is null. It marks the default actor as used and the default world as unlocked, then
    /// calls Initialize(false), which repeats these resets without raising events.
    /// </summary>
    public GameData()
    {
      ms_instance = this;

      for( int i = 0; i < m_actor_card_num.Length; i++ )
      {
        m_actor_card_num[i] = new CryptInt(0);
      }
      for( int i = 0; i < m_actor_used.Length; i++ )
      {
        m_actor_used[i] = false;
      }
      m_actor_used[(int)Setting.m_default_character] = true;
      for( int i = 0; i < m_actor_unlock_with_coin.Length; i++ )
      {
        m_actor_unlock_with_coin[i] = false;
      }
      for( int i = 0; i < m_unlocked_world.Length; i++ )
      {
        m_unlocked_world[i] = false;
      }
      m_unlocked_world[(int)Type.EWorld.Default] = true;

      Initialize( false );
    }

    public int GetUsedActorNum()
    {
      int num = 0;
      for( int i = 0; i < m_actor_used.Length; i++ )
      {
        if( true == m_actor_used[i] )
        {
          num++;
        }
      }
      return num;
    }
    public int GetOwnedActorNum()
    {
      int num = 0;
      for( int i = 0; i < (int)Type.EActor.Max; i++ )
      {
        if( true == IsOwnedActor( (Type.EActor)i ) )
        {
          num++;
        }
      }
      return num;
    }

    /// <summary>
    /// Checks ownership in order. The default actor is always owned, and the package actor is owned
    /// only with the special pack. Next come a coin unlock, then a clear of the actor's 1-based
    /// unlock stage in either mode, then whether the card target is met. Example: unlock level 5
    /// with m_stage_ratings[4] = 1 gives true even with zero cards.
    /// </summary>
    public bool IsOwnedActor( Type.EActor type )
    {
      if( type == Setting.m_default_character )
      {
        return true;
      }
      if( type == Setting.m_package_character )
      {
        return m_iap_special_pack;
      }

      if( true == m_actor_unlock_with_coin[(int)type] )
      {
        return true;
      }

      int unlock_stage = Setting.m_actor_unlock_level[(int)type].Get();
      // An unlock level of 0 or less skips the stage check, so ownership then depends on cards
      // alone.
      if( 0 < unlock_stage )
      {
        if( 0 < m_stage_ratings[unlock_stage - 1]
            || 0 < m_stage_ratings_ta[unlock_stage - 1] )
        {
          return true;
        }
      }

      // Too few cards means the actor is still to be won; otherwise, including for Unknown, it
      // counts as owned.
      if( false != IsReadyGashapon( type ) )
      {
        return false;
      }

      return true;
    }
    /// <summary>
    /// True while the card count is below the actor's required card number; always false for
    /// Unknown and the package actor.
    /// </summary>
    public bool IsReadyGashapon( Type.EActor type )
    {
      if( Type.EActor.Unknown == type || Setting.m_package_character == type )
      {
        return false;
      }

      int t = (int)type;
      if( true == m_actor_card_num[t].Get() < Setting.m_actor_unlock_card_num[t].Get() )
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// In Normal mode, ads stay off while the selected stage is one of the first ten (indices 0 to
    /// 9) and stage index 9 is still uncleared. Example: selected stage 3 with m_stage_ratings[9] =
    /// 0 gives false. TimeAttack mode always allows ads, and m_iap_no_ads is not checked here.
    /// </summary>
    public bool IsAllowAds()
    {
      int hide_ads_stage = 10 - 1;
      if( Type.EGameMode.Normal == m_selected_game_mode
          && ( m_selected_stage.Get() <= hide_ads_stage && 0 == m_stage_ratings[hide_ads_stage] ) )
      {
        return false;
      }

      return true;
    }

    public CryptInt SelectedStage()
    {
      return SelectedStage( m_selected_game_mode );
    }
    /// <summary>
    /// Returns the stored object itself, so Set on the result changes saved progress; returns null
    /// for modes other than Normal and TimeAttack.
    /// </summary>
    public CryptInt SelectedStage( Type.EGameMode mode )
    {
      switch( mode )
      {
      case Type.EGameMode.Normal: return m_selected_stage;
      case Type.EGameMode.TimeAttack: return m_selected_stage_ta;
      default: return null;
      }
    }
    public CryptInt UnlockedStage()
    {
      return UnlockedStage( m_selected_game_mode );
    }
    public CryptInt UnlockedStage( Type.EGameMode mode )
    {
      switch( mode )
      {
      case Type.EGameMode.Normal: return m_unlocked_stage;
      case Type.EGameMode.TimeAttack: return m_unlocked_stage_ta;
      default: return null;
      }
    }

    /// <summary>
    /// TimeAttack stays locked while the Normal-mode star total is below the configured star
    /// number.
    /// </summary>
    public bool IsLockedTimeAttackMode()
    {
      return ( Setting.m_time_attack_unlock_star_num.Get() > NumOfStageRatings( Type.EGameMode.Normal ) );
    }

    public int NextStage()
    {
      return NextStage( m_selected_game_mode );
    }
    /// <summary>
    /// Picks the stage after the current one. It stays put at the last stage and moves freely
    /// inside a chapter. Crossing into a new chapter needs the mode's total stars to reach
    /// next_chapter times the stars per chapter. Example: with 10 stages per chapter and 5 stars
    /// per chapter, going from stage 9 to 10 (chapter 1) needs 5 stars; with 4 stars it returns 9.
    /// </summary>
    public int NextStage( Type.EGameMode mode )
    {
      int num_of_stage = GameSystem.Get().Stage.NumOfStage;
      int current_stage = SelectedStage( mode ).Get();
      int next_stage = current_stage + 1;

      // ステージクリアかつ、ステージ数を超えた
      if( num_of_stage <= next_stage )
      {
        return current_stage;
      }

      // Integer division gives 0-based chapter indices.
      int curr_chapter = current_stage / Setting.m_chapter_stage_num;
      int next_chapter = next_stage / Setting.m_chapter_stage_num;

      // ステージクリアかつ、章の最後ではなかった
      if( curr_chapter == next_chapter )
      {
        return next_stage;
      }

      // ステージクリアかつ、次章に進めるかを判定
      int chapter_unlock_num = ( next_chapter * Setting.m_chapter_unlock_star_num.Get() );
      if( NumOfStageRatings( mode ) >= chapter_unlock_num )
      {
        return next_stage;
      }

      return current_stage;
    }

    public byte[] StageRatings()
    {
      return StageRatings( m_selected_game_mode );
    }
    /// <summary>
    /// Returns the stored array itself, so writes through it change the ratings; returns null for
    /// other modes.
    /// </summary>
    public byte[] StageRatings( Type.EGameMode mode )
    {
      switch( mode )
      {
      case Type.EGameMode.Normal: return m_stage_ratings;
      case Type.EGameMode.TimeAttack: return m_stage_ratings_ta;
      default: return null;
      }
    }

    public int NumOfStageRating( int stage )
    {
      return NumOfStageRating( m_selected_game_mode, stage );
    }
    /// <summary>
    /// Stars for one stage: 0 for an out-of-range index, an uncleared stage or an unknown mode.
    /// Example: a rating of 2 gives 1 star, and a rating of 7 gives 3. Both arrays share one size,
    /// so the bounds check on the Normal array covers both.
    /// </summary>
    public int NumOfStageRating( Type.EGameMode mode, int stage )
    {
      if( stage < 0 || m_stage_ratings.Length <= stage )
      {
        return 0;
      }

      switch( mode )
      {
      case Type.EGameMode.Normal:
        if( 0 < m_stage_ratings[stage] )
        {
          return Mathf.Min( m_stage_ratings[stage] - 1, 3 );
        }
        break;
      case Type.EGameMode.TimeAttack:
        if( 0 < m_stage_ratings_ta[stage] )
        {
          return Mathf.Min( m_stage_ratings_ta[stage] - 1, 3 );
        }
        break;
      }

      return 0;
    }

    public int NumOfStageRatings()
    {
      return NumOfStageRatings( m_selected_game_mode );
    }
    /// <summary>
    /// Sums stars over all 500 slots, not only the current stage count; unknown modes give 0.
    /// </summary>
    public int NumOfStageRatings( Type.EGameMode mode )
    {
      int num = 0;

      switch( mode )
      {
      case Type.EGameMode.Normal:
        {
          for( int i = 0; i < m_stage_rating_array_size; i++ )
          {
            if( 0 < m_stage_ratings[i] )
            {
              num += Mathf.Min( m_stage_ratings[i] - 1, 3 );
            }
          }
        }
        break;
      case Type.EGameMode.TimeAttack:
        {
          for( int i = 0; i < m_stage_rating_array_size; i++ )
          {
            if( 0 < m_stage_ratings_ta[i] )
            {
              num += Mathf.Min( m_stage_ratings_ta[i] - 1, 3 );
            }
          }
        }
        break;
      }

      return num;
    }
    public int NumOfStageRatings( int start, int end )
    {
      return NumOfStageRatings( m_selected_game_mode, start, end );
    }
    /// <summary>
    /// The range is inclusive. Only end is clamped to the last index, so start must be
    /// non-negative.
    /// </summary>
    public int NumOfStageRatings( Type.EGameMode mode, int start, int end )
    {
      end = Mathf.Min( end, m_stage_ratings.Length - 1 );
      int num = 0;

      switch( mode )
      {
      case Type.EGameMode.Normal:
        {
          for( int i = start; i <= end; i++ )
          {
            if( 0 < m_stage_ratings[i] )
            {
              num += Mathf.Min( m_stage_ratings[i] - 1, 3 );
            }
          }
        }
        break;
      case Type.EGameMode.TimeAttack:
        {
          for( int i = start; i <= end; i++ )
          {
            if( 0 < m_stage_ratings_ta[i] )
            {
              num += Mathf.Min( m_stage_ratings_ta[i] - 1, 3 );
            }
          }
        }
        break;
      }

      return num;
    }

    //----------------------------------------------.
    public void Initialize( bool noti_event = true )
    {
      // Restores every user field to new-game values. Card counters get fresh objects instead of
      // Set, so references to the old counters no longer affect this data.
      m_daily_reward_get_day = 0;
      m_social_auto_login = Type.ESocialAutoLogin.Yes;
      m_freegift_get = false;
      m_rate_us_done = false;

      m_stage_clear_count.Set( 0 );
      m_iap_no_ads = false;
      m_iap_special_pack = false;

      m_selected_game_mode = Type.EGameMode.Normal;
      m_selected_actor = Setting.m_default_character;

      m_selected_world = Type.EWorld.Default;
      m_coin.Set( 0 );

      for( int i = 0; i < m_actor_card_num.Length; i++ )
      {
        m_actor_card_num[i] = new CryptInt(0);
      }
      for( int i = 0; i < m_actor_used.Length; i++ )
      {
        m_actor_used[i] = false;
      }
      m_actor_used[(int)Setting.m_default_character] = true;
      for( int i = 0; i < m_actor_unlock_with_coin.Length; i++ )
      {
        m_actor_unlock_with_coin[i] = false;
      }
      for( int i = 0; i < m_unlocked_world.Length; i++ )
      {
        m_unlocked_world[i] = false;
      }
      m_unlocked_world[(int)Type.EWorld.Default] = true;

      m_selected_stage.Set( 0 );
      m_selected_stage_ta.Set( 0 );
      m_unlocked_stage.Set( 0 );
      m_unlocked_stage_ta.Set( 0 );
      // Zeroes every slot, so every stage reads as uncleared and all star totals become 0.
      Array.Clear( m_stage_ratings, 0, m_stage_rating_array_size );
      Array.Clear( m_stage_ratings_ta, 0, m_stage_rating_array_size );

      // ここまでで、ユーザーデータを初期化、
      // 以降はゲーム上の初期化。 Player を消したり、取ったコインを消したり

      if( noti_event )
      {
        // Events are raised only on request; the constructor and Load pass false, and Load raises
        // its own events after reading.
        GameSystem.OnGameEvent( "RemoveAds" );
        GameSystem.OnGameEvent( "PlayerChanged" );
        GameSystem.OnGameEvent( "OnWorldChanged" );
        GameSystem.OnGameEvent( "OnCoinChanged" );
      }
    }

    /// <summary>
    /// Brings both purchase flags in line with the store's purchase records, which can also clear a
    /// flag. It saves and raises RemoveAds only when at least one flag changed.
    /// </summary>
    public void OnStoreInitialized()
    {
      bool dirty = false;

      if( m_iap_no_ads != GameSystem.Get().IAP.IsAlreadyPurchased( Type.EProductID.noads_pj.ToString() ) )
      {
        m_iap_no_ads = !m_iap_no_ads;
        dirty = true;
      }
      if( m_iap_special_pack != GameSystem.Get().IAP.IsAlreadyPurchased( Type.EProductID.special_pack_pj.ToString() ) )
      {
        m_iap_special_pack = !m_iap_special_pack;
        dirty = true;
      }

      if( dirty )
      {
        Get().SaveToFile();
        GameSystem.OnGameEvent( "RemoveAds" );
      }
    }

    //----------------------------------------------.
    public void LoadFromFile()
    {
      // With no save file, the defaults stay and GameLoaded is still raised so listeners can
      // proceed.
      if( !File.Exists( Setting.m_user_data_path ) )
      {
        GameSystem.OnGameEvent( "GameLoaded" );
        return;
      }

      // The stream is closed in finally even if Load throws.
      FileStream stream = File.Open( Setting.m_user_data_path, FileMode.Open );
      try
      {
        Load( stream );
      }
      finally
      {
        stream.Close();
      }
      stream = null;
    }

    /// <summary>
    /// Takes progress from the cloud but keeps local settings, because Load skips them in this
    /// mode. It then stamps the reward day with the current time. If the store is ready, the
    /// purchase flags read from the cloud are replaced by the store's records.
    /// </summary>
    public void LoadFromCloud( MemoryStream stream )
    {
      Load( stream, true );
      m_daily_reward_get_day = DateTime.Now.ToBinary();

      IAPIntergration iap = GameSystem.Get().IAP;
      if( null != iap && iap.IsInitialized )
      {
        OnStoreInitialized();
      }
    }

    /// <summary>
    /// Reads the layout written by Save. The leading reset flag, when true, makes the data be read
    /// and then wiped by Initialize, while any settings already applied stay.
    /// </summary>
    private void Load( Stream stream, bool load_from_cloud = false )
    {
      BinaryReader reader = new BinaryReader( stream );

      bool reset = reader.ReadBoolean();

      // The salt is stored multiplied by five, and each salted field subtracts it. Example: salt
      // 124 is stored as 620, and version 109 is stored as 233.
      int salt = reader.ReadInt32() / 5;
      int version = reader.ReadInt32() - salt;
      // Data from a newer version is ignored entirely: the current data is unchanged and no events
      // are raised.
      if( Setting.m_version < version )
      {
        reader.Close();
        reader = null;
        return;
      }

      // Resets first, so fields that older versions do not store keep their defaults.
      Initialize( false );

      if( false == load_from_cloud )
      {
        Setting.m_language = (SystemLanguage)reader.ReadInt32();
        Setting.m_conserve_battery = reader.ReadBoolean();
        Setting.m_use_shadow = reader.ReadBoolean();
        Setting.m_use_sfx = reader.ReadBoolean();
        Setting.m_use_music = reader.ReadBoolean();
        Setting.m_use_vibration = reader.ReadBoolean();
      }
      else
      {
        // Settings are still consumed to keep the stream position, then discarded.
        reader.ReadInt32();
        reader.ReadBoolean();
        reader.ReadBoolean();
        reader.ReadBoolean();
        reader.ReadBoolean();
        reader.ReadBoolean();
      }

      m_daily_reward_get_day = reader.ReadInt64() - salt;
      m_freegift_get = reader.ReadBoolean();
      m_rate_us_done = reader.ReadBoolean();

      m_stage_clear_count.Set( reader.ReadInt32() - salt );
      m_iap_no_ads = reader.ReadBoolean();
      m_iap_special_pack = reader.ReadBoolean();
      m_selected_game_mode = (Type.EGameMode)( reader.ReadInt32() - salt );
      m_selected_actor = (Type.EActor)( reader.ReadInt32() - salt );
      m_selected_world = (Type.EWorld)( reader.ReadInt32() - salt );
      m_coin.Set( reader.ReadInt32() - salt );

      // Actor count stored in the data. Extra entries beyond the current actor count are read and
      // dropped, and missing ones stay 0. The used and coin-unlock loops below reuse this count.
      int num = reader.ReadInt32() - salt;
      for( int i = 0; i < num; i++ )
      {
        int card_num = reader.ReadInt32() - salt;
        if( i < m_actor_card_num.Length )
        {
          m_actor_card_num[i].Set( card_num );
        }
      }

      m_selected_stage.Set( reader.ReadInt32() - salt );
      m_selected_stage_ta.Set( reader.ReadInt32() - salt );
      // Stored stage count. ReadStageRatings keeps up to 500 ratings and skips the rest, and the
      // clamp keeps the rebuild loop below within the arrays.
      int num_of_stage = reader.ReadInt32() - salt;
      ReadStageRatings( reader, m_stage_ratings, num_of_stage );
      ReadStageRatings( reader, m_stage_ratings_ta, num_of_stage );
      num_of_stage = Mathf.Clamp( num_of_stage, 0, m_stage_rating_array_size );

      // Version 105 added the used-actor flags and unlocked worlds; the world section has its own
      // salted count.
      if( 105 <= version )
      {
        for( int i = 0; i < num; i++ )
        {
          bool used = reader.ReadBoolean();
          if( i < m_actor_used.Length )
          {
            m_actor_used[i] = used;
          }
        }

        int sz = reader.ReadInt32() - salt;
        for( int i = 0; i < sz; i++ )
        {
          bool unlocked = reader.ReadBoolean();
          if( i < m_unlocked_world.Length )
          {
            m_unlocked_world[i] = unlocked;
          }
        }
      }

      if( 106 <= version )
      {
        m_unlocked_stage.Set( reader.ReadInt32() - salt );
        m_unlocked_stage_ta.Set( reader.ReadInt32() - salt );

        for( int i = 0; i < num; i++ )
        {
          bool unlock_with_coin = reader.ReadBoolean();
          if( i < m_actor_unlock_with_coin.Length )
          {
            m_actor_unlock_with_coin[i] = unlock_with_coin;
          }
        }
      }
      else
      {
        // m_unlocked_stage の追加処理
        m_unlocked_stage.Set( 0 );
        // The unlocked count becomes one past the last rated stage. Example: ratings at indices 0
        // to 4 give 5, even if a stage in between is 0.
        for( int i = 0; i < num_of_stage; i++ )
        {
          if( 0 < m_stage_ratings[i] )
          {
            m_unlocked_stage.Set( i + 1 );
          }
        }
        m_unlocked_stage_ta.Set( 0 );
        for( int i = 0; i < num_of_stage; i++ )
        {
          if( 0 < m_stage_ratings_ta[i] )
          {
            m_unlocked_stage_ta.Set( i + 1 );
          }
        }
      }

      // Older data keeps the Yes value set by Initialize.
      if( 109 <= version )
      {
        m_social_auto_login = (Type.ESocialAutoLogin)( reader.ReadInt32() - salt );
      }

      reader.Close();
      reader = null;

      // Turns a loaded vibration setting off on devices that cannot vibrate.
      if( Setting.m_use_vibration && !SystemInfo.supportsVibration )
      {
        Setting.m_use_vibration = false;
      }

      if( reset )
      {
        Initialize( false );
      }

      GameSystem.OnGameEvent( "GameLoaded" );
      GameSystem.OnGameEvent( "RemoveAds" );
      GameSystem.OnGameEvent( "PlayerChanged" );
      GameSystem.OnGameEvent( "OnWorldChanged" );
      GameSystem.OnGameEvent( "OnCoinChanged" );
    }

    /// <summary>
    /// Consumes exactly count bytes. The first min(count, capacity) go into ratings and the rest
    /// are discarded in 256-byte chunks so the following fields stay aligned. Example: a count of
    /// 600 with capacity 500 reads 500 and skips 100. Stops early at end of stream.
    /// </summary>
    private static void ReadStageRatings( BinaryReader reader, byte[] ratings, int count )
    {
      int len = Mathf.Clamp( count, 0, ratings.Length );
      reader.Read( ratings, 0, len );

      int rest = count - len;
      byte[] buffer = new byte[256];
      while( 0 < rest )
      {
        int read = reader.Read( buffer, 0, Mathf.Min( rest, buffer.Length ) );
        if( read <= 0 )
        {
          break;
        }
        rest -= read;
      }
    }

    public void SaveToFile()
    {
      // FileMode.Create truncates any existing file.
      FileStream stream = File.Open( Setting.m_user_data_path, FileMode.Create );
      Save( stream );
      stream.Close();
      stream = null;
    }

    public void SaveToCloud( ref MemoryStream stream )
    {
      // Save closes its writer at the end, which also closes the passed stream.
      Save( stream );
    }

    /// <summary>
    /// Records whether the social service is logged in, then writes every field in the order Load
    /// reads it.
    /// </summary>
    private void Save( Stream stream )
    {
      // 保存前に、前回 login しているかを検討
      SocialIntergration social = GameSystem.Get().Social;
      if( null != social && social.IsInitialized && social.IsLoggedIn )
      {
        m_social_auto_login = Type.ESocialAutoLogin.Yes;
      }
      else
      {
        m_social_auto_login = Type.ESocialAutoLogin.No;
      }

      BinaryWriter writer = new BinaryWriter( stream );

      // Always false, so a normal save never triggers the wipe in Load.
      writer.Write( false );  // reset

      int salt = DateTime.Now.Millisecond + 1;  // 0 だと、下の write で正常に出力されないので、適当に 1加算

      // Millisecond is 0 to 999, so the salt is 1 to 1000 and is stored times five.
      writer.Write( salt * 5 );
      writer.Write( Setting.m_version + salt );
      writer.Write( (int)Setting.m_language );
      writer.Write( Setting.m_conserve_battery );
      writer.Write( Setting.m_use_shadow );
      writer.Write( Setting.m_use_sfx );
      writer.Write( Setting.m_use_music );
      writer.Write( Setting.m_use_vibration );
      writer.Write( m_daily_reward_get_day + salt);
      writer.Write( m_freegift_get );
      writer.Write( m_rate_us_done );

      writer.Write( m_stage_clear_count.Get() + salt );
      writer.Write( m_iap_no_ads );
      writer.Write( m_iap_special_pack );
      writer.Write( (int)m_selected_game_mode + salt );
      writer.Write( (int)m_selected_actor + salt );
      writer.Write( (int)m_selected_world + salt );
      writer.Write( m_coin.Get() + salt );

      // Count prefixes let Load read data saved with a different number of actors or worlds.
      writer.Write( (int)Type.EActor.Max + salt );
      for( int i = 0; i < (int)Type.EActor.Max; i++ )
      {
        writer.Write( m_actor_card_num[i].Get() + salt );
      }

      writer.Write( m_selected_stage.Get() + salt );
      writer.Write( m_selected_stage_ta.Get() + salt );
      writer.Write( GameSystem.Get().Stage.NumOfStage + salt );
      // Writes exactly NumOfStage bytes from each array; Load reads the same count back.
      writer.Write( m_stage_ratings, 0, GameSystem.Get().Stage.NumOfStage );
      writer.Write( m_stage_ratings_ta, 0, GameSystem.Get().Stage.NumOfStage );

      // No count prefix here; Load reuses the actor count written above.
      for( int i = 0; i < (int)Type.EActor.Max; i++ )
      {
        writer.Write( m_actor_used[i] );
      }
      writer.Write( (int)Type.EWorld.Max + salt );
      for( int i = 0; i < (int)Type.EWorld.Max; i++ )
      {
        writer.Write( m_unlocked_world[i] );
      }

      writer.Write( m_unlocked_stage.Get() + salt );
      writer.Write( m_unlocked_stage_ta.Get() + salt );
      for( int i = 0; i < (int)Type.EActor.Max; i++ )
      {
        writer.Write( m_actor_unlock_with_coin[i] );
      }

      writer.Write( (int)m_social_auto_login + salt );

      writer.Close();
      writer = null;

      GameSystem.OnGameEvent( "GameSaved" );
    }

    //----------------------------------------------.
    public void ScheduleFreeGift()
    {
      // Does nothing if notifications are off. Otherwise it schedules three notifications with ids
      // 1 to 3 at 1, 2 and 3 days ahead, passing delays of 1440, 2880 and 4320 minutes.
      if( false == Setting.m_use_notification )
      {
        return;
      }

      string title = GameSystem.Get().L10n.GetText( Setting.m_language, (int)Type.ELocalizeText.app_name );
      string message = GameSystem.Get().L10n.GetText( Setting.m_language, (int)Type.ELocalizeText.free_gift );
      for (int i=1; i <= 3; ++i) {
        TimeSpan elapsedTime = (DateTime.Now + TimeSpan.FromDays(i)) - DateTime.Now;
        double elapsedTimeM = elapsedTime.TotalMinutes;
        Notification.Schedule(i, elapsedTimeM, title, message);
      }
    }
  }
}
