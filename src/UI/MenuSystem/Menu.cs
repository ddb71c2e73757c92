using UnityEngine;
using UnityEngine.UI;
using MGS;
using MGS.Debugging;

namespace Battleship.UI.MenuSystem
{
    /// The abstract class to be inherited from (instead of MonoBehaviour) to create new menus.
    /// By inheriting from this class, you can specify your menu class as a generic type,
    ///   which allows you to use the Menu<T> static methods (e.g. Menu<T>.Open())
    /// Requirements: a Canvas Group component attached to this GameObject.
    public abstract class Menu<T> : Menu where T : Menu<T>
    {
        /// <summary>
        /// One live instance per menu type; Awake sets it and OnDestroy clears it, so it is null
        /// again after a destroying close.
        /// </summary>
        public static T Instance { get; private set; }

        /// Initializes the Instance.
        protected virtual void Awake() { Instance = (T)this; }

        protected virtual void OnDestroy() { Instance = null; }

        /// Opens the menu, creating its instance if needed
        protected static void Open(Args args = null, MenuAnimator.EAnimation overrideAnimation = MenuAnimator.EAnimation.NoOverride, bool startDisabled = false)
        {
            // create a new instance if we don't already have one
            if (Instance == null)
            {
                // Instantiate runs Awake, which sets Instance before the scaler lookup below.
                MenuManager.Instance.CreateInstance<T>();

                // Setup the Canvas Scaler to match the current device aspect ratio
                var canvasScaler = Instance.GetComponent<CanvasScaler>();

                float screenAspect = (float)Screen.width / Screen.height;
                float targetAspect = canvasScaler.referenceResolution.x / canvasScaler.referenceResolution.y;

                // Screens wider than the reference match on height, narrower ones on width, so the
                // reference layout always fits inside the screen.
                if (screenAspect > targetAspect)
                    canvasScaler.matchWidthOrHeight = 1;
                else
                    canvasScaler.matchWidthOrHeight = 0;

                canvasScaler.enabled = true;
            }
            else
            {
                Instance.gameObject.SetActive(true);
            }

            if (startDisabled)
            {
                // The menu still goes on the stack and gets Setup while inactive; something else
                // must activate it later.
                Instance.gameObject.SetActive(false);
            }

            // isReadyToShow is false only while Setup runs, so other code can tell a half-built
            // menu.
            Instance.isReadyToShow = false;

            // register with the menu manager
            MenuManager.Instance.OpenMenu(Instance, overrideAnimation);

            // Args are stored after OpenMenu, so Setup sees the new args but anything run inside
            // OpenMenu still sees the previous ones.
            Instance.m_BaseArgs = args;

            Instance.Setup();

            Instance.isReadyToShow = true;
        }

        /// Closes the menu
        protected static void Close(MenuAnimator.EAnimation overrideAnimation = MenuAnimator.EAnimation.NoOverride)
        {
            // Closing an unopened menu logs an error and does nothing.
            if (Instance == null)
            {
                M.LogErrorF("UI.Menu", "Trying to close menu {0} but Instance is null", typeof(T));
                return;
            }

            MenuManager.Instance.CloseMenu(Instance, overrideAnimation);
        }

        protected static void SetReadyToShow(bool state)
        {
            if (Instance != null)
            {
                Instance.isReadyToShow = state;
            }
        }

        public override void OnBackPressed()
        {
            M.LogF("UI.Menu", "OnBackPressed in {0}", typeof(T));
            Close();
        }
    }

    // inherit from this base class to create a menu. don't use this class directly!
    public abstract class Menu : MonoBehaviour
    {
        #region Inspector Variables
        [Header("Animation Components")]
        public CanvasGroup canvasGroup;
        public RectTransform contentRectTransform;
        public GraphicRaycaster graphicRaycaster;

        [Tooltip("Transition animation to play when showing")]
        public MenuAnimator.EAnimation showAnimation;
        [Tooltip("Transition animation to play when hiding")]
        public MenuAnimator.EAnimation hideAnimation;

        [HideInInspector]
        public bool isReadyToShow;

        [Header("Transition Settings")]
        [Tooltip("Enable/Disable user input while a screen transition is playing")]
        public bool clickShieldDuringTransition = true;
        
        [Header("Menu Persistence")]
        [Tooltip("Destroy the Game Object when menu is closed (reduces memory usage)")]
        public bool DestroyWhenClosed = true;
        [Tooltip("Disable menus that are under this one in the stack")]
        public bool DisableMenusUnderneath = true;

        #endregion

        #region Variables

        protected bool m_IsSetup;

        protected Args m_BaseArgs;

        #endregion

        protected abstract void Setup();

        #region Must Override Methods (NoClosingDown)
        public abstract void OnBackPressed();
        #endregion

        /// <summary>
        /// Unity calls Reset in the editor to fill these fields; a child named "Content" must exist
        /// or the Find call yields null.
        /// </summary>
        protected virtual void Reset()
        {
            canvasGroup = GetComponent<CanvasGroup>();
            contentRectTransform = transform.Find("Content").GetComponent<RectTransform>();
            graphicRaycaster = GetComponent<GraphicRaycaster>();
        }

        /// <summary>
        /// Only toggles interaction; the raycaster and visibility stay as they are.
        /// </summary>
        public void ToggleInput( bool v )
        {
            canvasGroup.interactable = v;
        }
    }
}
