/*
 * Init installs the static GameSparks message listeners, so it must run before messages arrive. A
 * later assignment to the same listeners replaces these handlers. Script messages are told apart
 * by their ExtCode, and each known code goes to its GSChallenges method; unknown codes are only
 * logged. Challenge issued messages go to AcceptChallengeRequest and challenge started messages go
 * to ChallengeStarted.
 */
using GameSparks.Api.Messages;
using MGS.Debugging;

namespace Battleship.GameSparks
{
    /// <summary>
    /// Routes the messages the server pushes to the challenge handler: script messages by ext code,
    /// challenge issued and challenge started.
    /// </summary>
    public class GSChallengeMessages
    {
        private const string TAG = "GS.Messages";

        private GSChallenges m_Challenges;

        public void Init(GSChallenges challenges)
        {
            // Set before the listeners, because the method groups below are bound to this instance
            // when they are created and would throw if it were null.
            m_Challenges = challenges;
            ScriptMessage.Listener = _OnScriptMessage;
            ChallengeIssuedMessage.Listener = m_Challenges.AcceptChallengeRequest;
            ChallengeStartedMessage.Listener = m_Challenges.ChallengeStarted;
        }

        void _OnScriptMessage(ScriptMessage message)
        {
            M.Log(TAG, "script message " + message.ExtCode);
            // Codes match by exact, case-sensitive string comparison.
            switch (message.ExtCode)
            {
                case "ExitLobby":
                    m_Challenges.ReceivedExitLobby(message);
                    break;
                case "ResetTimer":
                    m_Challenges.ReceivedResetTimer(message);
                    break;
                case "OutOfTime":
                    m_Challenges.ReceivedOutOfTime(message);
                    break;
                case "ChangeCommander":
                    m_Challenges.ReceivedChangeOppCommander(message);
                    break;
                case "LobbyReady":
                    m_Challenges.ReceivedOppLobbyReady(message);
                    break;
                case "DeployReady":
                    m_Challenges.ReceivedOppDeployReady(message);
                    break;
                case "ActionRequest":
                    m_Challenges.ReceivedActionRequest(message);
                    break;
                default:
                    M.LogWarning(TAG, "unknown ext code: " + message.ExtCode);
                    break;
            }
        }
    }
}
