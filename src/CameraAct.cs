/*
 * Fits the orthographic camera on this object so the world span `horizontalBounds` fills the view
 * width. The view height follows from the aspect ratio, with `anchorLineWorld` placed at the
 * `anchorLineRelative` fraction up from the bottom edge. Start runs the fit, and Update reruns it
 * whenever the screen resolution changes. The camera's pixel rect is boxed to between 4:3 and
 * 16:9. Moving the camera object shifts its children back, so their world positions stay put.
 * Gizmos outline the view for sample aspect ratios.
 */
using System.Collections.Generic;
using UI;
using UnityEngine;
using UnityEngine.UI;
using static Util;

[RequireComponent(typeof(Camera))]
public class CameraAct : MonoBehaviour
{
	[InspectorButton("AdjustCameraToAspectRatio", typeof(CameraAct), true, "Adjust Camera to Aspect Ratio")]
	[FloatRange.Options(0, 1, -1, bounded = false)]
	public FloatRange horizontalBounds;
	/// <summary>
	/// The fraction of the view height, from the bottom edge, at which `anchorLineWorld` appears on
	/// screen.
	/// </summary>
	[Range(0, 1)]
	public float anchorLineRelative;
	public float anchorLineWorld;
	
	[Space, SerializeField] private List<AspectRatioVisualisation> visualisations;

	[System.Serializable]
	public class AspectRatioVisualisation
	{
		public string name;
		public bool hide;
		public int horizontal;
		public int vertical;
		public Color colour;
		[Range(0, 360)] public float rotation;
	}

	Camera m_camera;
	
	void Awake()
	{
		ComponentHelper.GetComponentInChildrenExcludingSelf<Camera>(gameObject);
		m_camera = GetComponent<Camera>();
		// Black is what shows in the bars left when the pixel rect is narrowed below the full
		// screen.
		m_camera.backgroundColor = Color.black;
	}

	private void Start()
	{
		AdjustCameraToAspectRatio();
	}

	/// <summary>
	/// Starts at (0,0) and is updated only at the end of AdjustCameraToAspectRatio, so Update
	/// reruns the fit once per resolution change.
	/// </summary>
	private Vector2Int screenResolution;
	protected void Update()
	{
		if (Screen.width != screenResolution.x || Screen.height != screenResolution.y)
		{
			AdjustCameraToAspectRatio();
		}
	}

	public void AdjustCameraToAspectRatio()
	{
		{
			Camera cam = m_camera;
		
			// Reset to the full screen first, so clamping starts from the whole window and not
			// from the previous clamped rect.
			cam.pixelRect = new Rect(0, 0, Screen.width, Screen.height);
		
			if (cam == null)
			{
				Debug.LogError("Camera act has no main camera to act on.");
				return;
			}
			
			float horizontalDistance = horizontalBounds.size;

			Vector2 unclampedCamResolution = cam.pixelRect.size;

			Vector2 clampedCamResolution = GetClampedCameraDimensions(cam);
			// On mobile the unclamped screen size sets the ratio. Elsewhere the boxed size does.
			var (ratioHorizontal, ratioVertical) = Application.isMobilePlatform ? Unpack(unclampedCamResolution) : Unpack(clampedCamResolution);

			// For example, 20 world units across at 1600x900 gives 20 / 1600 * 900 = 11.25 units
			// tall.
			float verticalDistance = (horizontalDistance / ratioHorizontal) * (ratioVertical);

			// With relative 0.25, world 0 and height 10, the bottom edge is at -2.5 and the centre
			// at 2.5.
			float bottomScreenEdge = anchorLineWorld - (anchorLineRelative * verticalDistance);

			float centreX = horizontalBounds.min + horizontalDistance / 2;
			float centreY = bottomScreenEdge + verticalDistance / 2;

			// The orthographic size is half the visible height.
			cam.orthographicSize = verticalDistance / 2;
		
			Vector3 camPos = cam.transform.position;
		
			Vector3 targetPos = Util.NewY(Util.NewX(camPos, centreX), centreY);
		
			Vector3 changeInPosition = targetPos - camPos;

			transform.position += changeInPosition;
			for (int i = 0; i < transform.childCount; i++)
			{
				// Each child is moved back by the same offset, so only this object, which carries
				// the camera, effectively moves.
				transform.GetChild(i).position -= changeInPosition;
			}
		}

		screenResolution = new Vector2Int(Screen.width, Screen.height);
	}

	static Vector2 GetClampedCameraDimensions(Camera cam)
	{
		// Wider than 16:9 shrinks the width to height * 16/9 around the centre. For example,
		// 2560x1080 keeps 1920 pixels, from x 320 to 2240.
		if (cam.aspect > 16f / 9)
		{
			var rect = cam.pixelRect;
			float l = rect.width;
			float length = l * 16 / 9 / cam.aspect;
			float dif = length / 2;
			float center = rect.center.x;
			float max = center + dif;
			float min = center - dif;
			rect.xMin = min;
			rect.xMax = max;
			cam.pixelRect = rect;
		}
	
		// Narrower than 4:3 shrinks the height to width * 3/4 around the centre. For example,
		// 1080x1920 keeps 810 pixels.
		if (cam.aspect < 4f / 3)
		{
			var rect = cam.pixelRect;
			float l = rect.height;
			float length = l * cam.aspect / (4f / 3);
			float dif = length / 2;
			float center = rect.center.y;
			float max = center + dif;
			float min = center - dif;
			rect.yMin = min;
			rect.yMax = max;
			cam.pixelRect = rect;
		}
		
		return cam.pixelRect.size;
	}

	private static void ForceCanvassesToAspectRatio(float aspectRatio, bool tooWide)
	{
		foreach (var canvas in FindObjectsOfType<Canvas>())
		{
			if (!canvas.isActiveAndEnabled || !canvas.isRootCanvas)
			{
				return;
			}
			
			// Reuses an existing AspectRatioFitter or adds one. Too-wide screens let height drive
			// width, and others let width drive height.
			var aspectFitter = canvas.GetComponent<AspectRatioFitter>().Ref() ?? canvas.gameObject.AddComponent<AspectRatioFitter>();
			aspectFitter.aspectMode = tooWide ? AspectRatioFitter.AspectMode.HeightControlsWidth : AspectRatioFitter.AspectMode.WidthControlsHeight;
			
			aspectFitter.aspectRatio = aspectRatio;
			
			// A RectMask2D is added once, so UI content is clipped to the fitted area.
			if (canvas.GetComponent<RectMask2D>() == null)
			{
				canvas.gameObject.AddComponent<RectMask2D>();
			}
		}
	}
	public Rect GetBounds()
	{
		Rect rect = default;
		rect.width = horizontalBounds.size;
		Camera mainCamera = Camera.main;
		// The height uses Camera.main's pixel ratio, not this object's camera, and the rect is
		// centred on this transform.
		rect.height = rect.width / mainCamera.pixelWidth * mainCamera.pixelHeight;
		rect.center = transform.position.AsVector2();
		return rect;
	}

	private void OnDrawGizmos()
	{
		float horizontalDistance = horizontalBounds.size;
		float horizontalCenter = horizontalBounds.center;
		
		foreach (var visualisation in visualisations)
		{
			if (visualisation.hide)
			{
				continue;
			}
			// Applies the same height and anchor maths as the fit, using each visualisation's
			// ratio. For example, 4:3 across 20 units gives 15 units tall.
			float verticalDistance = (horizontalDistance / visualisation.horizontal) * (visualisation.vertical);
		
			float bottomScreenEdge = anchorLineWorld - (anchorLineRelative * verticalDistance);
		
			Gizmos.color = visualisation.colour;
			
			float halfHorizontal = horizontalDistance / 2;
			float halfVertical = verticalDistance / 2;
		
			float centreY = bottomScreenEdge + halfVertical;
			
			// Rotates about the frame centre. The angle is negated, so positive values turn the
			// outline clockwise.
			Gizmos.matrix = Matrix4x4.Translate(new Vector3(horizontalCenter, centreY)) *
							Matrix4x4.Rotate(Quaternion.Euler(0, 0, -visualisation.rotation));
			
			Vector3 topLeft = new Vector3(-halfHorizontal,  halfVertical);
			Vector3 bottomLeft = new Vector3(-halfHorizontal,  -halfVertical);
			Vector3 topRight = new Vector3(halfHorizontal,  halfVertical);
			Vector3 bottomRight = new Vector3(halfHorizontal,  -halfVertical);
		
		
			Gizmos.DrawLine(topLeft, topRight);
			Gizmos.DrawLine(topRight, bottomRight);
			Gizmos.DrawLine(bottomRight, bottomLeft);
			Gizmos.DrawLine(bottomLeft, topLeft);
		}
	}
}
