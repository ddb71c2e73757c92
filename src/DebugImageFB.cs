/*
 * Shows the picture sent with the OnGetFBUserPicture event on this object's Image. It listens from
 * Start until OnDestroy; a payload that is not a Sprite clears the image.
 */
using MGS;
using UnityEngine;
using UnityEngine.UI;

public class DebugImageFB : MonoBehaviour 
{
    void Start()
    {
        EventManager.Instance.RegisterListener("OnGetFBUserPicture", _SetFBSprite);
    }

    void OnDestroy()
    {
        EventManager.Instance.UnregisterListener("OnGetFBUserPicture", _SetFBSprite);
    }

    void _SetFBSprite(object o)
    {
        Sprite sprite = o as Sprite;
        GetComponent<Image>().sprite = sprite;
    }

    void Update () 
	{
		
	}
}
