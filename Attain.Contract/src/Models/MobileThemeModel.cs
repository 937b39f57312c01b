/*
 * Holds the mobile navigation bar colors as hex strings and optional landscape and portrait logo
 * images.
 */
namespace Attain.Contract.Models;

public class MobileThemeModel
{
    public string? NavigationBarHexColor { get; set; }
    public string? NavigationBarHexTextColor { get; set; }
    public ThemeImageModel? LogoFileLandscape { get; set; }
    public ThemeImageModel? LogoFilePortrait { get; set; }
}
