/*
 * Turns an object toward the main camera every frame while it is visible, using ParticleRenderMode
 * only to pick one of four facing styles; rotY180 flips the result half a turn about Y.
 */
using UnityEngine;

public class BillboardFaceCam : MonoBehaviour {
	public bool rotY180 = false;
	public ParticleRenderMode faceCameraMode = ParticleRenderMode.SortedBillboard;
	/// <summary>
	/// The quaternion (0,1,0,0) is a 180-degree rotation about the Y axis.
	/// </summary>
	private static Quaternion rotY180Quat = new Quaternion(0, 1, 0, 0);
	
	void LateUpdate () {
		adjustTransform(Camera.main.transform);
	}
	
	/// <summary>
	/// Toggling enabled on visibility stops LateUpdate from running while no camera renders the
	/// object.
	/// </summary>
	void OnBecameVisible() {
		enabled = true;
	}
	
	void OnBecameInvisible() {
		enabled = false;
	}
	
	void adjustTransform(Transform cameraTransfrom) {
		switch (faceCameraMode) {
		case ParticleRenderMode.Billboard :
			// Without rotY180, forward points from the camera toward the object; with it, forward
			// points toward the camera.
			if (rotY180) {
				transform.rotation = Quaternion.LookRotation((cameraTransfrom.transform.position - transform.position).normalized, cameraTransfrom.up);
			}
			else {
				transform.rotation = Quaternion.LookRotation((transform.position - cameraTransfrom.transform.position).normalized, cameraTransfrom.up);
			}
			break;
		case ParticleRenderMode.SortedBillboard :
			if (rotY180) {
				transform.rotation = cameraTransfrom.rotation * rotY180Quat;
			}
			else {
				transform.rotation = cameraTransfrom.rotation;
			}
			break;
		case ParticleRenderMode.HorizontalBillboard :
			transform.eulerAngles = new Vector3() {
				y = rotY180 ? cameraTransfrom.eulerAngles.y+180 : cameraTransfrom.eulerAngles.y,
				x = 90,
				z = 0
			};
			break;
		case ParticleRenderMode.VerticalBillboard :
			transform.eulerAngles = new Vector3() {
				y = rotY180 ? cameraTransfrom.eulerAngles.y+180 : cameraTransfrom.eulerAngles.y,
				x = 0,
				z = 0
			};
			break;
		}
	}
}
