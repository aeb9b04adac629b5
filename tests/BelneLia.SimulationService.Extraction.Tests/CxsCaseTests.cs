/*
 * Drives AspenPlusCxsCase against a small case file: reading values and limits, changing inputs,
 * running, saving, exporting, reporting run errors, and rejecting bad files or use after closing.
 * Each test works on its own copy of case.bkp, so saving never alters the shared data file.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Xunit;
using static BelneLia.SimulationService.Extraction.Tests.InputFileTests;

namespace BelneLia.SimulationService.Extraction.Tests
{
    public class CxsCaseTests
    {
        /// <summary>
        /// Node paths of block B1's temperature and pressure inputs in case.bkp.
        /// </summary>
        private const string B1Temp = "Top.appModel.Blocks.B1.Input.TEMP";
        private const string B1Pres = "Top.appModel.Blocks.B1.Input.PRES";

        /// <summary>A copy of the hand-made case file, so that a test may change and save it.</summary>
        private static string CaseCopy(string extension = ".bkp")
        {
            string path = TempFile(extension, string.Empty);
            File.Copy(DataPath("case.bkp"), path, true);
            return path;
        }

        private static CxsVariable Variable(string path, object value) => new CxsVariable { Path = path, Value = value };

        [Fact]
        public async Task OpensChangesRunsAndSavesACase()
        {
            string path = CaseCopy(), savedPath = TempFile(".apw", string.Empty);
            using (var cxsCase = new AspenPlusCxsCase(path))
            {
                // The run id is the case file's name without its extension.
                Assert.Equal(Path.GetFileNameWithoutExtension(path), cxsCase.RunId);
                Assert.Equal("500", cxsCase.CxsGet(B1Temp, "upper_limit"));
                Assert.Equal("1.2", cxsCase.CxsGetAsInvariantCulture(B1Pres, "value"));
                // A missing attribute reads as null from CxsGet but as an empty string from the
                // invariant-culture read.
                Assert.Null(cxsCase.CxsGet(B1Pres, "upper_limit"));
                Assert.Equal(string.Empty, cxsCase.CxsGetAsInvariantCulture(B1Pres, "upper_limit"));

                cxsCase.ChangeCXSInput(new[] { Variable(B1Temp, 95.5), Variable(B1Pres, 2) });
                await cxsCase.RunCaseThroughCxs();
                Assert.Empty(cxsCase.ExecutionErrors);
                // SaveAs moves the case to the new path; the reopened copy below shows the changed
                // values, while the file first opened still holds the old 80.
                await cxsCase.Save(CxsSaveType.SaveAs, savedPath);
                Assert.Equal(savedPath, cxsCase.FilePath);
            }

            using (var reopened = new AspenPlusCxsCase(savedPath))
            {
                Assert.Equal("95.5", reopened.CxsGetAsInvariantCulture(B1Temp, "value"));
                Assert.Equal("2", reopened.CxsGetAsInvariantCulture(B1Pres, "value"));
            }
            Assert.Equal("80", new AspenPlusCxsCase(path).CxsGet(B1Temp, "value"));
        }

        [Fact]
        public async Task ExportsAndSavesCopiesWithoutMovingTheCase()
        {
            // A .apwz copy is accepted like a .bkp one.
            string path = CaseCopy(".apwz"), exported = TempFile(".inp", string.Empty), copy = TempFile(".bkp", string.Empty);
            using (var cxsCase = new AspenPlusCxsCase(path))
            {
                cxsCase.ChangeCXSInput(new[] { Variable(B1Pres, 3) });
                cxsCase.ExportFiles(CustomCxsExportActions.ExportInputFile, exported);
                await cxsCase.Save(CxsSaveType.SaveCopyAs, copy);
                await cxsCase.RunCaseThroughCxs(reinitialize: true);

                Assert.Equal(path, cxsCase.FilePath);
                Assert.Contains(B1Pres + "\tvalue\t3", File.ReadAllText(exported));
                // Export and SaveCopyAs write the same contents, and neither moves FilePath away
                // from the opened file.
                Assert.Equal(File.ReadAllText(exported), File.ReadAllText(copy));
                // SaveAs without a target path fails with AspenPlusCxsException.
                await Assert.ThrowsAsync<AspenPlusCxsException>(() => cxsCase.Save(CxsSaveType.SaveAs));
            }
        }

        [Fact]
        public async Task RunOutsideLimitsThrowsWithTheCollectedErrors()
        {
            using (var cxsCase = new AspenPlusCxsCase(CaseCopy()))
            {
                cxsCase.ChangeCXSInput(new[] { Variable(B1Temp, 900) });

                var error = await Assert.ThrowsAsync<AspenPlusCxsException>(() => cxsCase.RunCaseThroughCxs());
                // The collected error text drops the leading asterisks and indentation and joins
                // the two error lines with a space, so "**  ERROR IN ..." and "    VALUE 900 ..."
                // become one line.
                string expected = "ERROR IN " + B1Temp + " VALUE 900 IS OUTSIDE ITS LIMITS -50 TO 500";
                Assert.Contains(expected, error.Message);
                Assert.Equal(expected, cxsCase.ExecutionErrors[0]);

                // A run within limits leaves ExecutionErrors empty, so errors from the failed run
                // are not carried over.
                cxsCase.ChangeCXSInput(new[] { Variable(B1Temp, 90) });
                await cxsCase.RunCaseThroughCxs();
                Assert.Empty(cxsCase.ExecutionErrors);
            }
        }

        [Fact]
        public void RejectsBadFilesAndUseAfterClose()
        {
            // An unknown extension fails with a plain Exception, while a missing file with a known
            // extension fails with AspenPlusCxsException.
            Assert.Equal("Unrecognized Aspen Plus file extension", Assert.Throws<Exception>(() => new AspenPlusCxsCase(CaseCopy(".txt"))).Message);
            string missing = Path.Combine(Path.GetTempPath(), "missing.bkp");
            Assert.StartsWith("Couldn't load A+ base case", Assert.Throws<AspenPlusCxsException>(() => new AspenPlusCxsCase(missing)).Message);

            var cxsCase = new AspenPlusCxsCase(CaseCopy());
            cxsCase.CloseCxsCase();
            // Disposing after CloseCxsCase doesn't throw, but a later change of inputs does.
            cxsCase.Dispose();
            Assert.Throws<AspenPlusCxsException>(() => cxsCase.ChangeCXSInput(new[] { Variable(B1Temp, 1) }));
        }
    }
}
