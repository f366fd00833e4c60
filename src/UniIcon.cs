/*
 * Shows one of five optional sprites, chosen by the prefix of a single icon string, and uses the
 * rest of the string as the sprite name.
 */
using UnityEngine;

public class UniIcon : MonoBehaviour
{
	public string iconString;
	public UISprite uiSingleIcon;
	public UISprite uiBoardIcon;
	public UISprite uiBackgroundIcon;
	public UISprite uiRiddle;
	public UISprite uiActivity;

	public void SetIcon(string str, bool makePixelPerfect = false)
	{
		iconString = str;

		HideIcon(uiSingleIcon);
		HideIcon(uiBoardIcon);
		HideIcon(uiBackgroundIcon);
		HideIcon(uiRiddle);
		HideIcon(uiActivity);

		// Every sprite is hidden first. "UIBoard:Star" then shows only uiBoardIcon, named "Star",
		// and a string with no known prefix leaves all of them hidden.
		ShowIcon(uiSingleIcon, str, "UISingle:", makePixelPerfect);
		ShowIcon(uiBoardIcon, str, "UIBoard:", makePixelPerfect);
		ShowIcon(uiBackgroundIcon, str, "UIBackground:", makePixelPerfect);
		ShowIcon(uiRiddle, str, "UIRiddle:", makePixelPerfect);
		ShowIcon(uiActivity, str, "UIActivity:", makePixelPerfect);
	}

	void HideIcon(UISprite sprite)
	{
		if (sprite != null)
		{
			sprite.gameObject.SetActive(false);
		}
	}

	void ShowIcon(UISprite sprite, string str, string prefix, bool makePixelPerfect)
	{
		// Sprites that are not assigned are skipped.
		if (sprite == null || !str.StartsWith(prefix))
		{
			return;
		}
		sprite.gameObject.SetActive(true);
		sprite.spriteName = str.Substring(prefix.Length);
		if (makePixelPerfect)
		{
			sprite.MakePixelPerfect();
		}
	}
}
