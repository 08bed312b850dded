/// <summary>
/// Compile-time size constants, one each for int, bool and float.
/// </summary>
public struct PhotonDataSizes {
	public const int sizeOfInt = 5;
	public const int sizeOfBool = 2;
	public const int sizeOfFloat = 5;
}
