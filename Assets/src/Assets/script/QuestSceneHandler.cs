/*
 * Drives the quest list scene. On entry it lays out one pooled QuestBox per quest in a scrollable
 * area, sizes that area to the list and to any ad banner, and shows the cleared/total counter,
 * which QuestBox updates also rewrite. Leaving the scene turns the currency counter overlay back
 * on. The back button returns to the main scene unless a quest overlay is open.
 */
using System.Collections.Generic;
using UnityEngine;

public class QuestSceneHandler : MonoBehaviour, IGameScene, IHandlerBase {
    public static QuestSceneHandler Instance = null;

	[SerializeField]
	private tk2dCamera cam;
	[SerializeField]
	private tk2dUIScrollableArea scrollArea;
	[SerializeField]
	private float btnX;
	[SerializeField]
	private float btnStartY, btnGapY;
    [SerializeField]
    private TMPro.TextMeshPro achieveTxt;

	/// <summary>
	/// Filled from the pool on the first entry and reused afterwards, so later entries index it by
	/// quest number and rely on the quest count not growing.
	/// </summary>
	private List<QuestBox> buttons = new List<QuestBox>();

	private void Awake() {
        Instance = GetComponent<QuestSceneHandler>();
	}

	#region IGameScene implementation

	public void OnEnterScene(object param) {
		if (!BMSoundHelper.IsPlaying("1_main_bgm"))
			BMSoundHelper.PlayBGM("1_main_bgm");
        CurrencyCounterOverlayHandler.SetActive(false);
        {   // Create Buttons
            var cnt = DataContainer<Data.Root>.Data.quests.Length;
            QuestBox btn;
            // Content length allows two extra gaps plus a fixed margin. Example: 40 quests with a
            // gap of 1.5 and a start of 2 give 1.5 × 42 + 2 + 2.5 = 67.5.
            var length = btnGapY * (cnt+2) + btnStartY + 2.5f;
            var createButtons = buttons.Count == 0;
            for (int i = 0; i < cnt; ++i) {
                if (createButtons) {
                    btn = BMPool.GetItem<QuestBox>("QuestBox", scrollArea.contentContainer.transform);
                    buttons.Add(btn);
                } else {
                    btn = buttons[i];
                }
                btn.Init(i);
                // Boxes stack downward from btnStartY, one gap per index.
                btn.transform.localPosition = new Vector3(btnX, btnStartY - btnGapY * i, -2f);
            }
            // The visible length is the camera's screen height plus the area's own vertical
            // offset.
            scrollArea.VisibleAreaLength = cam.ScreenExtents.height + scrollArea.transform.localPosition.y;
            scrollArea.ContentLength = length;

            if (BannerAnchor.BannerActive) {
                float bannerHeightInPixel = AdManager.GetBannerHeightInPixel();
                float bannerHeightInWorld = BMCommon.BMTool.ConvertPixelToWorldLength(cam.ScreenCamera, bannerHeightInPixel);
                // Adjust scroll-able area to banner (if exists)
                scrollArea.VisibleAreaLength -= bannerHeightInWorld;
            }
        }
        UpdateAchieveTxt();
        // Entering the scene shows every clear, so the flag for clears made since the last visit
        // is reset.
        CCQuest.NewClearedHere = false;
    }
	public void OnLeaveScene() {
        CurrencyCounterOverlayHandler.SetActive(true);
	}
	public void DoDataExchange() {
	}
	#endregion

	void OnEscape() {
		Scene.ChangeTo("MainScene", null);
	}

	void OnClickBackButton() {
        // Back is ignored while a quest overlay is open.
        if (QuestOverlay.isShowing) {
            return;
        }
		BMSoundHelper.Play("16_button_tap_all");
		OnEscape();
	}

    public void UpdateAchieveTxt() {
        achieveTxt.text = CCQuest.ClearedNum().ToString() + "/" + DataContainer<Data.Root>.Data.quests.Length.ToString();
    }
}
