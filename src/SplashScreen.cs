/*
 * Runs the startup sequence: each configured splash fades in, holds, fades out and pauses before
 * the next. After the last splash a loading screen appears while scene index 1 loads in the
 * background, with a progress bar. Control passes between the steps through LeanTween completion
 * callbacks and coroutine waits rather than a loop, and m_CurrentSplash is the shared cursor into
 * m_Splashes. A splash without a sprite is loaded from Resources, using the image variant whose
 * aspect ratio is nearest the screen's. Update only reports load progress, and only after the load
 * has started.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using I2.Loc;
using MGS;
using MGS.Debugging;
using System.Runtime.InteropServices;

namespace Battleship 
{
	public class SplashScreen : MonoBehaviour
	{
		#region Variables
		/// <summary>
		/// Aspect-ratio variants a named splash may exist in, and the suffix is appended to the
		/// resource name; for example, 1.33 suits 4:3 screens and 1.77 suits 16:9.
		/// </summary>
		private static SplashScreenEntry[] s_AvailableSplashes = new SplashScreenEntry[]
		{
			new SplashScreenEntry( "1_33", 1.33f ),
			new SplashScreenEntry( "1_50", 1.50f ),
			new SplashScreenEntry( "1_77", 1.77f ),
			new SplashScreenEntry( "2_05", 2.05f ),
			new SplashScreenEntry("2_16", 2.16f)
		};

		/// <summary>
		/// One splash step: a set sprite is used as is, otherwise name is resolved by _GetSplash;
		/// color fills the background image behind it.
		/// </summary>
		[Serializable]
		private struct SplashStruct
		{
			public Color color;
			public string name;
			public Sprite sprite;
			public bool preserveAspect;
		}

		private struct SplashScreenEntry
		{
			public string suffix;
			public float ratio;

			public SplashScreenEntry(string suffix, float ratio)
			{
				this.suffix = suffix;
				this.ratio = ratio;
			}
		}

		private struct LogoPair
		{
			public string code;
			public Sprite logo;
		}

		/// <summary>
		/// Shown in array order; Start reads index 0, so the array needs at least one entry.
		/// </summary>
		[SerializeField]
		private SplashStruct[] m_Splashes;
		[SerializeField]
		private Image m_SplashBGImage;
		[SerializeField]
		private Image m_SplashImage;
		[SerializeField]
		private Image m_LoadingScreen;
		[SerializeField]
		private string m_LoadingScreenName;
		[SerializeField]
		private Image m_Logo;
		[SerializeField]
		private Slider m_LoadingSlider;
		[SerializeField]
		private TextMeshProUGUI m_FillAmountText;
		[SerializeField]
		private CanvasGroup m_SplashCanvasGroup;

		[SerializeField]
		private float m_SplashIdleTime;
		[SerializeField]
		private float m_SplashTransitionTime;

		/// <summary>
		/// Index into m_Splashes of the splash now showing; only _AdvanceSplash moves it forward.
		/// </summary>
		private int m_CurrentSplash;

		private AsyncOperation m_LoadScene;
		/// <summary>
		/// Becomes true when the loading screen is shown; _OnLoadSceneCompleted copies it into
		/// allowSceneActivation.
		/// </summary>
		private bool m_SplashesFinished;
		#endregion

		private void Start()
		{
			m_CurrentSplash = 0;
			m_LoadingScreen.gameObject.SetActive(false);
			_FadeInSplash();

			// The logo comes from a per-language resource, so code "en" loads
			// Textures/Splash/Logo/en_LOGO; if no such resource exists the sprite is null.
			string language = LocalizationManager.CurrentLanguageCode;
			string path = $"Textures/Splash/Logo/{language}_LOGO";
			Sprite logo = Resources.Load<Sprite>(path);

			m_Logo.sprite = logo;
		}

		private void Update()
		{
			if (m_LoadScene != null)
			{
				float progress = m_LoadScene.progress;
				// Once the load is done, progress is forced to 1 and the operation is dropped, so
				// the bar ends at 100% and later frames stop updating it.
				if (m_LoadScene.isDone)
				{
					progress = 1f;
					m_LoadScene = null;
				}

				m_LoadingSlider.value = progress;
				// The cast truncates, so a progress of 0.899 shows 89%.
				int percent = (int)(progress * 100f);
				m_FillAmountText.text = $"{percent}%";
			}
		}

		#region Loading Methods
		private void _StartSceneLoad()
		{
			m_LoadScene = SceneManager.LoadSceneAsync(1);
			m_LoadScene.allowSceneActivation = false;
			m_LoadScene.completed += _OnLoadSceneCompleted;
		}

		private void _OnLoadSceneCompleted(AsyncOperation obj)
		{
			m_LoadScene.allowSceneActivation = m_SplashesFinished;
		}
		#endregion

		#region Splashes Methods
		/// <summary>
		/// First half of a splash cycle: start from transparent, swap in the current entry, fade to
		/// opaque, then hold through _IdleSplash.
		/// </summary>
		private void _FadeInSplash()
		{
			m_SplashCanvasGroup.alpha = 0f;
			_SetNextSplash();
			_SplashTransition(0f, 1f, m_SplashTransitionTime, _IdleSplash);
		}

		private void _SetNextSplash()
		{
			SplashStruct splash = m_Splashes[m_CurrentSplash];
			Sprite sprite;
			if (splash.sprite != null)
				sprite = splash.sprite;
			else
				sprite = _GetSplash(splash.name);

			m_SplashImage.sprite = sprite;
			m_SplashBGImage.color = splash.color;
			m_SplashImage.preserveAspect = splash.preserveAspect;
		}

		/// <summary>
		/// Picks the nearest ratio. For 1920x1080 the ratio is about 1.778, which is closest to
		/// 1.77 (distance about 0.008), so the path becomes Textures/Splash/{name}1_77. Ties keep
		/// the earlier entry because the comparison is strict.
		/// </summary>
		private Sprite _GetSplash( string name )
		{
			float ratio = (float)Screen.width / Screen.height;
			int closest = -1;
			float difference = float.PositiveInfinity;
			for (int i = 0; i < s_AvailableSplashes.Length; i++)
			{
				float distance = Mathf.Abs( ratio - s_AvailableSplashes[i].ratio );
				if( distance < difference )
				{
					difference = distance;
					closest = i;
				}
			}

			// Still -1 only when no distance beat infinity; for example, a zero screen height
			// gives an infinite or NaN ratio, and the first entry is used then.
			if( closest < 0 )
			{
				closest = 0;
			}

			string suffix = s_AvailableSplashes[closest].suffix;

			string path = $"Textures/Splash/{name}{suffix}";
			Sprite sprite = Resources.Load<Sprite>(path);
			// A missing variant falls back to the 1_77 image of the same name, which may also be
			// null.
			if (sprite == null)
			{
				path = $"Textures/Splash/{name}{_GetDefaultResolution()}";
				sprite = Resources.Load<Sprite>(path);
			}

			return sprite;
		}

		private string _GetResolution()
		{
			float fRatio = (float)Screen.width / Screen.height;
			// Integer division yields the whole part, so 1920 / 1080 gives 1.
			int ratio = Screen.width / Screen.height;
			// Takes two digits after "0." of the fractional part, so 1.777 gives "1_77"; nothing
			// calls this method.
			string resolutionSuffix = (fRatio - ratio).ToString("N3").Substring( 2, 2 );
			
			return ratio + "_" + resolutionSuffix;
		}

		private string _GetDefaultResolution()
		{
			return "1_77";
		}

		private void _IdleSplash()
		{
			StartCoroutine(_WaitRoutine(m_SplashIdleTime, _AdvanceSplash));
		}

		/// <summary>
		/// The cursor moves first, so reaching the count ends the cycle and the last splash stays
		/// at full alpha behind the loading screen.
		/// </summary>
		private void _AdvanceSplash()
		{
			m_CurrentSplash++;
			if( m_CurrentSplash < m_Splashes.Length )
			{
				_FadeOutSplash();
			}
			else
			{
				_AfterAllSplashes();
			}
		}

		/// <summary>
		/// The loading screen goes up before the load starts, so m_SplashesFinished is already true
		/// when activation is allowed.
		/// </summary>
		private void _AfterAllSplashes()
		{
			_ShowLoadingScreen();
			_StartSceneLoad();
			m_LoadScene.allowSceneActivation = true;
		}

		private void _ShowLoadingScreen()
		{
			m_LoadingScreen.gameObject.SetActive(true);
			Sprite sprite = _GetSplash(m_LoadingScreenName);
			m_LoadingScreen.sprite = sprite;
			m_SplashesFinished = true;
		}

		private void _FadeOutSplash()
		{
			m_SplashCanvasGroup.alpha = 1f;
			_SplashTransition( 1f, 0f, m_SplashTransitionTime, _WaitBeforeNextSplash );
		}

		/// <summary>
		/// Keeps the group fully transparent for a fixed 0.5 s gap before the next splash fades in.
		/// </summary>
		private void _WaitBeforeNextSplash()
		{
			m_SplashCanvasGroup.alpha = 0f;
			StartCoroutine( _WaitRoutine(0.5f, _FadeInSplash) );
		}

		/// <summary>
		/// Tweens alpha on the canvas group's GameObject. The completion handler writes the exact
		/// end value before calling back, so the chain continues from exactly 0 or 1.
		/// </summary>
		private void _SplashTransition( float from, float to, float time, Action callback )
		{
			LeanTween.value(m_SplashCanvasGroup.gameObject, from, to, time)
				.setOnUpdate(_SplashTransitionUpdate)
				.setOnComplete(() => { m_SplashCanvasGroup.alpha = to; callback?.Invoke(); });
		}

		private void _SplashTransitionUpdate( float alpha )
		{
			m_SplashCanvasGroup.alpha = alpha;
		}

		/// <summary>
		/// Waits in scaled time, then runs callback; every caller here passes a non-null callback.
		/// </summary>
		private IEnumerator _WaitRoutine( float time, Action callback )
		{
			yield return new WaitForSeconds(time);
			callback();
		}
		#endregion
	}
}
