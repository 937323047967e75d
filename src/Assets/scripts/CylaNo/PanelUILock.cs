using UnityEngine;

namespace CylaNo
{
    // 화면 전체를 덮어 입력을 막는 패널. 패널들은 클릭 전에 IsActived() 를 확인한다.
    public class PanelUILock : MonoBehaviour
    {
        static PanelUILock ms_instance = null;

        // 씬(패널)이 생기기 전에 불려도 상태는 남긴다.
        static bool ms_actived = false;

        // コンストラクタ
        public PanelUILock()
        {
            PanelUILock.ms_instance = this;
        }

        // 初期化
        private void Awake()
        {
            this.gameObject.SetActive(PanelUILock.ms_actived);
        }

        public static void SetActive(bool active)
        {
            PanelUILock.ms_actived = active;

            if (null != PanelUILock.ms_instance) {
                PanelUILock.ms_instance.gameObject.SetActive(active);
            }
        }

        public static bool IsActived()
        {
            return PanelUILock.ms_actived;
        }
    }
}
