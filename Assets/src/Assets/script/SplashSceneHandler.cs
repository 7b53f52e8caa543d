/*
 * Satisfies the scene interfaces for the splash scene; every method is empty.
 */
using UnityEngine;

public class SplashSceneHandler : MonoBehaviour, IGameScene, IHandlerBase {
	public void OnEnterScene(object packIdx) {
	}
	public void OnLeaveScene() {
	}
	public void DoDataExchange() {
	}
	void OnEscape() {
	}
}
