/*
 * Places its own GameObject at the `Previous` transform's pose, the `Next` transform's pose, or a
 * blend of the two, chosen by `Alpha`.
 */
using UnityEngine;

namespace LyricSpeaker.Motions.Excite
{
	class MotionBlender : MonoBehaviour
	{
		public MotionBlender() { }

		public Transform Previous { get; set; }
		public Transform Next { get; set; }
		public float Alpha { get; set; }

		void Update()
		{
			if (Alpha <= 0)
			{
				if (Previous != null)
				{
					gameObject.transform.position = Previous.position;
					gameObject.transform.rotation = Previous.rotation;
				}
			}
			else if (Alpha >= 1)
			{
				if (Next != null)
				{
					gameObject.transform.position = Next.position;
					gameObject.transform.rotation = Next.rotation;
				}
			}
			else
			{
				if (Previous != null && Next != null)
				{
					// Position is interpolated linearly and rotation spherically. At `Alpha` 0.25
					// the pose is a quarter of the way toward `Next`. If either transform is
					// missing, the pose is left unchanged.
					gameObject.transform.position = Vector3.Lerp(Previous.position, Next.position, Alpha);
					gameObject.transform.rotation = Quaternion.Slerp(Previous.rotation, Next.rotation, Alpha);
				}
			}
		}
	}
}
