namespace Battleship.UI
{
	/// <summary>
	/// A widget whose look follows a set of state flags, given as raw flag values.
	/// </summary>
	public interface IControlState
	{
		void SetFlag(int enumIndex);
		void UnsetFlag(int enumIndex);
	}
}
