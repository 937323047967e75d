/*
 * Drives the menu panels the way a player does, by calling the same click and key handlers their
 * buttons call, then checks the game data and what each panel shows. Each test boots the test
 * world, then waits in the engine loop until a panel is active and the UI lock is off before
 * acting, because a click made while a panel is still coming in is ignored. Coin amounts are
 * written straight into the game data. When an open panel must reflect a new amount, the test
 * raises the OnCoinChanged game event itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace CylaNo.Tests
{
	/// Characters and the card draw, the daily reward and the free gift, the message box and
	/// the loading panel, each from the handlers their buttons call; the back and enter keys.
	public class PanelTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for each test and disposes it afterwards, so resetting on
		/// both sides keeps one test's saved data and scene state out of the next.
		/// </summary>
		public PanelTests() { TestWorld.Reset(); }
		public void Dispose() { TestWorld.Reset(); }

		static T Panel<T>() where T : Component { return Host.Scenes.Get<T>(); }
		/// <summary>
		/// Coin reads and writes the game data's counter directly; where an open panel must see the
		/// change, the tests raise OnCoinChanged themselves.
		/// </summary>
		static int Coin { get { return GameData.Get().m_coin.Get(); } set { GameData.Get().m_coin.Set(value); } }
		/// <summary>
		/// The per-character card counts are indexed by the enum's integer value, so the enum order
		/// must match the array order.
		/// </summary>
		static int Cards(Type.EActor actor) { return GameData.Get().m_actor_card_num[(int)actor].Get(); }

		static void WaitUnlocked()
		{
			// Fails with a message if the lock is still active when the RunUntil bound of 60 * 30
			// runs out; used after a handler that starts a panel change.
			Assert.True(EngineLoop.RunUntil(() => !PanelUILock.IsActived(), 60 * 30), "the UI stayed locked");
		}

		static void WaitShown(MonoBehaviour panel)
		{
			// Being active is not enough: a panel counts as shown only once the lock is also off,
			// since clicks made while the lock is held do nothing.
			Assert.True(EngineLoop.RunUntil(() => panel.isActiveAndEnabled && !PanelUILock.IsActived(), 60 * 30), panel.name + " did not come up");
		}

		/// The title's shop button, then the shop's character tab.
		static PanelShop OpenShop()
		{
			WaitShown(Panel<PanelTitle>());
			Panel<PanelTitle>().OnClick_Shop();
			PanelShop shop = Panel<PanelShop>();
			WaitShown(shop);
			// The shop is not assumed to open on the character tab. The character tests also call
			// the tab handler again after changing data, so the cards reread their state.
			shop.OnClick_CharacterTab();
			return shop;
		}

		// ---- 7. Characters -------------------------------------------------------------------------------

		[Fact]
		public void ACharacterBoughtWithCoinsInTheShopBecomesTheSelectedOne()
		{
			TestWorld.Boot();
			// This is exactly the price the buy box shows for Player_6, so after the purchase the
			// balance must be 3000 - 3000 = 0.
			Coin = 3000;
			PanelCharacter card = OpenShop().m_panel_characters[(int)Type.EActor.Player_6];
			// At 3000 coins the card already reads as unlocked; the next test shows it locked at
			// 2999, so a coin card's lock follows the balance, not the purchase.
			Assert.False(card.IsLock);

			// Clicking a coin character that hasn't been bought opens the buy box instead of
			// selecting it; the selection and the unlock flag change only after Ok.
			card.OnClick();
			WaitShown(PanelMessageBox.Get());
			Assert.Equal("3000", PanelMessageBox.Get().m_text_buy_coin.text);
			PanelMessageBox.Get().OnClick_Ok();
			WaitUnlocked();

			Assert.Equal(0, Coin);
			Assert.Equal(Type.EActor.Player_6, GameData.Get().m_selected_actor);
			Assert.True(GameData.Get().m_actor_unlock_with_coin[(int)Type.EActor.Player_6]);
			Assert.True(card.m_state_using.activeSelf);
		}

		[Fact]
		public void ACharacterStaysLockedUntilItsLevelCoinsOrCards()
		{
			TestWorld.Boot();
			// One coin short of Player_6's 3000, so the coin card must stay locked.
			Coin = 2999;
			PanelShop shop = OpenShop();
			PanelCharacter by_level = shop.m_panel_characters[(int)Type.EActor.Player_2];
			PanelCharacter by_coin = shop.m_panel_characters[(int)Type.EActor.Player_6];
			PanelCharacter by_card = shop.m_panel_characters[(int)Type.EActor.Player_9];
			// 19 cards against the required 20 leave Player_9 one short, which the fill text shows
			// as "19 / 20".
			GameData.Get().m_actor_card_num[(int)Type.EActor.Player_9].Set(19);
			shop.OnClick_CharacterTab();

			Assert.True(by_level.IsLock && by_level.m_state_stage.activeSelf && by_level.m_lock_notice.activeSelf);
			Assert.True(by_coin.IsLock && by_coin.m_state_buy.activeSelf);
			Assert.True(by_card.IsLock && by_card.m_state_progress.activeSelf);
			Assert.Equal("19 / 20", by_card.m_text_fill.text);
			// Clicks on locked cards neither select them, open the message box nor spend coins, so
			// the selection stays on Player_1, which a fresh boot selects.
			foreach (PanelCharacter locked in new[] { by_level, by_coin, by_card }) locked.OnClick();
			EngineLoop.RunSeconds(1);
			Assert.Equal(Type.EActor.Player_1, GameData.Get().m_selected_actor);
			Assert.False(PanelMessageBox.Get().gameObject.activeSelf);
			Assert.Equal(2999, Coin);

			// the coin counter's event opens the coin card; a cleared level and the last card open the others.
			Coin = 3000;
			GameSystem.OnGameEvent("OnCoinChanged");
			Assert.False(by_coin.IsLock);
			// The unlock level counts from 1 while the ratings array is 0-based, so a level of 3
			// would write index 2; any nonzero rating there counts as cleared.
			GameData.Get().StageRatings(Type.EGameMode.TimeAttack)[Setting.m_actor_unlock_level[(int)Type.EActor.Player_2].Get() - 1] = 1;
			GameData.Get().m_actor_card_num[(int)Type.EActor.Player_9].Set(20);
			shop.OnClick_CharacterTab();
			Assert.True(by_level.m_state_use.activeSelf && by_card.m_state_use.activeSelf);

			// A card unlocked by cards is selected by a direct click, with no buy box, and is
			// marked used.
			by_card.OnClick();
			Assert.Equal(Type.EActor.Player_9, GameData.Get().m_selected_actor);
			Assert.True(GameData.Get().m_actor_used[(int)Type.EActor.Player_9]);
			Assert.True(by_card.m_state_using.activeSelf);
		}

		[Fact]
		public void ADrawSpendsItsCoinsAndDealsCardsByTheChanceTable()
		{
			TestWorld.Boot();
			// One coin below the draw price, so the start shows its unable state and must spend
			// nothing.
			Coin = Setting.m_actor_card_open_coin.Get() - 1;
			// The chance table is rigged with 100 for Player_9 and 0 for everyone else, so
			// Player_9 must be among the dealt cards.
			for (int i = 0; i < Setting.ACTOR_NUM; ++i) Setting.m_actor_card_gashapon_chance[i].Set(i == (int)Type.EActor.Player_9 ? 100 : 0);
			PanelShop shop = OpenShop();
			shop.OnClick_CardGashapon();
			PanelCardGashapon gasha = Panel<PanelCardGashapon>();
			WaitShown(gasha);

			// short of coins: the start does nothing.
			Assert.True(gasha.m_unable_start.activeSelf);
			gasha.OnClick_Start();
			// Five seconds give any draw time to run, so unchanged coins and all-zero card counts
			// mean the start really did nothing.
			EngineLoop.RunSeconds(5);
			Assert.Equal(Setting.m_actor_card_open_coin.Get() - 1, Coin);
			Assert.All(Enumerable.Range(0, Setting.ACTOR_NUM), i => Assert.Equal(0, Cards((Type.EActor)i)));

			Coin = Setting.m_actor_card_open_coin.Get();
			GameSystem.OnGameEvent("OnCoinChanged");
			Assert.False(gasha.m_unable_start.activeSelf);
			gasha.OnClick_Start();
			Assert.True(EngineLoop.RunUntil(() => gasha.m_image_close.gameObject.activeSelf && !PanelUILock.IsActived(), 60 * 30));

			Assert.Equal(0, Coin);
			Assert.Equal(1, Cards(Type.EActor.Player_9));
			// A single draw deals three cards in total across all characters.
			Assert.Equal(3, Enumerable.Range(0, Setting.ACTOR_NUM).Sum(i => Cards((Type.EActor)i)));

			// only the characters still short of cards are drawn.
			for (int i = 0; i < Setting.ACTOR_NUM; ++i)
				if (i != (int)Type.EActor.Player_3) GameData.Get().m_actor_card_num[i].Set(Setting.m_actor_unlock_card_num[i].Get());
			// Every character except Player_3 now holds its unlock card count, so Player_3 is the
			// only one still short and the only one the draw can deal to.
			int before = Cards(Type.EActor.Player_3);
			Coin = Setting.m_actor_card_open_coin.Get();
			GameSystem.OnGameEvent("OnCoinChanged");
			gasha.OnClick_Start();
			// First wait for the close image to hide, so the next wait sees the end of this draw
			// and not the previous draw's close image still showing.
			Assert.True(EngineLoop.RunUntil(() => !gasha.m_image_close.gameObject.activeSelf, 60));
			Assert.True(EngineLoop.RunUntil(() => gasha.m_image_close.gameObject.activeSelf && !PanelUILock.IsActived(), 60 * 30));
			// With one eligible character, the draw deals a single card: Player_3's count rises by
			// exactly one, and only the first card slot stays active.
			Assert.Equal(before + 1, Cards(Type.EActor.Player_3));
			Assert.Equal(Type.EActor.Player_3, gasha.m_panel_characters[0].Actor);
			Assert.Single(gasha.m_panel_characters, c => c.gameObject.activeSelf);
		}

		// ---- 9. Daily reward and free gift ---------------------------------------------------------------

		[Fact]
		public void TheDailyRewardComesOnceADay()
		{
			// Reset returns the saved data that Boot takes, so booting twice from the same data
			// stands for a restart of a game whose daily reward is still open.
			string data = TestWorld.Reset();
			TestWorld.Boot(data);
			PanelDailyReward daily = Panel<PanelDailyReward>();
			Assert.True(daily.isActiveAndEnabled);
			int coin = Coin;

			// Taking the reward runs the card draw, so the test waits for the draw's close image,
			// as the shop draw does.
			daily.OnClick_Reward();
			PanelCardGashapon gasha = Panel<PanelCardGashapon>();
			Assert.True(EngineLoop.RunUntil(() => gasha.m_image_close.gameObject.activeSelf && !PanelUILock.IsActived(), 60 * 30));
			// The coins gained must match one entry of the daily reward table; which entry is not
			// fixed.
			Assert.Contains(Coin - coin, Setting.m_daily_reward_coin.Select(c => c.Get()));
			Assert.Equal(3, Enumerable.Range(0, Setting.ACTOR_NUM).Sum(i => Cards((Type.EActor)i)));
			// The day the reward was taken is stored with DateTime.ToBinary and compared by date
			// only, ignoring the time of day.
			Assert.Equal(DateTime.Now.Date, DateTime.FromBinary(GameData.Get().m_daily_reward_get_day).Date);

			// back at the title, and after a restart, not again today.
			gasha.OnClick_Back();
			WaitShown(Panel<PanelTitle>());
			EngineLoop.RunSeconds(1);
			Assert.False(daily.gameObject.activeSelf);
			TestWorld.Boot(data);
			EngineLoop.RunSeconds(1);
			Assert.False(Panel<PanelDailyReward>().gameObject.activeSelf);

			// a reward taken yesterday comes again once the title is back.
			GameData.Get().m_daily_reward_get_day = DateTime.Now.AddDays(-1).ToBinary();
			OpenShop().OnClick_Back();
			WaitShown(Panel<PanelDailyReward>());
		}

		[Fact]
		public void TheFirstSpinOfTheFreeGiftStopsOnItsItemOnceItsTimersRunOut()
		{
			TestWorld.Boot();
			PanelFreeGift gift = Panel<PanelFreeGift>();
			// The free gift is switched on directly rather than through a button.
			gift.gameObject.SetActive(true);
			WaitUnlocked();
			int coin = Coin;
			// The index of the item the first spin is set to stop on.
			int item = Setting.m_free_gift_reward_first_spin.Get();

			gift.OnClick_Spin();
			// spinning up and out take their full times; the way back stays closed meanwhile.
			EngineLoop.RunSeconds(PanelFreeGift.m_spin_in_time + PanelFreeGift.m_spin_out_time);
			Assert.Equal(coin, Coin);
			Assert.False(gift.m_image_spin.gameObject.activeSelf);
			// Back pressed while the wheel is still turning has no effect: the panel is still up
			// at the end of the test.
			gift.OnClick_Back();
			Assert.True(EngineLoop.RunUntil(() => gift.m_image_spin_again.gameObject.activeSelf && !PanelUILock.IsActived(), 60 * 30));

			Assert.Equal(coin + Setting.m_free_gift_reward_coin[item].Get(), Coin);
			Assert.True(GameData.Get().m_freegift_get);
			float area = 360f / PanelFreeGift.m_num_of_item;
			// Each item owns a slice of 360 / m_num_of_item degrees, and adding half a slice
			// rounds the wheel's z angle to the nearest one. With 8 items a slice is 45 degrees,
			// so 100 degrees gives (100 + 22.5) / 45 = 2.72, which is item 2. The modulo folds
			// angles near 360 back to item 0.
			Assert.Equal(item, (int)((gift.m_roulette_tm.localEulerAngles.z + area * 0.5f) / area) % PanelFreeGift.m_num_of_item);
			Assert.All(gift.m_image_back, back => Assert.True(back.gameObject.activeSelf));
			Assert.True(gift.isActiveAndEnabled);
		}

		// ---- 12. Message box and loading panel -----------------------------------------------------------

		[Fact]
		public void EachMessageBoxKindShowsItsButtonsAndAnswersItsCallback()
		{
			TestWorld.Boot();
			PanelMessageBox box = PanelMessageBox.Get();
			List<bool> answers = new List<bool>();
			Action<bool> answer = r => answers.Add(r);
			// Waits for the box, clears earlier answers, presses the given handler, then waits for
			// the box to close with the lock off; it returns the one answer the callback got and
			// fails if there were none or several.
			Func<Action, bool> click = (button) => {
				WaitShown(box);
				answers.Clear();
				button();
				Assert.True(EngineLoop.RunUntil(() => !box.gameObject.activeSelf && !PanelUILock.IsActived(), 60 * 30), "the box stayed open");
				return Assert.Single(answers);
			};

			box.Show(Type.EMessageBox.Ok, "hello", answer);
			// An Ok pressed before the box has finished coming in must not reach the callback.
			box.OnClick_Ok();	// still coming in: ignored
			Assert.Empty(answers);
			WaitShown(box);
			Assert.True(box.m_image_ok.All(o => o.activeSelf) && box.m_image_yes.All(o => !o.activeSelf));
			Assert.Equal("hello", box.m_text_message[0].text);
			Assert.Equal(GameSystem.Get().L10n.GetText(Setting.m_language, (int)Type.ELocalizeText.text_ok), box.m_text_ok[0].text);
			Assert.True(click(box.OnClick_Ok));

			// This overload labels the yes and no buttons with the given texts and hides Ok.
			box.Show("sure?", "Y", "N", answer);
			WaitShown(box);
			Assert.True(box.m_image_yes.All(o => o.activeSelf) && box.m_image_no.All(o => o.activeSelf) && box.m_image_ok.All(o => !o.activeSelf));
			Assert.Equal("N", box.m_text_no[0].text);
			Assert.False(click(box.OnClick_No));
			box.Show(Type.EMessageBox.YesNo, "sure?", answer);
			// Enter on a yes/no box answers true, the same as yes.
			Assert.True(click(box.OnEnterKey));

			// a purchase the coins don't cover: enter does nothing, esc answers no.
			box.ShowBuy("buy?", Coin + 1, answer);
			WaitShown(box);
			Assert.True(box.m_panel_buy.activeSelf && box.m_unable_buy.activeSelf && box.m_image_ok_buy.All(o => o.activeSelf));
			// The second that follows gives the box time to close if enter had accepted the
			// purchase.
			box.OnEnterKey();
			EngineLoop.RunSeconds(1);
			Assert.True(box.gameObject.activeSelf);
			Assert.False(click(box.OnEscKey));

			box.ShowIAPSpecialPack(answer);
			WaitShown(box);
			Assert.True(box.m_panel_iap_special_pack.activeSelf && box.m_image_ok_iap_special_pack.All(o => o.activeSelf));
			Assert.False(click(box.OnClick_No));

			// The actor box shows its third text in the header.
			box.ShowActor("new friend", "OK", "Player 2", Type.EActor.Player_2, answer);
			WaitShown(box);
			Assert.True(box.m_panel_actor.activeSelf && box.m_text_header.gameObject.activeSelf && box.m_close_image.gameObject.activeSelf);
			Assert.Equal("Player 2", box.m_text_header.text);
			Assert.True(click(box.OnClick_Ok));
		}

		[Fact]
		public void TheBackAndEnterKeysReachOnlyThePanelInFront()
		{
			TestWorld.Boot();
			PanelDailyReward daily = Panel<PanelDailyReward>();
			PanelTitle title = Panel<PanelTitle>();
			WaitShown(daily);
			// the daily reward over the title has no back key: nothing happens, the title behind does not quit.
			Host.Scenes.PressKey(KeyCode.Escape);
			EngineLoop.RunSeconds(1);
			Assert.True(daily.isActiveAndEnabled);
			Assert.False(EngineLoop.QuitRequested);
			// enter takes the reward, the card draw's back key goes back to the title.
			Host.Scenes.PressKey(KeyCode.Return);
			PanelCardGashapon gasha = Panel<PanelCardGashapon>();
			Assert.True(EngineLoop.RunUntil(() => gasha.m_image_close.gameObject.activeSelf && !PanelUILock.IsActived(), 60 * 30));
			Host.Scenes.PressKey(KeyCode.Escape);
			WaitShown(title);

			// a yes/no box over the title: the back key answers no and closes only the box; again, the title quits.
			List<bool> answers = new List<bool>();
			PanelMessageBox.Get().Show(Type.EMessageBox.YesNo, "sure?", r => answers.Add(r));
			WaitShown(PanelMessageBox.Get());
			Host.Scenes.PressKey(KeyCode.Escape);
			Assert.True(EngineLoop.RunUntil(() => !PanelMessageBox.Get().gameObject.activeSelf && !PanelUILock.IsActived(), 60 * 30));
			// Escape answers false exactly once and closes only the box; the title stays up and
			// the game does not quit.
			Assert.False(Assert.Single(answers));
			Assert.True(title.isActiveAndEnabled);
			Assert.False(EngineLoop.QuitRequested);
			// With nothing in front of the title, escape on the title asks the engine loop to
			// quit.
			Host.Scenes.PressKey(KeyCode.Escape);
			Assert.True(EngineLoop.RunUntil(() => EngineLoop.QuitRequested, 600));
		}

		[Fact]
		public void TheLoadingPanelShowsTheWarningThenABarThatFillsWithTheLoad()
		{
			// Starting the scenes from the resources folder with fresh data runs the real load, so
			// the bar is driven by actual loading progress.
			Host.Scenes.Start(TestWorld.ResourcesFolder, TestWorld.Reset());
			PanelLoading loading = null;
			// The found panel is kept in loading so that the loop below can read it.
			Assert.True(EngineLoop.RunUntil(() => null != (loading = UnityEngine.Object.FindObjectOfType<PanelLoading>()), 600));
			Assert.True(loading.m_panel_warnning.activeSelf && !loading.m_panel_ci.activeSelf && !loading.m_slider.gameObject.activeSelf);

			List<float> bar = new List<float>();
			// The slider is sampled each frame while the progress panel shows, for at most 60 * 60
			// frames or until the loading object is destroyed, which Unity's overloaded null check
			// reports as null.
			for (int frame = 0; frame < 60 * 60 && null != loading; ++frame) {
				if (loading.m_panel_ci.activeSelf) bar.Add(loading.m_slider.value);
				EngineLoop.Frame();
			}
			Assert.True(Host.Scenes.IngameLoaded);
			Assert.NotEmpty(bar);
			// Comparing with a sorted copy catches any step back, so the samples must never
			// decrease.
			Assert.Equal(bar.OrderBy(v => v), bar);
			Assert.All(bar.Zip(bar.Skip(1), (a, b) => b - a), step => Assert.True(step < 0.1f));	// no jump: the systems count to the total
			// The last sample taken before the panel goes must be a full bar.
			Assert.Equal(1f, bar.Last());
		}

		[Fact]
		public void OnProgressKeepsTheWarningUntilHalfwayOrItsTimeThenFillsFromThere()
		{
			Host.Scenes.CreateLoading();
			PanelLoading loading = UnityEngine.Object.FindObjectOfType<PanelLoading>();

			// 1 of 10 and 3 of 10 come before the warning's time has passed, so the warning stays
			// up and the bar stays at 0.
			loading.OnProgress(1, 10);
			loading.OnProgress(3, 10);
			Assert.True(loading.m_panel_warnning.activeSelf && !loading.m_panel_ci.activeSelf);
			Assert.Equal(0f, loading.m_slider.value);

			// past the warning's 3 seconds a fifth of the load is enough; the bar starts from there.
			EngineLoop.RunSeconds(3.1f);
			// After 3.1 seconds, 3 of 10 switches to the progress panel; this reading becomes the
			// bar's starting point, so the bar stays hidden with its fill at 0.
			loading.OnProgress(3, 10);
			Assert.True(!loading.m_panel_warnning.activeSelf && loading.m_panel_ci.activeSelf);
			Assert.False(loading.m_slider.gameObject.activeSelf);
			Assert.Equal(0f, loading.m_image_progress_c.fillAmount);

			// The bar measures the part that remains after the start: (5 - 3) / (10 - 3) = 2/7,
			// about 0.2857.
			loading.OnProgress(5, 10);
			Assert.True(loading.m_slider.gameObject.activeSelf);
			Assert.Equal(2f / 7f, loading.m_slider.value, 4);
			Assert.Equal(2f / 7f, loading.m_image_progress_c.fillAmount, 4);
			// m_image_progress_l is already full while m_image_progress_c follows the bar.
			Assert.Equal(1f, loading.m_image_progress_l.fillAmount);
			// At 10 of 10 the bar is full: (10 - 3) / 7 = 1.
			loading.OnProgress(10, 10);
			Assert.Equal(1f, loading.m_slider.value);
		}
	}
}
