public sealed partial class TokenTemplate
{
    /// <summary>
    /// How the command's console output is read: the rule's console8bits gives Oem8Bits (the
    /// console's OEM code page), otherwise Utf8.
    /// </summary>
    public enum ConsoleEncoding
    {
        Utf8,
        Oem8Bits
    }

    public enum FieldOptions
    {
    }
}
