/*
 * Scene entry point for the level editor: entering the scene reinitialises the editor through
 * EditorControlCenter, and PlayLevel hands the edited level dictionary to the puzzle play scene.
 */
using System.Collections.Generic;
using UnityEngine;

public class LevelEditorSceneHandler : MonoBehaviour, IGameScene
{
    // Singleton
    public static LevelEditorSceneHandler Instance;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = GetComponent<LevelEditorSceneHandler>();
        }
    }

    public void OnEnterScene(object lastScene)
    {
        ResetEditor();
    }

    public void OnLeaveScene()
    {
        
    }

    public void DoDataExchange()
    {
    }

    public void ResetEditor()
    {
        EditorControlCenter.Instance.Initialize();
    }

    public void PlayLevel(Dictionary<string, object> level)
    {
        Scene.ChangeTo("PuzzlePlayScene", level);
    }
}
