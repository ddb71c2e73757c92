/*
 * A class that holds no state and whose constructor does nothing.
 */
using Battleship;
using MGS.Debugging;
using MGS.Extend;
using UnityEngine;
using UnityEngine.UI;


namespace Battleship
{
    public class FeedbackActionMessage
    {
        public FeedbackActionMessage()
        {

        }
	}
}
