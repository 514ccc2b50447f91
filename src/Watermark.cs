using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The watermark shown while the user has no premium. Tapping it opens its context menu, whose one
/// button buys premium.
/// </summary>
public class Watermark : MonoBehaviour, IPointerClickHandler
{
    public static Watermark instance;

    public Image WatermarkImage;
    public Sprite WatermarkSprite;
    public RectTransform WatermarkContextMenu;

    public bool WatermarkIsVisible
    {
        get { return !MainController.instance.HasPremium; }
    }

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        WatermarkContextMenu.GetComponentInChildren<CustomButton>(true).Clicked += () =>
        {
            Purchaser.instance.BuyPremium();
        };
    }

    void Update()
    {
        WatermarkImage.enabled = WatermarkIsVisible;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        WatermarkContextMenu.gameObject.SetActive(true);
    }
}
