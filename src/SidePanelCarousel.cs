/*
 * Shows a row of icons that slides into view, raises one of them and moves a localized name label
 * under it. Init must run first: it finds the scene instance and stores the on/off sprite arrays
 * and localization keys that the static Show and Hide use. Enable makes one Image child per off
 * sprite, lays the children out left to right and sizes the holder and panel to fit. Select swaps
 * the old choice back to its off sprite and the new one to its on sprite. _current is the index of
 * the raised icon, or -1 when none is raised.
 */
using DG.Tweening;
using EvsaLin.Languages.I2;
using UnityEngine;
using UnityEngine.UI;

public class SidePanelCarousel : Panel
{
    private static SidePanelCarousel _instance;

    [Header("Side Panel Carousel")]
    public RectTransform carouselImageHolder;
    public RectTransform sectionName;
    public Text textSectionName;

    /// <summary>
    /// Index of the raised icon, or -1 when none is; Enable, Disable and any invalid index in
    /// Select reset it to -1.
    /// </summary>
    private int _current;
    private Sprite[] _spritesOn;
    private Sprite[] _spritesOff;
    private string[] _I2KeyNames;

    /// <summary>
    /// Gap in pixels between icons; both the layout in Enable and the label offset in Select use
    /// it.
    /// </summary>
    private float _spacing = 2;
    private Vector2 _intitalSectionPos = Vector2.zero;
    private Vector2 anchor = new Vector2(0, 0.5f);

    public static void Init(Sprite[] spritesOn, Sprite[] spritesOff, string[] I2KeyNames)
    {
        // Unity's overloaded bool check on the Object is false when the instance is missing or
        // destroyed, so a new search runs only then.
        if (!_instance)
        {
            _instance = FindObjectOfType<SidePanelCarousel>();
        }

        _instance._spritesOn = spritesOn;
        _instance._spritesOff = spritesOff;
        _instance._I2KeyNames = I2KeyNames;
    }

    public static void Show(int index, bool instant = false)
    {
        // The panel is enabled only if it is not already active and both sprite arrays exist;
        // Select still runs either way.
        if (!_instance._isActive &&
            _instance._spritesOn != null &&
            _instance._spritesOff != null)
        {
            _instance.Enable();
        }

        _instance.Select(index, instant);
    }

    public static void Hide()
    {
        _instance.Disable();
    }

    public override void Enable()
    {
        base.Enable();

        // Get the current count to see if it's good
        int currentCount = carouselImageHolder.transform.childCount;

        // The loop adds or removes one child per pass, so the child count ends equal to
        // _spritesOff.Length; children that already exist are reused rather than rebuilt.
        if (_spritesOff != null &&
            _spritesOn != null)
        {
            // Optimize to not create children every time something is added
            // If item count does not equal the count of potential destination
            // We either destroy objects or create new ones
            while (currentCount != _spritesOff.Length)
            {
                if (currentCount < _spritesOff.Length)
                {
                    GameObject newImg = carouselImageHolder.AddChild("Image - " + currentCount, true, new[] { typeof(RectTransform) });

                    newImg.AddComponent<Image>();

                    RectTransform rect = newImg.GetRectTransform();
                    rect.anchorMax = anchor;
                    rect.anchorMin = anchor;
                    rect.pivot = anchor;

                    currentCount++;
                }

                if (currentCount > _spritesOff.Length)
                {
                    // Destroy is deferred to the end of the frame, so this branch counts with
                    // currentCount rather than childCount.
                    Destroy(carouselImageHolder.transform.GetChild(currentCount - 1).gameObject);

                    currentCount--;
                }
            }
        }
        else
        {
            currentCount = 0;

            // Destroy is deferred, so each child is detached first; without that, childCount would
            // never drop and this loop would not end.
            while (carouselImageHolder.childCount > 0)
            {
                var child = carouselImageHolder.GetChild(0).gameObject;

                child.SetActive(false);

                // Set no parent so it can't be found
                child.transform.SetParent(null);
                
                Destroy(child);
            }
        }


        // Each icon gets its native size and sits at xPos, which moves on by its width plus
        // _spacing. For three 32-pixel icons the positions are 0, 34 and 68.
        float xWidth = 0;
        float xPos = 0;

        for (int i = 0; i < currentCount; i++)
        {
            Image img = carouselImageHolder.GetChild(i).GetComponent<Image>();
            img.sprite = _spritesOff[i];
            img.SetNativeSize();

            Vector2 size = img.rectTransform.sizeDelta;

            // Only the last icon's width is kept, and the holder width below treats every icon as
            // this wide. Three 32-pixel icons give 32*3 + 2*2 = 100; with no icons it gives -2.
            xWidth = size.x;

            img.rectTransform.anchoredPosition = new Vector2(xPos, 0);

            xPos += xWidth + _spacing;
        }

        Vector2 sizeDelta = carouselImageHolder.sizeDelta;

        sizeDelta.x = xWidth * currentCount + (_spacing * (currentCount - 1));

        carouselImageHolder.sizeDelta = sizeDelta;

        // The panel is 64 pixels wider than the icon row and 35 high.
        RectTransform holderRectTransform = Content.GetRectTransform();

        // Just add padding to eachside instead of setting the anchors unsure why unity doesn't let you
        // Set this sizeDelta on an anchored set rect, odd
        holderRectTransform.sizeDelta = new Vector2(64 + sizeDelta.x, 35);

        // Slides the panel to Y 0; Disable slides it back up by its own height.
        holderRectTransform.DOAnchorPosY(0, 0.3f).SetEase(Ease.InSine);

        _current = -1;

        // Centres the label under the first icon: for a 100-wide row of 32-pixel icons it starts
        // at x = -50 + 16 = -34.
        _intitalSectionPos.x = - sizeDelta.x * 0.5f + xWidth * 0.5f;
        // Puts the label one icon width plus 2 pixels below the row, -34 for 32-pixel icons.
        _intitalSectionPos.y = - (xWidth + 2f); // 2px between the boxes

        sectionName.anchoredPosition = _intitalSectionPos;
    }

    public override void Disable()
    {
        base.Disable();

        RectTransform rt = Content.GetRectTransform();

        rt.DOAnchorPosY(rt.sizeDelta.y, 0.3f).SetEase(Ease.OutSine);

        _current = -1;
    }

    private void Select(int index, bool instant = false)
    {
        //first, de-select any other image and scale back to normal
        if (_current > -1 && _spritesOff != null && _current < _spritesOff.Length)
        {
            // The previous icon drops back to Y 0 and shows its off sprite. The icon tweens here
            // and at the raise below use SetUpdate(true), so they run on the independent update;
            // the label tweens do not.
            RectTransform orgImage = carouselImageHolder.GetChildRect(_current);
            orgImage.DOAnchorPosY(0, 0.2f).SetUpdate(true);
            orgImage.GetComponent<Image>().sprite = _instance._spritesOff[_current];
        }

        //now select the new one
        _current = index;

        // An index outside the on-sprite array leaves nothing raised and resets _current to -1.
        if (index > -1 && _spritesOn != null && index < _spritesOn.Length)
        {
            RectTransform newImage = _instance.carouselImageHolder.GetChildRect(_current);

            Sprite spriteOn = null;
            if (_spritesOn != null && _current < _spritesOn.Length)
                spriteOn = _spritesOn[_current];

            // We are now switching the section name
            if (_I2KeyNames != null && _current < _I2KeyNames.Length)
            {
                textSectionName.text = Localization.Get(_I2KeyNames[_current]); 

                LayoutRebuilder.ForceRebuildLayoutImmediate(textSectionName.rectTransform);

                // The label box is sized to the text width plus 14, and is at least 14 high.
                sectionName.DOSizeDelta(new Vector2(textSectionName.preferredWidth + 14, 
                    Mathf.Max(14, textSectionName.font.lineHeight + 0)), 0.2f);

                // Calcualte the anchor position before we move out
                if (spriteOn)
                {
                    // Moves the label one icon stride per index: with 32-pixel sprites, index 2
                    // gives -34 + 34*2 = 34.
                    float moveTo = _intitalSectionPos.x + (spriteOn.rect.size.x + _spacing) * _current;

                    if (instant)
                    {
                        sectionName.anchoredPosition = new Vector2(moveTo, sectionName.anchoredPosition.y);
                    }
                    else
                    {
                        sectionName.DOAnchorPosX(moveTo, 0.2f);
                    }
                }
            }

            // Sanity check if the asset is loaded or not, if not fallback gracefully 
            if (spriteOn)
            {
                // The icon rises 2 pixels and shows its on sprite; if the on sprite is missing,
                // the icon stays lowered.
                newImage.DOAnchorPosY(2, 0.2f).SetUpdate(true);
                newImage.GetComponent<Image>().sprite = spriteOn;
            }
        }
        else
        {
            _current = -1;
        }
    }
}
