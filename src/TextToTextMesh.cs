/*
 * Converts every legacy UI Text under this object, inactive ones included, into a TextMeshProUGUI
 * on the same GameObject. It copies the size, style, wrapping, text, alignment, colour and line
 * spacing, and assigns textMeshFont. Objects that already carry a TextMeshProUGUI are skipped. Two
 * static helpers translate the Unity enums into their TextMeshPro counterparts.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TextToTextMesh : MonoBehaviour
{
	public TMP_FontAsset textMeshFont;
	
   	public void replaceTextComponents()
	{
		Text[] tempTextArray = transform.GetComponentsInChildren<Text>(true);
		
		for (int i = tempTextArray.Length-1; i >= 0; i--)
		{
			//Don't replace already converted components.
			if(tempTextArray[i].GetComponent<TextMeshProUGUI>())
				continue;
			
			// Every setting is read before DestroyImmediate because the Text is gone afterwards.
			// The Text has to be removed before AddComponent, because Unity allows only one
			// Graphic per GameObject.
			GameObject go = tempTextArray[i].gameObject;
			int fontSize = tempTextArray[i].fontSize;
			FontStyle fontStyle = tempTextArray[i].fontStyle;
			HorizontalWrapMode horizontalOverflow = tempTextArray[i].horizontalOverflow;
			string textContent = tempTextArray[i].text;
			TextAnchor alignment = tempTextArray[i].alignment;
			Color colour = tempTextArray[i].color;
			float lineSpacing = tempTextArray[i].lineSpacing;
			
			DestroyImmediate(tempTextArray[i]);
			
			TextMeshProUGUI tmproContainer = go.AddComponent<TextMeshProUGUI>();
			tmproContainer.font = textMeshFont;
			tmproContainer.fontSize = fontSize;
			tmproContainer.fontStyle = FontStyle2TMProFontStyle(fontStyle);
			// Only Wrap turns word wrapping on; Overflow turns it off.
			tmproContainer.enableWordWrapping = (horizontalOverflow == HorizontalWrapMode.Wrap);
			tmproContainer.text = textContent;
			tmproContainer.alignment = TextAnchor2TMProTextAlignmentOptions(alignment);
			tmproContainer.color = colour;
			tmproContainer.lineSpacing = lineSpacing;
			
			// Zero offsets make the rect's edges sit exactly on its anchors.
			tmproContainer.rectTransform.offsetMax = new Vector2(0, 0);
			tmproContainer.rectTransform.offsetMin = new Vector2(0, 0);
		}
	}
	
	private static FontStyles FontStyle2TMProFontStyle(FontStyle style)
	{
		switch (style)
		{
			case FontStyle.Bold:
				return FontStyles.Bold;
			case FontStyle.Normal:
				return FontStyles.Normal;
			case FontStyle.Italic:
				return FontStyles.Italic;
			case FontStyle.BoldAndItalic:
				return FontStyles.Bold | FontStyles.Italic;
			default:
				return FontStyles.Normal;
        }
	}
	
	private static TextAlignmentOptions TextAnchor2TMProTextAlignmentOptions(TextAnchor anchor)
	{
		switch (anchor)
		{
			case TextAnchor.UpperRight:
				return TextAlignmentOptions.TopRight;
			case TextAnchor.UpperCenter:
				return TextAlignmentOptions.Top;
			case TextAnchor.UpperLeft:
				return TextAlignmentOptions.TopLeft;
			case TextAnchor.MiddleRight:
				return TextAlignmentOptions.MidlineRight;
			case TextAnchor.MiddleLeft:
				return TextAlignmentOptions.MidlineLeft;
			case TextAnchor.MiddleCenter:
				return TextAlignmentOptions.Center;
			case TextAnchor.LowerRight:
				return TextAlignmentOptions.BottomRight;
			case TextAnchor.LowerLeft:
				return TextAlignmentOptions.BottomLeft;
			case TextAnchor.LowerCenter:
				return TextAlignmentOptions.Bottom;
			// Any value not listed falls back to left alignment.
			default:
				return TextAlignmentOptions.Left;
		}
	}
}
