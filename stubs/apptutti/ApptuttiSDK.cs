// Stand-in for the Apptutti SDK's Unity plugin (com.apptutti.sdk: ads, sign-in and payment),
// written from the calls of ApptuttiSystem, ApptuttiSDKDemo and IAPIntergration (PanelResult and PanelFreeGift
// only make IAdsListeners for ApptuttiSystem).
// Init answers a UserInfo; ads are enabled and a rewarded video reports loaded and completed (unless a
// test set VideoAdFails: then its failure callback);
// Pay always answers unpaid (its failure callback); QueryInventory answers what was paid:
// nothing, unless a test's own call to MarkPaid marked a product paid.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace com.apptutti.sdk
{
	public class UserInfo
	{
		public string userId;
	}

	public class PurchaseInfo
	{
		public string productId;
	}

	public class PayResult
	{
		public string productId;
		public string cpOrderId;
	}

	public class IInitListener
	{
		internal readonly Action<UserInfo> m_success;
		internal readonly Action<string> m_failure;
		public IInitListener( Action<UserInfo> success, Action<string> failure ) { m_success = success; m_failure = failure; }
	}

	public class IAdsListener
	{
		internal readonly Action m_loaded;
		internal readonly Action m_completed;
		internal readonly Action m_failed;
		public IAdsListener( Action loaded, Action completed, Action failed = null ) { m_loaded = loaded; m_completed = completed; m_failed = failed; }
	}

	public class IQueryListener
	{
		internal readonly Action<List<PurchaseInfo>> m_success;
		internal readonly Action<string> m_failure;
		public IQueryListener( Action<List<PurchaseInfo>> success, Action<string> failure ) { m_success = success; m_failure = failure; }
	}

	public class IConsumeListener
	{
		internal readonly Action m_success;
		internal readonly Action<string> m_failure;
		public IConsumeListener( Action success, Action<string> failure ) { m_success = success; m_failure = failure; }
	}

	public class IPayListener
	{
		internal readonly Action<PayResult> m_success;
		internal readonly Action<string> m_failure;
		public IPayListener( Action<PayResult> success, Action<string> failure ) { m_success = success; m_failure = failure; }
	}

	public class ApptuttiSDK
	{
		private static ApptuttiSDK ms_instance = new ApptuttiSDK();

		// 결제된(아직 소비되지 않은) 상품. MarkPaid 로만 채워진다.
		private static List<string> ms_paid = new List<string>();

		public static ApptuttiSDK GetInstance()
		{
			return ms_instance;
		}

		// Stand-in only, for tests: rewarded videos fail to load (the listener's failure callback).
		public static bool VideoAdFails { get; set; }

		// Stand-in only, for tests: the store reports this product paid until it is consumed.
		public static void MarkPaid( string product_id )
		{
			ms_paid.Add( product_id );
		}

		public void Init( IInitListener listener )
		{
			Debug.Log( "[ApptuttiSDK] Init" );
			listener.m_success( new UserInfo() { userId = "apptutti-user" } );
		}

		public bool IsAdsEnabled()
		{
			return true;
		}

		public bool ShouldUseSDKExit()
		{
			return false;
		}

		public void BannerAd()
		{
			Debug.Log( "[ApptuttiSDK] BannerAd" );
		}

		public void InterstitialAd()
		{
			Debug.Log( "[ApptuttiSDK] InterstitialAd" );
		}

		public void RewardedVideoAd( IAdsListener listener )
		{
			Debug.Log( "[ApptuttiSDK] RewardedVideoAd" );
			if ( VideoAdFails )
			{
				if ( null != listener.m_failed )
				{
					listener.m_failed();
				}
				return;
			}
			listener.m_loaded();
			listener.m_completed();
		}

		public void Exit()
		{
			Debug.Log( "[ApptuttiSDK] Exit" );
		}

		public void QueryInventory( string user_id, IQueryListener listener )
		{
			List<PurchaseInfo> infos = new List<PurchaseInfo>();
			foreach ( string product_id in ms_paid )
			{
				infos.Add( new PurchaseInfo() { productId = product_id } );
			}
			Debug.Log( "[ApptuttiSDK] QueryInventory " + user_id + ": " + infos.Count );
			listener.m_success( infos );
		}

		public void ConsumePurchase( PurchaseInfo purchase_info, IConsumeListener listener )
		{
			ConsumePurchase( purchase_info.productId, null, listener );
		}

		public void ConsumePurchase( string product_id, string order_id, IConsumeListener listener )
		{
			if ( ms_paid.Remove( product_id ) )
			{
				listener.m_success();
			}
			else
			{
				listener.m_failure( "not purchased: " + product_id );
			}
		}

		public void Pay( string product_id, string user_id, IPayListener listener )
		{
			Debug.Log( "[ApptuttiSDK] Pay " + product_id + " " + user_id + ": unpaid" );
			listener.m_failure( "unpaid: " + product_id );
		}
	}
}
