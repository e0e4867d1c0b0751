/*
 * Helpers for vectors on the horizontal plane that ignore y: x/z lengths and distances, yaw angles
 * in degrees, yaw-only rotations and x/z normalization. Yaw is 0 along +z and 90 along +x, so
 * EulerY and EulerYVector invert each other.
 */
using UnityEngine;
public static class Vector3B {
	public const float NORMALIZE_LIMIT = 0.000000000001f;

    public static float HSqrMagnitude(Vector3 d)
    {
        return d.x * d.x + d.z * d.z;
    }
    public static float HSqrDistance(Vector3 a, Vector3 b)
    {
        return (b.x - a.x) * (b.x - a.x) + (b.z - a.z) * (b.z - a.z);
    }
    public static float HMagnitude(Vector3 d)
    {
        return Mathf.Sqrt(d.x * d.x + d.z * d.z);
    }
    public static float HDistance(Vector3 a, Vector3 b)
    {
        return Mathf.Sqrt((b.x - a.x) * (b.x - a.x) + (b.z - a.z) * (b.z - a.z));
    }
    public static bool HEquals(Vector3 a, Vector3 b)
    {
        return a.x == b.x && a.z == b.z;
    }

    /// <summary>
    /// The result lies in -180..180. For example, (1, 0, 1) gives 45.
    /// </summary>
    public static float EulerY(Vector3 d)
    {
        return Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg;
    }
	public static float EulerY(Vector3 a, Vector3 b)
	{
		return Mathf.Atan2(b.x - a.x, b.z - a.z)*Mathf.Rad2Deg;
	}
    /// <summary>
    /// Keeps curEulerY when the x/z length is at most minMagnitude, since a near-zero vector has no
    /// usable direction.
    /// </summary>
    public static float EulerY(Vector3 d, float curEulerY, float minMagnitude = 0.00001f)
    {
        if (HSqrMagnitude(d) <= minMagnitude * minMagnitude) {
            return curEulerY;
        }
        return EulerY(d);
    }
    public static float EulerY(Vector3 a, Vector3 b, float curEulerY, float minMagnitude = 0.00001f)
    {
        var vec = b - a;
        if (HSqrMagnitude(vec) <= minMagnitude * minMagnitude) {
            return curEulerY;
        }
        return EulerY(vec);
    }
    public static Vector3 EulerYVector(float eulerY)
    {
        return new Vector3(Mathf.Sin(eulerY * Mathf.Deg2Rad), 0f, Mathf.Cos(eulerY * Mathf.Deg2Rad));
    }
    /// <summary>
    /// Builds a rotation about y directly from the sine and cosine of the half angle.
    /// </summary>
    public static Quaternion EulerYQuaternion(float eulerY)
    {
        return new Quaternion(0f, Mathf.Sin(eulerY * 0.5f * Mathf.Deg2Rad),
            0f, Mathf.Cos(eulerY * 0.5f * Mathf.Deg2Rad));
    }
    public static Vector3 HNormalized(Vector3 a)
    {
		var mag = HMagnitude(a);
		// A vector whose x/z length is at or below NORMALIZE_LIMIT is returned unchanged, y
		// included.
		if (mag <= NORMALIZE_LIMIT) return a;
		return new Vector3(a.x/mag, 0f, a.z/mag);
    }
    public static Vector3 HNormalizedKeepY(Vector3 a)
    {
        var mag = HMagnitude(a);
        if (mag <= NORMALIZE_LIMIT) return a;
        return new Vector3(a.x/mag, a.y, a.z/mag);
    }
	public static void HNormalize(ref Vector3 a)
	{
		var mag = HMagnitude(a);
        // Unlike HNormalized, y is zeroed even when the vector is too short to normalize.
        a.y = 0f;
		if (mag <= NORMALIZE_LIMIT) return;
		a.x /= mag;
		a.z /= mag;
	}
	public static void HNormalizeKeepY(ref Vector3 a)
	{
		var mag = HMagnitude(a);
		if (mag <= NORMALIZE_LIMIT) return;
		a.x /= mag;
		a.z /= mag;
	}
	public static float HDotProduct(Vector3 a, Vector3 b)
	{
		return a.x * b.x + a.z * b.z;
	}
    public static float HCrossProduct(Vector3 a, Vector3 b)
    {
        // Signed. For a = +z and b = +x the result is 1, which is positive when b lies toward
        // increasing yaw from a.
        return a.z * b.x - a.x * b.z;
    }
    public static Vector3 Abs(Vector3 a)
    {
        return new Vector3(Mathf.Abs(a.x), Mathf.Abs(a.y), Mathf.Abs(a.z));
    }
    /// <summary>
    /// True only when every component of a is at most the matching component of b.
    /// </summary>
    public static bool LE(Vector3 a, Vector3 b)
    {
        return a.x <= b.x && a.y <= b.y && a.z <= b.z;
    }
};
