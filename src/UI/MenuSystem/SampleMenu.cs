using UnityEngine;
using UnityEngine.UI;

namespace Battleship.UI.MenuSystem
{
    /// <summary>
    /// Demo menu showing the color and number passed to Show.
    /// </summary>
    public class SampleMenu : Menu<SampleMenu>
    {
        public class SampleArgs 
        {
            public Color color;
            public int number;
        }

        private SampleArgs m_MenuArgs = new SampleArgs();
        [SerializeField]
        private Image m_Background = null;
        [SerializeField]
        private Text m_Label = null;
        

        public static void Show(SampleArgs args = null)
        {
            // Args are set and Setup is called again after Open, so the label reflects the new
            // args. With none the previous args are kept.
            Open();
            Instance.m_MenuArgs = args ?? Instance.m_MenuArgs;
            Instance.Setup();
            Instance.isReadyToShow = true;
        }

        protected override void Setup()
        {
            Instance.m_Background.color = m_MenuArgs.color;
            Instance.m_Label.text = "Got random number: " + m_MenuArgs.number.ToString() + "\n and random color: " + m_MenuArgs.color.ToString();
        }

        public static void Hide()
        {
            Instance.isReadyToShow = false;
            Close();
        }

        
        
    }
}
