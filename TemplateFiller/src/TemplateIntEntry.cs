namespace TemplateFiller
{
    /// <summary>
    /// An "int" or "pin" entry, edited with a slider from Min to Max.
    /// </summary>
    public class TemplateIntEntry : TemplateEntry
    {
    }
}
