// Stands in for Silverlight's System.Windows.Controls.Primitives.GeneratorPosition.
namespace System.Windows.Controls.Primitives
{
    public struct GeneratorPosition
    {
        public GeneratorPosition(int index, int offset) : this()
        {
            Index = index;
            Offset = offset;
        }

        public int Index { get; set; }

        public int Offset { get; set; }
    }
}
