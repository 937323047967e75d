/*
 * Shows one stage button in a level list. Refresh stores the stage index, shows its number or a
 * lock, and lights one star per earned rating. A click passes that index to m_click_action.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace CylaNo
{
public class PanelLevel : MonoBehaviour
{
int m_stage_id = -1;

public Action<int> m_click_action;
public Text m_text_stage;
public Image m_image_locked;
public Image m_image_unlocked;
public GameObject m_unable_level;
public GameObject[] m_stars;


public void Refresh(int stage)
{
	m_stage_id = stage;

	bool state = IsLocked();
	int star = GameData.Get().NumOfStageRating(m_stage_id);

	m_text_stage.text = (m_stage_id + 1).ToString();

	m_unable_level.gameObject.SetActive(state);
	m_image_locked.gameObject.SetActive(state);
	m_image_unlocked.gameObject.SetActive(!state);
	m_text_stage.gameObject.SetActive(!state);

	for(int i = 0; i < m_stars.Length; ++i)
	{
		m_stars[i].SetActive(i < star);
	}
}


/// <summary>
/// A stage is open if it has a rating, is first in its chapter, or the stage before it has a
/// rating. With 20 stages per chapter, for example, index 20 is always open.
/// </summary>
bool IsLocked()
{
	// 기록이 있다면
	if(0 < GameData.Get().StageRatings()[m_stage_id])
		return false;

	// 첫 판이라면
	if(0 == m_stage_id % Setting.m_chapter_stage_num)
		return false;

	// 이전 스테이지에 기록이 존재한다면
	if(0 < GameData.Get().StageRatings()[m_stage_id - 1])
		return false;

	return true;
}


public void OnClick()
{
	if(null != m_click_action)
	{
		m_click_action.Invoke(m_stage_id);
	}
}
}
}
