/*
 * Sets its panel's depth to the value the caller gives, then shows the window.
 */
using UnityEngine;

public class UIMask : UIWindow {
	
	private UIPanel m_maskPanel;
	public override void OnCreate ()
	{
		base.OnCreate();
		m_maskPanel = mUIObject.GetComponent<UIPanel>();
	}
	
	public void ShowMask(int depth)
	{
		m_maskPanel.depth = depth;
		ShowWindow();
	}
}
