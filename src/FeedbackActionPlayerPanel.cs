/*
 * Builds the feedback for a single shot. Only when the local player fired does it queue a pulse of
 * the local player's state icon: each half takes 0.35 seconds, and the peak scale is 1.5.
 */
using Battleship.Feedback;
using Battleship.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Battleship
{
    public class FeedbackActionPlayerPanel : FeedbackQueue 
    {
        public FeedbackActionPlayerPanel(Data.Game game, Data.Action.ActionSingleShot action)
        {
            var localP = game.GetLocalPlayer();
            var actionP = game.GetPlayerById(action.playerId);

            if(localP == actionP)
            {
                UIPlayerInterface pi = localP.Logic.GetUIPlayerInterface();
                Add(new FeedbackPulseImage(pi.stateIcon, 0.35f, 1.5f));
            }
        }
	}
}
