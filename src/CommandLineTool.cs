/// <summary>
/// Holds a text, URL and title string, each starting empty, and lets one instance take in another's
/// values. Merge copies a property only when the other instance's value is non-null and non-empty,
/// so a blank never erases an existing value; ToString returns the text.
/// </summary>
public sealed class CommandLineTool
{
    private string text = string.Empty;
    private string url = string.Empty;
    private string title = string.Empty;

    public CommandLineTool()
    {
    }

    public string cTexte_s
    {
        get { return text; }
        set { text = value; }
    }

    public override string ToString()
    {
        return cTexte_s;
    }

    public string cUrl_s
    {
        get { return url; }
        set { url = value; }
    }

    public string Title
    {
        get { return title; }
        set { title = value; }
    }

    /// <summary>
    /// The three copies run in text, title, URL order and do not depend on each other; a null other
    /// fails on its first property read.
    /// </summary>
    public void Merge(CommandLineTool other)
    {
        if (other.cTexte_s != null && other.cTexte_s.Length > 0)
        {
            cTexte_s = other.cTexte_s;
        }
        if (other.Title != null && other.Title.Length > 0)
        {
            Title = other.Title;
        }
        if (other.cUrl_s != null && other.cUrl_s.Length > 0)
        {
            cUrl_s = other.cUrl_s;
        }
    }
}
