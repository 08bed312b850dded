/*
 * Caches the RectTransform, CanvasGroup and Image on its own GameObject in Awake, so the rear
 * indicator widget can position, fade and tint each icon.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))]
public class RearIndicatorIcon : MonoBehaviour
{
    [ReadOnly]
    public RectTransform rectTransform;
    [ReadOnly]
    public CanvasGroup canvasGroup;
    [ReadOnly]
    public Image icon;

    void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        canvasGroup = GetComponent<CanvasGroup>();
        icon = GetComponent<Image>();
    }
}
