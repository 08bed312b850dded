/*
 * Camera size modes from Full down to Quarter, plus Max.
 */
using UnityEngine;

public enum CameraSizeMode
{
	Full,
	Half,
	Quarter,
	Max,
}
