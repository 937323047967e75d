using System;
using UnityEngine;
using UnityEngine.UI;


namespace CylaNo
{
public class PanelInitialize : MonoBehaviour
{
static PanelInitialize ms_instance;

public UnityEngine.Events.UnityEvent m_event_initialize;

public Camera m_ui_camera_bg;
public ParticleSystem m_ui_vfx_bg;

public GameObject m_panel_letterbox = null;
public RectTransform[] m_safe_area_tm = null;
public RectTransform[] m_safe_area_tm_2 = null;

public GameObject[] m_android_only;
public GameObject[] m_ios_only;
public GameObject[] m_editor_only;
public GameObject[] m_devbuild_only;


public static PanelInitialize Get(){ return ms_instance; }
public PanelInitialize(){ ms_instance = this; }


public void ActiveBackgroundUI(bool active)
{
	if(true == active)
	{
		m_ui_camera_bg.gameObject.SetActive(true);
		m_ui_vfx_bg.Play();
	}
	else
	{
		m_ui_camera_bg.gameObject.SetActive(false);
		m_ui_vfx_bg.Pause();
	}
}


void Awake()
{
	GameSystem.AddGameEvent("IngameSceneLoaded", OnIngameSceneLoaded);

	// 초기화에 시간이 걸려 호출 시점이 늦춰지는 문제가 발생할 수 있어 조치
	PanelUILock.SetActive(true);

	float safe_area_off = 0f;
	Rect safe_area = Screen.safeArea;

	if(safe_area.y > 1f)
	{
		const float target_safe_area_height_ratio = 0.5294118f;
		float cur_aspect = (float)Screen.width / Screen.height;

		if(target_safe_area_height_ratio > cur_aspect)
		{
			safe_area_off = Setting.m_native_screen_height * (safe_area.y / Screen.height);
			safe_area_off *= UIAdjustTM_ScreenAspect.m_target_aspect / cur_aspect;
		}
	}

	if(1f < safe_area_off)
	{
		for(int i = 0; i < m_safe_area_tm.Length; ++i)
		{
			RectTransform rect_tm = m_safe_area_tm[i];
			if(null == rect_tm)
			{
				Debug.LogError("PanelInitialize.Awake : ( null == rect_tm )");
				continue;
			}

			Vector3 pos_tm = rect_tm.anchoredPosition;
			pos_tm.y -= safe_area_off;
			rect_tm.anchoredPosition = pos_tm;
		}

		for(int i = 0; i < m_safe_area_tm_2.Length; ++i)
		{
			RectTransform rect_tm = m_safe_area_tm_2[i];
			if(null == rect_tm)
			{
				Debug.LogError("PanelInitialize.Awake : ( null == rect_tm )");
				continue;
			}

			Vector2 off = rect_tm.offsetMax;
			off.y -= safe_area_off;
			rect_tm.offsetMax = off;
		}
	}

#if !UNITY_EDITOR
	for(int i = 0; i < m_editor_only.Length; ++i)
	{
		m_editor_only[i].SetActive(false);
	}
#endif

#if !DEVELOPMENT_BUILD
	for(int i = 0; i < m_devbuild_only.Length; ++i)
	{
		m_devbuild_only[i].SetActive(false);
	}
#endif

#if !UNITY_IOS
	for(int i = 0; i < m_ios_only.Length; ++i)
	{
		m_ios_only[i].SetActive(false);
	}
#endif
}


void OnDestroy()
{
	GameSystem.RemoveGameEvent("IngameSceneLoaded", OnIngameSceneLoaded);
}


void OnEnable()
{
	ToggleLetterBox();
}


void Update()
{
}


void ToggleLetterBox()
{
	bool visible = false;

	float cur_aspect = (float)Screen.width / Screen.height;

	if(UIAdjustTM_ScreenAspect.m_target_aspect < (cur_aspect - 0.001f))
		visible = true;

	m_panel_letterbox.SetActive(visible);
}


void OnIngameSceneLoaded(UnityEngine.Object param)
{
	PanelUILock.SetActive(false);

	GameSystem.Get().ObjectPool.GetResource(string.Format("Actor/{0}_G", GameData.Get().m_selected_actor.ToString()), -1);

	GameSystem.Get().UILock(0.5f, () =>
	{
		if(null != m_event_initialize)
		{
			m_event_initialize.Invoke();
		}

		GameSystem.Get().EyeCatchFade(true, Setting.m_scene_fade_time, Color.clear);
	});

	BackgroundManager.Get().SetActiveLight(false);
}
}
}
