/// <summary>
/// Texture sizes whose values equal their names, powers of two from 64 to 4096.
/// </summary>
public enum HexTextureSize
{
	Units64 = 64,
	Units128 = 128,
	Units256 = 256,
	Units512 = 512,
	Units1024 = 1024,
	Units2048 = 2048,
	Units4096 = 4096,
}
