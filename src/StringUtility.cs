/*
 * Formats values for on-screen text: localised strings through I2 Localization, TextMeshPro sprite
 * tags for controller button glyphs, times, speeds, ordinals and hex colour codes. A button glyph
 * is chosen in two steps: a controller family is resolved from an input device's name, then the
 * InControl button is mapped to a sprite index for that family. Each time, speed and ordinal
 * formatter lazily creates a static fixed-capacity StringBuilder, clears it, appends to it and
 * returns a new string. Concurrent calls would therefore share one buffer. getNumberWithOrdinal
 * relies on getLocalisedString for positions 1 to 6.
 */
using System.Text;
using I2.Loc;
using InControl;
using TMPro;
using UnityEngine;

public class StringUtility : MonoBehaviour
{
	/// <summary>
	/// Multipliers applied to a speed in metres per second: 1 m/s is 3.6 km/h and about 2.237 mph.
	/// </summary>
	const float metresPerSecondToMilesPerHour = 2.2369363f;

	const float metresPerSecondToKilometresPerHour = 3.6f;

	/// <summary>
	/// Sprite indices that getStringCodeForInputButton writes as &lt;sprite=N&gt; tags, so they
	/// must match the order of sprites in the TextMeshPro sprite asset that renders the text.
	/// </summary>
	const int ps4CrossButtonIndex = 8;

	const int ps4CircleButtonIndex = 7;

	const int ps4SquareButtonIndex = 11;

	const int ps4TriangleButtonIndex = 12;

	const int ps4DPadLeftRightIndex = 9;

	const int ps4DPadUpDownIndex = 10;

	const int xboxOneAButtonIndex = 30;

	const int xboxOneBButtonIndex = 31;

	const int xboxOneXButtonIndex = 35;

	const int xboxOneYButtonIndex = 36;

	const int xboxOneDPadLeftRightIndex = 32;

	const int xboxOneDPadUpDownIndex = 33;

	const int switchAButtonIndex = 13;

	const int switchBButtonIndex = 14;

	const int switchYButtonIndex = 29;

	const int switchXButtonIndex = 28;

	const int switchDPadLeftRightIndex = 16;

	const int switchDPadUpDownIndex = 17;

	const int switchPlusButtonIndex = 21;

	const int switchMinusButtonIndex = 20;

	const int switchThumbstickLeftRightIndex = 25;

	const int switchThumbstickUpDownIndex = 26;

	const int switchUpButtonIndex = 27;

	const int switchDownButtonIndex = 18;

	const int switchLeftButtonIndex = 19;

	const int switchRightButtonIndex = 22;

	const int switchLeftBumperButtonIndex = 23;

	const int switchRightBumperButtonIndex = 24;

	/// <summary>
	/// Generic indices are used for any device not recognised as PlayStation or Xbox, and also when
	/// no device can be found.
	/// </summary>
	const int genericAButtonIndex = 1;

	const int genericBButtonIndex = 2;

	const int genericYButtonIndex = 6;

	const int genericXButtonIndex = 5;

	const int genericDPadLeftRightIndex = 3;

	const int genericDPadUpDownIndex = 4;

	const int crossPlatformIconIndex = 0;

	const int localPlayerIconIndex = 15;

	/// <summary>
	/// getFormattedTime and getFormattedTimeNoMilliseconds share this builder. Its capacity and
	/// maximum capacity are both 12, so appending past 12 characters throws.
	/// </summary>
	private static StringBuilder formattedTimeStringBuilder;

	private static StringBuilder formattedTimeNoMinutesStringBuilder;

	private static StringBuilder formattedSpeedStringBuilder;

	private static StringBuilder ordinalStringBuilder;

	/// <summary>
	/// Any language without a case of its own, Unknown included, falls back to plain English.
	/// </summary>
	private static string ConvertCalneliaSystemLanguageToI2LanguageCode(CalneliaSystemLanguage language)
	{
		switch (language)
		{
		default:
			return "en";
		case CalneliaSystemLanguage.EnglishUS:
			return "en-US";
		case CalneliaSystemLanguage.French:
			return "fr";
		case CalneliaSystemLanguage.German:
			return "de";
		case CalneliaSystemLanguage.Spanish:
			return "es";
		case CalneliaSystemLanguage.PortugueseBR:
			return "pt";
		case CalneliaSystemLanguage.Italian:
			return "it";
		case CalneliaSystemLanguage.Japanese:
			return "ja";
		}
	}

	/// <summary>
	/// Takes the language from languageToForce, or from the hardware's system language when
	/// languageToForce is Unknown, and switches I2's global CurrentLanguage to it only if that
	/// language is loaded. The switch persists, so a forced language stays active for later lookups
	/// until another call changes it. If the language is not loaded, the key is looked up in
	/// whatever language is current.
	/// </summary>
	public static string getLocalisedString(string stringToLocalise, CalneliaSystemLanguage languageToForce = CalneliaSystemLanguage.Unknown)
	{
		CalneliaSystemLanguage calneliaSystemLanguage = ((languageToForce != CalneliaSystemLanguage.Unknown) ? languageToForce : PlatformService.hardware.CurrentSystemLanguage);
		string languageCode = ConvertCalneliaSystemLanguageToI2LanguageCode(calneliaSystemLanguage);
		string languageFromCode = LocalizationManager.GetLanguageFromCode(languageCode);
		if (LocalizationManager.CurrentLanguage != languageFromCode && LocalizationManager.HasLanguage(languageFromCode))
		{
			LocalizationManager.CurrentLanguage = languageFromCode;
		}
		string translation = LocalizationManager.GetTranslation(stringToLocalise);
		// Null and empty translations both count as missing: an error naming the key and language
		// is logged, and the caller gets an empty string rather than null.
		if (translation != null && translation.Length > 0)
		{
			return translation;
		}
		Debug.LogError("No translation found for key: \"" + stringToLocalise + "\" (" + calneliaSystemLanguage.ToString() + ")");
		return string.Empty;
	}

	/// <summary>
	/// Looks for a device in the argument first, then in the player controller that holds UI
	/// control, then in InControl's active device. Names containing Sony or PlayStation are checked
	/// before Xbox or XInput, so a name containing both maps to PS4. Any other name, or no device
	/// at all, yields WindowsPlayer, which getStringCodeForInputButton renders with the generic
	/// set.
	/// </summary>
	public static RuntimePlatform GetPlatformButtonsForDevice(InputDevice device = null)
	{
		InputDevice inputDevice = device;
		if (inputDevice == null)
		{
			TrailsPlayerController playerControllerWithUIControl = TrailsPlayerController.GetPlayerControllerWithUIControl();
			if (playerControllerWithUIControl != null)
			{
				inputDevice = playerControllerWithUIControl.input.inputDevice;
			}
		}
		if (inputDevice == null)
		{
			inputDevice = InputManager.ActiveDevice;
		}
		if (inputDevice != null)
		{
			if (inputDevice.Name.Contains("Sony") || inputDevice.Name.Contains("PlayStation"))
			{
				return RuntimePlatform.PS4;
			}
			if (inputDevice.Name.Contains("Xbox") || inputDevice.Name.Contains("XInput"))
			{
				return RuntimePlatform.XboxOne;
			}
		}
		return RuntimePlatform.WindowsPlayer;
	}

	public static string getStringCodeForInputButton(InputControlType button, InputDevice inputDevice = null)
	{
		int spriteIndex = -1;
		RuntimePlatform platformButtonsForDevice = GetPlatformButtonsForDevice(inputDevice);
		// The swap happens before any family table is read. For example, Action1 on an Xbox device
		// then yields <sprite=31> instead of <sprite=30>.
		if (PlatformService.hardware.ShouldSwapSubmitAndCancelButtonsInUI)
		{
			if (button == InputControlType.Action2)
			{
				button = InputControlType.Action1;
			}
			else if (button == InputControlType.Action1)
			{
				button = InputControlType.Action2;
			}
		}
		if (platformButtonsForDevice == RuntimePlatform.PS4)
		{
			switch (button)
			{
			case InputControlType.Action1:
				spriteIndex = ps4CrossButtonIndex;
				break;
			case InputControlType.Action2:
				spriteIndex = ps4CircleButtonIndex;
				break;
			case InputControlType.Action3:
				spriteIndex = ps4SquareButtonIndex;
				break;
			case InputControlType.Action4:
				spriteIndex = ps4TriangleButtonIndex;
				break;
			// Left and right presses and the MoveX axis share one glyph, and up and down presses
			// and the DPadY axis share another.
			case InputControlType.DPadLeft:
			case InputControlType.DPadRight:
			case InputControlType.MoveX:
				spriteIndex = ps4DPadLeftRightIndex;
				break;
			case InputControlType.DPadUp:
			case InputControlType.DPadDown:
			case InputControlType.DPadY:
				spriteIndex = ps4DPadUpDownIndex;
				break;
			// A button with no mapping logs an error and returns an empty string instead of a tag.
			default:
				Debug.LogError("Uncaught button type (Playstation): " + button);
				return string.Empty;
			}
		}
		else if (platformButtonsForDevice == RuntimePlatform.XboxOne)
		{
			switch (button)
			{
			case InputControlType.Action1:
				spriteIndex = xboxOneAButtonIndex;
				break;
			case InputControlType.Action2:
				spriteIndex = xboxOneBButtonIndex;
				break;
			case InputControlType.Action3:
				spriteIndex = xboxOneXButtonIndex;
				break;
			case InputControlType.Action4:
				spriteIndex = xboxOneYButtonIndex;
				break;
			case InputControlType.DPadLeft:
			case InputControlType.DPadRight:
			case InputControlType.MoveX:
				spriteIndex = xboxOneDPadLeftRightIndex;
				break;
			case InputControlType.DPadUp:
			case InputControlType.DPadDown:
			case InputControlType.DPadY:
				spriteIndex = xboxOneDPadUpDownIndex;
				break;
			default:
				Debug.LogError("Uncaught button type (Xbox): " + button);
				return string.Empty;
			}
		}
		else
		{
			switch (button)
			{
			case InputControlType.Action1:
				spriteIndex = genericAButtonIndex;
				break;
			case InputControlType.Action2:
				spriteIndex = genericBButtonIndex;
				break;
			case InputControlType.Action3:
				spriteIndex = genericXButtonIndex;
				break;
			case InputControlType.Action4:
				spriteIndex = genericYButtonIndex;
				break;
			case InputControlType.DPadLeft:
			case InputControlType.DPadRight:
			case InputControlType.MoveX:
				spriteIndex = genericDPadLeftRightIndex;
				break;
			case InputControlType.DPadUp:
			case InputControlType.DPadDown:
			case InputControlType.DPadY:
				spriteIndex = genericDPadUpDownIndex;
				break;
			default:
				Debug.LogError("Uncaught button type (generic): " + button);
				return string.Empty;
			}
		}
		return "<sprite=" + spriteIndex + ">";
	}

	public static int GetFontSpriteIndexForCrossPlatformIcon()
	{
		return crossPlatformIconIndex;
	}

	public static int GetFontSpriteIndexForLocalPlayerIcon()
	{
		return localPlayerIconIndex;
	}

	public static string getFormattedTime(float timeInSeconds)
	{
		// Clamping to 599940 seconds caps the minutes at 9999, so the longest output,
		// "9999:00.00", fits the 12-character builder. Negative times become zero.
		timeInSeconds = Mathf.Clamp(timeInSeconds, 0f, 599940f);
		// The time is truncated to whole hundredths, not rounded. For example, 83.456 s gives
		// 8345, which is 1 minute, 23 seconds and 45 hundredths, formatted as "01:23.45".
		int hundredthsTotal = (int)(timeInSeconds * 100f);
		int minutes = hundredthsTotal / 6000;
		int seconds = hundredthsTotal % 6000 / 100;
		int hundredths = hundredthsTotal % 100;
		if (formattedTimeStringBuilder == null)
		{
			formattedTimeStringBuilder = new StringBuilder(12, 12);
		}
		// Setting Length to 0 clears the shared builder. Each field below 10 gets a leading zero,
		// so every field is at least two digits wide.
		formattedTimeStringBuilder.Length = 0;
		if (minutes < 10)
		{
			formattedTimeStringBuilder.Append("0");
		}
		formattedTimeStringBuilder.Append(minutes.ToString());
		formattedTimeStringBuilder.Append(":");
		if (seconds < 10)
		{
			formattedTimeStringBuilder.Append("0");
		}
		formattedTimeStringBuilder.Append(seconds.ToString());
		formattedTimeStringBuilder.Append(".");
		if (hundredths < 10)
		{
			formattedTimeStringBuilder.Append("0");
		}
		formattedTimeStringBuilder.Append(hundredths.ToString());
		return formattedTimeStringBuilder.ToString();
	}

	/// <summary>
	/// Minutes are dropped and the seconds wrap at 60. For example, 75.5 s gives 7550 hundredths
	/// and formats as "15.50". This method's builder holds at most 6 characters.
	/// </summary>
	public static string getFormattedTimeNoMinutes(float timeInSeconds)
	{
		int hundredthsTotal = (int)(timeInSeconds * 100f);
		int seconds = hundredthsTotal % 6000 / 100;
		int hundredths = hundredthsTotal % 100;
		if (formattedTimeNoMinutesStringBuilder == null)
		{
			formattedTimeNoMinutesStringBuilder = new StringBuilder(6, 6);
		}
		formattedTimeNoMinutesStringBuilder.Length = 0;
		if (seconds < 10)
		{
			formattedTimeNoMinutesStringBuilder.Append("0");
		}
		formattedTimeNoMinutesStringBuilder.Append(seconds.ToString());
		formattedTimeNoMinutesStringBuilder.Append(".");
		if (hundredths < 10)
		{
			formattedTimeNoMinutesStringBuilder.Append("0");
		}
		formattedTimeNoMinutesStringBuilder.Append(hundredths.ToString());
		return formattedTimeNoMinutesStringBuilder.ToString();
	}

	/// <summary>
	/// Uses the same minutes:seconds layout as getFormattedTime and reuses that method's builder,
	/// but omits the hundredths. For example, 125.5 s truncates to "02:05".
	/// </summary>
	public static string getFormattedTimeNoMilliseconds(float timeInSeconds)
	{
		int hundredthsTotal = (int)(timeInSeconds * 100f);
		int minutes = hundredthsTotal / 6000;
		int seconds = hundredthsTotal % 6000 / 100;
		if (formattedTimeStringBuilder == null)
		{
			formattedTimeStringBuilder = new StringBuilder(12, 12);
		}
		formattedTimeStringBuilder.Length = 0;
		if (minutes < 10)
		{
			formattedTimeStringBuilder.Append("0");
		}
		formattedTimeStringBuilder.Append(minutes.ToString());
		formattedTimeStringBuilder.Append(":");
		if (seconds < 10)
		{
			formattedTimeStringBuilder.Append("0");
		}
		formattedTimeStringBuilder.Append(seconds.ToString());
		return formattedTimeStringBuilder.ToString();
	}

	/// <summary>
	/// Converts the speed to km/h or mph, prints the floor as the whole part and the truncated
	/// hundredths as the fraction, then appends the unit with no space. A converted 12.345 gives
	/// "12.34mph".
	/// </summary>
	public static string getFormattedSpeed(float speedInMetresPerSecond, bool useMetric)
	{
		float speed = (useMetric ? metresPerSecondToKilometresPerHour : metresPerSecondToMilesPerHour) * speedInMetresPerSecond;
		string unit = (useMetric ? "kph" : "mph");
		int wholeSpeed = Mathf.FloorToInt(speed);
		int speedInHundredths = (int)(speed * 100f);
		int hundredths = speedInHundredths % 100;
		if (formattedSpeedStringBuilder == null)
		{
			formattedSpeedStringBuilder = new StringBuilder(12, 12);
		}
		formattedSpeedStringBuilder.Length = 0;
		formattedSpeedStringBuilder.Append(wholeSpeed.ToString());
		formattedSpeedStringBuilder.Append(".");
		// A remainder from 0 to 9 gets a leading zero, so 3.05 prints as "3.05" rather than "3.5".
		if (hundredths >= 0 && hundredths < 10)
		{
			formattedSpeedStringBuilder.Append("0");
		}
		formattedSpeedStringBuilder.Append(hundredths.ToString());
		formattedSpeedStringBuilder.Append(unit);
		return formattedSpeedStringBuilder.ToString();
	}

	/// <summary>
	/// Numbers of zero or below come back as plain digits with no suffix. Positions 1 to 6 take
	/// their suffix from the keys RacePosition_Ordinal1 to RacePosition_Ordinal6, and larger
	/// numbers use English suffixes. With justReturnOrdinal set, only the suffix is returned, so 22
	/// gives "nd" instead of "22nd".
	/// </summary>
	public static string getNumberWithOrdinal(int num, bool justReturnOrdinal = false)
	{
		if (num <= 0)
		{
			return num.ToString();
		}
		if (ordinalStringBuilder == null)
		{
			ordinalStringBuilder = new StringBuilder(6, 6);
		}
		ordinalStringBuilder.Length = 0;
		if (!justReturnOrdinal)
		{
			ordinalStringBuilder.Append(num.ToString());
		}
		if (num >= 1 && num <= 6)
		{
			string localisedString = getLocalisedString("RacePosition_Ordinal" + num.ToString());
			ordinalStringBuilder.Append(localisedString);
		}
		else
		{
			// Eleven, twelve and thirteen in any hundred take "th" before the last-digit rule is
			// applied, so 112 gives "112th" while 122 gives "122nd".
			switch (num % 100)
			{
			case 11:
			case 12:
			case 13:
				ordinalStringBuilder.Append("th");
				return ordinalStringBuilder.ToString();
			}
			switch (num % 10)
			{
			case 1:
				ordinalStringBuilder.Append("st");
				break;
			case 2:
				ordinalStringBuilder.Append("nd");
				break;
			case 3:
				ordinalStringBuilder.Append("rd");
				break;
			default:
				ordinalStringBuilder.Append("th");
				break;
			}
		}
		return ordinalStringBuilder.ToString();
	}

	/// <summary>
	/// Input is clamped to the table, so negatives give '0' and anything above 15 gives 'F'.
	/// </summary>
	public static char GetHexCharFromInt(int num)
	{
		string hexDigits = "0123456789ABCDEF";
		num = Mathf.Clamp(num, 0, hexDigits.Length - 1);
		return hexDigits[num];
	}

	/// <summary>
	/// Builds an RRGGBB string with no leading # and no alpha. Each byte is split into a high digit
	/// by integer division by 16 and a low digit by the remainder, so r = 200 gives 12 and 8,
	/// written "C8".
	/// </summary>
	public static string GetHexCodeFromColour(Color32 colour)
	{
		char redHigh = GetHexCharFromInt(Mathf.FloorToInt(colour.r / 16));
		char redLow = GetHexCharFromInt(Mathf.RoundToInt(colour.r % 16));
		char greenHigh = GetHexCharFromInt(Mathf.FloorToInt(colour.g / 16));
		char greenLow = GetHexCharFromInt(Mathf.RoundToInt(colour.g % 16));
		char blueHigh = GetHexCharFromInt(Mathf.FloorToInt(colour.b / 16));
		char blueLow = GetHexCharFromInt(Mathf.RoundToInt(colour.b % 16));
		return new string(new char[6] { redHigh, redLow, greenHigh, greenLow, blueHigh, blueLow });
	}
}
