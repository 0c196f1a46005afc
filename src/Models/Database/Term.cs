/*
 * A term's code and display name, compared by value as a record.
 */
namespace Models.Database;

public record Term
{
    public string TermCode { get; set; } = "";
    public string TermName { get; set; } = "";
}
