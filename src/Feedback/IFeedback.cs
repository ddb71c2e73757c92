namespace Battleship.Feedback
{
    /// <summary>
    /// One step of visual feedback. The driver calls OnStart once, then each frame OnUpdate while
    /// IsFinished is false, and OnEnd once it is finished (or to cut it short).
    /// </summary>
    public interface IFeedback
    {
        void OnStart();
        void OnUpdate();
        void OnEnd();
        bool IsFinished();
    }
}
