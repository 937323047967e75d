/*
 * Runs one reusable popup that can appear as a plain OK box, a yes/no question, a rate-us prompt,
 * a time-attack unlock notice, a character box, a coin purchase or a special-pack offer. Each Show
 * variant stores the message type, text, button labels and callback, and picks which sub-panel and
 * decorations are visible. It then locks the UI and activates the object, so OnEnable applies the
 * stored state to the buttons and texts. The enter animation releases the lock. Close locks again,
 * plays the leave animation, hides the box and reports true or false to the stored callback; the
 * Esc and Enter keys map onto the same buttons.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace CylaNo{
	public class PanelMessageBox : MonoBehaviour{
		private static PanelMessageBox ms_instance = null;
		/// <summary>
		/// The constructor records the instance, so Get returns the most recently constructed one.
		/// </summary>
		public PanelMessageBox() { ms_instance = this; }
		public static PanelMessageBox Get() { return ms_instance; }

		[SerializeField] public UIAnimationPlayer m_ui_anim;
        [SerializeField] public UIAnimationColor m_ui_color_anim;
		[SerializeField] public GameObject[] m_hide_objects;

		[SerializeField] public GameObject m_panel_default;
        [SerializeField] public GameObject m_panel_rateus;
        [SerializeField] public GameObject m_panel_timeattack;
        [SerializeField] public GameObject m_panel_buy;
        [SerializeField] public GameObject m_panel_iap_special_pack;
        [SerializeField] public GameObject m_panel_actor;

        [SerializeField] public Image m_back_image;
        [SerializeField] public Image m_close_image;

		[SerializeField] public GameObject m_unable_buy;
		[SerializeField] public Text m_text_buy_coin;

		[SerializeField] public GameObject m_unable_iap_special_pack;
		[SerializeField] public Text m_text_coin_special_pack;
		[SerializeField] public Text m_text_iap_special_pack;

		[SerializeField] public Image m_image_special_pack_character;
		[SerializeField] public Image m_image_character;

		[SerializeField] public GameObject[] m_image_ok;
		[SerializeField] public GameObject[] m_image_yes;
		[SerializeField] public GameObject[] m_image_no;
		[SerializeField] public GameObject[] m_image_ok_buy;
		[SerializeField] public GameObject[] m_image_ok_iap_special_pack;

		[SerializeField] public Text[] m_text_ok;
		[SerializeField] public Text[] m_text_yes;
		[SerializeField] public Text[] m_text_no;
		[SerializeField] public Text[] m_text_message;
	    [SerializeField] public Text m_text_header;
		

		/// <summary>
		/// Called once with the result after the leave animation finishes; it may be null.
		/// </summary>
		private Action<bool> m_done_action = null;
		private string m_message = "";
		private string m_ok = "";
		private string m_yes = "";
		private string m_no = "";
		/// <summary>
		/// OnEnable reads the button and label state from these fields, so every Show variant must
		/// set them before activating the object.
		/// </summary>
		private Type.EMessageBox m_message_type = Type.EMessageBox.Ok;
		private Type.EActor m_actor_type = Type.EActor.Unknown;

        private void Awake()
        {
            // The special-pack coin amount is read from the purchase table at the special pack's
            // product index.
            m_text_coin_special_pack.text = Setting.m_purchased_coin_get[(int)Type.EProductID.special_pack_pj].Get().ToString();
            m_image_special_pack_character.sprite = UIResources.GetActorSprite(Setting.m_package_character);
        }

        private void OnEnable()
        {
            GameSystem.Get().Sound.UI.OnEvent("ui_popup");
			// These objects are hidden while the box is open and restored in OnDisable.
			foreach(GameObject hide_object in m_hide_objects)
			{
				hide_object.SetActive(false);
			}
			foreach(GameObject ok in m_image_ok)
			{
		        // Ok_Actor reuses the plain OK button.
		        ok.SetActive(m_message_type == Type.EMessageBox.Ok || m_message_type == Type.EMessageBox.Ok_Actor);
			}
			foreach(GameObject yes in m_image_yes)
			{
		        yes.SetActive(m_message_type == Type.EMessageBox.YesNo);
			}
			foreach(GameObject no in m_image_no)
			{
		        no.SetActive(m_message_type == Type.EMessageBox.YesNo);
			}
			foreach(GameObject ok_buy in m_image_ok_buy)
			{
		        ok_buy.SetActive(m_message_type == Type.EMessageBox.Ok_Buy);
			}
			foreach(GameObject ok_iap_special_pack in m_image_ok_iap_special_pack)
			{
		        ok_iap_special_pack.SetActive(m_message_type == Type.EMessageBox.Ok_IAP_SpecialPack);
			}

			foreach(Text message in m_text_message)
			{
			    message.text = m_message;
			}

	        // Only the OK and yes/no labels are written here; the buy and special-pack buttons
	        // keep their own text.
	        if(m_message_type == Type.EMessageBox.Ok || m_message_type == Type.EMessageBox.Ok_Actor)
			{
			    foreach(Text ok in m_text_ok)
				{
					ok.text = m_ok;
				}
			}
			else if(m_message_type == Type.EMessageBox.YesNo)
			{
			    foreach(Text yes in m_text_yes)
				{
					yes.text = m_yes;
				}
			    foreach(Text no in m_text_no)
				{
					no.text = m_no;
				}
			}
        }

		private void OnDisable()
        {
			foreach(GameObject hide_object in m_hide_objects)
			{
				hide_object.SetActive(true);
			}
        }

        public bool IsActived() { return gameObject.activeSelf; }

        public void Show(Type.EMessageBox message_type, string message, Action<bool> done_action)
        {

            m_message_type = message_type;
            m_message = message;
            m_done_action = done_action;
            // Only the Ok and YesNo types get localized labels here; any other type keeps the
            // labels left from the previous popup.
            if (m_message_type == Type.EMessageBox.Ok)
            {
                m_ok = GameSystem.Get().L10n.GetText(Setting.m_language, (int)Type.ELocalizeText.text_ok);
            }
            else if (m_message_type == Type.EMessageBox.YesNo)
            {
                m_yes = GameSystem.Get().L10n.GetText(Setting.m_language, (int)Type.ELocalizeText.text_yes);
                m_no = GameSystem.Get().L10n.GetText(Setting.m_language, (int)Type.ELocalizeText.text_no);
            }

            m_panel_default.gameObject.SetActive(true);
            m_panel_rateus.gameObject.SetActive(false);
            m_panel_timeattack.gameObject.SetActive(false);
            m_panel_buy.gameObject.SetActive(false);
            m_panel_iap_special_pack.gameObject.SetActive(false);
            m_panel_actor.gameObject.SetActive(false);

            m_back_image.enabled = false;

            m_text_header.gameObject.SetActive(false);
            m_close_image.gameObject.SetActive(false);

            // The lock goes on before activation and is released only when the enter animation
            // ends, so clicks during the animation are ignored by the OnClick handlers.
            PanelUILock.SetActive(true);
            // Activation triggers OnEnable, which applies the fields set above.
            gameObject.SetActive(true);
            m_ui_anim.OnEnter(() => { PanelUILock.SetActive(false); });
        }

        /// <summary>
        /// The caller supplies the OK label instead of the localized one.
        /// </summary>
        public void Show(string message, string ok, Action<bool> done_action)
        {

            m_message_type = Type.EMessageBox.Ok;
            m_message = message;
            m_done_action = done_action;
            m_ok = ok;

            m_panel_default.gameObject.SetActive(true);
            m_panel_rateus.gameObject.SetActive(false);
            m_panel_timeattack.gameObject.SetActive(false);
            m_panel_buy.gameObject.SetActive(false);
            m_panel_iap_special_pack.gameObject.SetActive(false);
            m_panel_actor.gameObject.SetActive(false);

            m_back_image.enabled = false;

            m_text_header.gameObject.SetActive(false);
            m_close_image.gameObject.SetActive(false);

            PanelUILock.SetActive(true);
            gameObject.SetActive(true);
            m_ui_anim.OnEnter(() => { PanelUILock.SetActive(false); });
        }

        /// <summary>
        /// The caller supplies both answer labels; the No button passes false to the callback.
        /// </summary>
        public void Show(string message, string yes, string no, Action<bool> done_action)
        {

            m_message_type = Type.EMessageBox.YesNo;
            m_message = message;
            m_done_action = done_action;
            m_yes = yes;
            m_no = no;

            m_panel_default.gameObject.SetActive(true);
            m_panel_rateus.gameObject.SetActive(false);
            m_panel_timeattack.gameObject.SetActive(false);
            m_panel_buy.gameObject.SetActive(false);
            m_panel_iap_special_pack.gameObject.SetActive(false);
            m_panel_actor.gameObject.SetActive(false);

            m_back_image.enabled = false;

            m_text_header.gameObject.SetActive(false);
            m_close_image.gameObject.SetActive(false);

            PanelUILock.SetActive(true);
            gameObject.SetActive(true);
            m_ui_anim.OnEnter(() => { PanelUILock.SetActive(false); });
        }

		/// <summary>
		/// Uses the rate-us sub-panel with localized yes/no buttons.
		/// </summary>
		public void ShowRateUs(string message, Action<bool> done_action)
		{
    		m_message_type = Type.EMessageBox.YesNo;
			m_message = message;
			m_yes = GameSystem.Get().L10n.GetText(Setting.m_language, (int)Type.ELocalizeText.text_yes);
			m_no = GameSystem.Get().L10n.GetText(Setting.m_language, (int)Type.ELocalizeText.text_no);
    		m_done_action = done_action;

            m_panel_default.gameObject.SetActive(false);
            m_panel_rateus.gameObject.SetActive(true);
            m_panel_timeattack.gameObject.SetActive(false);
            m_panel_buy.gameObject.SetActive(false);
            m_panel_iap_special_pack.gameObject.SetActive(false);
            m_panel_actor.gameObject.SetActive(false);

            m_back_image.enabled = false;

            m_text_header.gameObject.SetActive(false);
            m_close_image.gameObject.SetActive(false);

            PanelUILock.SetActive(true);
            gameObject.SetActive(true);
            m_ui_anim.OnEnter(() => { PanelUILock.SetActive(false); });
		}

		/// <summary>
		/// Uses the time-attack sub-panel with a localized OK button.
		/// </summary>
		public void ShowTimeAttackUnlock(string message, Action<bool> done_action)
		{
			m_message_type = Type.EMessageBox.Ok;
			m_message = message;
			m_ok = GameSystem.Get().L10n.GetText(Setting.m_language, (int)Type.ELocalizeText.text_ok);
			m_done_action = done_action;

            m_panel_default.gameObject.SetActive(false);
            m_panel_rateus.gameObject.SetActive(false);
            m_panel_timeattack.gameObject.SetActive(true);
            m_panel_buy.gameObject.SetActive(false);
            m_panel_iap_special_pack.gameObject.SetActive(false);
            m_panel_actor.gameObject.SetActive(false);

            m_back_image.enabled = false;

            m_text_header.gameObject.SetActive(false);
            m_close_image.gameObject.SetActive(false);

            PanelUILock.SetActive(true);
            gameObject.SetActive(true);
            m_ui_anim.OnEnter(() => { PanelUILock.SetActive(false); });
		}

        /// <summary>
        /// The actor type is kept so that OnClick_Ok can pick its sound, and the header and close
        /// icon are shown only in this variant.
        /// </summary>
        public void ShowActor(string message, string ok, string header, Type.EActor actor_type, Action<bool> done_action)
        {
            m_message_type = Type.EMessageBox.Ok_Actor;
            m_message = message;
            m_ok = ok;
            m_done_action = done_action;
            m_actor_type = actor_type;
            m_text_header.text = header;

            m_panel_default.gameObject.SetActive(false);
            m_panel_rateus.gameObject.SetActive(false);
            m_panel_timeattack.gameObject.SetActive(false);
            m_panel_buy.gameObject.SetActive(false);
            m_panel_iap_special_pack.gameObject.SetActive(false);
            m_panel_actor.gameObject.SetActive(true);

            m_back_image.enabled = true;

            m_text_header.gameObject.SetActive(true);
            m_close_image.gameObject.SetActive(true);

            m_image_character.sprite = UIResources.GetActorSprite(actor_type);

            PanelUILock.SetActive(true);
            gameObject.SetActive(true);
            m_ui_anim.OnEnter(() => { PanelUILock.SetActive(false); });
        }

        public void ShowBuy(string message, int coin, Action<bool> done_action)
        {
            m_message_type = Type.EMessageBox.Ok_Buy;
            m_message = message;
            m_done_action = done_action;

            m_panel_default.gameObject.SetActive(false);
            m_panel_rateus.gameObject.SetActive(false);
            m_panel_timeattack.gameObject.SetActive(false);
            m_panel_buy.gameObject.SetActive(true);
            m_panel_iap_special_pack.gameObject.SetActive(false);
            m_panel_actor.gameObject.SetActive(false);

            m_back_image.enabled = true;

            m_close_image.gameObject.SetActive(true);

            m_text_buy_coin.text = coin.ToString();

            m_text_header.gameObject.SetActive(false);

            // The blocker appears when the coin balance is below the cost. For example, with 100
            // coins and a cost of 150 it is shown and Enter does nothing, while Esc answers false.
            m_unable_buy.SetActive(GameData.Get().m_coin.Get() < coin);

            PanelUILock.SetActive(true);
            gameObject.SetActive(true);
            m_ui_anim.OnEnter(() => { PanelUILock.SetActive(false); });
        }

		public void ShowIAPSpecialPack(Action<bool> done_action)
        {
            m_message_type = Type.EMessageBox.Ok_IAP_SpecialPack;
            m_message = "";
            m_done_action = done_action;

            m_panel_default.gameObject.SetActive(false);
            m_panel_rateus.gameObject.SetActive(false);
            m_panel_timeattack.gameObject.SetActive(false);
            m_panel_buy.gameObject.SetActive(false);
            m_panel_iap_special_pack.gameObject.SetActive(true);
            m_panel_actor.gameObject.SetActive(false);

            m_back_image.enabled = true;

            m_text_header.gameObject.SetActive(false);
            m_close_image.gameObject.SetActive(true);

			IAPIntergration iap_system = GameSystem.Get().IAP;
			// When the IAP system is missing or not initialized, both the blocker and the price
			// text keep whatever state they had before.
			if(null != iap_system && iap_system.IsInitialized){
            	if(iap_system.IsValid(Type.EProductID.special_pack_pj.ToString()))
				{
                	m_unable_iap_special_pack.SetActive(false);
            		// A valid product shows the store's localized price; otherwise the blocker
            		// covers the OK button and the price is replaced by placeholder text.
            		m_text_iap_special_pack.text = iap_system.GetLocalizedPriceString(Type.EProductID.special_pack_pj.ToString());
				}
            	else
				{
                	m_unable_iap_special_pack.SetActive(true);
            		m_text_iap_special_pack.text = "?????";
				}
			}

            PanelUILock.SetActive(true);
            gameObject.SetActive(true);
            m_ui_anim.OnEnter(() => { PanelUILock.SetActive(false); });
        }
		
		private void Close(bool result)
        {
            // The lock stays on through the leave animation so no second answer can be given.
            PanelUILock.SetActive(true);
            m_ui_anim.OnLeave(() => {
                PanelUILock.SetActive(false);
		        // The box is deactivated before the callback runs, so a callback that opens
		        // another popup gets a fresh OnEnable.
		        gameObject.SetActive(false);
		        if(null != m_done_action)
		        {
		            m_done_action(result);
		        }
			});
            // The colour animation leaves alongside the main animation.
            m_ui_color_anim.OnLeave();
        }
		
		public void OnClick_Ok()
		{
            if(PanelUILock.IsActived())
            {
                return;
            }
            // An owned character in an actor box plays a different sound; every other case plays
            // the normal click.
            if(m_message_type == Type.EMessageBox.Ok_Actor && GameData.Get().IsOwnedActor(m_actor_type) == true)
            {
                GameSystem.Get().Sound.UI.OnEvent("ui_character_click");
			}
			else
            {
               GameSystem.Get().Sound.UI.OnEvent("ui_click");
            }
            Close(true);
		}
		
		public void OnClick_Yes()
		{
            if(PanelUILock.IsActived())
            {
                return;
            }
            GameSystem.Get().Sound.UI.OnEvent("ui_click");
            Close(true);
		}
		
		public void OnClick_No()
		{
            if(PanelUILock.IsActived())
            {
                return;
            }
            GameSystem.Get().Sound.UI.OnEvent("ui_click");
            Close(false);
		}

        public void OnEscKey()
        {
            // Only a plain OK box answers true on Esc; every other listed type answers false
            // through OnClick_No.
            switch(m_message_type)
			{
				case Type.EMessageBox.Ok:
					OnClick_Ok();
					break;
				case Type.EMessageBox.YesNo:
					OnClick_No();
					break;
				case Type.EMessageBox.Ok_Buy:
					OnClick_No();
					break;
				case Type.EMessageBox.Ok_IAP_SpecialPack:
					OnClick_No();
					break;
				case Type.EMessageBox.Ok_Actor:
					OnClick_No();
					break;
			}
        }

        public void OnEnterKey()
        {
            switch(m_message_type)
			{
				case Type.EMessageBox.Ok:
					OnClick_Ok();
					break;
				case Type.EMessageBox.YesNo:
					OnClick_Yes();
					break;
				case Type.EMessageBox.Ok_Buy:
					// Enter confirms a purchase only when the blocker is hidden, mirroring the OK
					// button that the blocker covers.
					if(m_unable_buy.gameObject.activeSelf == false)
					{
						OnClick_Ok();
					}
					break;
				case Type.EMessageBox.Ok_IAP_SpecialPack:
					if(m_unable_iap_special_pack.gameObject.activeSelf == false)
					{
						OnClick_Ok();
					}
					break;
				case Type.EMessageBox.Ok_Actor:
					OnClick_Ok();
					break;
			}
        }
	}
}
