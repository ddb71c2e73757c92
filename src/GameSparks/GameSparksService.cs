using MGS;

namespace Battleship.GameSparks
{
    /// <summary>
    /// The backend client: owns the sign-in and the challenge handler, and signs the device in at
    /// start; playerId and playerDisplayName come from the last successful sign-in.
    /// </summary>
    public class GameSparksService : Singleton<GameSparksService>
    {
        private const int kRequestTimeout = 10000;

        public string playerId;
        public string playerDisplayName;
        public GSAuth gsAuth;
        public GSChallenges gsChallengesHandler;

        void Awake()
        {
            gsAuth = new GSAuth(this);
            gsChallengesHandler = new GSChallenges(kRequestTimeout);
        }

        void Start()
        {
            gsAuth.AuthenticateDevice(null);
        }
    }
}
