using System;
using System.IO;
using System.Linq;
using Assets.SimpleAndroidNotifications;
using com.apptutti.sdk;
using Xunit;

namespace CylaNo.Tests
{
	/// Jobs 8, 9, 17 and 2's cloud save: the Apptutti SDK (ads, payment), IAPIntergration, notifications
	/// and social sign-in, each through the game's own classes.
	public class StoreTests : IDisposable
	{
		public StoreTests() { m_data = TestWorld.Reset(); }
		public void Dispose() { TestWorld.Reset(); }

		private readonly string m_data;

		private static void WaitUnlocked()
		{
			Assert.True(UnityEngine.EngineLoop.RunUntil(() => !PanelUILock.IsActived(), 60 * 30), "the UI stayed locked " + string.Join("\n", UnityEngine.EngineLoop.Errors));
		}

		[Fact]
		public void ARewardedVideoDoublesTheResultCoins()
		{
			TestWorld.Boot();
			GameProperty.Get().m_stage.Set(0);
			GameProperty.Get().m_rating.Set(3);
			PanelResult result = Host.Scenes.Get<PanelResult>();
			result.gameObject.SetActive(true);
			WaitUnlocked();
			int coin = GameData.Get().m_coin.Get();

			result.OnClick_DoubleCoin();

			int reward = Setting.m_star_reward_coins.Sum(c => c.Get());
			Assert.Equal(coin + reward, GameData.Get().m_coin.Get());
		}

		[Fact]
		public void ARewardedVideoGivesTheFreeGiftAnotherSpin()
		{
			TestWorld.Boot();
			PanelFreeGift gift = Host.Scenes.Get<PanelFreeGift>();
			gift.gameObject.SetActive(true);
			WaitUnlocked();
			gift.OnClick_Spin();
			Assert.True(UnityEngine.EngineLoop.RunUntil(() => gift.m_image_spin_again.gameObject.activeSelf && !PanelUILock.IsActived(), 60 * 30));
			int coin = GameData.Get().m_coin.Get();

			gift.OnClick_SpinAgain();
			Assert.True(UnityEngine.EngineLoop.RunUntil(() => gift.m_image_spin.gameObject.activeSelf && !PanelUILock.IsActived(), 60 * 30));
			gift.OnClick_Spin();
			Assert.True(UnityEngine.EngineLoop.RunUntil(() => gift.m_image_spin_again.gameObject.activeSelf && !PanelUILock.IsActived(), 60 * 30));

			Assert.True(GameData.Get().m_coin.Get() > coin);
		}

		[Fact]
		public void APurchaseAnswersUnpaidAndGrantsNothing()
		{
			TestWorld.Boot();
			Assert.True(GameSystem.Get().IAP.IsInitialized);
			int coin = GameData.Get().m_coin.Get();

			Host.Scenes.Get<PanelShop_IAP>().OnClick_ProductID(Type.EProductID.coin_5_pj);
			WaitUnlocked();
			Host.Scenes.Get<PanelResult>().OnClick_RemoveAds();
			WaitUnlocked();

			Assert.Equal(coin, GameData.Get().m_coin.Get());
			Assert.False(GameData.Get().m_iap_no_ads);
			Assert.True(PanelMessageBox.Get().gameObject.activeSelf);
		}

		[Fact]
		public void AProductMarkedPaidIsRestoredAtStart()
		{
			ApptuttiSDK.MarkPaid(Type.EProductID.noads_pj.ToString());

			TestWorld.Boot(m_data);

			Assert.True(GameSystem.Get().IAP.IsAlreadyPurchased(Type.EProductID.noads_pj.ToString()));
			Assert.True(GameData.Get().m_iap_no_ads);
			Assert.False(GameData.Get().m_iap_special_pack);
		}

		[Fact]
		public void TheFreeGiftNotificationIsClearedOnStartAndScheduledOnQuit()
		{
			Notification.Schedule(1, 60.0, "left from before", "left from before");

			TestWorld.Boot(m_data);
			Assert.Empty(NotificationManager.Scheduled);

			GameSystem.Get().Quit();
			Assert.Equal(new[] { 1.0, 2.0, 3.0 }, NotificationManager.Scheduled.Select(n => System.Math.Round(n.Delay.TotalDays)));
			Assert.All(NotificationManager.Scheduled, n => Assert.False(string.IsNullOrEmpty(n.Message)));
		}

		[Fact]
		public void SignInThroughPanelCloudSaveAndACloudSaveLoadsBack()
		{
			TestWorld.Boot();
			PanelCloudSave cloud = Host.Scenes.Get<PanelCloudSave>();
			cloud.gameObject.SetActive(true);
			WaitUnlocked();

			cloud.OnClick_Upload();
			Assert.True(GameSystem.Get().Social.IsLoggedIn);
			Assert.Equal(Type.ESocialAutoLogin.Yes, GameData.Get().m_social_auto_login);

			GameData.Get().m_coin.Set(77);
			MemoryStream stream = new MemoryStream();
			GameData.Get().SaveToCloud(ref stream);
			GameData.Get().m_coin.Set(0);
			GameData.Get().LoadFromCloud(new MemoryStream(stream.ToArray()));
			Assert.Equal(77, GameData.Get().m_coin.Get());
		}
	}
}
