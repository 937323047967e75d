using System.IO;
using UnityEngine;

namespace CylaNo
{
	/// <summary>
	/// Holds the game's settings and tuning tables as static fields shared by all code. The fields
	/// are grouped into options, system values, resource paths, links, stage, player, actor, and
	/// reward and shop data. Initialize fills in the save file path and the default language, so
	/// m_user_data_path stays empty until it runs. Most balance numbers are held as CryptInt
	/// values. GetFreeGiftReward is the only other method, and it draws a roulette slot from the
	/// private weight table.
	/// </summary>
	public static class Setting
	{
		// -------------------------------------------------------------------------
		// 버전. ( GameData 저장 파일의 버전, 109 까지의 항목을 모두 저장한다 )
		// -------------------------------------------------------------------------
		public static int m_version = 109;

		// -------------------------------------------------------------------------
		// 옵션. ( PanelOption 에서 변경, GameData 가 저장/로드 )
		// -------------------------------------------------------------------------
		public static SystemLanguage m_language = SystemLanguage.English;
		/// <summary>
		/// UISoundPlayer.OnEvent returns without playing anything while this is false.
		/// </summary>
		public static bool m_use_sfx = true;
		/// <summary>
		/// While this is false, MusicPlayer.Play returns before starting a song. The flag does not
		/// stop a song that is already playing.
		/// </summary>
		public static bool m_use_music = true;
		public static bool m_use_vibration = true;
		public static bool m_use_shadow = true;
		public static bool m_conserve_battery = false;

		// -------------------------------------------------------------------------
		// 시스템.
		// -------------------------------------------------------------------------
		public static string m_user_data_path = string.Empty;
		public static bool m_use_notification = true;
		public static bool m_use_async_load = false;
		public static bool m_use_letter_box = true;
		public static bool m_all_actor_preload = false;
		public static bool m_quick_quit = false;
		public static int m_target_framerate_default = 60;
		public static int m_target_framerate_conserve_battery = 30;
		public static float m_fixed_time_delta = 60.0f;
		public static int m_native_screen_width = 1080;
		public static int m_native_screen_height = 1920;
		public static float m_scene_fade_time = 0.3f;
		public static float m_click_sound_wait_time = 0.2f;
		public static Color m_eyecatch_color = Color.black;
		public static float m_volume_music_default = 1.0f;
		/// <summary>
		/// MusicPlayer.Update copies this to its AudioSource every frame, so a change is heard on
		/// the next frame without calling Play again.
		/// </summary>
		public static float m_volume_music = 1.0f;

		// -------------------------------------------------------------------------
		// 리소스 경로. ( Resources 폴더 기준, 파일 이름을 뒤에 붙인다 )
		// -------------------------------------------------------------------------
		public static string m_base_path_actor = "Actor/";
		public static string m_base_path_block = "Block/";
		/// <summary>
		/// MusicPlayer.Load also prefixes music paths with this value, so music clips must sit
		/// under the same folder. Paths are joined by plain concatenation, which is why the value
		/// ends with a slash.
		/// </summary>
		public static string m_base_path_sfx = "Sfx/";
		public static string m_base_path_vfx = "Vfx/";
		public static string m_base_path_font = "Font/";

		// -------------------------------------------------------------------------
		// 링크.
		// -------------------------------------------------------------------------
		public static string m_app_url = "https://play.google.com/store/apps/details?id=com.cylano.pocketjump";
		public static string m_fan_page = "https://www.facebook.com/cylano.pocketjump";
		public static string m_privacy_policy = "https://www.cylano.com/pocketjump/privacy_policy.html";
		public static string m_terms_of_services = "https://www.cylano.com/pocketjump/terms_of_services.html";

		// -------------------------------------------------------------------------
		// 스테이지.
		// -------------------------------------------------------------------------
		public static float m_grid_size = 2.0f;
		public static int m_chapter_stage_num = 10;
		// 출시된 스테이지 수. ( StageSystem.Load 가 읽은 스테이지 수로 줄인다 )
		public static int m_num_of_release_stage = 100;
		public static CryptInt m_chapter_unlock_star_num = new CryptInt(20);
		public static CryptInt m_time_attack_unlock_star_num = new CryptInt(30);
		// Type.ESpeed 순서. ( Slowest, Slow, Normal, Fast, Fastest )
		public static float[] m_block_fire_speeds = new float[] { 15.0f, 20.0f, 25.0f, 30.0f, 35.0f };
		public static int m_world_time_line_change_wait_stage = 5;

		// -------------------------------------------------------------------------
		// 플레이어.
		// -------------------------------------------------------------------------
		public static bool m_actor_flip = false;
		public static float m_player_depth = 0.5f;
		public static float m_player_death_depth = 2.0f;
		public static float m_player_revival_invincible_time = 2.0f;
		// 공중 점프 1 ~ 5 단계의 점프 배율.
		public static float[] m_actor_jump_scales = new float[] { 1.0f, 0.9f, 0.85f, 0.8f, 0.75f };

		// -------------------------------------------------------------------------
		// 액터. ( Type.EActor 순서 )
		// -------------------------------------------------------------------------
		public const int ACTOR_NUM = Type.EActorCount;
		/// <summary>
		/// ACTOR_NUM sizes the four actor tables below, which all have explicit initializers. The
		/// constant and every table must change together, or the code will not compile.
		/// </summary>
		public static Type.EActor m_default_character = Type.EActor.Player_1;
		public static Type.EActor m_package_character = Type.EActor.Player_16;

		// 해제 스테이지. ( 1 부터, 0 = 없음 )
		public static CryptInt[] m_actor_unlock_level = new CryptInt[ACTOR_NUM]
		{
			new CryptInt(0), new CryptInt(5), new CryptInt(20), new CryptInt(40),
			new CryptInt(70), new CryptInt(0), new CryptInt(0), new CryptInt(0),
			new CryptInt(0), new CryptInt(0), new CryptInt(0), new CryptInt(0),
			new CryptInt(0), new CryptInt(0), new CryptInt(0), new CryptInt(0),
		};
		// 해제 코인. ( 0 = 없음 )
		public static CryptInt[] m_actor_unlock_coin = new CryptInt[ACTOR_NUM]
		{
			new CryptInt(0), new CryptInt(0), new CryptInt(0), new CryptInt(0),
			new CryptInt(0), new CryptInt(3000), new CryptInt(5000), new CryptInt(8000),
			new CryptInt(0), new CryptInt(0), new CryptInt(0), new CryptInt(0),
			new CryptInt(0), new CryptInt(0), new CryptInt(0), new CryptInt(0),
		};
		// 해제 카드 수. ( 기본, 패키지 캐릭터 = 0 )
		public static CryptInt[] m_actor_unlock_card_num = new CryptInt[ACTOR_NUM]
		{
			new CryptInt(0), new CryptInt(10), new CryptInt(10), new CryptInt(15),
			new CryptInt(15), new CryptInt(15), new CryptInt(20), new CryptInt(20),
			new CryptInt(20), new CryptInt(25), new CryptInt(25), new CryptInt(25),
			new CryptInt(30), new CryptInt(30), new CryptInt(30), new CryptInt(0),
		};
		// 카드 뽑기 확률. ( 가중치, 합계 100 )
		public static CryptInt[] m_actor_card_gashapon_chance = new CryptInt[ACTOR_NUM]
		{
			new CryptInt(0), new CryptInt(10), new CryptInt(10), new CryptInt(10),
			new CryptInt(10), new CryptInt(8), new CryptInt(8), new CryptInt(8),
			new CryptInt(6), new CryptInt(6), new CryptInt(5), new CryptInt(5),
			new CryptInt(5), new CryptInt(5), new CryptInt(4), new CryptInt(0),
		};
		public static CryptInt m_actor_card_open_coin = new CryptInt(300);

		// -------------------------------------------------------------------------
		// 보상, 상점.
		// -------------------------------------------------------------------------
		// 별 1 ~ 3 개 보상.
		public static CryptInt[] m_star_reward_coins = new CryptInt[] { new CryptInt(10), new CryptInt(20), new CryptInt(30) };
		public static CryptInt m_stage_skip_coin = new CryptInt(100);
		public static CryptInt[] m_daily_reward_coin = new CryptInt[] { new CryptInt(50), new CryptInt(100), new CryptInt(150), new CryptInt(200), new CryptInt(300) };
		// 룰렛 7 칸. ( PanelFreeGift.m_num_of_item )
		public static CryptInt[] m_free_gift_reward_coin = new CryptInt[PanelFreeGift.m_num_of_item]
		{
			new CryptInt(10), new CryptInt(20), new CryptInt(30), new CryptInt(50),
			new CryptInt(100), new CryptInt(200), new CryptInt(500),
		};
		// 첫 회전은 이 칸에 멈춘다.
		public static CryptInt m_free_gift_reward_first_spin = new CryptInt(5);
		// 룰렛 칸별 확률. ( 합계 100 )
		private static int[] m_free_gift_reward_chance = new int[PanelFreeGift.m_num_of_item] { 30, 25, 20, 12, 8, 4, 1 };
		// Type.EProductID 순서.
		public static CryptInt[] m_purchased_coin_get = new CryptInt[Type.EProductCount]
		{
			new CryptInt(1000), new CryptInt(3000), new CryptInt(6000), new CryptInt(13000),
			new CryptInt(35000), new CryptInt(80000), new CryptInt(0), new CryptInt(5000),
		};
		// 스페셜팩 팝업을 띄우는 스테이지 클리어 수.
		public static int[] m_iap_special_pack_popup_stages = new int[] { 10, 30, 60, 100 };
		public static int m_interstitial_ad_wait_stage = 3;

		// -------------------------------------------------------------------------
		// public static method
		// -------------------------------------------------------------------------
		public static void Initialize()
		{
			// The save path stays empty until this runs. Path.Combine adds the platform's
			// separator between the per-app folder and the file name.
			m_user_data_path = Path.Combine(Application.persistentDataPath, "userdata.dat");

			// 저장된 언어는 GameData.LoadFromFile 이 덮어쓴다.
			m_language = L10NSystem.DefaultLanguage();
		}

		// 무료 선물 룰렛의 당첨 칸.
		public static int GetFreeGiftReward()
		{
			// Summing the weights lets the draw work for any total, not only 100.
			int total = 0;
			for (int i = 0; i < m_free_gift_reward_chance.Length; ++i) {
				total += m_free_gift_reward_chance[i];
			}

			// The integer overload excludes the upper bound, so rand lies between 0 and total - 1,
			// which is 0 to 99 with the shipped weights.
			int rand = Random.Range(0, total);
			for (int i = 0; i < m_free_gift_reward_chance.Length; ++i) {
				// Walks the cumulative ranges. For rand 57, slot 0 fails (57 ≥ 30, leaving 27),
				// slot 1 fails (27 ≥ 25, leaving 2), and slot 2 is chosen (2 < 20). Each slot's
				// chance is its weight over the total, so slot 6 comes up one time in 100.
				if (rand < m_free_gift_reward_chance[i]) {
					return i;
				}
				rand -= m_free_gift_reward_chance[i];
			}
			// Reached only when the loop picks no slot, as when every weight is zero. Slot 0 is
			// then returned.
			return 0;
		}
	}
}
