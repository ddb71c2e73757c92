using Battleship.Data;
using Battleship.Facebook;
using MGS;
using MGS.Debugging;

namespace Battleship
{
    /// <summary>
    /// Owns the user and the Facebook client for the life of the game scene.
    /// </summary>
    public class AppController : Singleton<AppController>
    {
        private const string TAG = "AppController";

        private User m_User;
        private BattleshipFacebook m_FacebookClient;

        /// <summary>
        /// Created on first use, so scene objects whose Awake runs before this one still get it.
        /// </summary>
        public User User
        {
            get
            {
                if(m_User == null)
                {
                    _CreateUser();
                }
                return m_User;
            }
        }

        public BattleshipFacebook FacebookClient { get { return m_FacebookClient; } }

        private void Awake()
        {
            if(m_User == null)
            {
                _CreateUser();
            }
        }

        /// <summary>
        /// After every Awake of the scene, so a login at init finds the backend service ready.
        /// </summary>
        private void Start()
        {
            m_FacebookClient = new BattleshipFacebook();
            m_FacebookClient.Init();
        }

        private void _CreateUser()
        {
            M.Log(TAG, "Creating user");
            // Assigned before Init, so anything Init reaches that asks for the user gets this one.
            m_User = new User();
            m_User.Init();
        }
    }
}
