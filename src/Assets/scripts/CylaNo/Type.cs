/*
 * Groups the game's enumerations and count constants in one class, plus two helpers over user
 * events. One tells whether an event is left/right device input, and the other maps each event to
 * an integer priority built from EPriority with small offsets. A separate static class holds more
 * localized-text keys as integers.
 */
namespace CylaNo
{
	/// <summary>
	/// Type 타입만.
	/// </summary>
	public class Type
	{
		// 타입의 갯수 캐싱.
		
		// 상품의 갯수.
		public const int EProductCount = 8;
		// 액터의 갯수.
		public const int EActorCount = 16;
		// 월드의 갯수.
		public const int EWorldCount = 1;
		// 블럭의 갯수.
		public const int EBlockCount = 44;


		// 액터 정의.
		public enum EActor
		{
			/// <summary>
			/// Unknown is -1, so the players take 0 to 15, matching EActorCount of 16; Max and Num
			/// both equal 16.
			/// </summary>
			Unknown = -1,

			Player_1 = 0,
			Player_2,
			Player_3,
			Player_4,
			Player_5,
			Player_6,
			Player_7,
			Player_8,
			Player_9,
			Player_10,
			Player_11,
			Player_12,
			Player_13,
			Player_14,
			Player_15,
			Player_16,

			Max,
			Num = Max,
		}

		[System.Flags]
		public enum EActorCondition : int
		{
			/// <summary>
			/// These are bit flags, so conditions combine with bitwise OR: Damageable | Invincible
			/// is 3.
			/// </summary>
			Damageable		= 1 << 0,
			Invincible		= 1 << 1,
			InvincibleItem	= 1 << 2,
        }

		// 가로 앵커링.
		public enum EAnchorHorz
		{
			Center = 0,
			Left,
			Right,
		}
		
		// 세로 앵커링.
		public enum EAnchorVert
		{
			Center = 0,
			Top,
			Bottom,
		}


		// 애니메이션 헬퍼.
		public enum EAnimHelper
		{
			Default = 0,
			Mixing,
			Reset,
		}

		// 축.
		public enum EAxis
		{
			Axis_X = 0,
			Axis_Y,
			Axis_Z,
		}

		// 블럭의 종류. 이름은 따로 규격이 있으니 주의.
		public enum EBlock
		{
			Block_Empty = 0,
			Block_Wall,
			Block_Spawn,
			Block_Goal,
			Block_Result,
			Block_Star,
			Block_Portal,
			Block_Trigger_1,
			Block_Trigger_2,
			Block_Trigger_3,
			Block_Trigger_4,
			Block_Trigger_5,

			Block_Normal_1,
			Block_Normal_2,
			Block_Normal_3,
			Block_Normal_4,
			Block_Normal_5,

			Block_Normal_Destroy_1,
			Block_Normal_Destroy_2,
			Block_Normal_Destroy_3,

			Block_Jump_1,
			Block_Jump_2,
			Block_Jump_3,
			Block_Jump_4,
			Block_Jump_5,

			Block_Jump_Destroy_1,
			Block_Jump_Destroy_2,
			Block_Jump_Destroy_3,
			Block_Jump_Destroy_4,
			Block_Jump_Destroy_5,

			Block_Trap_1,
			Block_Trap_2,
			Block_Trap_3,
			Block_Trap_4,
			Block_Trap_5,
			Block_Trap_6,
			Block_Trap_7,
			Block_Trap_8,
			Block_Trap_9,

			Block_Fire,
			Block_Swing,
			Block_Hang_1,
			Block_Hang_2,
			Block_Zipline,

			/// <summary>
			/// Block_Count is 44, equal to EBlockCount; that constant is not derived from this
			/// enum, so the two stay equal only if they are edited together.
			/// </summary>
			Block_Count,
		}

		// 블럭의 행동.
		public enum EBlockBehaviour
		{
			None = 0,
			Direction,
			Rotation,
			Revolution,
			Waypoint,
			Blink,
			Switch,
		}


		// 난이도.
		public enum EDifficulty
		{
			Default = 0,
			Hard,
		}


		// 방향.
		public enum EDirection
		{
			/// <summary>
			/// Random is 0, so a zero or unset EDirection means Random.
			/// </summary>
			Random = 0,
			Left,
			Right,
			Up,
			Down,
			LeftUp,
			LeftDown,
			RightUp,
			RightDown,
			Auto,
        }


		// 거리. 레벨점수 판정할 때 블럭간의 거리등 때문에 사용.
		public enum EDistance
		{
			Nearest = 0,
			Near,
			Normal,
			Long,
			Longest,
		}
		

		// 게임모드. 일반모드, 타임어택모드 구분.
		public enum EGameMode
		{
			Normal = 0,
			TimeAttack,
		}


		// 수평 난이도.
		public enum EHorizontal
		{
			Unknown = -1,
			/// <summary>
			/// FarLeft to FarRight run 0 to 4, with Normal in the middle at 2; EVertical uses the
			/// same 0 to 4 layout.
			/// </summary>
			FarLeft = 0,
			Left,
			Normal,
			Right,
			FarRight,
		}


		// 아이템.
		public enum EItem
		{
			Unknown = -1,
			Coin = 0,
		}


		// 레이어. 시스템에서 쓰고 있으니 교체 주의.
		[System.Flags]
		public enum ELayer
		{
			/// <summary>
			/// The values are bit masks, not layer indices: Block is 1 &lt;&lt; 8, which is 256,
			/// and ProjectorHelper passes it as the raycast mask for layer 8.
			/// </summary>
			Default			= 1 << 0,
			TransparentFX	= 1 << 1,
			Builtin_2		= 1 << 2,
			Builtin_3		= 1 << 3,
			Builtin_4		= 1 << 4,
			Builtin_5		= 1 << 5,
			Builtin_6		= 1 << 6,
			Builtin_7		= 1 << 7,
			Block			= 1 << 8,
			BlockSprite     = 1 << 9,
			Player          = 1 << 10,
			UI_Vfx          = 1 << 11,
			UI_Vfx_Bg		= 1 << 12,
		}


		// 메세지 박스.
		public enum EMessageBox
		{
			Ok = 0,
			YesNo,
			Ok_IAP_SpecialPack,
			Ok_Buy,
            Ok_Actor,
        }


		// 이동 타입.
		public enum EMove
		{
			Once = 0,
			Loop,
			PingPong,    
		}


		// 플레이 모드.
		public enum EPlayMode
		{
			/// <summary>
			/// None is -1, so Once is the zero default.
			/// </summary>
			None = -1,
			Once = 0,
			Repeat,
			Loop,
			PingPong,
		}


		// 우선순위.
		public enum EPriority
		{
			/// <summary>
			/// Steps of 10 leave room for the offsets GetPriority adds, such as Normal + 5 for
			/// Jump_5 or High - 10 for the ziplines.
			/// </summary>
			Unknown = -1,
			Lowest = 0,
			Low = 10,
			Normal = 20,
			High = 30,
			HIghest = 40,
			Critical = 50,
		}


		// 상품 식별 ID.
		public enum EProductID
		{
			/// <summary>
			/// The eight products take 0 to 7, matching EProductCount; unknown is -1.
			/// </summary>
			unknown = -1,
			coin_0_pj = 0,
			coin_1_pj,
			coin_2_pj,
			coin_3_pj,
			coin_4_pj,
			coin_5_pj,
			noads_pj,
			special_pack_pj,
		}


		// 도구.
		public enum EProp
		{
			None = 0,
			Prop_1,
			Prop_2,
			Prop_3,
			Prop_4,
		}


		// 렌더 모드.
		public enum ERenderMode
		{
			Normal = 0,
			Ghost,
		}

		
		// 씬.
		public enum EScene
		{
			Unknown = -1,
			CI = 0,
			Preload,
			MainMenu,
			MainMenuEx,
			Ingame,
			IngameEx,
		}


		// 맵 셔플 방식.
		public enum EShuffleMode
		{
			Default = 0,
			Random,
			Shuffle,
		}


		// 소셜 자동로그인.
		public enum ESocialAutoLogin
		{
			/// <summary>
			/// Yes is 0, so an uninitialized ESocialAutoLogin field defaults to Yes.
			/// </summary>
			Yes = 0,
			No,
		}


		// 몬스터 스폰 방식.
		// 첫번째 몬스터가 다음스폰 카운트가 되면 스폰됨.
		public enum ESpawnMode
		{
			Default = 0,	// 몬스터들 강제소멸, 준비된 몬스터 스폰, 강제스폰.
			Shuffle,		// 몬스터들 강제소멸, 준비된 몬스터 중 하나만 스폰, 강제스폰.
			Pararell,		// 강제소멸 없이 준비된거 스폰.
			Random_JustOne, // 몬스터들 강제소멸, 준비된거 중 한마리만 랜덤 스폰, 강제스폰.
		}


		// 속도.
		public enum ESpeed
		{
			Slowest = 0,
			Slow,
			Normal,
			Fast,
			Fastest,
		}


		// 사용자 이벤트.
		public enum EUserEvent : int
		{
			None = 0,
			Idle,
			Left,
			Right,
			Jump_1,
			Jump_2,
			Jump_3,
			Jump_4,
			Jump_5,
			Air_Rise,
			Air_Fall,
			Ground,
			Damage,
			Fire_Ready,
			Fire,
			Bounce,
			Freeze,
			Goal,
			Swing,
			Swing_Jump,
			Hang,
			Hang_Jump,
			ZiplineA,
			ZiplineB,
		}


		// 수직 난이도.
		public enum EVertical
		{
			Unknown = -1,
			Lowest = 0,
			Low,
			Normal,
			High,
			Highest,
		}


		// 월드 정의.
		public enum EWorld
		{
			Unknown = -1,
			Default = 0,

			/// <summary>
			/// Max is 1, equal to EWorldCount.
			/// </summary>
			Max,
		}


		// 텍스트 아이디 (L10N 테이블).
		public enum ELocalizeText
		{
			/// <summary>
			/// Localized text ids start at 101, ETextID at 201 and LocalTextKey at 301, so the
			/// three sets use separate numeric ranges.
			/// </summary>
			text_ok = 101,
			text_yes,
			text_no,
			app_name,
			free_gift,
		}

		// 텍스트 아이디 (L10N 테이블).
		public enum ETextID
		{
			IAP096 = 201,
			IAP097,
			SHOP083,
			SHOP091,
		}


		/// <summary>
		/// Only Left and Right count as device input; every other event, including None and Idle,
		/// returns false.
		/// </summary>
		public static bool IsDeviceInput( Type.EUserEvent evt )
		{
			if ( ( Type.EUserEvent.Left == evt ) ||
				( Type.EUserEvent.Right == evt ) )
			{
				return true;
			}

			return false;
		}

		
		/// <summary>
		/// Returns an integer ranking built from EPriority. Jumps grow with their level (Jump_1 is
		/// 21, Jump_5 is 25), swings and hangs are 31, Damage is 40, Goal and Freeze are 50, and
		/// None is -1.
		/// </summary>
		public static int GetPriority( Type.EUserEvent evt )
		{
			switch ( evt )
			{
			case Type.EUserEvent.None:  return (int)Type.EPriority.Unknown;
			case Type.EUserEvent.Idle:  return (int)Type.EPriority.Low;
			case Type.EUserEvent.Left:  return (int)Type.EPriority.Low;
			case Type.EUserEvent.Right: return (int)Type.EPriority.Low;
			case Type.EUserEvent.Jump_1: return (int)Type.EPriority.Normal + 1;
			case Type.EUserEvent.Jump_2: return (int)Type.EPriority.Normal + 2;
			case Type.EUserEvent.Jump_3: return (int)Type.EPriority.Normal + 3;
			case Type.EUserEvent.Jump_4: return (int)Type.EPriority.Normal + 4;
			case Type.EUserEvent.Jump_5: return (int)Type.EPriority.Normal + 5;
			case Type.EUserEvent.Air_Rise:  return (int)Type.EPriority.Low;
			case Type.EUserEvent.Air_Fall:  return (int)Type.EPriority.Low;
			case Type.EUserEvent.Ground:    return (int)Type.EPriority.Low;
			case Type.EUserEvent.Damage:    return (int)Type.EPriority.HIghest;
			case Type.EUserEvent.Fire_Ready:return (int)Type.EPriority.High;
			case Type.EUserEvent.Fire:      return (int)Type.EPriority.High;
			case Type.EUserEvent.Bounce:    return (int)Type.EPriority.Low;
			case Type.EUserEvent.Goal:      return (int)Type.EPriority.Critical;
			case Type.EUserEvent.Freeze:    return (int)Type.EPriority.Critical;
			case Type.EUserEvent.Swing:     return (int)Type.EPriority.High + 1;
			case Type.EUserEvent.Swing_Jump:return (int)Type.EPriority.High + 1;
			case Type.EUserEvent.Hang:      return (int)Type.EPriority.High + 1;
			case Type.EUserEvent.Hang_Jump: return (int)Type.EPriority.High + 1;
			// Zipline priority High - 10 is 20, the same as Normal and below every jump.
			case Type.EUserEvent.ZiplineA:  return (int)Type.EPriority.High - 10;
			case Type.EUserEvent.ZiplineB:  return (int)Type.EPriority.High - 10;
			// Every named EUserEvent has a case, so this branch is reached only for integers cast
			// to the enum outside its members; it logs and falls back to Low (10).
			default:
				{
					UnityEngine.Debug.LogError( "Type.GetPriority : " + evt.ToString() );
					return (int)Type.EPriority.Low;
				}
			}
		}
    }

	// 텍스트 아이디 (L10N 테이블).
	public static class LocalTextKey
	{
		public const int GameStart = 301;
		public const int Ready = 302;
		public const int StageNumberTitle = 303;
		public const int StageSkip = 304;
		public const int TimeOver = 305;
		public const int CloudSaved = 306;
		public const int CloudLoaded = 307;
	}
}
