/*
 * Wraps one Aspen Plus case opened through CXS. The constructor picks the file type from the
 * extension and opens the case hidden, with a message handler attached. Values are read with
 * BatchGet, written with BatchSet, and custom actions go through InvokeAction. Run and Save each
 * create a TaskCompletionSource, start the CXS operation and await it. OnCxsMessage completes or
 * cancels that source as EndOfRun, Error, GeneralResult or Log messages arrive, and collects error
 * text into ExecutionErrors along the way. Closing is guarded by isCxsCaseOpen, so Dispose after
 * CloseCxsCase does nothing.
 */
using BelneLia.AspenCxs;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;

namespace BelneLia.SimulationService.Extraction
{
    #region Navigating Aspen Plus CXS objects
    // This section includes classes to help navigating the Aspen Plus CXS objects
    
    public class CxsVariable
    {
        /// <summary>
        /// Path and Unit are passed as-is to BatchSet by ChangeCXSInput, which always writes the
        /// "value" attribute.
        /// </summary>
        public string Path { get; set; }
        public string Unit { get; set; }
        public object Value { get; set; }
    }
    #endregion


    public class AspenPlusCxsCase : IDisposable
    {
        #region Fields
        /// <summary>
        /// Cleared at the start of each run and filled by OnCxsMessage; its entries become the text
        /// of the exception thrown when a run is cancelled.
        /// </summary>
        public List<string> ExecutionErrors { get; private set; } = new List<string>();
        #endregion

        #region Properties
        public AspenPlusFileType FileType { get; private set; }

        public string FilePath { get; private set; }

        /// <summary>
        /// Set from the file name when the case opens; SaveAs changes FilePath but leaves RunId as
        /// it was.
        /// </summary>
        public string RunId { get; private set; }
        public string Status
        {
            get { return CxsCase.Status; }
        }

        private BelneLia.AspenCxs.CxsCase CxsCase { get; set; }
        private bool isCxsCaseOpen { get; set; }

        /// <summary>
        /// Stays null until the first run, which is why the message handler only reaches it through
        /// the null-conditional operator.
        /// </summary>
        private TaskCompletionSource<bool> CxsRunFinisedTaskCompletion { get; set; }

        private TaskCompletionSource<bool> CxsPostRunFinisedTaskCompletion { get; set; }

        /// <summary>
        /// True while Log lines after an "**  ERROR" line are still being appended to the last
        /// recorded error.
        /// </summary>
        private bool IsLoggingError { get; set; }

        #endregion

        /// <summary>
        /// Create a new AspenPlusCxsCase. filePath is the path to the file that will be operated upon
        /// </summary>
        public AspenPlusCxsCase(string filePath)
        {
            // Determine the file type
            switch (Path.GetExtension(filePath).ToLower())
            {
                // The extension is lowercased first, so "Case.APWZ" gives ".apwz" and maps to
                // APWZ.
                case ".bkp":
                    FileType = AspenPlusFileType.BKP;
                    break;
                case ".apw":
                    FileType = AspenPlusFileType.APW;
                    break;
                case ".apwz":
                    FileType = AspenPlusFileType.APWZ;
                    break;
                default:
                    // Thrown before any CXS object exists, so there is nothing to close.
                    throw new Exception("Unrecognized Aspen Plus file extension");
            }

            // Open the case through CXS
            OpenCxsCase(filePath, true);

        }

        public object CxsGet(string path, string attribute, string unit = null)
        {
            return CxsCase.BatchGet(path, attribute, unit);
        }

        public string CxsGetAsInvariantCulture(string path, string attribute, string unit = null) 
        {
            // A null result becomes an empty string; any other result is converted with ToString
            // before the numeric check.
            object o = CxsGet(path, attribute, unit);
            if (o == null)
            {
                return string.Empty;
            }

            string rString = o.ToString();
            double d;
            // NumberStyles.Any accepts group separators, so under a culture using ',' for decimals
            // "1,5" parses to 1.5 and is returned as "1.5"; text that does not parse is returned
            // unchanged.
            if (double.TryParse(rString, NumberStyles.Any, CultureInfo.CurrentCulture, out d))
            {
                rString = d.ToString(CultureInfo.InvariantCulture);
            }

            return rString;
        }

        public object InvokeCxsAction(string action, params object[] args)
        {
            // Every custom action is routed through the same "appModel.Custom Actions" target.
            return CxsCase.InvokeAction("appModel.Custom Actions", action, args);
        }

        public void CloseCxsCase()
        {
            if (!isCxsCaseOpen)
            {
                return;
            }

            // The flag is cleared before teardown, so any later call returns at the guard above
            // instead of closing a second time.
            isCxsCaseOpen = false;
            // The handler is detached before CloseCase, so messages raised during shutdown no
            // longer reach OnCxsMessage.
            CxsCase.Message -= CXSMessageHandler;
            CxsCase.CloseCase();
            CxsCase.KillCase();
            CxsCase.Dispose();
        }

        public async Task Save(CxsSaveType saveType = CxsSaveType.Save, string filePath = "")
        {
            // The source is created before the save call, so a completion message raised while
            // Save runs is not missed. It is completed by a GeneralResult message or a Log line
            // containing "Run Saved".
            CxsPostRunFinisedTaskCompletion = new TaskCompletionSource<bool>();
            
            if (saveType == CxsSaveType.Save)
            {
                CxsCase.Save();
            }
            else
            {
                if (String.IsNullOrEmpty(filePath))
                {
                    throw new AspenPlusCxsException("When choosing SaveAs or SaveCopyAs a file path must be provided");
                }

                if (saveType == CxsSaveType.SaveAs)
                {
                    CxsCase.SaveAs(filePath);
                    // Only SaveAs moves FilePath to the new file; SaveCopyAs leaves the case
                    // pointing at the current file.
                    FilePath = filePath;
                }

                else if (saveType == CxsSaveType.SaveCopyAs)
                {
                    CxsCase.SaveCopyAs(filePath);
                }
            }
            await CxsPostRunFinisedTaskCompletion.Task;
        }

        public void ExportFiles(CustomCxsExportActions customAction, string fileName)
        {
            // Export expects the action code as an int, followed by the target file name.
            object[] exportOptions = new object[] { (int)customAction, fileName }; 
            InvokeCxsAction("Export", exportOptions);
        }

        /// <summary>
        /// Run the case again (e.g. after adjustments to component attributes). This method will
        /// block until the run is complete
        /// </summary>
        public async Task RunCaseThroughCxs(bool reinitialize = false)
        {
            // Clear prior runs information
            ExecutionErrors.Clear();
            // Reset so that a continuation left open by an earlier run does not append text to
            // this run's errors.
            IsLoggingError = false;

            // Create a task to await for the run to finish.
            CxsRunFinisedTaskCompletion = new TaskCompletionSource<bool>();
            
            // Request a re-initialization if requested
            if (reinitialize)
            {
                // Initialization runs before Solver.Run.
                CxsCase.InvokeAction("Top.Solver", "Initialize");
            }

            // ask the cxs to run
            CxsCase.Solver.Run();
            

            // Wait for the callback
#pragma warning disable CA1031 // Catch the expected Exception that occurs upon no simulations to run. 
            try
            {
#pragma warning restore CA1031 // Catch the expected Exception that occurs upon no simulations to run. 

                // Completes on EndOfRun. An Error message or termination text in the log cancels
                // the source instead, and the await then throws TaskCanceledException.
                await CxsRunFinisedTaskCompletion.Task;
            }
            catch (TaskCanceledException)
            {
                StringBuilder sb = new StringBuilder($"Execution of {CxsCase.CaseFileName} was terminated unexpectedly. ");
                if (ExecutionErrors.Count > 0)
                {
                    sb.Append("Errors: ");
                    foreach (string s in ExecutionErrors)
                    {
                        // Each error is followed by "." and a newline, so errors "A" and "B" give
                        // "... Errors: A.\nB.\n".
                        sb.Append(s);
                        sb.AppendLine(".");
                    }
                }
                throw new AspenPlusCxsException(sb.ToString());
            }

        }

        /// <summary>
        /// Change an Aspen Plus input variable in the underlying .apw file (not the loaded A+ process)
        /// </summary>
        public void ChangeCXSInput(IEnumerable<CxsVariable> variables)
        {
            ThrowIfCxsCaseClosed();

            foreach (CxsVariable v in variables)
            {
                try
                {
                    // Variables are applied one at a time, so any written before a failure stay
                    // applied.
                    CxsCase.BatchSet(v.Path, "value", v.Unit, v.Value);
                }
                catch (CxsException cxe)
                {
                    if ((cxe.InnerException as COMException) != null)
                    {
                        // COM errors with this one code are swallowed and the loop moves on to the
                        // next variable. Any other COM failure closes the case and rethrows; other
                        // failures are rethrown.
                        if ((cxe.InnerException as COMException).ErrorCode != -2147176445)
                        {
                            // After this, later ChangeCXSInput calls fail at ThrowIfCxsCaseClosed;
                            // the bare throw keeps the original CxsException.
                            CloseCxsCase();
                            throw;
                        }
                    }
                    else
                        throw;
                }
            }
        }

        #region IDispose

        public void Dispose()
        {
            // Delegates to CloseCxsCase, whose guard makes repeated Dispose calls harmless.
            CloseCxsCase();
        }
        #endregion

        private void OpenCxsCase(string filePath, bool createNew = true)
        {
            if (createNew)
            {
                // The message handler is attached only when a new CxsCase is created; the
                // constructor always passes true.
                CxsCase = new BelneLia.AspenCxs.CxsCase() { Visible = false };

                // add event handler for CXS messages and command log
                CxsCase.Message += CXSMessageHandler;
            }

            CxsCase.CaseFilePath = filePath;

            CxsCase.OpenCase();
            // The flag is set before the check below so that CloseCxsCase in the failure branch
            // actually tears the case down instead of returning at its guard.
            isCxsCaseOpen = true;
            // The application-name check rejects files that CXS opened with a different
            // application; the case is closed before the error is thrown.
            if (!CxsCase.IsConnected || CxsCase.ApplicationName.ToUpper() != "ASPEN PLUS")
            {
                CloseCxsCase();
                throw new AspenPlusCxsException($"Couldn't load A+ base case {filePath} with CXS.");
            }

            FilePath = filePath;
            // "Base.apw" gives a RunId of "Base".
            RunId = Path.GetFileNameWithoutExtension(FilePath);
        }

        private void ThrowIfCxsCaseClosed()
        {
            if (!isCxsCaseOpen)
            {
                throw new AspenPlusCxsException("Attempting to use a CXSCase but it has already been closed.");
            }
        }

        #region CXS WARNING EVENTS
        private void CXSMessageHandler(Object sender, CxsMessageEventArgs args)
        {
            // A single event can carry several messages, and they are handled in order.
            foreach (CxsMessage messageObj in args.Messages)
            {
                OnCxsMessage(messageObj);
            }
        }

        private void OnCxsMessage(CxsMessage message)
        {
            var type = message.MessageType;

            switch (type)
            {
                case CxsMessageType.EndOfRun:
                    // TrySetResult does nothing if an earlier Error already cancelled the source,
                    // so that run still ends with an exception.
                    CxsRunFinisedTaskCompletion?.TrySetResult(true);
                    break;

                case CxsMessageType.Error:
                    ExecutionErrors.Add(message.Text.Trim());
                    CxsRunFinisedTaskCompletion?.TrySetCanceled();
                    break;

                case CxsMessageType.GeneralResult:
                    CxsPostRunFinisedTaskCompletion?.TrySetResult(true);
                    break;

                case CxsMessageType.Log:
                    // Lines are trimmed, so a line holding only whitespace counts as empty and
                    // ends an error block.
                    string messageText = message.Text.Trim();

                    // Check flags to capture all text of validation and run error messages
                    if (IsLoggingError)
                    {
                        if (string.IsNullOrEmpty(messageText))
                        {
                            IsLoggingError = false;
                        }
                        else if (!messageText.StartsWith("**  ERROR"))
                        {
                            // A new error marker starts its own error below. This relies on an
                            // error having been added first. IsLoggingError is only set right
                            // after an Add, and it is reset at the start of each run.
                            ExecutionErrors[ExecutionErrors.Count - 1] += " " + messageText;
                        }
                    }

                    // This text is recorded only if no error was collected earlier, so more
                    // detailed errors already captured take precedence in the exception message.
                    if (messageText.Contains("EXECUTION IS TERMINATED: SIMULATION WILL NOT BE EXECUTED") || messageText.Contains("SECURITY CHECK FAILED"))
                    {
                        if (ExecutionErrors.Count == 0)
                        {
                            ExecutionErrors.Add(messageText);
                        }

                        CxsRunFinisedTaskCompletion?.TrySetCanceled();
                    }
                    else if (messageText.Contains("Error_while_checking_out_license") && !ExecutionErrors.Contains(messageText))
                    {
                        ExecutionErrors.Add(messageText);
                    }
                    else if (messageText.StartsWith("**  ERROR"))
                    {
                        IsLoggingError = true;
                        // Substring(4) drops the leading "**  ", so "**  ERROR in block" is stored
                        // as "ERROR in block", and the lines that follow are appended to it.
                        ExecutionErrors.Add(messageText.Substring(4));
                    }
                    else if (messageText.Contains("Run Saved"))
                    {
                        // Some saves report completion through the log rather than through a
                        // GeneralResult message.
                        CxsPostRunFinisedTaskCompletion?.TrySetResult(true);
                    }

                    break;

                default:
                    break;
            }
        }

        #endregion
    }
}
