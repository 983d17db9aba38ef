/*
 * Converts between station-view and world or screen coordinates as if the main camera were posed
 * at cameraTransform. The main camera's projection settings are still used.
 */
using System;
using UnityEngine;

[Serializable]
public class StationCameraConfiguration {
	public Transform cameraTransform;

	public Vector3 StationViewportToWorldPoint(Vector2 viewportPos, Vector3 depthPos) {
		var mainCamera = Game.Instance.cameraManager.mainCamera;
		var tempPos = mainCamera.transform.position;
		var tempRot = mainCamera.transform.rotation;
		// Moves the main camera to the station pose only for this computation and restores its
		// pose before returning.
		mainCamera.transform.SetPositionAndRotation(cameraTransform.position, cameraTransform.rotation);

		// The depth of depthPos in camera space becomes the viewport z, so the result lies at that
		// point's distance from the camera.
		var localPos = mainCamera.transform.InverseTransformPoint(depthPos);
		var returnValue = mainCamera.ViewportToWorldPoint(new Vector3(viewportPos.x, viewportPos.y, localPos.z));

		mainCamera.transform.SetPositionAndRotation(tempPos, tempRot);
		return returnValue;
	}

	public Vector3 WorldToScreenPoint(Vector3 pos) {
		var mainCamera = Game.Instance.cameraManager.mainCamera;
		// Builds a view matrix from the station pose alone. Negating the third row matches Unity's
		// camera space, which looks down -z.
		var viewInv = Matrix4x4.TRS(cameraTransform.position, cameraTransform.rotation, Vector3.one).inverse;
		viewInv.m20 *= -1;
		viewInv.m21 *= -1;
		viewInv.m22 *= -1;
		viewInv.m23 *= -1;
		var vp = mainCamera.projectionMatrix * viewInv;
		Vector4 res = vp * new Vector4(pos.x, pos.y, pos.z, 1);
		// Perspective divide, then maps NDC -1..1 to pixels. For example, NDC x 0 gives half of
		// pixelWidth. The z and w components are returned unchanged.
		res.x = (res.x / res.w + 1.0f) * 0.5f * mainCamera.pixelWidth;
		res.y = (res.y / res.w + 1.0f) * 0.5f * mainCamera.pixelHeight;
		return res;
	}
}
