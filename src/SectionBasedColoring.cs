using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This script is used if you would like to colorize a group of ui items (text or image based). The ui item will be 
/// colorized based on the current section color returned by CFColor.
/// 
/// eg: texts take the section's color from cfDarkColors, images take it from cfColors.
/// </summary>
public class SectionBasedColoring : MonoBehaviour {

    private string currentSection;
    public int titleFontSize = 34;
    public int textsFontSize = 32;
    public int halfAlphaFontSize = 20;

    public bool keepOrigTitleSize = false;
    public bool keepOrigSize = false;
    public bool keepOrigHalfAlphaSize = false;

    public Text title;
    public Text[] texts;
    public Text[] halfAlphaTexts;
    public Image[] buttonImages;

    void Start() {
        Colorize();
    }

    /// Colorize all texts and images in the inspector
    public void Colorize() {
        currentSection = Section.CurrentSection;
        SetupTexts();
        ColorizeImages();
    }

    /// Setup texts based on current section and half alpha color
    void SetupTexts() {
        // CurrentSection must be a key in sectionColor, or the lookup throws KeyNotFoundException.
        Color32 color = CFColor.cfDarkColors[CFColor.sectionColor[currentSection]];

        if (title != null) {
            SetupColor(title, color);
            SetupFontsize(title, titleFontSize, keepOrigTitleSize);
        }
        // texts and halfAlphaTexts must be non-null arrays with no null elements; only title is
        // null-checked.
        for (int i = 0; i < texts.Length; i++) {
            SetupColor(texts[i], color);
            SetupFontsize(texts[i], textsFontSize, keepOrigSize);
        }

        // From here the same section colour at half alpha is used for the secondary texts.
        color = CFColor.GetHalfAlpha(color);

        for (int i = 0; i < halfAlphaTexts.Length; i++) {
            SetupColor(halfAlphaTexts[i], color);
            SetupFontsize(halfAlphaTexts[i], halfAlphaFontSize, keepOrigHalfAlphaSize);
        }
    }

    void SetupColor(Text text, Color newColor) {
        text.color = newColor;
    }

    void SetupFontsize(Text text, int fontSize, bool keepOriginal) {
        if (keepOriginal == false) {
            text.fontSize = fontSize;
        }
    }

    void ColorizeImages() {
        for (int i = 0; i < buttonImages.Length; i++) {
            // Buttons take cfColors while texts take cfDarkColors, both at the same section index.
            buttonImages[i].color = CFColor.cfColors[CFColor.sectionColor[currentSection]];
        }
    }
}
