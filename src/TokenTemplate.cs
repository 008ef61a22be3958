public sealed partial class TokenTemplate
{
    public readonly string SourcePath;
    public readonly long SourceLength;
    public readonly string TargetPath;
    public readonly ConsoleEncoding Kind;
    /// <summary>
    /// Offset and Options are the only fields left writable after construction; the constructor
    /// sets neither.
    /// </summary>
    public long Offset;
    private readonly string command;
    public readonly bool Overwrite;
    public FieldOptions Options;

    public TokenTemplate(string sourcePath, long sourceLength, string targetPath, ConsoleEncoding kind, string command, bool overwrite)
    {
        SourcePath = sourcePath;
        SourceLength = sourceLength;
        TargetPath = targetPath;
        Kind = kind;
        this.command = command;
        Overwrite = overwrite;
    }

    /// <summary>
    /// Each closing tag in command gets the folder value, wrapped in NEW markers, inserted before
    /// it: "&lt;FromFolder&gt;&lt;/FromFolder&gt;" with "a" yields
    /// "&lt;FromFolder&gt;NEWaNEW&lt;/FromFolder&gt;". The ToFolder pass runs on the already-filled
    /// text, so a ToFolder closing tag inside fromFolder is filled too.
    /// </summary>
    public string Render(string fromFolder, string toFolder) =>
        command.Replace(@"</FromFolder>", @"NEW" + fromFolder + @"NEW</FromFolder>")
            .Replace(@"</ToFolder>", @"NEW" + toFolder + @"NEW</ToFolder>");
}
