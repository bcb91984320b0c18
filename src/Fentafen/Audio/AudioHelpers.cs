using UnityEngine;


namespace Fentafen.Audio
{
	public static class AudioHelpers
	{
		/// <summary>
		/// Converts the specified linear audio value to decibel value.
		/// </summary>
		/// <param name="linear">The linear value to convert (0..1)</param>
		/// <returns>The audio value in decibels.</returns>
		public static float LinearToDb(float linear)
		{
			return !(linear < 0.0001f) ? Mathf.Log10(linear) * 20.0f : -80.0f;
		}

		/// <summary>
		/// Converts the specified decibel value to linear value.
		/// </summary>
		/// <param name="db">The value in decibels (-80..0)</param>
		/// <returns>The audio value.</returns>
		public static float DbToLinear(float db)
		{
			// Inverse of LinearToDb. Example: -6.02 dB gives about 0.5, and 0 dB gives 1.
			return Mathf.Pow(10.0f, db / 20.0f);
		}

		/// <summary>
		/// Converts the specified linear audio value to milli-bell value.
		/// </summary>
		/// <param name="linear">The linear value to convert (0..1)</param>
		/// <returns>The audio value in millibells.</returns>
		public static float LinearToMb(float linear)
		{
			// Input below 0.0001 returns -10000.
			return !(linear < 0.0001f) ? (Mathf.Log10(linear) * 2000.0f) : -10000.0f;
		}

		/// <summary>
		/// Converts the specified millibell value to linear value.
		/// </summary>
		/// <param name="db">The value in millibells (-10000..0)</param>
		/// <returns>The audio value.</returns>
		public static float MbToLinear(float db)
		{
			// Inverse of LinearToMb for values above its floor.
			return Mathf.Pow(10.0f, db / 2000.0f);
		}
	}
}
