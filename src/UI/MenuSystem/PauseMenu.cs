/*
 * Pause screen with music and sound-effect toggles and a forfeit button. Setup loads the toggles
 * from the user's game settings and remembers those starting values. When the menu is disabled, it
 * logs an analytics event for each toggle switched from on to off, then saves both toggles back to
 * the user. Saving also runs on destroy. Quit asks for confirmation and forfeits the game only on
 * yes.
 */
using Battleship.Data;
using MGS.Analytics;
using System;
using UnityEngine;

namespace Battleship.UI.MenuSystem
{
    public class PauseMenu : SimpleMenu<PauseMenu>
    {
        [SerializeField]
        private Toggle m_MusicToggle;

        [SerializeField]
        private Toggle m_SfxToggle;

        /// <summary>
        /// Snapshot of the toggles when the menu opened, compared in OnDisable to detect a switch
        /// from on to off.
        /// </summary>
        private bool m_MusicOriginal;
        private bool m_SfxOriginal;

        public void OnQuitPressed()
        {
            var prompt = Popup<Prompt>.Show(new PopupArgs(Utils.GetTranslation("Pause/Button/Forfeit"), Utils.GetTranslation("PopUp/Text/Forfeit")), MenuAnimator.EAnimation.None);

            prompt.onYesCallback = () =>
            {
                GameController.Instance.ForfeitGame();
            };
        }

        protected override void Setup()
        {
            m_MusicToggle.IsOn = AppController.Instance.User.gameSettings.music;
            m_SfxToggle.IsOn = AppController.Instance.User.gameSettings.sfx;

            m_MusicOriginal = m_MusicToggle.IsOn;
            m_SfxOriginal = m_SfxToggle.IsOn;
        }

        void OnDisable()
        {
            if(m_MusicToggle.IsOn == false && m_MusicOriginal)
            {
                // Music off
                AnalyticsSystem.Instance.LogEvent(new AnalyticsEvent("MusicDisabled"));
            }

            if(m_SfxToggle.IsOn == false && m_SfxOriginal)
            {
                // Sfx off
                AnalyticsSystem.Instance.LogEvent(new AnalyticsEvent("SoundEffectsDisabled"));
            }

            _SaveInfo();
        }

        protected override void OnDestroy()
        {
            _SaveInfo();
            base.OnDestroy();
        }

        void _SaveInfo()
        {
            if (AppController.Instance != null)
            {
                AppController.Instance.User.SetGameSettings(new Settings(m_MusicToggle.IsOn, m_SfxToggle.IsOn));
            }
        }
    }
}
