/*
 * One top-anchored window with four boards: achievement, mission, notice and map notice. Each Pop
 * method shows the window, makes its own board the only active one and fills that board's Content
 * label. Whichever call comes last decides what is shown.
 */
using UnityEngine;

public class UIInGameNotice : UIWindow {//游戏内文字提示
	
	UILabel m_missionTitleLabel;
	Transform m_missionBoard;
	Transform m_achivementBoard;
	Transform m_noticeBoard;
	Transform m_noticeMap;
    Transform m_showEffect;
	
	public override UIWindowManager.Anchor GetDefaultAnchor()
	{
		return UIWindowManager.Anchor.Top;
	}
	
	
	public override void OnCreate ()
	{
		base.OnCreate ();
		m_missionBoard = GetChildComponent<Transform>("MissionBoard");
		m_achivementBoard = GetChildComponent<Transform>("AchivementBoard");
		m_noticeBoard = GetChildComponent<Transform>("NoticeBoard");
		m_noticeMap = GetChildComponent<Transform>("NoticeMap");
		m_missionTitleLabel = GetChildComponent<UILabel>("MissionTitle");
        m_showEffect= GetChildComponent<Transform>("ArchivmentUIShowEffect");
	}
	
	public void PopArchivement(ArchivementData data)
	{
        ShowWindow();
		m_achivementBoard.gameObject.SetActive(true);
		m_missionBoard.gameObject.SetActive(false);
		m_noticeBoard.gameObject.SetActive(false);
		m_noticeMap.gameObject.SetActive(false);
		var label = m_achivementBoard.FindComponent<UILabel>("Content");
		if(data.type == ArchivementType.Normal)
		{
			// The text key is "Archivement" plus the id as an int, and the target at
			// currentProgress goes into the format; currentProgress must be a valid index into
			// targets.
			label.text = string.Format(Localization.Get("Archivement" + TypeExtend.ToInt(data.id)), data.targets[data.currentProgress]);
		}
		else
		{
			label.text = string.Format(Localization.Get("Archivement" + TypeExtend.ToInt(data.id)), data.targets[data.currentProgress]);
		}
	}
	
	public void PopMission()
	{
        ShowWindow();
		m_achivementBoard.gameObject.SetActive(false);
		m_missionBoard.gameObject.SetActive(true);
		m_noticeBoard.gameObject.SetActive(false);
		m_noticeMap.gameObject.SetActive(false);
		// The title comes from MissionManager's current mission, and the content is the fixed
		// mission-complete text.
		m_missionTitleLabel.text = MissionManager.Instance.GetCurMissionTitle();
		var label = m_missionBoard.FindComponent<UILabel>("Content");
		label.text = Localization.Get("TxtMissionCompelete");
	}
	
	public void PopNotice(string str)
	{
        ShowWindow();
		m_achivementBoard.gameObject.SetActive(false);
		m_missionBoard.gameObject.SetActive(false);
		m_noticeBoard.gameObject.SetActive(true);
		m_noticeMap.gameObject.SetActive(false);
		var label = m_noticeBoard.FindComponent<UILabel>("Content");
		// The string is shown exactly as given, with no localization.
		label.text = str;
	}
	
	public void PopNoticeInMap(string str)
	{
		m_achivementBoard.gameObject.SetActive(false);
		m_missionBoard.gameObject.SetActive(false);
		m_noticeBoard.gameObject.SetActive(false);
		m_noticeMap.gameObject.SetActive(true);
		var label = m_noticeMap.FindComponent<UILabel>("Content");
		label.text = str;
        // Unlike the other Pop methods, this one shows the window only after the board is set.
        ShowWindow();
	}
}
