/*
 * Names the kinds of value a summary file entry can hold, each with a fixed integer code.
 */
namespace BelneLia.AspenPlus.SummaryFile
{
    public enum SummaryDataType
    {
        Integer = 1,
        Real = 2,
        String = 5,
        LongString = 6
    }
}
