using System;
using System.IO;

public sealed class FileNamingRule : CloneableNode<FileNamingRule>
{
    public readonly TokenTemplate.ConsoleEncoding Kind;
    public readonly string NamePattern;
    public readonly string Command;
    public readonly bool Overwrite;

    public FileNamingRule(string namePattern, TokenTemplate.ConsoleEncoding kind, string command, bool overwrite)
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

    public TokenTemplate CreateTarget(FileInfo file, int suffixLength, string folder)
    {
        string fullname;
        // A pattern starting with "." is appended after the full name with the dot dropped;
        // otherwise the last `suffixLength` characters are cut and "." plus the pattern is added.
        if (NamePattern.StartsWith("."))
            fullname = file.FullName + NamePattern.Substring(1);
        else
            fullname = file.FullName.Substring(0, file.FullName.Length - suffixLength) + "." + NamePattern;
        // A non-null folder puts the file name into that folder.
        if (folder != null) fullname = PathUtils.Combine(folder, PathUtils.GetFileName(fullname));
        return new TokenTemplate(file.FullName, file.Length, fullname, Kind, Command, Overwrite);
    }
}
