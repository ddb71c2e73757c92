/*
 * Empty base type for arguments handed to Menu<T>.Open.
 */
namespace Battleship.UI.MenuSystem
{
    public abstract class Args
    {
        protected Args()
        {
        }
    }
}
