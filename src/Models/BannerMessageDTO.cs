namespace Models;

/// <summary>
/// The JSON stored in a banner setting ("Banner1", "Banner2").
/// </summary>
public class BannerMessageDTO
{
    public bool IsBannerEnabled { get; set; }
    public string BannerColorScheme { get; set; } = "";
    public string BannerMessage { get; set; } = "";
}
