[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
[System.Diagnostics.DebuggerNonUserCodeAttribute()]
public sealed class Strings
{
    private static global::System.Resources.ResourceManager resourceMan;

    private static global::System.Globalization.CultureInfo resourceCulture;

    public static global::System.Resources.ResourceManager GetResourceManager()
    {
        if ((resourceMan == null))
        {
            global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager(StringTable.wa(103529914), typeof(Strings).Assembly);
            resourceMan = temp;
        }
        return resourceMan;
    }

    public static global::System.Globalization.CultureInfo GetCulture()
    {
        return resourceCulture;
    }

    public static void SetCulture(global::System.Globalization.CultureInfo value)
    {
        resourceCulture = value;
    }

    public static string GetLocalizedText1()
    {
        return GetResourceManager().GetString(StringTable.wa(103529133), resourceCulture);
    }

    public static string GetLocalizedText2()
    {
        return GetResourceManager().GetString(StringTable.wa(103529117), resourceCulture);
    }

    public static string GetLocalizedText3()
    {
        return GetResourceManager().GetString(StringTable.wa(103529145), resourceCulture);
    }

    public static string GetLocalizedText4()
    {
        return GetResourceManager().GetString(StringTable.wa(103529141), resourceCulture);
    }

    public static string GetLocalizedText5()
    {
        return GetResourceManager().GetString(StringTable.wa(103529089), resourceCulture);
    }
}
