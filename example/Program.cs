// Opens the sample case, runs it, and prints the base simulation case built from its files.
// Usage: dotnet run --project example -- example/data
using System;
using System.IO;
using BelneLia.AspenPlus.SummaryFile;
using BelneLia.SimulationService.Entities;
using BelneLia.SimulationService.Extraction;
using BelneLia.SimulationService.Extraction.Input;

// Takes the data folder from the first argument, else example/data, runs the column case through
// CXS, then builds one simulation case from the input file, the case, the summary file and the
// results database, and prints each object with its variables. The summary path is read twice:
// once by the extraction, and once more, parsed again, for the convergence line.
string data = args.Length > 0 ? args[0] : Path.Combine("example", "data");
string summaryPath = Path.Combine(data, "column.sum");
using (var cxsCase = new AspenPlusCxsCase(Path.Combine(data, "column.bkp")))
{
    await cxsCase.RunCaseThroughCxs();
    var extractor = new AspenPlusExtractor(new InputFile(Path.Combine(data, "column.inp")));
    // Extraction gets the open, already run case as well as the summary and results paths.
    SimulationCase simulationCase = extractor.ExtractBaseSimulationCase(cxsCase, summaryPath, Path.Combine(data, "column.ads"));

    foreach (SimulationObject simulationObject in simulationCase.SimulationObjects)
    {
        Console.WriteLine($"{simulationObject.FullName()} ({simulationObject.Type})");
        foreach (VariableDefinition variable in simulationObject.VariableDefinitions)
        {
            Console.WriteLine($"    {variable.FullName} = {variable.BaseValue} {variable.Unit}");
        }
    }
    Console.WriteLine("Converged: " + extractor.IsConverged(SummaryFileDoc.ParseFile(summaryPath)));
    cxsCase.CloseCxsCase();
}
