/*
 * A named group of template entries with an image that can be set only within the assembly.
 */
using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace TemplateFiller
{
    public class TemplateItemsGroup
    {
        public List<TemplateEntry> Entries { get; set; }
        public string GroupName { get; set; }
        public BitmapImage Image { get; internal set; }
    }
}
