/*
 * A floating score number built from a cloned template label. Init clones the template and caches
 * its label and tweens. SetNumber colours the label, places it and replays the tweens, and IsEnd
 * reports when the alpha tween's duration has passed. SetFree hides it for reuse. Because this is
 * a struct, startTime set by SetNumber is kept only in the copy it was called on.
 */
using System;
using UnityEngine;

internal struct ShowingNumberEffect
{
	private UILabel label;

	private TweenAlpha tweenAlpha;

	private TweenPosition tweenPos;

	private TweenScale tweenScale;

	private Transform trans;

	private long startTime;

	public void Init(GameObject numInstance)
	{
		GameObject clone = UnityEngine.Object.Instantiate<GameObject>(numInstance);
		this.trans = clone.transform;
		this.trans.parent = numInstance.transform.parent;
		this.trans.localScale = numInstance.transform.localScale;
		this.label = this.trans.GetComponent<UILabel>();
		this.tweenAlpha = this.trans.GetComponent<TweenAlpha>();
		this.tweenPos = this.trans.GetComponent<TweenPosition>();
		this.tweenScale = this.trans.GetComponent<TweenScale>();
	}

	public void SetNumber(int num, int x, int y, TBlockColor color)
	{
		// Colours without a case keep the label's previous colour.
		switch (color)
		{
		case TBlockColor.Purple:
			this.label.color = new Color(0.9009804f, 0.23039216f, 0.877451f);
			break;
		case TBlockColor.Green:
			this.label.color = new Color(0.07745098f, 0.92882353f, 0.29705882f);
			break;
		case TBlockColor.Blue:
			this.label.color = new Color(0.061764706f, 0.42078432f, 0.9519608f);
			break;
		case TBlockColor.Yellow:
			this.label.color = new Color(0.9529412f, 0.8901961f, 0.26666668f);
			break;
		case TBlockColor.Red:
			this.label.color = new Color(0.9019608f, 0.22352941f, 0.30588236f);
			break;
		case TBlockColor.Cyan:
			this.label.color = new Color(0.16078432f, 0.8156863f, 0.8235294f);
			break;
		case TBlockColor.NotInUse:
			this.label.color = new Color(0.9372549f, 0.57254905f, 0.12549019f);
			break;
		case TBlockColor.WenXiang:
		case TBlockColor.Bee:
			this.label.color = new Color(0.39f, 0.39f, 0.39f);
			break;
		case TBlockColor.None:
		case TBlockColor.Gift1:
		case TBlockColor.Gift2:
			this.label.color = new Color(1f, 1f, 1f);
			break;
		}
		this.trans.gameObject.SetActive(true);
		// The tween lifts the number by 30 units; for example, y=100 moves it from (x,-100) to
		// (x,-70).
		this.tweenPos.from = new Vector3((float)x, -(float)y);
		this.tweenPos.to = new Vector3((float)x, -(float)(y - 30));
		this.tweenPos.ResetToBeginning();
		this.tweenAlpha.ResetToBeginning();
		this.tweenScale.ResetToBeginning();
		this.tweenPos.Play(true);
		this.tweenAlpha.Play(true);
		this.tweenScale.Play(true);
		this.label.text = num + string.Empty;
		this.trans.localPosition = new Vector3((float)x, -(float)y, -120f);
		// Start time for IsEnd, taken after the tweens restart.
		this.startTime = Timer.millisecondNow();
	}

	public void SetFree()
	{
		this.trans.gameObject.SetActive(false);
		// Resets the size to 28, so a size set by SetFontSize does not carry over to the next use.
		this.label.fontSize = 28;
	}

	public bool IsEnd()
	{
		// With an alpha duration of 0.8 s, the effect ends once more than 800 ms have passed since
		// SetNumber.
		return (float)(Timer.millisecondNow() - this.startTime) > this.tweenAlpha.duration * 1000f;
	}

	public void SetFontSize(int size)
	{
		this.label.fontSize = size;
	}
}
