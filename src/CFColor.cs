using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public static class CFColor
{

    /// <summary>
    /// Les différentes couleurs du Colorful Future
    /// </summary>
    public enum CFColors
    {
        /// <summary>
        /// The constants and both dictionaries refer to these entries by name, so reordering them
        /// changes no mapping.
        /// </summary>
        Blue, Green, Purple, Orange, FakeWhite, White, WhiteHalfA, Gray, Black, WhiteFixed, OrangeHalfA, BlueDarker, ButtonWhite, GrayFixed
    }

    public const CFColors BLUE = CFColors.Blue;
    public const CFColors GREEN = CFColors.Green;
    public const CFColors PURPLE = CFColors.Purple;
    public const CFColors ORANGE = CFColors.Orange;
    public const CFColors FAKE_WHITE = CFColors.FakeWhite;
    public const CFColors WHITE = CFColors.White;
    public const CFColors WHITE_HALF_A = CFColors.WhiteHalfA;
    public const CFColors GRAY = CFColors.Gray;
    public const CFColors BLACK = CFColors.Black;
    public const CFColors WHITE_FIXED = CFColors.WhiteFixed;
    public const CFColors ORANGE_HALF_A = CFColors.OrangeHalfA;
    public const CFColors BLUE_SLIGHTLY_DARKER = CFColors.BlueDarker;
    public const CFColors BUTTON_WHITE = CFColors.ButtonWhite;
    public const CFColors FAKE_BLACK_FIXED = CFColors.GrayFixed;

    public const string DISABLED = "Disabled";

    //Ca, c'est pour combiner le index onglet avec la bonne couleur onglet
    public static Dictionary<string, CFColors> sectionColor = new Dictionary<string, CFColors>(){
        {"Main Menu", CFColors.Blue},
        {"Exercises", CFColors.Green},
        {"Manuals", CFColors.Purple},
        {"Workbook", CFColors.Orange},
        {CFColor.DISABLED, CFColors.Gray},
    };

    //Toutes les couleurs en couleur clair (pour l'instant)
    public static Dictionary<CFColors, Color> cfColors = new Dictionary<CFColors, Color>(){
        //Couleurs des onglets
        {CFColors.Blue, new Color32 (24, 107, 187, 255)},
        {CFColors.Green, new Color32 (130, 182, 35, 255)},
        {CFColors.Purple, new Color32 (170, 65, 227, 255)},
        {CFColors.Orange, new Color32 (255, 162, 0, 255)},

        //Couleurs autres
        {CFColors.FakeWhite, new Color32(232,232,232, 255)},
        {CFColors.White, new Color32(255,255,255, 255)},
        {CFColors.WhiteHalfA, new Color32(255,255,255, 127)},
        {CFColors.Gray, new Color32(189,189,189, 255)},
        {CFColors.Black, new Color32(0,0,0, 255)},

        {CFColors.WhiteFixed, new Color32(254,254,254, 254)},
        {CFColors.OrangeHalfA, new Color32(255, 162, 0, 127)},

        {CFColors.BlueDarker, new Color32(33, 182, 176, 255)},

        {CFColors.ButtonWhite, new Color32(255, 255, 255, 254)},
        {CFColors.GrayFixed, new Color32(53, 53, 53, 254)},
    };

    //Toutes les couleurs en couleur sombre
    public static Dictionary<CFColors, Color> cfDarkColors = new Dictionary<CFColors, Color>(){
        //Couleurs des onglets
        {CFColors.Blue, new Color32 (12, 53, 93, 255)},
        {CFColors.Green, new Color32 (65, 91, 17, 255)},
        {CFColors.Purple, new Color32 (85, 32, 114, 255)},
        {CFColors.Orange, new Color32 (128, 81, 1, 255)},

        //Couleurs autres
        {CFColors.FakeWhite, new Color32(53, 53, 53, 255)},
        {CFColors.White, new Color32(148, 148, 148, 255)},
        {CFColors.WhiteHalfA, new Color32(148, 148, 148, 127)},
        {CFColors.Gray, new Color32(110, 110, 110, 255)},
        {CFColors.Black, new Color32(231, 231, 231, 255)},
        
        {CFColors.WhiteFixed, new Color32(254,254,254, 254)},
        {CFColors.OrangeHalfA, new Color32(254, 162, 0, 127)},
        
        {CFColors.BlueDarker, new Color32(25, 98, 95, 255)},

        {CFColors.ButtonWhite, new Color32(255,255,255, 254)},
        {CFColors.GrayFixed, new Color32(53, 53, 53, 254)},
    };

    /// <summary>
    /// Renvoi la couleur demandée en Color32.
    /// </summary>
    /// <param name="color"></param>
    /// <returns></returns>
	public static Color32 GetColor(CFColors color)
    {
        return cfColors[color];
    }

    /// <summary>
    /// Retourne la "group color" c'est à dire la couleur des boutons et animations et tout, selon l'index de l'onglet.
    /// </summary>
    /// <param name="section"></param>
    /// <returns>Color en Color32</returns>
    public static Color32 GetColor(string section)
    {
        return cfColors[sectionColor[section]];
    }

    /// <summary>
    /// Retourne une couleur foncée en Color32
    /// </summary>
    /// <param name="color"></param>
    /// <returns></returns>
    public static Color32 GetDarkColor(CFColors color)
    {
        return cfDarkColors[color];
    }

    /// <summary>
    /// Retourne la groupcolor foncée
    /// </summary>
    /// <param name="section"></param>
    /// <returns>Color32</returns>
    public static Color32 GetDarkColor(string section)
    {
        return cfDarkColors[sectionColor[section]];
    }

    /// <summary>
    /// Retoure la couleur opposée (claire ou foncée)
    /// </summary>
    /// <param name="color"></param>
    /// <returns></returns>
    public static Color32 ToggleColor(Color32 color)
    {
        // Colors are checked against the bright table first. A value found in both tables always
        // maps to its dark entry. For example, FakeWhite dark (53,53,53,255) matches no bright
        // entry, so it maps back to (232,232,232,255).
        if (cfColors.ContainsValue(color))
        {
            foreach (CFColors key in cfColors.Keys)
            {
                // If two keys share a bright value, the first key in enumeration order decides
                // which dark color is returned.
                if (cfColors[key] == color)
                {
                    return cfDarkColors[key];
                }
            }

        }
        if (cfDarkColors.ContainsValue(color))
        {
            foreach (CFColors key in cfDarkColors.Keys)
            {
                if (cfDarkColors[key] == color)
                {
                    return cfColors[key];
                }
            }
        }

        return color;
    }

    /// <summary>
    /// Est-ce que la couleur en param fait partie de la liste des couleurs
    /// </summary>
    /// <param name="color"></param>
    /// <returns></returns>
    public static bool IsACFColor(Color32 color)
    {
        return cfColors.ContainsValue(color) || cfDarkColors.ContainsValue(color);
    }

    /// <summary>
    /// Est-ce que la couleur est dans la liste des 'brights'
    /// </summary>
    /// <param name="color"></param>
    /// <returns></returns>
    public static bool IsABrightColor(Color32 color)
    {
        return cfColors.ContainsValue(color);
    }

    /// <summary>
    /// Est-ce que la couleur est dans la liste des couleurs 'foncées'
    /// </summary>
    /// <param name="color"></param>
    /// <returns></returns>
    public static bool IsADarkColor(Color32 color)
    {
        return cfDarkColors.ContainsValue(color);
    }

    /// <summary>
    /// Returns an array containing colors in a group : first the bright color, second the dark
    /// </summary>
    /// <param name="key"></param>
    /// <returns>Returns an array containing colors in a group : first the bright color, second the dark. Returns a 2 size array</returns>
    public static Color32[] GetColorPair(CFColors key)
    {
        return new Color32[]{ cfColors[key], cfDarkColors[key]};
    }

    /// <summary>
    /// Returns an array containing colors in a group : first the bright color, second the dark
    /// </summary>
    /// <param name="section"></param>
    /// <returns>Returns an array containing colors in a group : first the bright color, second the dark. Returns a 2 size array</returns>
    public static Color32[] GetColorPair(string section)
    {
        return new Color32[] { cfColors[sectionColor[section]], cfDarkColors[sectionColor[section]] };
    }

    /// <summary>
    /// Divides by two the alpha channel of the Color32
    /// </summary>
    /// <param name="color"></param>
    /// <returns></returns>
    public static Color32 GetHalfAlpha(Color32 color)
    {
        // Integer division rounds down, so 255 becomes 127 and 1 becomes 0.
        color.a = (byte)(color.a / 2);
        return color;
    }

    /// <summary>
    /// Divides by three the alpha channel of the Color32
    /// </summary>
    /// <param name="color"></param>
    /// <returns></returns>
    public static Color32 GetAThirdOfAlpha(Color32 color)
    {
        color.a = (byte)(color.a / 3);
        return color;
    }
}
