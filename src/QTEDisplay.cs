using UnityEngine;
using UnityEngine.UI;

// Visueller Anzeige für QED, nutzt alphas für Fade out beim Timer und weißt sprites zu
// QED = QTE + Display
public class QTEDisplay : MonoBehaviour
{
    [SerializeField]
    private Image currentInputImage;
    [SerializeField]
    private Image nextInputImage;

    [Header("Key Sprites")]
    [SerializeField]
    Sprite qImage; // sprite for Q
    [SerializeField]
    Sprite wImage; // sprite for W
    [SerializeField]
    Sprite eImage; // sprite for E
    [SerializeField]
    Sprite rImage; // sprite for R
    [SerializeField]
    Sprite key1Image; // sprite for 1 key
    [SerializeField]
    Sprite key2Image; // sprite for 2 key
    [SerializeField]
    Sprite dImage; // sprite for D key
    [SerializeField]
    Sprite fImage; // sprite for F key
    
    [Header("Fading")]
    [SerializeField]
    [Range(0f, 1f)]
    float minAlpha = 0.2f;

    void Start()
    {
        HideDisplay();
    }

    // siehe HideDisplay, bereitet display vor (macht aktiv jeweils)
    public void ShowInputs(KeyCode current, KeyCode? next)
    {
        if (currentInputImage != null)
        {
            // The current image is reset to full opacity on every show, undoing any fade from the
            // previous timer.
            currentInputImage.gameObject.SetActive(true);
            currentInputImage.sprite = GetSpriteForKey(current);
            SetImageAlpha(currentInputImage, 1f);
        }

        if (nextInputImage != null)
        {
            // next is null when there is no following input; the preview image is then hidden.
            if (next != null)
            {
                nextInputImage.gameObject.SetActive(true);
                nextInputImage.sprite = GetSpriteForKey(next.Value);
            }
            else
            {
                nextInputImage.gameObject.SetActive(false);
            }
        }
    }

   // versteckt images
    public void HideDisplay()
    {
        if (currentInputImage != null)
        {
            currentInputImage.gameObject.SetActive(false);
            // Restore full opacity so a faded alpha does not carry over to the next show.
            SetImageAlpha(currentInputImage, 1f);
        }
        if (nextInputImage != null) nextInputImage.gameObject.SetActive(false);
    }

    // setzt den Timer-Fortschritt als Alpha des aktuellen Bildes
    public void SetTimerProgress(float remaining, float total)
    {
        // A total of 0 or less is ignored to avoid dividing by zero.
        if (currentInputImage == null || total <= 0f) return;
        float t = Mathf.Clamp01(remaining / total);
        // Example: remaining 1.5 of 3 gives t 0.5 and alpha 0.6 with minAlpha 0.2. The image never
        // fades below minAlpha.
        float alpha = Mathf.Lerp(minAlpha, 1f, t);
        SetImageAlpha(currentInputImage, alpha);
    }

    // Setzt alpha für ein gegebenes bild
    private void SetImageAlpha(Image img, float alpha)
    {
        if (img == null) return;
        Color c = img.color;
        c.a = Mathf.Clamp01(alpha);
        img.color = c;
    }

   // setzt bilder
    private Sprite GetSpriteForKey(KeyCode key)
    {
        switch (key)
        {
            case KeyCode.Q: return qImage;
            case KeyCode.W: return wImage;
            case KeyCode.E: return eImage;
            case KeyCode.R: return rImage;
            case KeyCode.Alpha1: return key1Image;
            case KeyCode.Alpha2: return key2Image;
            case KeyCode.D: return dImage;
            case KeyCode.F: return fImage;
            default:
                Debug.LogWarning($"No sprite assigned for key: {key}");
                // Keys without a sprite fall back to the W sprite, so the image is never left
                // empty.
                return wImage;
        }
    }
   
}
