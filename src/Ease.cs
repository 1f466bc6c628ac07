namespace MathExt
{
	/// <summary>
	/// Easing curves over 0..1 for tweened motion.
	/// </summary>
	public static class Ease
	{
		public static float InOutQuad(float t)
		{
			t = (t < 0f) ? 0f : (t > 1f ? 1f : t);
			return (t < 0.5f) ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
		}
	}
}
