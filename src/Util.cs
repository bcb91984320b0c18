using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Small helpers shared across the project: random picks, shuffling, smoothing, snapping, and
/// copies of vectors and colours with one component replaced.
/// </summary>
public static partial class Util
{
	public static float Rand(float min, float max) => Random.Range(min, max);

	/// <summary>
	/// max is excluded.
	/// </summary>
	public static int RandInt(int min, int max) => Random.Range(min, max);

	/// <summary>
	/// Fisher-Yates shuffle in place.
	/// </summary>
	public static void FSShuffle<T>(this IList<T> list)
	{
		for (int i = list.Count - 1; i > 0; i--)
		{
			int j = Random.Range(0, i + 1);
			T item = list[i];
			list[i] = list[j];
			list[j] = item;
		}
	}

	/// <summary>
	/// Moves current towards target by a share that depends on rate and the frame time, so the
	/// smoothing does not depend on the frame rate.
	/// </summary>
	public static float DampenTo(float current, float target, float rate) => Mathf.Lerp(current, target, DampenFactor(rate));
	public static Vector2 DampenTo(Vector2 current, Vector2 target, float rate) => Vector2.Lerp(current, target, DampenFactor(rate));
	public static Vector3 DampenTo(Vector3 current, Vector3 target, float rate) => Vector3.Lerp(current, target, DampenFactor(rate));
	private static float DampenFactor(float rate) => 1f - Mathf.Exp(-rate * Time.deltaTime);

	public static void Swap<T>(this IList<T> list, int a, int b)
	{
		T item = list[a];
		list[a] = list[b];
		list[b] = item;
	}

	public static (float, float) Unpack(Vector2 v) => (v.x, v.y);

	public static float Snap(float value, float step) => Mathf.Round(value / step) * step;

	public static bool IsEven(int value) => value % 2 == 0;

	/// <summary>
	/// The topmost ancestor of t, or null when t has no parent.
	/// </summary>
	public static Transform FindContainer(Transform t)
	{
		Transform container = t.parent;
		while (container != null && container.parent != null)
			container = container.parent;
		return container;
	}

	public static Vector2 NewX(this Vector2 v, float x) => new Vector2(x, v.y);
	public static Vector2 NewY(this Vector2 v, float y) => new Vector2(v.x, y);
	public static Vector3 NewX(this Vector3 v, float x) => new Vector3(x, v.y, v.z);
	public static Vector3 NewY(this Vector3 v, float y) => new Vector3(v.x, y, v.z);
	public static Vector3 NewZ(this Vector3 v, float z) => new Vector3(v.x, v.y, z);
	public static Color NewAlpha(this Color c, float a) => new Color(c.r, c.g, c.b, a);
}
