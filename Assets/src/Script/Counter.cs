/*
 * Shows an integer on a TextMeshPro label that counts toward a new total while a reusable DOTween
 * sequence plays. Add and Set store the target, the sequence's update callback steps the shown
 * value toward it, and its completion snaps it exactly. Init must run first because it creates the
 * text wrapper.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;

public class Counter : MonoBehaviour
{
	public enum TYPE
	{
		NORMAL,
		SCALE,
	}

	[SerializeField] private TextMeshPro countText;
	[SerializeField] private TYPE animationType;
	[SerializeField] private float		inAniDuration	= 0.3f;
	[SerializeField] private Ease			inAniEaseType	= Ease.InQuad;
	[SerializeField] private float		outAniDuration	= 0.2f;
	[SerializeField] private Ease			outAniEaseType	= Ease.InQuad;

	private TextMeshProWrap<int> txcurrentCount;
	private int currentCount;

	private Sequence	seq;

	public void Init()
	{
		if (txcurrentCount == null)
		{
			txcurrentCount = new TextMeshProWrap<int>(countText, currentCount, string.Empty);
		}
		Set(0, false);
	}

	public void Add(int count)
	{
		currentCount += count;
		StartCountAnimation();
	}

	public void Set(int count, bool isUpdate = false)
	{
		currentCount = count;

		if (isUpdate)
		{
			StartCountAnimation();
		}
		else
		{
			txcurrentCount.Value = currentCount;
		}
	}
	
	protected void StartCountAnimation()
	{
		if (animationType == TYPE.NORMAL) 
		{
			NormalCountAnimation();
		}
		else if (animationType == TYPE.SCALE) 
		{
			ScaleCountAnimation();
		}
		else 
		{
			Debug.LogError("--- wrong animation type");
		}
	}

	protected void NormalCountAnimation()
	{
		if (seq == null)
		{
			seq = DOTween.Sequence();
			// Keeping the sequence alive lets later calls restart it instead of rebuilding it.
			seq.SetAutoKill(false);
			seq.AppendInterval(inAniDuration + outAniDuration);
			seq.OnUpdate(UpdateCountCallback).OnComplete(SafeUpdateCountCallback);

			seq.Play();
		}
		else
		{
			seq.Restart(true);
		}
	}

	protected void ScaleCountAnimation()
	{
		if (seq == null)
		{
			seq = DOTween.Sequence();
			seq.SetAutoKill(false);
			seq.Append(countText.transform.DOScale(1.3f, inAniDuration).SetEase(inAniEaseType));
			seq.Append(countText.transform.DOScale(1f, outAniDuration).SetEase(outAniEaseType));
			seq.OnUpdate(UpdateCountCallback).OnComplete(SafeUpdateCountCallback);

			seq.Play();
		}
		else
		{
			seq.Restart(true);
		}
	}

	private void UpdateCountCallback()
	{
		// start count up
		if (txcurrentCount.Value != currentCount)
		{
			// Each update moves a tenth of the remaining gap; for example, shown 0 with target 50
			// steps by 5.
			float no = (currentCount - txcurrentCount.Value) * 0.1f;
			if (Mathf.Abs(no) < 1 )
			{
				// Gaps under 10 would truncate to 0, so the step becomes 1 or -1; a gap of -4
				// gives -0.4, then -1.
				no = Mathf.Sign(no);
			}
			txcurrentCount.Value += (int)no;
		}
	}

	private void SafeUpdateCountCallback()
	{
		// Ends on the exact target even if the stepping had not reached it.
		txcurrentCount.Value = currentCount;
	}
}
