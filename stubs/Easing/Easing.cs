// Stands in for the third-party easing helper (Easing / EasingType) that GameCamera calls:
// Easing.EaseIn(rate, EasingType.Cubic) and Easing.EaseOut(rate, EasingType.Cubic).
// Real easing math; only the members the game calls.

public enum EasingType
{
	Cubic,
}

public static class Easing
{
	// 0..1 -> 0..1, slow start.
	public static float EaseIn(float linear_step, EasingType type)
	{
		return Power(linear_step, type);
	}

	// 0..1 -> 0..1, slow end.
	public static float EaseOut(float linear_step, EasingType type)
	{
		return 1f - Power(1f - linear_step, type);
	}

	static float Power(float step, EasingType type)
	{
		switch (type)
		{
		case EasingType.Cubic: return step * step * step;
		}
		return step;
	}
}
