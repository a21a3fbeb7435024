/*
 * Drop target of a card container; on Start it finds the parent USDynamicContainer and the
 * Animator on its DropZonePulser child.
 */
using UnityEngine;

public class USDropZone : MonoBehaviour
{
		public USDynamicContainer dc;
		private Animator anim;
		private GameObject dropZonePulser;

		void Start ()
		{
				dc = this.gameObject.GetComponentInParent<USDynamicContainer> ();


				dropZonePulser = transform.Find ("DropZonePulser").gameObject;
				anim = dropZonePulser.GetComponent<Animator> ();
		}


		public void StartPulse ()
		{
		}

		public void StopPulse ()
		{
		}

}
