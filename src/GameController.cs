using Battleship.Data;
using Battleship.Data.Action;
using MGS;
using MGS.Debugging;
using UnityEngine;
using UnityEngine.UI;

namespace Battleship
{
    /// <summary>
    /// Holds the match being played and the screen's background image.
    /// </summary>
    public class GameController : Singleton<GameController>
    {
        private const string TAG = "GameController";
        private const string MAIN_MENU_BACKGROUND = "MainMenu";
        private const float BACKGROUND_FADE_TIME = 0.3f;

        [SerializeField]
        private Image m_Background;

        private Game m_Game;

        public Game GetGame()
        {
            return m_Game;
        }

        /// <summary>
        /// The match being set up, before it begins: deployment's server answers set its timer.
        /// </summary>
        public void SetGame(Game game)
        {
            m_Game = game;
        }

        public void EnterGame(Game game)
        {
            M.Log(TAG, "EnterGame");
            m_Game = game;
            m_Game.Begin();
        }

        private void Update()
        {
            if(m_Game != null)
            {
                m_Game.Update(Time.deltaTime);
            }
        }

        public void SetMainMenuBackground()
        {
            m_Background.sprite = ResourceManager.LoadBackgroundTexture(MAIN_MENU_BACKGROUND);
            m_Background.color = Color.white;
        }

        /// <summary>
        /// The classic grid shares its arena's picture, so "Classic" is dropped from the id.
        /// </summary>
        public void SetArenaBackground(string arenaId, bool fade)
        {
            m_Background.sprite = ResourceManager.LoadArenaTexture(arenaId.Replace("Classic", string.Empty));
            m_Background.color = Color.white;

            if(fade)
            {
                LeanTween.value(m_Background.gameObject, 0f, 1f, BACKGROUND_FADE_TIME)
                    .setOnUpdate((float alpha) => { m_Background.color = new Color(1f, 1f, 1f, alpha); });
            }
        }

        public void ForfeitGame()
        {
            string localId = m_Game.GetLocalPlayer().playerId;
            M.Log(TAG, "ForfeitGame " + localId);
            m_Game.ExecuteAction(new ActionEndGame(localId, m_Game.GetOpponentForPlayer(localId).playerId));
        }
    }
}
