/*
 * Names export actions by fixed integer codes that are not consecutive.
 */
namespace BelneLia.SimulationService.Extraction
{
    public enum CustomCxsExportActions
    {
        ExportFullInputFile = 4,
        ExportInputFile = 23,
        ExportSummaryAndAdsFile = 24
    }
}
