/*
 * While enabled, steps this object's z rotation by RotationAmount every RotationTime seconds,
 * showing LoadingSprite; disabling zeroes rotation and restores DefaultSprite.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingAnimation : MonoBehaviour 
{
	public Sprite DefaultSprite;
	public Sprite LoadingSprite;

	public float RotationTime;
	public float RotationAmount;

	Image image;

	float timer;

	void Awake ()
	{
		image = GetComponent<Image>();
	}

	void Update () 
	{
		timer += Time.deltaTime;

		if(timer >= RotationTime)
		{
			// Subtracting keeps leftover time, so a 0.12 timer with a RotationTime of 0.1 carries
			// 0.02 into the next step.
			timer -= RotationTime;

			Vector3 rot = transform.localEulerAngles;
			rot.z += RotationAmount;
			transform.localEulerAngles = rot;
		}
	}
	
	void OnEnable()
	{
		timer = 0.0f;

		Vector3 rot = transform.localEulerAngles;
		rot.z = 0;
		transform.localEulerAngles = rot;

		image.sprite = LoadingSprite;
	}

	void OnDisable()
	{
		Vector3 rot = transform.localEulerAngles;
		rot.z = 0;
		transform.localEulerAngles = rot;

		image.sprite = DefaultSprite;
	}
}
