/*
 * Names each clip the audio system plays, two music tracks and then sound effects; AudioSystem
 * looks clips up by these values.
 */
namespace Battleship.Audio
{
    public enum EAudioFile
    {
        MusicMainMenu,
        MusicInGame,
        SoundButtonGeneralPress,
        SoundCollectingMedals,
        SoundCommandersBannerSlidingDown,
        SoundMissionBarCompleted,
        SoundMissionBarIncreasing,
        SoundMissionReplacement,
        SoundRankBadgeAppearing,
        SoundRankBadgeSwitching,
        SoundRankNumberChanging,
        SoundRankStarAddedToBadge,
        SoundRankUpCelebration
    }
}
