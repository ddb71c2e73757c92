/*
 * Shows the end-of-match rewards screen. Setup builds one progress bar per current mission and,
 * unless the game is a replay, queues a chain of IFeedback animations: mission bar fills, medals
 * flying to the rank bar, rank bar fills, rank-up sequences and the replacement of completed
 * missions. Update plays that queue one item at a time, calling OnStart, then OnUpdate each frame
 * until IsFinished, then OnEnd, and when the queue is empty it reveals the main menu and rematch
 * buttons. The nested feedback classes drive their motion through LeanTween callbacks and set
 * their finished flag only when their last tween or delay completes. Both buttons run _Cleanup
 * before navigating away.
 */
using System;
using System.Collections.Generic;
using Battleship.Audio;
using Battleship.Data;
using Battleship.Ranks;
using Battleship.GameSparks;
using Battleship.Feedback;
using Battleship.Missions;
using TMPro;
using MGS.Analytics;
using UnityEngine;
using UnityEngine.UI;
using MGS.Debugging;
using MGS.Utils;

namespace Battleship.UI.MenuSystem
{
    public class RewardsMenu : Menu<RewardsMenu>
    {
        [Header("RewardsMenu specific")]
        [SerializeField]
        private TextMeshProUGUI m_PlayerNameLabel = null;
        [SerializeField]
        private PlayerBadge m_PlayerBadge = null;
        [SerializeField]
        private RankProgressBar m_PlayerRankProgress = null;
        [SerializeField]
        private MissionProgressBar m_MissionProgressBarPrefab = null;
        [SerializeField]
        private Transform m_MissionsContainer = null;
        [SerializeField]
        private Button m_MainMenuButton = null;
        [SerializeField]
        private Button m_RematchButton = null;

        /// <summary>
        /// Frame count of the badge animation timeline; _GetAnimationNormalizedOffsets divides the
        /// frame pairs below by it to get normalized Animator times.
        /// </summary>
        private static float MAX_FRAMES = 1196f;
        /// <summary>
        /// Start and end frame pairs, one row for each remainder of the badge's star count divided
        /// by 5.
        /// </summary>
        private static readonly float[][] AnimationFrameOffsets = new float[][]
        {
            new float[2] { 950f, 1196f },
            new float[2] { 0f,   235f },
            new float[2] { 240f, 475f },
            new float[2] { 480f, 715f },
            new float[2] { 720f, 950f }
        };

        /// <summary>
        /// Bars instantiated in Setup, in the same order as the mission list read at that time;
        /// _Cleanup destroys them.
        /// </summary>
        private List<MissionProgressBar> m_MissionProgressList = null;
        private ResultsArgs m_ResultArgs = null;
        private Game m_Game = null;
        private GamePlayer m_Player = null;

        /// <summary>
        /// Cleared at the start of Setup and set at its end, so Update does nothing until the queue
        /// has been fully built.
        /// </summary>
        private bool m_AnimationsInitialized = false;
        /// <summary>
        /// Set once the queue drains, so Update stops and OnAnimationsCompleted runs only once per
        /// Setup.
        /// </summary>
        private bool m_AnimationsCompleted = false;

        /// <summary>
        /// The one feedback now playing. It is null between items, which is when Update dequeues
        /// the next one and when OnBackPressed allows leaving.
        /// </summary>
        private IFeedback m_CurrentAnim = null;
        private Queue<IFeedback> m_AnimationQueue = null;

        public static void Show(ResultsArgs args)
        {
            Open(args);
        }

        protected override void Setup()
        {
            // The args must be a ResultsArgs: any other type makes the 'as' cast yield null, and
            // reading its game on the next line throws.
            m_ResultArgs = m_BaseArgs as ResultsArgs;
            m_Game = m_ResultArgs.game;
            m_Player = m_Game.GetLocalPlayer();

            // Flags, buttons, the bar list and the queue are reset on every Setup, so a reopened
            // menu replays its sequence from scratch with the buttons hidden until the queue
            // drains.
            m_AnimationsInitialized = false;
            m_AnimationsCompleted = false;
            m_MainMenuButton.gameObject.SetActive(false);
            m_RematchButton.gameObject.SetActive(false);

            m_PlayerNameLabel.text = GameSparksService.Instance.playerDisplayName;

            // Badge and rank bar start from the user's current values, and the rank fills queued
            // below add each mission reward on top of that starting point.
            m_PlayerBadge.Init(AppController.Instance.User);
            m_PlayerRankProgress.Init(AppController.Instance.User);
            
            m_MissionProgressList = new List<MissionProgressBar>();
            m_AnimationQueue = new Queue<IFeedback>();

            // Closes the match in the mission stats before any progress is read from them below.
            m_Player.missionStats.EndGame(m_Game);
    
            // Star total before any reward from this match; the rank-up checks below add rewards
            // to it as a running total.
            int originalStars = m_Player.User.stars;
            MissionStats missionStats = m_Player.missionStats;
            List<Mission> missions = MissionSystem.Instance.GetMissions();
            foreach(Mission mission in missions)
            {
                // Bars are built from the missions as they stand before FinishedGame, so each one
                // shows the mission this match counted toward.
                MissionProgressBar missionProgress = Instantiate(m_MissionProgressBarPrefab, m_MissionsContainer);
                missionProgress.Init(mission, false);
                m_MissionProgressList.Add(missionProgress);
            }

            // Replays queue nothing, so Update goes straight to the main menu and rematch buttons.
            if(!m_Game.GameModifiers.IsReplay)
            {
                // Runs after the bars are built so the list read next can be compared with theirs
                // index by index. A differing key at index i marks that bar's mission as replaced,
                // and it is then rewarded as completed.
                MissionSystem.Instance.FinishedGame(m_Game, m_Player);

                int additionalStars = 0;
                List<Mission> newMissions = MissionSystem.Instance.GetMissions();

                // Short pause before the first fill animation.
                m_AnimationQueue.Enqueue(new FeedbackWait(0.75f));

                for (int i = 0; i < m_MissionProgressList.Count; i++) 
                {
                    MissionProgressBar starMeter = m_MissionProgressList[i];
                    // Progress made this match on the bar's mission, truncated to int; zero or
                    // less queues nothing for that bar, even if its mission changed.
                    int missionProgress = (int) missionStats[starMeter.Mission];
                    if(missionProgress > 0) 
                    {
                        // Fills the mission bar by this progress; FeedbackUpdateProgress clamps
                        // the amount to what the bar has left.
                        m_AnimationQueue.Enqueue(new FeedbackUpdateProgress(starMeter, missionProgress));
                        if(newMissions[i].key != starMeter.Mission.key)
                        {
                            // A medal clone flies from the mission bar to the rank bar before the
                            // reward stars are added.
                            m_AnimationQueue.Enqueue(new FeedbackMedal(m_PlayerRankProgress.MedalIcon, starMeter.MedalIcon));
                            
                            int missionReward = starMeter.Mission.starsReward;
                            // additionalStars holds the rewards of missions already handled in
                            // this pass, so each check starts where the previous reward ended.
                            // Example: 8 original stars with rewards of 5 and then 3 give checks
                            // from 8 to 13 and then from 13 to 16.
                            int oldStarScore = originalStars + additionalStars;
                            int newStarScore = originalStars + additionalStars + missionReward;
                            int newRank = -1;
                            if(RankSystem.IsRankUp(oldStarScore, newStarScore, out newRank)) 
                            {
                                // Counted from the stars, not the bar, as fills queued earlier in
                                // this pass have not played yet.
                                float rankBarRemainingStars = RankSystem.GetStarsForRank(newRank) - oldStarScore;
                                // Example: oldStarScore 8, a reward of 5 and
                                // GetStarsForRank(newRank) returning 10 give 2 stars to fill this
                                // bar and 3 overflowing into the next.
                                float rankUpExtraStars = missionReward - rankBarRemainingStars;
                                // Passing newRank + 1 makes this fill's OnEnd call
                                // ResetForRank(newRank + 1) on the rank bar once the remaining
                                // stars are shown, before the overflow fill plays.
                                m_AnimationQueue.Enqueue(new FeedbackUpdateProgress(m_PlayerRankProgress, rankBarRemainingStars, newRank + 1));    

                                // An exact fill leaves no overflow, so no second fill is queued.
                                bool hasRankUpOverflow = rankUpExtraStars > 0;
                                if(hasRankUpOverflow) 
                                {
                                    m_AnimationQueue.Enqueue(new FeedbackUpdateProgress(m_PlayerRankProgress, rankUpExtraStars));   
                                }
                                // The rank-up sequence plays after both fills; the analytics event
                                // is logged now, at queue time, not when the animation plays.
                                m_AnimationQueue.Enqueue(new FeedbackRankUp(m_PlayerBadge, m_PlayerRankProgress, newRank));   
                                AnalyticsSystem.Instance.LogEvent(new AnalyticsEvent("AchievedRank").AddParameter("Rank", newRank));
                            }
                            else 
                            {
                                // No rank boundary is crossed, so the whole reward goes onto the
                                // rank bar in one fill.
                                m_AnimationQueue.Enqueue(new FeedbackUpdateProgress(m_PlayerRankProgress, missionReward));    
                            }   
                            // Last in this mission's chain: the bar slides out and comes back
                            // showing the replacement mission.
                            m_AnimationQueue.Enqueue(new FeedbackEnterNewMission(newMissions[i], starMeter)); 
                            additionalStars += missionReward;
                        }
                    }
                }
            }
            m_AnimationsInitialized = true;
        }

        /// <summary>
        /// With animate true both buttons start at scale 0 and pop to full size; with false they
        /// appear at scale 1 at once.
        /// </summary>
        private void OnAnimationsCompleted(bool animate = true)
        {
            RectTransform rematchRectTransform = m_RematchButton.transform as RectTransform;
            float initialScale = animate ? 0f : 1f;
            m_MainMenuButton.transform.localScale = initialScale * Vector3.one;
            rematchRectTransform.localScale = initialScale * Vector3.one;

            // Rematch is offered only in the SinglePlayer variation, and never when OpponentInfo
            // reports a fake multiplayer match.
            bool isFakeMatch = m_Game.OpponentInfo != null && m_Game.OpponentInfo.IsFakeMPMatch;
            bool isSinglePlayer = m_Game.GameModifiers.Variation == EVariation.SinglePlayer;
            bool canHaveRematch = isSinglePlayer && !isFakeMatch;
            m_RematchButton.gameObject.SetActive(canHaveRematch);

            m_MainMenuButton.gameObject.SetActive(true);

            // Both tweens run from 0 to 1 over 0.25 s through the bounce curve, with the main menu
            // button 0.05 s behind the rematch button. The rematch tween runs even when that
            // button stays hidden.
            AnimationCurve bounceCurve = Utils.GetAnimationCurveBounce();
            if(animate) 
            {
                LeanTween.value(m_RematchButton.gameObject, 0f, 1f, 0.25f)
                .setOnUpdate((float val) => {
                    m_RematchButton.transform.localScale = Vector3.one * bounceCurve.Evaluate(val);
                });
                LeanTween.value(m_MainMenuButton.gameObject, 0f, 1f, 0.25f)
                    .setOnUpdate((float val) => {
                    m_MainMenuButton.transform.localScale = Vector3.one * bounceCurve.Evaluate(val);
                    })
                .setDelay(0.05f);
            }
        }

        /// <summary>
        /// Advances the queue by at most one item per frame. A newly dequeued item gets OnStart and
        /// is checked in the same frame; a finished item gets OnEnd and is cleared so the next
        /// frame dequeues its successor; an unfinished one gets OnUpdate.
        /// </summary>
        private void Update() 
        {
            if(!m_AnimationsCompleted && m_AnimationsInitialized && m_AnimationQueue != null) 
            {
                if(m_CurrentAnim == null) 
                {
                    if(m_AnimationQueue.Count > 0) 
                    {
                        m_CurrentAnim = m_AnimationQueue.Dequeue();
                        if(m_CurrentAnim != null) 
                        {
                            m_CurrentAnim.OnStart();
                        }
                    }
                    else if(!m_AnimationsCompleted)
                    {
                        // Completion is latched before the buttons are shown, so the outer check
                        // stops all further processing.
                        m_AnimationsCompleted = true;
                        OnAnimationsCompleted();
                        return;
                    }
                }

                bool finished = m_CurrentAnim.IsFinished();
                if(finished) {
                    if(m_CurrentAnim != null) 
                    {
                        m_CurrentAnim.OnEnd();
                        m_CurrentAnim = null;
                    }
                }
                else 
                {
                    m_CurrentAnim.OnUpdate();
                }
            }
        }

        public static void Hide()
        {
            Close();
        }

        /// <summary>
        /// Runs before either navigation: music fades to 1 over 0.5 s, LeanTween.cancelAll stops
        /// every running tween, queued feedback is dropped, and the mission bars are destroyed so
        /// the next Setup instantiates a fresh set.
        /// </summary>
        private void _Cleanup() 
        {
            AudioSystem.Instance.StopAllCoroutines();
            AudioSystem.Instance.FadeMusicToValue(1f, 0.5f);

            if(m_AnimationQueue != null)
            {
                LeanTween.cancelAll();
                m_AnimationQueue.Clear();
            }

            // Relies on Setup having created the list.
            for(int i = 0; i < m_MissionProgressList.Count; i++) 
            {
                Destroy(m_MissionProgressList[i].gameObject);
            }
            m_MissionProgressList.Clear();
        }

        public void OnMainMenuClicked()
        {
            _Cleanup();
            MenuManager.Instance.ResetToMainMenu();
        }

        /// <summary>
        /// Returns to HeadToHeadMenu with settings copied from the finished game: the same
        /// commander, game mode, arena, variation, opponent commander, opponent info and turn time,
        /// flagged as a rematch. The arena background is set before that menu is shown.
        /// </summary>
        public void OnRematchClicked()
        {
            _Cleanup();
            MenuManager.Instance.ResetToMenu<HeadToHeadMenu>(false);
            
            MenuArgs args = new MenuArgs();
            args.SelectedCommanderId = m_Game.GetLocalPlayer().commanderId;
            args.SelectedGameMode = m_Game.GameModifiers.GameMode;
            args.SelectedArenaId = m_Game.GetLocalPlayer().ArenaDescId;
            args.SelectedVariation = m_Game.GameModifiers.Variation;
            args.SelectedOpponentCommanderId = m_Game.GetOpponentForPlayer(m_Game.GetLocalPlayer().playerId).commanderId;
            args.OpponentInfo = m_Game.OpponentInfo;
            args.TurnTime = m_Game.matchTimer.maxTime;
            args.IsRematch = true;
            GameController.Instance.SetArenaBackground(args.SelectedArenaId, true);

            HeadToHeadMenu.Show(args);
            AnalyticsSystem.Instance.LogEvent(new AnalyticsEvent("RestartGame"));

        }

        public override void OnBackPressed()
        {
            // Back is ignored while a feedback is playing or still queued.
            if(m_AnimationQueue != null &&
                m_AnimationQueue.Count == 0 && 
                m_CurrentAnim == null) 
            {
                OnMainMenuClicked();
            }
        }

        /// <summary>
        /// Flies a copy of a mission bar's medal image to the rank bar's medal along a curve, and
        /// is finished when that flight tween completes.
        /// </summary>
        public class FeedbackMedal : IFeedback 
        {
            private Image m_Medal = null;
            private Image m_Target = null;
            private Image m_Origin = null;

            private bool m_Finished = false;

            public FeedbackMedal(Image target, Image origin)
            {
                m_Target = target;
                m_Origin = origin;
            }

            public void OnStart()
            {
                m_Finished = false;
                m_Medal = Instantiate(m_Origin);
                // The clone shares the origin's parent, with its anchors centred and a size of 120
                // by 120.
                m_Medal.transform.SetParent(m_Origin.transform.parent);
                m_Medal.rectTransform.anchorMin = m_Medal.rectTransform.anchorMax = Vector2.one * 0.5f;
                m_Medal.rectTransform.sizeDelta = Vector2.one * 120f;

                // World positions are captured once here, so the flight ends where the target was
                // when it started.
                Vector3 targetPos = m_Target.transform.position;
                Vector3 originPos = m_Origin.transform.position;
                AudioSystem.Instance.PlayAudioFile(EAudioFile.SoundMissionBarCompleted, true);

                // The control point 300 units above the origin bends the path into an upward arc.
                Vector3 controlPoint = originPos + Vector3.up * 300f;

                LeanTween.value(m_Medal.gameObject, 0, 1, 0.75f)
                .setOnUpdate((float val) => {
                    m_Medal.transform.position = _Bezier(originPos, targetPos, controlPoint, val);
                })
                .setOnComplete(_MedalReachedRankBar);
                
            }

            private void _MedalReachedRankBar() 
            {
                m_Finished = true;
                AudioSystem.Instance.PlayAudioFile(EAudioFile.SoundCollectingMedals, true);
            }

            /// <summary>
            /// Quadratic Bezier from p0 to p1, bent toward c0; at t = 0.5 it gives 0.25 p0 + 0.5 c0
            /// + 0.25 p1.
            /// </summary>
            private Vector3 _Bezier(Vector3 p0, Vector3  p1, Vector3 c0, float t) 
            {
                return Mathf.Pow((1-t), 2) * p0 + 2 * t * (1 - t) * c0 + Mathf.Pow(t, 2) * p1;
            }

            public void OnUpdate()
            {
                //No-op
            }

            public void OnEnd()
            {
                // The clone is destroyed once Update sees that the flight has finished.
                Destroy(m_Medal.gameObject);        
            }

            public bool IsFinished()
            {
                return m_Finished;
            }
        }


        /// <summary>
        /// Fills a progress bar by a delta over a time set by a repeating beep sound. When given a
        /// rank other than -1, it resets the rank bar for that rank afterwards.
        /// </summary>
        public class FeedbackUpdateProgress : IFeedback 
        {
            private ProgressBar m_ProgressBar = null;
            private float m_Delta = 0;
            private int m_NewRank = -1;

            private float m_FillPercent = 0.0f;
            private float m_FillRate = 0f;
            private int m_Ticks = 0;

            private bool m_Finished = false;

            public FeedbackUpdateProgress(ProgressBar progressBar, float delta, int newRank = -1)
            {
                m_ProgressBar = progressBar;
                m_Delta = delta;
                m_NewRank = newRank;
            }

            public void OnStart()
            {
                float remaining = m_ProgressBar.MaxValue - m_ProgressBar.Value;
                // The delta is clamped to what the bar has left, so the fill stops at MaxValue.
                m_Delta = Mathf.Min(m_Delta, remaining);

                m_FillPercent = m_Delta / m_ProgressBar.MaxValue;
                m_FillRate = 0.05f;
                // The duration is one beep step per 5% of the bar. Example: MaxValue 20, Value 15
                // and delta 8 clamp to 5, which gives 25%, 5 ticks and 5 × (clip length + 0.05)
                // seconds; a delta under 2.5% rounds to 0 ticks and a zero duration.
                m_Ticks = Mathf.RoundToInt(m_FillPercent / m_FillRate);
                
                // Captured once, so each update sets an absolute value measured from this start
                // point.
                float currentProgress = m_ProgressBar.Value;

                float lastBeep = 0.0f;
                float counter = 0.0f;
                float offset = 0.05f;
                SAudioFile aFile = AudioSystem.Instance.GetAudioFile(EAudioFile.SoundMissionBarIncreasing, false);
                float stepLength = aFile.Clip.length + offset;
                float fillTime =  m_Ticks * stepLength;
                LeanTween.value(m_ProgressBar.gameObject, 0f, 1, fillTime)
                .setOnUpdate((float val) => {
                    m_ProgressBar.Value = currentProgress + (val * m_Delta);

                    // counter accumulates frame time after this check, so the first beep plays on
                    // the first update at least one stepLength in, and later beeps at most once
                    // per stepLength.
                    if(counter - lastBeep >= stepLength) 
                    {
                        AudioSystem.Instance.PlayAudioFile(aFile);
                        lastBeep = counter;
                    }
                    counter += Time.deltaTime;
                })
                .setOnComplete(() => 
                {
                    m_Finished = true;
                }); 
            }

            public void OnUpdate()
            {
                //No-op
            }

            public void OnEnd()
            {
                
                // -1 means no rank change. Otherwise m_ProgressBar must be a RankProgressBar, or
                // the cast yields null and the call throws.
                if(m_NewRank != -1) 
                {
                    M.Log("UI.RewardsMenu", "Rank bar full, refreshing...");
                    (m_ProgressBar as RankProgressBar).ResetForRank(m_NewRank);    
                }      
            }

            public bool IsFinished()
            {
                return m_Finished;
            }
        }

        /// <summary>
        /// Slides a mission bar's content off to the right, re-initialises the bar with the
        /// replacement mission, and slides it back in from the left to its rest position.
        /// </summary>
        public class FeedbackEnterNewMission : IFeedback 
        {
            private Mission m_NewMission = null;
            private MissionProgressBar m_MissionProgress = null;
            private RectTransform m_MissionProgressContent = null;
            private Vector3 m_DefaultPos;
            private float m_ScreenOffset = 0f;

            private bool m_Finished = false;

            public FeedbackEnterNewMission(Mission newMission, MissionProgressBar missionProgress)
            {
                m_NewMission = newMission;
                m_MissionProgress = missionProgress;
                // The content child, its rest position and the screen width used as slide distance
                // are captured when the feedback is built in Setup, not when it plays.
                m_MissionProgressContent = m_MissionProgress.transform.GetChild(0) as RectTransform;
                m_DefaultPos = m_MissionProgressContent.localPosition;
                m_ScreenOffset = Screen.width;
            }

            public void OnStart()
            {
                m_Finished = false;
                _OutWithTheOld();
            }
            
            private void _OutWithTheOld() {

                LeanTween.value(m_MissionProgress.gameObject, 0f, 1f, 0.75f)
                .setOnUpdate((float val) => {
                    // An ease-in over 0.75 s moves the content one screen width to the right.
                    m_MissionProgressContent.localPosition = m_DefaultPos + Vector3.right * m_ScreenOffset * val;
                })
                .setEaseInCubic()
                .setOnComplete(_InWithTheNew);  
            }

            private void _InWithTheNew() 
            {
                // A null replacement still plays the slide back in, showing the bar's existing
                // mission.
                if(m_NewMission != null) 
                {
                    m_MissionProgress.Init(m_NewMission, false);   
                }

                AudioSystem.Instance.PlayAudioFile(EAudioFile.SoundMissionReplacement);
                // val runs from 1 to 0, so the content starts one screen width to the left and
                // eases out to m_DefaultPos.
                LeanTween.value(m_MissionProgress.gameObject, 1f, 0f, 0.75f)
                .setOnUpdate((float val) => {
                    m_MissionProgressContent.localPosition = m_DefaultPos + Vector3.left * m_ScreenOffset * val;
                })
                .setEaseOutCubic()
                .setOnComplete(() => 
                {
                    m_Finished = true;
                }); 
            }

            public void OnUpdate()
            {
                //No-op
            }

            public void OnEnd()
            {
               
            }

            public bool IsFinished()
            {
                return m_Finished;
            }
        }

        /// <summary>
        /// Overlays an enlarged copy of the player badge that animates from the previous rank to
        /// newRank, then updates the real badge. It is finished one second after the Animator
        /// reaches its end time.
        /// </summary>
        public class FeedbackRankUp : IFeedback 
        {
            private PlayerBadge m_PlayerBadge = null;
            private RankProgressBar m_RankProgressBar = null;
            private int m_NewRank = 0;

            private Animator m_RankAnimation = null;
            private Image m_RankAnimationParent = null;
            private PlayerBadge m_AnimatedPlayerBadge = null;
            private float m_MusicStartVolume = 0f;
            private float m_NormalizedStartTime;
            private float m_NormalizedEndTime;
            
            private bool m_Finished;

            public FeedbackRankUp(PlayerBadge playerBadge, RankProgressBar rankProgressBar, int newRank)
            {
                m_PlayerBadge = playerBadge;
                m_RankProgressBar = rankProgressBar;
                m_NewRank = newRank;
            }

            public void OnStart()
            {
                // The prefab is instantiated under the menu manager's animation overlay. The first
                // Image in it is the dark background whose alpha gets faded, and the Animator
                // stays hidden until _MoveBadge places it.
                GameObject animationPrefab = Resources.Load<GameObject>("Animation/PlayerBadgeRankAnimation");
                GameObject animationInstance = Instantiate(animationPrefab, MenuManager.Instance.AnimationsOverlay.transform);
                m_RankAnimationParent = animationInstance.GetComponentInChildren<Image>();
                m_RankAnimationParent.transform.SetAsLastSibling();
                m_RankAnimation = animationInstance.GetComponentInChildren<Animator>(true);
                m_RankAnimation.gameObject.SetActive(false);

                PlayerBadgeAnimated animatedPlayerBadge = animationInstance.GetComponentInChildren<PlayerBadgeAnimated>(true);
                // Animation events raised by the badge arrive in BadgeAnimationEventCallback as
                // type strings.
                animatedPlayerBadge.OnAnimationEventTriggered += BadgeAnimationEventCallback; 

                m_AnimatedPlayerBadge = m_RankAnimation.GetComponentInChildren<PlayerBadge>(true);
                // The animated badge starts on the previous rank, and its star count picks which
                // frame window plays.
                m_AnimatedPlayerBadge.Init(m_NewRank - 1);
                
                float[] offsets = _GetAnimationNormalizedOffsets();
                m_NormalizedStartTime = offsets[0];
                m_NormalizedEndTime = offsets[1];
                // Music volume is saved before _MoveBadge mutes it, and the end of the sequence
                // fades back to it.
                m_MusicStartVolume = AudioSystem.Instance.MusicAudioSource.volume;

                // The steps chain through completion callbacks: move and scale the badge, fade the
                // background in, then play the Animator.
                _MoveBadge(() => 
                {
                    _FadeBg(0f, 1f, 0.5f, () => 
                    {
                        _StartBadgeAnimation();
                    });
                });
            }

            private void _FadeBg(float fromAlpha, float toAlpha, float duration, Action cb = null) 
            {
                LeanTween.value(m_RankAnimationParent.gameObject, fromAlpha, toAlpha, duration)
                .setOnUpdate((float val)=> {
                    m_RankAnimationParent.color = new Color(0, 0, 0, val);
                    })
                .setOnComplete(cb);
            }

            private void _MoveBadge(Action cb)
            {
                AudioSystem.Instance.MusicAudioSource.volume = 0f;
                AudioSystem.Instance.PlayAudioFile(EAudioFile.SoundRankBadgeAppearing, true);
                // The badge starts over the real badge and, over 0.5 s, moves to a local position
                // 200 units down while doubling in scale.
                m_RankAnimation.transform.position = m_PlayerBadge.transform.position;
                m_RankAnimation.gameObject.SetActive(true);

                Vector3 startPos = m_RankAnimation.transform.localPosition;
                Vector3 endPos = Vector3.down * 200;
                LeanTween.value(m_RankAnimationParent.gameObject, 0, 1, 0.50f)
                .setOnUpdate((float val)=> {
                    m_RankAnimation.transform.localPosition = Vector3.Lerp(startPos, endPos, val);
                    m_RankAnimation.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.one * 2, val);
                    })
                .setEaseOutCubic()
                .setOnComplete(() => {
                    AudioSystem.Instance.PlayAudioFile(EAudioFile.SoundRankUpCelebration);
                    cb();
                });
            }

            public void BadgeAnimationEventCallback(string type) 
            {
                switch(type) 
                {
                    // Each event string switches one part of the animated badge to the new rank,
                    // with its own sound; "star" only plays a sound, and unknown strings are
                    // ignored.
                    case "badge":
                        AudioSystem.Instance.PlayAudioFile(EAudioFile.SoundRankBadgeSwitching, true);
                        m_AnimatedPlayerBadge.SetBadge(m_NewRank);
                        break;
                    case "label":
                        AudioSystem.Instance.PlayAudioFile(EAudioFile.SoundRankNumberChanging, true);
                        m_AnimatedPlayerBadge.SetLabel(m_NewRank);
                        break;
                    case "star":
                        AudioSystem.Instance.PlayAudioFile(EAudioFile.SoundRankStarAddedToBadge, true);
                        break;
                    default:
                        break;
                }
            }

            private void _StartBadgeAnimation() 
            {
                m_RankAnimation.enabled = true;
                // Playback begins at the normalized start time from
                // _GetAnimationNormalizedOffsets.
                m_RankAnimation.Play("BadgeAnimation", 0, m_NormalizedStartTime);
                CoroutineExecutor.Instance.StartCoroutine(_WaitOnAnimation(() =>
                {
                    // Freezing the Animator holds its final pose while the real badge switches to
                    // newRank. One second later the background object is destroyed, music fades
                    // back over 0.5 s, and the feedback reports finished.
                    m_RankAnimation.speed = 0f;
                    m_PlayerBadge.Init(m_NewRank);
                    CoroutineExecutor.Instance.DelayedExecute(() =>{
                        Destroy(m_RankAnimationParent.gameObject);
                        AudioSystem.Instance.FadeMusicToValue(m_MusicStartVolume, 0.5f);
                        m_Finished = true;
                    }, 1f);
                }));
            }

            /// <summary>
            /// Polls every 0.1 s until the state's speed drops to 0 or its normalized time reaches
            /// m_NormalizedEndTime, then runs the callback.
            /// </summary>
            private System.Collections.IEnumerator _WaitOnAnimation(Action onEndCallback) 
            {
                bool playing = true;
                while(playing) 
                {
                    AnimatorStateInfo rankStateInfo = m_RankAnimation.GetCurrentAnimatorStateInfo(0);
                    if(rankStateInfo.speed > 0f && rankStateInfo.normalizedTime < m_NormalizedEndTime) 
                    {
                        yield return new WaitForSeconds(0.1f);
                    }
                    else 
                    {
                        playing = false; 
                    }
                }
                onEndCallback();
            }

            private float[] _GetAnimationNormalizedOffsets() 
            {
                int currentStars = m_AnimatedPlayerBadge.BadgeStars;
                // Example: 12 stars gives 12 % 5 = 2, which selects frames 240 to 475, normalized
                // to about 0.201 and 0.397.
                int starMod = currentStars % 5;
                return new float[2] 
                { 
                    AnimationFrameOffsets[starMod][0] / MAX_FRAMES,
                    AnimationFrameOffsets[starMod][1] / MAX_FRAMES
                };
            }

            public void OnUpdate()
            {
                
            }

            public void OnEnd()
            {
                
            }

            public bool IsFinished()
            {
                return m_Finished;
            }
        }
    }
}
