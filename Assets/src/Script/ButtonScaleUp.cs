/*
 * Pops a tk2d UI item up in scale while it is pressed and eases it back on release, using HOTween.
 * Awake stores the starting scale, OnEnable subscribes the press handlers and restores that scale,
 * and OnDisable unsubscribes them.
 */
using Holoville.HOTween;
using UnityEngine;

public class ButtonScaleUp : tk2dUIBaseItemControl {
	Vector3 onOrgScale;

	public Vector3 	onUpScale = new Vector3(1.1f,1.1f,1.1f);
	public float	tweenDuration = 0.1f;

	Vector3	tweenTargetScale = Vector3.one;
                
	void Awake() {
		onOrgScale = transform.localScale ;
	}

	void OnEnable() {
		if (uiItem) {
			uiItem.OnDown += ButtonDown;
			uiItem.OnUp += ButtonUp;
		}

		transform.localScale = onOrgScale ;
 	}

 	void OnDisable() {
 		if (uiItem) {
 			uiItem.OnDown -= ButtonDown;
 			uiItem.OnUp -= ButtonUp;
 		}
 	}

 	void ButtonDown() {
		transform.localScale = onOrgScale ;
		tweenTargetScale = onUpScale;
		TweenButton();
	}

 	void ButtonUp() {
		tweenTargetScale = onOrgScale;
		TweenButton();
	}
                
	void TweenButton() {
		// The tween is keyed by the GameObject's name and tweens uiItem's transform toward the
		// chosen target.
		TweenParms parms = new TweenParms().Prop("localScale", tweenTargetScale ).Id(gameObject.name).Ease(EaseType.Linear, 1.2f, 0.15f);
		HOTween.To(uiItem.transform, tweenDuration, parms);
	}

}
