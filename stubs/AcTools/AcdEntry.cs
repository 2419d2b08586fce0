// Stands in for an AcTools archive entry (see Acd.cs): a file name and its text.
namespace AcTools.AcdFile
{
    public class AcdEntry
    {
        public string Name { get; set; }
        public string Text { get; set; }

        public override string ToString() => Text;
    }
}
