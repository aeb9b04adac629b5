/*
 * Three save modes with explicit values, with Save as the default because its value is zero.
 */
namespace BelneLia.SimulationService.Extraction
{
    public enum CxsSaveType
    {
        Save = 0,
        SaveAs = 1,
        SaveCopyAs = 2
    }
}
