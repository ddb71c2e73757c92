/*
 * TriggerLesson saves the seen flag and shows the popup, passing DismissCurrent as the popup's
 * callback. That callback clears the current lesson, which lets another lesson be triggered.
 */
using UnityEngine;
using MGS;
using MGS.Debugging;
using Battleship.UI.MenuSystem;

namespace Battleship.FTUE
{
    /// <summary>
    /// First-time lessons: each is shown once (remembered in PlayerPrefs "ftue_&lt;id&gt;") as an
    /// info popup, and stays current until dismissed.
    /// </summary>
    public class FTUEController : Singleton<FTUEController>
    {
        private const string TAG = "FTUE";

        private EFTUEIds? m_CurrentLesson;

        public void TriggerLesson(EFTUEIds id)
        {
            string key = "ftue_" + id;
            // A trigger that comes while another lesson is open is dropped, not queued. Its flag
            // stays unset, so it can still show later.
            if (m_CurrentLesson != null || PlayerPrefs.GetInt(key) == 1)
            {
                return;
            }

            M.Log(TAG, "TriggerLesson " + id);
            // The flag is saved before the popup appears, so the lesson counts as seen even if the
            // app closes while it is open.
            PlayerPrefs.SetInt(key, 1);
            m_CurrentLesson = id;
            InfoPopup.ShowPopup(Utils.GetTranslation("FTUE/" + id + "/Header"), Utils.GetTranslation("FTUE/" + id + "/Body"), DismissCurrent);
        }

        public EFTUEIds? GetCurrentLesson()
        {
            return m_CurrentLesson;
        }

        public void DismissCurrent()
        {
            M.Log(TAG, "DismissCurrent " + m_CurrentLesson);
            m_CurrentLesson = null;
            Popup<InfoPopup>.Hide(MenuAnimator.EAnimation.NoOverride);
        }
    }
}
