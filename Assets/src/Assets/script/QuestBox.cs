/*
 * Shows one quest as a list entry. Init binds the entry to a quest by its index in the data's
 * quest array and draws its cleared or uncleared state. UpdateBox redraws the entry after a clear
 * and refreshes the scene's cleared counter.
 */
using UnityEngine;

public class QuestBox : BMRecycler {
    [SerializeField]
    private tk2dSprite background;
    [SerializeField]
    private TMPro.TextMeshPro title, content;
    [SerializeField]
    private GameObject check;
    private Data.Quest quest;
    public void Init(int idx) {
        this.quest = DataContainer<Data.Root>.Data.quests[idx];
        if (quest.record.isClear) {
            background.spriteName = string.Format("img_quest_open");
            check.SetActive(true);
        } else {
            background.spriteName = string.Format("img_quest_off");
            check.SetActive(false);
        }
        title.text = quest.name;
        content.text = quest.content;
        // Hidden quests show "?" until they are cleared; UpdateBox restores the real text once the
        // record is clear.
        if (!quest.record.isClear) {
            if (quest.isHidden) {
                content.text = "?";
            }
        }
    }

    public void UpdateBox() {
        if (quest.record.isClear) {
            background.spriteName = string.Format("img_quest_open");
            check.SetActive(true);
        } else {
            background.spriteName = string.Format("img_quest_off");
            check.SetActive(false);
        }

        if (quest.record.isClear && quest.isHidden) {
            content.text = quest.content;
        }

        // Needs QuestSceneHandler.Instance to be set, since every box update rewrites the counter.
        QuestSceneHandler.Instance.UpdateAchieveTxt();
    }
}
