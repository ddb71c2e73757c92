/*
 * Keeps the music and sound effect toggles in step with the user's game settings. Setup loads them
 * once, and _SaveInfo writes both back on every toggle change, on Hide and when the menu is
 * disabled. On disable it also logs an analytics event for each setting that went from on to off
 * since the last baseline. RestorePurchases reports the store result in an info popup.
 */
using MGS.Analytics;
using Battleship.Audio;
using Battleship.Data;
using Battleship.GameSparks;
using UnityEngine;
using UnityEngine.UI;

namespace Battleship.UI.MenuSystem
{
    public class SettingsMenu : Menu<SettingsMenu>
    {
        [SerializeField]
        private Image m_Background = null;
        [SerializeField]
        private Toggle m_MusicToggle = null;
        [SerializeField]
        private Toggle m_SfxToggle = null;
        [SerializeField]
        private Text m_RevisionNumberLabel = null;
        [SerializeField]
        private Button m_RestorePurchasesButton = null;

        private bool init = false;
        private bool m_MusicOriginal = false;
        private bool m_SfxOriginal = false;

        public static void Show()
        {
            Open();
        }

        protected override void Setup()
        {
            // Runs only once per instance, so the listeners are added a single time and later
            // opens keep the toggles' current state instead of reloading it from the user.
            if (init)
            {
                return;
            }

            m_MusicToggle.IsOn = AppController.Instance.User.gameSettings.music;
            m_SfxToggle.IsOn = AppController.Instance.User.gameSettings.sfx;
            // The values are kept so that disabling music or sound while the menu is open can be
            // reported to analytics.
            m_MusicOriginal = m_MusicToggle.IsOn;
            m_SfxOriginal = m_SfxToggle.IsOn;

            init = true;

            m_MusicToggle.OnValueChanged.AddListener((value) => {
                _SaveInfo();
            });

            m_SfxToggle.OnValueChanged.AddListener((value) => {
                _SaveInfo();
            });

            m_RevisionNumberLabel.text = string.Empty;
            m_RestorePurchasesButton.gameObject.SetActive(false);
        }

        public static void Hide()
        {
            Instance._SaveInfo();
            Close();
        }

        private void OnDisable()
        {
            // Only an on-to-off change since the baseline is logged; turning a setting back on
            // logs nothing.
            if(!m_MusicToggle.IsOn && m_MusicOriginal)
            {
                AnalyticsSystem.Instance.LogEvent(new AnalyticsEvent("MusicDisabled"));
            }

            if(!m_SfxToggle.IsOn && m_SfxOriginal)
            {
                AnalyticsSystem.Instance.LogEvent(new AnalyticsEvent("SoundEffectsDisabled"));
            }
            // What is logged now is not logged again on the next close.
            m_MusicOriginal = m_MusicToggle.IsOn;
            m_SfxOriginal = m_SfxToggle.IsOn;

            _SaveInfo();
        }

        private void _SaveInfo()
        {
            // Skipped when AppController.Instance is null; otherwise both toggles are written as
            // one new Settings value.
            if (AppController.Instance != null)
            {
                AppController.Instance.User.SetGameSettings( new Settings(
                    m_MusicToggle.IsOn,
                    m_SfxToggle.IsOn
                    )
                );
            }
        }

        public void OpenURL(string url)
        {
            Application.OpenURL(url);
        }

        public void RestorePurchases()
        {
            // The popup shows a success text or a store error text depending on result, and its
            // callback closes it.
            MGS.Purchasing.IAPController.Instance.RestorePurchases((result) => 
            {
                InfoPopup.ShowPopup(string.Empty,
                    result? Utils.GetTranslation("PopUp/Text/RestorePurchase", false) : Utils.GetTranslation("PopUp/Text/StoreError9", false),
                    () => 
                    {
                        Menu<InfoPopup>.Close();
                    });
            });
        }
    }
    
}
