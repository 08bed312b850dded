/// <summary>
/// Maps progress p through the easing chosen by enum. Any value the switch doesn't match returns p
/// unchanged.
/// </summary>
public static class Easings
{
	public enum Functions
	{
		BounceEaseOut
	}

	public static float Interpolate(float p, Functions function)
	{
		switch (function)
		{
			case Functions.BounceEaseOut:
				return BounceEaseOut(p);
		}
		return p;
	}

	static float BounceEaseOut(float p)
	{
		if (p < 1f / 2.75f)
		{
			return 7.5625f * p * p;
		}
		if (p < 2f / 2.75f)
		{
			p -= 1.5f / 2.75f;
			return 7.5625f * p * p + 0.75f;
		}
		if (p < 2.5f / 2.75f)
		{
			p -= 2.25f / 2.75f;
			return 7.5625f * p * p + 0.9375f;
		}
		// The last of four arcs, each 7.5625 times a squared offset plus a floor. At p=1:
		// 7.5625·(0.125/2.75)² + 0.984375 = 1.
		p -= 2.625f / 2.75f;
		return 7.5625f * p * p + 0.984375f;
	}
}
