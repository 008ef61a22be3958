using System;
using System.IO;

public sealed class FileNamingRule : CloneableNode<FileNamingRule>
{
    public readonly TokenTemplate.FieldKind Kind;
    public readonly string NamePattern;
    public readonly string Command;
    public readonly bool Overwrite;

    public FileNamingRule(string namePattern, TokenTemplate.FieldKind kind, string command, bool overwrite)
    {
        NamePattern = namePattern;
        Kind = kind;
        Command = command;
        Overwrite = overwrite;
    }

    public override FileNamingRule Combine(ICombinable<FileNamingRule> other)
    {
        return new FileNamingRule(NamePattern, Kind, Command, Overwrite);
    }

    public TokenTemplate CreateTarget(FileInfo value, int extension, string skip)
    {
        string fullname;
        // A pattern starting with "." is appended after the full name with the dot dropped;
        // otherwise the last `extension` characters are cut and "." plus the pattern is added.
        if (NamePattern.StartsWith("."))
            fullname = value.FullName + NamePattern.Substring(1);
        else
            fullname = value.FullName.Substring(0, value.FullName.Length - extension) + "." + NamePattern;
        // A non-null skip puts the file name into that folder.
        if (skip != null) fullname = PathUtils.Combine(skip, PathUtils.GetFileName(fullname));
        return new TokenTemplate(value.FullName, value.Length, fullname, Kind, Command, Overwrite);
    }
}
