/*
 * Connects the game to a payment SDK: it waits for the SDK to initialize, asks for the user's past
 * purchases, then buys products and reports each result. Start fills m_purchased from the
 * inventory query, sets m_initialized, tells GameData the store is ready and passes every owned
 * product to GameSystem.OnRestorePurchased. Purchase pays first. A non-consumable is then
 * recorded, while a coin product is consumed before it is reported. Every route, failures
 * included, ends in OnPurchased, which notifies GameSystem and then the caller.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using com.apptutti.sdk;

namespace CylaNo
{
	/// <summary>
	/// 인앱결제(앱투티 SDK) 연동.
	/// </summary>
	public class IAPIntergration : MonoBehaviour
	{
		// 상품 가격 (Type.EProductID 순서). 앱투티 SDK는 가격 조회가 없으므로 등록한 가격을 표시.
		private static readonly string[] ms_prices = new string[] { "¥1", "¥6", "¥12", "¥30", "¥68", "¥128", "¥12", "¥18" };

		/// <summary>
		/// Product IDs owned according to the inventory query. After a payment, only
		/// non-consumables are added, so IsAlreadyPurchased answers for those.
		/// </summary>
		private HashSet< string > m_purchased = new HashSet< string >();
		private bool m_initialized = false;
		public bool IsInitialized{ get{ return m_initialized; } }


		/// <summary>
		/// 초기화. SDK 초기화 후 결제내역을 조회하여 복원.
		/// </summary>
		IEnumerator Start()
		{
			// Polls once per frame, because the query below uses the SDK's user ID.
			while ( !GameSystem.Get().Apptutti.Initialized )
			{
				yield return null;
			}

			ApptuttiSDK.GetInstance().QueryInventory( GameSystem.Get().Apptutti.UserInfo.userId, new IQueryListener( purchase_infos =>
			{
				foreach ( PurchaseInfo purchase_info in purchase_infos )
				{
					m_purchased.Add( purchase_info.productId );
				}

				// Set before the restore loop, so IsValid already succeeds when OnStoreInitialized
				// and the restore callbacks run.
				m_initialized = true;
				GameData.Get().OnStoreInitialized();

				foreach ( string product_id in m_purchased )
				{
					GameSystem.Get().OnRestorePurchased( true, product_id );
				}
			}, message => Debug.Log( message ) ) );
		}


		// 판매중인 상품인지.
		public bool IsValid( string product_id )
		{
			// Valid means the string names an EProductID member other than unknown, and the
			// inventory has answered. For example, "noads_pj" passes only after Start's query
			// returns.
			return m_initialized && Enum.IsDefined( typeof( Type.EProductID ), product_id ) && !Type.EProductID.unknown.ToString().Equals( product_id );
		}

		// 이미 구매한 상품인지 (소비하지 않는 상품만 남는다).
		public bool IsAlreadyPurchased( string product_id )
		{
			return m_purchased.Contains( product_id );
		}

		// 가격 문자열.
		public string GetLocalizedPriceString( string product_id )
		{
			// The enum value indexes ms_prices, so the array must follow EProductID order. A name
			// outside the enum makes Enum.Parse throw.
			return ms_prices[ (int)Enum.Parse( typeof( Type.EProductID ), product_id ) ];
		}

		// 구매. 코인 상품은 결제 후에 소비한다.
		public void Purchase( string product_id, Action< bool, string > done_action )
		{
			ApptuttiSDK.GetInstance().Pay( product_id, GameSystem.Get().Apptutti.UserInfo.userId, new IPayListener( pay_result =>
			{
				// Non-consumables are recorded and reported at once. Coin products are reported
				// only after ConsumePurchase answers.
				if ( !IsConsumable( product_id ) )
				{
					m_purchased.Add( product_id );
					OnPurchased( true, product_id, done_action );
					return;
				}

				ApptuttiSDK.GetInstance().ConsumePurchase( pay_result.productId, pay_result.cpOrderId, new IConsumeListener( () =>
				{
					OnPurchased( true, product_id, done_action );
				}, message =>
				{
					Debug.Log( message );
					OnPurchased( false, product_id, done_action );
				} ) );
			}, message =>
			{
				Debug.Log( message );
				OnPurchased( false, product_id, done_action );
			} ) );
		}


		//==========================================================//
		// 콜백...

		private void OnPurchased( bool result, string product_id, Action< bool, string > done_action )
		{
			GameSystem.Get().OnRestorePurchased( result, product_id );

			if ( null != done_action )
			{
				done_action( result, product_id );
			}
		}

		// 광고제거, 스페셜팩 외에는 소비형(코인).
		private static bool IsConsumable( string product_id )
		{
			return !product_id.Equals( Type.EProductID.noads_pj.ToString() ) && !product_id.Equals( Type.EProductID.special_pack_pj.ToString() );
		}
	}
}
