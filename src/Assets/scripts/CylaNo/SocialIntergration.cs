using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;
using SavedGames;

namespace CylaNo
{
	/// <summary>
	/// SNS(GPGS) 연동.
	/// </summary>
	public class SocialIntergration : MonoBehaviour
	{
		/// <summary>
		/// Keyed by the hash of the achievement id string. The value is the completed flag.
		/// </summary>
		private Dictionary< int, bool > m_achievements = new Dictionary< int, bool >();
		private bool m_initialized = false;
		public bool IsInitialized{ get{ return m_initialized; } }
		public bool IsLoggedIn
		{
			get
			{
				if ( null == Social.localUser || !Social.localUser.authenticated )
				{
					return false;
				}
				
				return true;
			}
		}

		
		/// <summary>
		/// 초기화.
		/// </summary>
		void Start()
		{
			// Makes the start-up work run only once.
			if ( m_initialized )
			{
				return;
			}
			
			m_initialized = true;

			// 지난번에 로그인했으면 자동 로그인.
			if ( Type.ESocialAutoLogin.Yes == GameData.Get().m_social_auto_login )
			{
				LogIn();
			}
		}
		

		// 로그인.
		public void LogIn()
		{
			if ( IsLoggedIn )
			{
				return;
			}

			// The result arrives asynchronously in OnLogInCallback.
			Social.localUser.Authenticate( OnLogInCallback );
		}

		// 로그아웃.
		public void LogOut()
		{
			if ( !IsLoggedIn )
			{
				return;
			}

			// GPGS에서 제공해주질 않으므로 인벤, 업적등의 정보를 비워줌.
			m_achievements.Clear();
			
			// 사용자에게 이벤트 전달.
			GameSystem.OnGameEvent( "OnSocialStateChanged", null );
		}

		// 리더보드 보기.
		public void ShowLeaderBoard( string board = null )
		{
			if ( !IsLoggedIn )
			{
				return;
			}

			Social.ShowLeaderboardUI();
        }

		// 업적 보기.
		public void ShowAchievements()
		{
			if ( !IsLoggedIn )
			{
				return;
			}

			Social.ShowAchievementsUI();
		}

		// 점수 제출하기.
		public void ReportScore( string board, int score, Action< bool > done_action = null )
		{
			if ( !IsLoggedIn )
			{
				// When not logged in, the callback still gets false, so callers always receive an
				// answer.
				if ( null != done_action )
				{
					done_action( false );
				}

				return;
			}

			// The score is widened to long for Social.ReportScore.
			Social.ReportScore( (long)score, board, done_action );
		}

		// 진행상황 보고.
		// 업적에 대한 포맷,값,대상등을 제공하지 않으므로
		// 등록된 업적 ID문자열을 해시값으로 캐싱하여 업데이트 한다.
		// 나중에 구분키로 사용...
		public void ReportProgress( string id, Action< bool > done_action = null )
		{
			if ( !IsLoggedIn )
			{
				if ( null != done_action )
				{
					done_action( false );
				}

				return;
			}
			
			IAchievement ac = Social.CreateAchievement();
			ac.id = id;
			// Always reports 100 percent, so one call marks the achievement complete.
			ac.percentCompleted = 100.0;
			ac.ReportProgress( done_action );
			
			// 업뎃해준다.
			int hash = id.GetHashCode();
			// The local cache is set at once, without waiting for done_action's result.
			if ( m_achievements.ContainsKey( hash ) )
			{
				m_achievements[ hash ] = true;
			}
			else
			{
				m_achievements.Add( hash, true );
            }
        }


		// 클라우드 저장 ( 게임 서비스의 저장 슬롯 ).
		public void SaveToCloud( byte[] data, Action< bool > done_action )
		{
			SavedGameSlot.Save( data, done_action );
		}

		// 클라우드 불러오기 ( 없으면 null ).
		public void LoadFromCloud( Action< byte[] > done_action )
		{
			SavedGameSlot.Load( done_action );
		}


		// 해당 업적을 완료 했는지 조회...
		public bool IsCompletedAchievement( string id )
		{
			int hash = id.GetHashCode();
			
			// Ids never reported or loaded count as not completed.
			if ( !m_achievements.ContainsKey( hash ) )
			{
				return false;
			}
			
			return m_achievements[ hash ];
		}


		//==========================================================//
		// 콜백...

		// 로그인 콜백...
		private void OnLogInCallback( bool result )
		{
			if ( result )
			{
				GameData.Get().m_social_auto_login = Type.ESocialAutoLogin.Yes;
			}
			else
			{
				// A failed login turns auto login off, so the next Start won't try again. The
				// return also skips the state event.
				GameData.Get().m_social_auto_login = Type.ESocialAutoLogin.No;
				return;
			}

			if ( IsLoggedIn )
			{
				// 사용자에게 이벤트 전달.
				GameSystem.OnGameEvent( "OnSocialStateChanged", null );
			}
		}


		// 친구목록 로딩 콜백...
		private void OnLoadFriendsCallback( bool result )
		{
			if ( result )
			{
				// GPGS는 페이지네이션을 지원해주지 않음.
				// IUserProfile 타입의 일반상속구현...
				IUserProfile[] friends;
				friends = Social.localUser.friends;

				// friends가 유니티5.1.2 이후 최초호출시 에러...
				// 아마도 localUser의 생성과 초기화에서 문제가 발생한 듯 함.
				// 버젼업에 따라서 해결될 수 있으므로 하위버전에 대해서 예외처리.
				if ( null != friends )
				{
					for ( int i = 0; i < friends.Length; ++i )
					{
						Debug.Log( friends[ i ].ToString() );
					}
                }
            }
        }
        
		
		// 업적목록 로딩 콜백...
		private void OnLoadAchievementsCallback( IAchievement[] achievement )
		{
			// 캐싱...
			m_achievements.Clear();
			
			// The cache is rebuilt wholly from the loaded list.
			if ( 0 != achievement.Length )
			{
				for ( int i = 0; i < achievement.Length; ++i )
				{
					int hash = achievement[ i ].id.GetHashCode();
					m_achievements.Add( hash, achievement[ i ].completed );
				}
			}
		}


		// 업적 상세 로딩 콜백...
		private void OnLoadAchievementDescriptionsCallback( IAchievementDescription[] achievement_desc )
		{
			// Debug...
			if ( 0 != achievement_desc.Length )
			{
				for ( int i = 0; i < achievement_desc.Length; ++i )
				{
					Debug.Log( achievement_desc[ i ].ToString() );
				}
			}
		}
	}
}
