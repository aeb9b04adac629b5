//Specifies the starting and ending indexes of a value contained in an Aspen Plus input or backup file.
namespace BelneLia.SimulationService.Extraction.Input
{
    /// <summary>
    /// Inclusive start and end indexes of a fragment.
    /// </summary>
    public class FragmentBounds
    {
        /// <summary>
        /// Beginning is settable alone, so a shift applied to it alone leaves End unchanged.
        /// </summary>
        public int Beginning
        {
            get; set;
        }
        public int End
        {
            get; private set;
        }
        public FragmentBounds(int beginning, int end)
        {
            Beginning = beginning;
            End = end;
        }

        /// <summary>
        /// Moves both ends by the same amount.
        /// </summary>
        public void Shift(int displacement)
        {
            Beginning += displacement;
            End += displacement;
        }
    }
}
