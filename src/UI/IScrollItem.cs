namespace Battleship.UI
{
	/// <summary>
	/// An entry of a NavbarScrollView: it can be selected and is known by its id.
	/// </summary>
	public interface IScrollItem
	{
		void SetSelected(bool state);
		string GetItemId();
	}
}
