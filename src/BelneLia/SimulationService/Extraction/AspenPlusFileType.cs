/*
 * Three Aspen Plus file kinds, with BKP as the default because its value is zero.
 */
namespace BelneLia.SimulationService.Extraction
{
    public enum AspenPlusFileType
    {
        BKP = 0,
        APW = 1,
        APWZ = 2
    }
}
