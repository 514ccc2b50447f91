/*
 * Blinks a sibling Text by toggling its enabled flag, so it shows for OnTime seconds and hides for
 * OffTime, starting visible on each enable.
 */
using UnityEngine;
using UnityEngine.UI;

public class BlinkText : MonoBehaviour
{
	public float OnTime = 0.5f;
	public float OffTime = 0.1f;

	private Text text;
	float timer = 0f;
	float targetAlpha;
	float highlightVelo;

	void Awake ()
	{
		text = GetComponent<Text>();
	}
	
	void OnEnable()
	{
		text.enabled = true;

		timer = 0f;
	}

	void Update () 
	{		
		timer += Time.deltaTime;

		if(text.enabled)
		{
			if(timer >= OnTime)
			{
				// Zeroing discards the time that ran past the threshold.
				timer = 0;
				text.enabled = !text.enabled;
			}
		}
		else
		{
			if(timer >= OffTime)
			{
				timer = 0;
				text.enabled = !text.enabled;
			}
		}
	}
}
