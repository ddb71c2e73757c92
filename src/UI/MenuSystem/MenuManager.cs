/*
 * Keeps the stack of open menus and drives every transition between them. Menu<T>.Open asks it to
 * instantiate the prefab held in the matching public field, then to push the menu. Opening and
 * closing queue hide and show transitions on one MenuAnimator, which Update ticks each frame. A
 * menu flagged DisableMenusUnderneath deactivates the menus below it down to the next flagged
 * menu, and closing it reactivates the same range. Reset methods unwind the stack back to a given
 * menu type, and Escape goes to the top menu's OnBackPressed unless FTUEController has a current
 * lesson.
 */
using UnityEngine;
using System.Reflection;
using System.Collections.Generic;
using I2.Loc;
using MGS;
using Battleship.UI;
using Battleship.Data;
using Battleship.FTUE;
using MGS.Debugging;

namespace Battleship.UI.MenuSystem
{
    public class MenuManager : MonoBehaviour
    {
        #region Singleton

        /// <summary>
        /// Cleared in OnDestroy; every static menu call in Menu&lt;T&gt; goes through it.
        /// </summary>
        public static MenuManager Instance { get; set; }

        #endregion

        #region Variables
        public bool DebugGame = false;
        public GameObject DebugGameObject;

        #endregion

        #region Inspector Variables
        /// Menu Prefabs ///
        [Header("Menu Prefabs")]
        public TitleMenu TitleMenuPrefab;
        public MainMenu MainMenuPrefab;
        public GameModesMenu GameModesPrefab;
        public ArenaSelectionMenu ArenaSelectionPrefab;
        public InviteFriendMenu InviteFriendPrefab;
        public MatchmakingMenu MatchmakingPrefab;
        public HeadToHeadMenu FleetSelectionPrefab;
        public PauseMenu PauseMenuPrefab;
        public MissionsMenu MissionsPrefabs;
        public ProfileMenu ProfilePrefab;
        public ShopMenu ShopPrefab;
        public CommanderSelectionMenu CommanderSelectionPrefab;
        public SettingsMenu SettingsPrefab;
        public FleetDeploymentMenu FleetDeploymentPrefab;
        public GameplayMenu GameplayPrefab;
        public ResultsMenu ResultsPrefab;
        public RewardsMenu RewardsPrefab;

        /// Popup Prefabs ///
        [Header("Popup Prefabs")]
        public Prompt PromptPrefab;
        public MatchmakingPopup MatchmakingPopupPrefab;
        public DisconnectPopup DisconnectPrefab;
        public InfoPopup InfoPopupPrefab;
        public EnjoyingAppPopup EnjoyingAppPopup;
        public RateAppPopup RateAppPopup;
        public FeedbackPopup FeedbackPopup;

        /// Feedback System Prefabs ///
        [Header("Feedback System")]
        public AnimationsOverlay AnimationsOverlayPrefab;
        public StartTurnBanner StartTurnBannerPrefab;
        public EndGameBanner EndGameBannerPrefab;
        public ShotBanner ShotFeedbackBannerPrefab;
        public ShipSunkBanner ShipSunkBannerPrefab;


        /// Animator ///
        [Header("Animator Settings")]
        [SerializeField]
        private AnimationCurve m_TranslationEasing;
        [SerializeField]
        private float m_TransitionDuration;
        #endregion

        #region Variables
        public AnimationsOverlay AnimationsOverlay { get { return m_AnimationsOverlay; } }
        private AnimationsOverlay m_AnimationsOverlay;

        /// <summary>
        /// The top of the stack is the menu in front. Stack&lt;T&gt; enumerates from top to bottom,
        /// and the disable and reactivate loops rely on that order.
        /// </summary>
        private Stack<Menu> menuStack = new Stack<Menu>();
        private MenuAnimator m_MenuAnimator = new MenuAnimator();
        /// <summary>
        /// Scratch list reused by ResetToMenu and cleared at the start of each call.
        /// </summary>
        private List<Menu> m_MenusToClose = new List<Menu>();
        #endregion

        #region MonoBehaviour Methods

        void Awake( )
        {
            // Assigned first because MainMenu.Show below goes through Menu<T>.Open, which reaches
            // this manager through Instance.
            Instance = this;

            // Debug mode only activates DebugGameObject and opens no menu, which leaves the stack
            // empty.
            if( DebugGame )
            {
                DebugGameObject.SetActive( true );
            }
            else
            {
                MainMenu.Show();
            }

            _InitAnimationsOverlay();
        }

        void OnDestroy()
        {
            Instance = null;
        }
        #endregion

        #region Create Methods
        /// This function creates a new instance of the menu, namely a prefab
        public void CreateInstance<T>() where T : Menu
        {
            // Created as a child of this manager; the new menu's Awake sets Menu<T>.Instance,
            // which Open reads right after this call.
            var prefab = GetPrefab<T>();
            Instantiate(prefab, transform);
        }
        #endregion

        #region Open Methods
        /// Opens a specified menu
        public void OpenMenu(Menu target, MenuAnimator.EAnimation overrideShowAnimation)
        {
            // if there are menus in the stack, transition from the top one
            if( menuStack.Count > 0 )
            {
                var top = menuStack.Peek();

                // Reopening the current top logs a warning and returns without pushing, so the
                // stack never holds the same menu twice in a row.
                if (target == top)
                {
                    M.LogWarning("UI.MenuManager", "Trying to open a screen which is already showing?");
                    return;
                }

                // An explicit override wins; NoOverride falls back to the menu's own
                // showAnimation.
                var showAnimation = overrideShowAnimation != MenuAnimator.EAnimation.NoOverride ? overrideShowAnimation : target.showAnimation;

                if (showAnimation != MenuAnimator.EAnimation.None)
                {
                    // The outgoing top always fades, while the target plays its chosen animation.
                    m_MenuAnimator.NewTransition(
                        new MenuAnimator.TransitionParams(
                            top,
                            target,
                            MenuAnimator.ETransition.Hide,
                            MenuAnimator.EAnimation.Fade,
                            m_TransitionDuration,
                            m_TranslationEasing),
                        null, null, true);

                    m_MenuAnimator.NewTransition(
                        new MenuAnimator.TransitionParams(
                            top,
                            target,
                            MenuAnimator.ETransition.Show,
                            showAnimation,
                            m_TransitionDuration,
                            m_TranslationEasing),
                        null,
                        () =>
                        {
                            // Walks down from the top, skipping the target, and deactivates each
                            // menu up to and including the first one that itself hides those
                            // beneath it. For example, opening Pause over [Gameplay, Main] with
                            // Gameplay flagged deactivates Gameplay and stops there, since Main
                            // was already deactivated when Gameplay opened.
                            if (target.DisableMenusUnderneath)
                            {
                                // disable all game objects that are in the stack
                                foreach (var menu in menuStack)
                                {
                                    // skip the first one since we still want it to be visible
                                    if (menu == target) continue;

                                    menu.gameObject.SetActive(false);

                                    if (menu.DisableMenusUnderneath)
                                        break;
                                }
                            }
                        }, true);
                }

                else
                {
                    // Without an animation the target appears at once at full alpha, except
                    // GameplayMenu, which starts transparent.
                    target.canvasGroup.alpha = target.GetType() == typeof(GameplayMenu) ? 0f : 1f;

                    // Same walk as above, but the target is not pushed yet, so nothing needs
                    // skipping.
                    if (target.DisableMenusUnderneath)
                    {
                        // disable all game objects that are in the stack
                        foreach (var menu in menuStack)
                        {
                            menu.gameObject.SetActive(false);

                            if (menu.DisableMenusUnderneath)
                                break;
                        }
                    }
                }

                var targetCanvas = target.GetComponent<Canvas>();
                var topCanvas = top.GetComponent<Canvas>();
                // Draws the new menu one layer above the previous top; with an empty stack the
                // prefab's own sorting order stays.
                targetCanvas.sortingOrder = topCanvas.sortingOrder + 1;
            }
            
            // Input is enabled and the menu is pushed in every case; an empty stack skips the
            // transition and sorting steps above.
            target.ToggleInput(true);

            // add to stack
            menuStack.Push(target);
        }
        public void ReloadMainMenu()
        {
            // Acts only when the top menu is exactly MainMenu; Peek throws on an empty stack.
            Menu menu = menuStack.Peek();
            if (menu.GetType() == typeof(MainMenu))
                ((MainMenu)menu).Reload();

        }
        private void _InitAnimationsOverlay()
        {
            GameObject prefabInstance = Instantiate(AnimationsOverlayPrefab.gameObject, transform);
            m_AnimationsOverlay = prefabInstance.GetComponent<AnimationsOverlay>();
        }

        /// Retrieves the Prefab reference for T
        private T GetPrefab<T>() where T : Menu
        {
            // Reads the public instance fields declared on this class in declaration order, and
            // the first whose value is a T wins. GetPrefab<MainMenu> skips TitleMenuPrefab and
            // returns MainMenuPrefab. Null fields and fields of other types give null from the as
            // cast.
            var fieldInfo = GetType().GetFields(BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance);

            foreach (var field in fieldInfo)
            {
                var prefab = field.GetValue(this) as T;
                if (prefab != null) return prefab;
            }

            // Reached when no field holds an assigned prefab of type T.
            throw new MissingReferenceException("Prefab not found for type " + typeof(T));
        }
        #endregion

        #region Close Methods
        /// Closes a specified menu
        public void CloseMenu(Menu menu, MenuAnimator.EAnimation overrideHideAnimation)
        {
            // Only the top menu may close; both refusals log an error and leave the stack
            // unchanged.
            if (menuStack.Count == 0)
            {
                M.LogErrorF("UI.MenuManager", menu, "{0} cannot be closed because menu stack is empty", menu.GetType());
                return;
            }
            if (menuStack.Peek() != menu)
            {
                M.LogErrorF("UI.MenuManager", menu, "{0} cannot be closed because it is not on top of stack", menu.GetType());
                return;
            }

            CloseTopMenu(overrideHideAnimation);
        }

        public void CloseTopMenu(MenuAnimator.EAnimation overrideHideAnimation)
        {
            // Pop throws on an empty stack; CloseMenu checks for that first, so direct callers
            // must check too.
            var origin = menuStack.Pop();
            
            var hideOverride = overrideHideAnimation != MenuAnimator.EAnimation.NoOverride ? overrideHideAnimation : origin.hideAnimation;
            if (hideOverride != MenuAnimator.EAnimation.None)
            {
                // With a menu beneath, origin plays its hide animation while the new top fades in.
                // One callback reactivates the menus from the top down to the first that disables
                // those under it. The other destroys or deactivates origin according to
                // DestroyWhenClosed.
                if (menuStack.Count > 0)
                {
                    var target = menuStack.Peek();

                    m_MenuAnimator.NewTransition(
                        new MenuAnimator.TransitionParams(
                            origin,
                            target,
                            MenuAnimator.ETransition.Hide,
                            hideOverride,
                            m_TransitionDuration,
                            m_TranslationEasing),
                        () =>
                        {
                            foreach (var menu in menuStack)
                            {
                                menu.gameObject.SetActive(true);

                                if (menu.DisableMenusUnderneath)
                                {
                                    break;
                                }

                            }
                        },
                        () =>
                        {
                            if (origin.DestroyWhenClosed)
                            {
                                Destroy(origin.gameObject);
                            }
                            else
                            {
                                origin.gameObject.SetActive(false);
                            }
                        }, true);
                    m_MenuAnimator.NewTransition(
                        new MenuAnimator.TransitionParams(
                            origin,
                            target,
                            MenuAnimator.ETransition.Show,
                            MenuAnimator.EAnimation.Fade,
                            m_TransitionDuration,
                            m_TranslationEasing),
                        null, null, true);
                }
                else
                {
                    // Nothing is left to reveal, so origin is removed at once even though an
                    // animation was requested.
                    if (origin.DestroyWhenClosed)
                        Destroy(origin.gameObject);
                    else
                        origin.gameObject.SetActive(false);
                }
            }
            else
            {
                // With no animation, origin is removed now, then visibility and full alpha are
                // restored from the top down, stopping after the first menu that hides the ones
                // below it.
                if (origin.DestroyWhenClosed)
                    Destroy(origin.gameObject);
                else
                    origin.gameObject.SetActive(false);

                foreach (var menu in menuStack)
                {
                    menu.gameObject.SetActive(true);
                    menu.canvasGroup.alpha = 1f;

                    if (menu.DisableMenusUnderneath)
                        break;
                }
            }
        }
        #endregion

        #region Reset Methods
        /// Closes all open menus until a specified menu is reached
        public void ResetToMenu<T>( bool forceDestroy = false ) where T : Menu
        {
            // Does nothing with one menu or fewer, or while a transition plays.
            if (menuStack.Count <= 1 || (m_MenuAnimator != null && m_MenuAnimator.IsPlaying))
                return;

            m_MenusToClose.Clear();

            // Collects menus from the top down to, but not including, the first menu of exactly
            // type T; if none matches, every menu is collected, the bottom one included.
            foreach (Menu menu in menuStack)
            {
                if (menu.GetType() != typeof(T)) m_MenusToClose.Add(menu);
                else break;
            }

            // For [Results, Gameplay, MainMenu] with T as MainMenu, this closes Results then
            // Gameplay; each is on top when its turn comes, because closing without an animation
            // pops at once.
            for (int i = 0; i < m_MenusToClose.Count; i++)
            {
                if (forceDestroy)
                {
                    // Forced removal pops and destroys without an animation, ignores
                    // DestroyWhenClosed and does not reactivate the menus below.
                    if (menuStack.Peek() == m_MenusToClose[i])
                    {
                        menuStack.Pop();
                        Destroy(m_MenusToClose[i].gameObject);
                    }
                    else
                    {
                        M.LogWarningF("UI.MenuManager", "Couldn't pop menu {0} from menu stack", m_MenusToClose[i].name);
                    }

                }
                else
                {
                    // EAnimation.None makes CloseTopMenu finish at once, which keeps the next
                    // collected menu on top.
                    CloseMenu(m_MenusToClose[i], MenuAnimator.EAnimation.None);
                }
            }
        }

        public void ResetToMainMenu()
        {
            
            FeedbackController.Instance.ForceResetFlag();
            ResetToMenu<MainMenu>( false );

        //Genuinely dirty hack instead of touching lots of code, this might be a bad idea;
        MainMenu.Show();
        }

        public void ResetForRematch()
        {
            // If no HeadToHeadMenu is in the stack, every menu is closed before it is shown.
            ResetToMenu<HeadToHeadMenu>();
            HeadToHeadMenu.Show( null , null);
        }

        #endregion

        #region Get Methods
        public T GetMenu<T>() where T : Menu<T>
        {
            // Searches from top to bottom for an exact type match and returns null if that type is
            // not open.
            foreach (var menu in menuStack)
            {
                if (menu.GetType() == typeof(T))
                    return menu as T;
            }
            return null;
        }

        public Menu GetTopMenu()
        {
            // Throws on an empty stack.
            return menuStack.Peek();
        }

        #endregion

        void Update()
        {
            // Escape is ignored while a transition plays; otherwise a current FTUEController
            // lesson takes the press before the top menu does.
            if (Input.GetKeyDown(KeyCode.Escape) && menuStack.Count > 0 && !m_MenuAnimator.IsPlaying)
            {
                if (FTUEController.Instance.GetCurrentLesson() == null)
                {
                    menuStack.Peek().OnBackPressed();
                }
                else
                {
                    FTUEController.Instance.DismissCurrent();
                }
            }

            // The reset shortcut is the editor's only; on a device R is an ordinary key.
            if (Application.isEditor && Input.GetKeyDown(KeyCode.R))
            {
                ResetToMainMenu();
            }

            // Queued transitions advance here, one step per frame with scaled delta time.
            m_MenuAnimator?.Update(Time.deltaTime);

        }


        /// <summary>
        /// Changes only the top menu's alpha; input and active state stay as they are.
        /// </summary>
        public void TempShow()
        {
            menuStack.Peek().canvasGroup.alpha = 1f;
        }
        public void TempHide()
        {
            menuStack.Peek().canvasGroup.alpha = 0f;
        }
        

        internal void ToggleTimeWarning(bool v ) 
        {
            // Does nothing unless a GameplayMenu is somewhere in the stack.
            GameplayMenu gameplayMenu = Instance.GetMenu<GameplayMenu>();

            if( gameplayMenu != null )
            {
                gameplayMenu.ToggleTimeWarning( v );
            }
        }

    }
}
