/*
 * Forwards any trigger contact on this collider to HandsAnimator's haptic pulse, for the left or
 * right hand as configured.
 */
using UnityEngine;

namespace BRITENEX.App.Avatars
{
public class HandCollider : MonoBehaviour 
{
	[SerializeField] private HandsAnimator _handsAnimator;
	[SerializeField] private bool _isLeftHand;

	private void OnTriggerEnter(Collider other)
	{
		if (_isLeftHand) _handsAnimator.LeftHaptic();
		else _handsAnimator.RightHaptic();
	}
}
}
