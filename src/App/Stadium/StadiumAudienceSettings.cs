/*
 * A scene component that exposes one prefab reference assigned in the inspector and has no logic
 * of its own.
 */
using UnityEngine;

namespace App.Stadium
{
	public class StadiumAudienceSettings : MonoBehaviour
	{
		[SerializeField]
		public GameObject audiencePrefab;
	}
}
