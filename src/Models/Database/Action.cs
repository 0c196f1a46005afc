namespace Models.Database;

/// <summary>
/// A recorded purchase action; the server answers a purchase with the new one.
/// </summary>
public class Action
{
    public long ID { get; set; }
}
