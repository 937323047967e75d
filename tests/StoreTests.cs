/*
 * Drives the game's result, free-gift, shop, cloud-save and option panels through their click
 * handlers, and checks coins, saved purchase flags, scheduled notifications and sign-in state.
 * Switches on ApptuttiSDK, NotificationManager and UnityEngine.Social decide whether a video or
 * sign-in fails, or whether a product counts as paid. Most clicks are followed by WaitUnlocked, so
 * the next step runs only once the UI lock panel is off. Tests that must keep state across a
 * restart boot again with Boot(m_data), which resets only the game's statics and leaves the SDK's
 * alone.
 */
using System;
using System.IO;
using System.Linq;
using Assets.SimpleAndroidNotifications;
using com.apptutti.sdk;
using Xunit;

namespace CylaNo.Tests
{
	/// The Apptutti SDK (ads, payment), IAPIntergration, notifications, the cloud save
	/// and social sign-in, each through the game's own classes.
	public class StoreTests : IDisposable
	{
		public StoreTests() { m_data = TestWorld.Reset(); }
		public void Dispose() { TestWorld.Reset(); }

		private readonly string m_data;

		private static void WaitUnlocked()
		{
			// It waits up to 60 * 30 frames, and the failure message lists the engine's logged
			// errors.
			Assert.True(UnityEngine.EngineLoop.RunUntil(() => !PanelUILock.IsActived(), 60 * 30), "the UI stayed locked " + string.Join("\n", UnityEngine.EngineLoop.Errors));
		}

		/// <summary>
		/// Finds the named AudioSource under the UI sound object. A missing name makes Find return
		/// null and the call throw.
		/// </summary>
		private static UnityEngine.AudioSource Sound(string name) { return GameSystem.Get().Sound.UI.transform.Find(name).GetComponent<UnityEngine.AudioSource>(); }

		[Fact]
		public void RewardedVideosDoubleTheResultCoinsAndOpenTheFreeGiftOncePerClear()
		{
			TestWorld.Boot();
			// Stage 0 with a rating of 3 sets up the clear that the result panel pays for.
			GameProperty.Get().m_stage.Set(0);
			GameProperty.Get().m_rating.Set(3);
			PanelResult result = Host.Scenes.Get<PanelResult>();
			UnityEngine.AudioSource[] coin_get = { Sound("ui_coin_get_0"), Sound("ui_coin_get_1") };
			result.gameObject.SetActive(true);
			// the result's coins fly to the coin counter; each that lands plays the next of its two sounds.
			Assert.True(UnityEngine.EngineLoop.RunUntil(() => coin_get[0].isPlaying, 60 * 5));
			// The second sound must not yet be playing when the first coin lands.
			Assert.False(coin_get[1].isPlaying);
			Assert.True(UnityEngine.EngineLoop.RunUntil(() => coin_get[1].isPlaying, 60));
			// as they land, the counter counts on to the new total.
			PanelCoin counter = PanelCoin.Get();
			Assert.True(UnityEngine.EngineLoop.RunUntil(() => counter.m_coin_moves.All(m => m.IsDone), 60));
			Assert.True(UnityEngine.EngineLoop.RunUntil(() => GameData.Get().m_coin.Get().ToString() == counter.m_text_coin.text, 30));
			// The coin total is read only after the counter has settled and the UI is unlocked.
			WaitUnlocked();
			int coin = GameData.Get().m_coin.Get();

			result.OnClick_DoubleCoin();

			// With rating 3, the doubled amount equals the sum of every entry in
			// Setting.m_star_reward_coins.
			int reward = Setting.m_star_reward_coins.Sum(c => c.Get());
			Assert.Equal(coin + reward, GameData.Get().m_coin.Get());

			// the free gift's video opens its spins once a clear: back on the result, its button is spent.
			PanelFreeGift gift = Host.Scenes.Get<PanelFreeGift>();
			WaitUnlocked();
			result.OnClick_FreeGift();
			WaitUnlocked();
			Assert.True(gift.isActiveAndEnabled);
			gift.OnClick_Spin();
			// The spin is done once the spin-again button shows and the lock is off.
			Assert.True(UnityEngine.EngineLoop.RunUntil(() => gift.m_image_spin_again.gameObject.activeSelf && !PanelUILock.IsActived(), 60 * 30));
			gift.OnClick_Back();
			Assert.True(UnityEngine.EngineLoop.RunUntil(() => result.isActiveAndEnabled && !PanelUILock.IsActived(), 60 * 30));
			result.OnClick_FreeGift();
			WaitUnlocked();
			// A second free-gift click after the clear's spin no longer opens the gift panel.
			Assert.False(gift.isActiveAndEnabled);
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

			// A rewarded video for spin again brings the spin button back, and a second spin is
			// allowed.
			gift.OnClick_SpinAgain();
			Assert.True(UnityEngine.EngineLoop.RunUntil(() => gift.m_image_spin.gameObject.activeSelf && !PanelUILock.IsActived(), 60 * 30));
			gift.OnClick_Spin();
			Assert.True(UnityEngine.EngineLoop.RunUntil(() => gift.m_image_spin_again.gameObject.activeSelf && !PanelUILock.IsActived(), 60 * 30));

			Assert.True(GameData.Get().m_coin.Get() > coin);

			// a video that fails to load gives back the back and spin again buttons.
			ApptuttiSDK.VideoAdFails = true;
			gift.OnClick_SpinAgain();
			Assert.True(UnityEngine.EngineLoop.RunUntil(() => gift.m_image_spin_again.gameObject.activeSelf && gift.m_image_back.All(b => b.gameObject.activeSelf) && !PanelUILock.IsActived(), 60 * 30));
			Assert.False(gift.m_image_spin.gameObject.activeSelf);
		}

		[Fact]
		public void APurchaseAnswersUnpaidAndGrantsNothing()
		{
			TestWorld.Boot();
			Assert.True(GameSystem.Get().IAP.IsInitialized);
			int coin = GameData.Get().m_coin.Get();

			// Both purchase paths go through the IAP integration, and each answers unpaid.
			Host.Scenes.Get<PanelShop_IAP>().OnClick_ProductID(Type.EProductID.coin_5_pj);
			WaitUnlocked();
			Host.Scenes.Get<PanelResult>().OnClick_RemoveAds();
			WaitUnlocked();

			Assert.Equal(coin, GameData.Get().m_coin.Get());
			Assert.False(GameData.Get().m_iap_no_ads);
			// The unpaid answer ends with the message box open, and neither coins nor the no-ads
			// flag change.
			Assert.True(PanelMessageBox.Get().gameObject.activeSelf);
		}

		[Fact]
		public void AProductMarkedPaidIsRestoredAtStart()
		{
			// The paid mark is set before Boot(m_data). Boot given a folder resets only the game's
			// statics, so the SDK keeps the mark.
			ApptuttiSDK.MarkPaid(Type.EProductID.noads_pj.ToString());

			// Booting restores the marked product only, so the special pack stays unbought.
			TestWorld.Boot(m_data);

			Assert.True(GameSystem.Get().IAP.IsAlreadyPurchased(Type.EProductID.noads_pj.ToString()));
			Assert.True(GameData.Get().m_iap_no_ads);
			Assert.False(GameData.Get().m_iap_special_pack);
		}

		[Fact]
		public void TheFreeGiftNotificationIsClearedOnStartAndScheduledOnQuit()
		{
			// A notification scheduled before boot must be cleared by the start.
			Notification.Schedule(1, 60.0, "left from before", "left from before");

			TestWorld.Boot(m_data);
			Assert.Empty(NotificationManager.Scheduled);

			GameSystem.Get().Quit();
			// Quit schedules three notifications, about 1, 2 and 3 days ahead once rounded, each
			// with a message.
			Assert.Equal(new[] { 1.0, 2.0, 3.0 }, NotificationManager.Scheduled.Select(n => System.Math.Round(n.Delay.TotalDays)));
			Assert.All(NotificationManager.Scheduled, n => Assert.False(string.IsNullOrEmpty(n.Message)));
		}

		[Fact]
		public void SignedOutTheCloudSaveSignsInSignedInItUploadsAndDownloadsAndTheNextStartSignsInAgain()
		{
			// a device whose sign-in service refuses: the new game starts signed out.
			string data = TestWorld.Reset();
			// Host.Scenes.Start is called directly instead of Boot, so that the sign-in refusal
			// can be set before any frame runs.
			Host.Scenes.Start(TestWorld.ResourcesFolder, data);
			UnityEngine.Social.SignInRefused = true;
			Assert.True(UnityEngine.EngineLoop.RunUntil(() => Host.Scenes.IngameLoaded, 60 * 60));
			WaitUnlocked();
			Assert.False(GameSystem.Get().Social.IsLoggedIn);
			Assert.Equal(Type.ESocialAutoLogin.No, GameData.Get().m_social_auto_login);

			// signed out, Download only signs in; signed in, the leaderboard button shows the leaderboard.
			UnityEngine.Social.SignInRefused = false;
			PanelCloudSave cloud = Host.Scenes.Get<PanelCloudSave>();
			cloud.gameObject.SetActive(true);
			WaitUnlocked();
			cloud.OnClick_Download();
			WaitUnlocked();
			Assert.True(GameSystem.Get().Social.IsLoggedIn);
			Assert.False(PanelMessageBox.Get().IsActived());
			Host.Scenes.Get<PanelOption>().OnClick_Leaderboard();
			WaitUnlocked();
			// The leaderboard has been shown exactly once.
			Assert.Equal(1, UnityEngine.Social.LeaderboardShown);

			// upload, change the coins, download: the uploaded coins are back.
			GameData.Get().m_coin.Set(77);
			cloud.OnClick_Upload();
			WaitUnlocked();
			// A successful upload opens a message box, which must be dismissed before the next
			// click.
			Assert.True(PanelMessageBox.Get().IsActived());
			PanelMessageBox.Get().OnClick_Ok();
			WaitUnlocked();
			GameData.Get().m_coin.Set(0);
			cloud.OnClick_Download();
			WaitUnlocked();
			Assert.Equal(77, GameData.Get().m_coin.Get());

			// saved signed in, the next start signs in by itself.
			UnityEngine.EngineLoop.Pause(true);
			TestWorld.Boot(data);
			Assert.True(GameSystem.Get().Social.IsLoggedIn);
		}
	}
}
