namespace Models.Database;

/// <summary>
/// One configuration setting: its code, its value (text, HTML, a link or JSON) and the label shown
/// for it.
/// </summary>
public class GtConfigSetting
{
    public string Code { get; set; } = "";
    public string Value { get; set; } = "";
    public string DisplayName { get; set; } = "";
}
