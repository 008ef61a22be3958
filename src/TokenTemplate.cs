public sealed partial class TokenTemplate
{
    public readonly string Name;
    public readonly long Id;
    public readonly string Label;
    public readonly FieldKind Kind;
    public long Offset;
    private readonly string configurationXml;
    public readonly bool IsEnabled;
    public FieldOptions Options;

    public TokenTemplate(string name, long id, string label, FieldKind kind, string configurationXml, bool active)
    {
        Name = name;
        Id = id;
        Label = label;
        Kind = kind;
        this.configurationXml = configurationXml;
        IsEnabled = active;
    }

    /// <summary>
    /// The folder text goes before each closing tag with NEW on both sides. Every closing tag gets
    /// it, and a null stored text throws.
    /// </summary>
    public string Render(string oldDir, string newDir) =>
        configurationXml.Replace(@"</FromFolder>", @"NEW" + oldDir + @"NEW</FromFolder>")
            .Replace(@"</ToFolder>", @"NEW" + newDir + @"NEW</ToFolder>");
}
