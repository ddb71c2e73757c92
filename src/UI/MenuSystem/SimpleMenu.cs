namespace Battleship.UI.MenuSystem
{
    /// <summary>
    /// A menu opened and closed with no args.
    /// </summary>
    public abstract class SimpleMenu<T> : Menu<T> where T : SimpleMenu<T>
    {
        public static void Show()
        {
            Open();
        }

        public static void Hide()
        {
            Close();
        }
    }
}
