/*
 * Pairs one line of text with an associated template entry.
 */
namespace TemplateFiller
{
    public class FileLine
    {
        public string Line { get; set; }
        public TemplateEntry entry { get; set; }
    }
}
