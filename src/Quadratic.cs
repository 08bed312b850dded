public static class Quadratic
{
	// The larger root of a·t² - 2b·t + c = 0.
	public static float QuickSolve(float a, float b, float c)
	{
		return (b + UnityEngine.Mathf.Sqrt(b * b - a * c)) / a;
	}
}
