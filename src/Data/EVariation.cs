/*
 * Match variation values, carried in GameModifiers.Variation alongside the other match rules.
 */
namespace Battleship.Data
{
    public enum EVariation
    {
        SinglePlayer,
        InviteFriend,
        Matchmaking
    }
}
