namespace Battleship.FTUE
{
    public enum EFTUEIds
    {
        /// <summary>
        /// The name forms the PlayerPrefs key "ftue_CommandersMode" and the translation keys.
        /// </summary>
        CommandersMode
    }
}
