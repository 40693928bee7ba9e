using System;
using Microsoft.Xna.Framework;

namespace CraftStudioCommon.Xna
{
	public static class QuaternionExtensions
	{
		/// <summary>
		/// Euler angles in degrees: X pitch, Y yaw, Z roll, the inverse of
		/// Quaternion.CreateFromYawPitchRoll(Y, X, Z).
		/// </summary>
		public static Vector3 ToEulerAngles(this Quaternion _q)
		{
			float fPitch = (float)Math.Asin(MathHelper.Clamp(2f * (_q.W * _q.X - _q.Y * _q.Z), -1f, 1f));
			float fYaw = (float)Math.Atan2(2f * (_q.X * _q.Z + _q.W * _q.Y), 1f - 2f * (_q.X * _q.X + _q.Y * _q.Y));
			float fRoll = (float)Math.Atan2(2f * (_q.X * _q.Y + _q.W * _q.Z), 1f - 2f * (_q.X * _q.X + _q.Z * _q.Z));
			return new Vector3(MathHelper.ToDegrees(fPitch), MathHelper.ToDegrees(fYaw), MathHelper.ToDegrees(fRoll));
		}
	}
}
