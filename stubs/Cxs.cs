// Stand-in for the simulator's CXS automation server (namespace BelneLia.AspenCxs), which can't be
// had here. It runs no simulation: a case file is text, one node attribute a line,
// "path<TAB>attribute<TAB>value", and a run only checks each node's value against its limits.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace BelneLia.AspenCxs
{
    public enum CxsMessageType
    {
        Log,
        Error,
        EndOfRun,
        GeneralResult
    }

    public class CxsMessage
    {
        public CxsMessageType MessageType { get; set; }
        public string Text { get; set; }
    }

    public class CxsMessageEventArgs : EventArgs
    {
        public IEnumerable<CxsMessage> Messages { get; set; }
    }

    public class CxsException : Exception
    {
        public CxsException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public class CxsCase : IDisposable
    {
        /// <summary>Node attribute values keyed by "path TAB attribute", in file order.</summary>
        private readonly Dictionary<string, string> attributes = new Dictionary<string, string>();

        public CxsCase()
        {
            Solver = new CxsSolver(this);
        }

        public bool Visible { get; set; }
        public event EventHandler<CxsMessageEventArgs> Message;
        public string CaseFilePath { get; set; }
        public string CaseFileName => Path.GetFileName(CaseFilePath);
        public bool IsConnected { get; private set; }
        public string ApplicationName { get; private set; }
        public string Status { get; internal set; } = "closed";
        public CxsSolver Solver { get; }

        public void OpenCase()
        {
            if (!File.Exists(CaseFilePath))
                return;
            attributes.Clear();
            foreach (string line in File.ReadLines(CaseFilePath))
            {
                string[] parts = line.Split('\t');
                if (parts.Length == 3)
                    attributes[parts[0] + "\t" + parts[1]] = parts[2];
            }
            IsConnected = true;
            ApplicationName = "Aspen Plus";
            Status = "opened";
        }

        /// <summary>
        /// The stored value, or null. "child_ids" lists the distinct next path segments below the
        /// path, one a line: empty for a leaf, null for an unknown path. Units are not converted.
        /// </summary>
        public object BatchGet(string path, string attribute, string unit)
        {
            if (attribute == "child_ids")
            {
                IEnumerable<string> paths = attributes.Keys.Select(k => k.Substring(0, k.IndexOf('\t')));
                if (!paths.Any(p => p == path || p.StartsWith(path + ".")))
                    return null;
                return string.Join("\n", paths.Where(p => p.StartsWith(path + "."))
                    .Select(p => p.Substring(path.Length + 1).Split('.')[0]).Distinct());
            }
            return attributes.TryGetValue(path + "\t" + attribute, out string value) ? value : null;
        }

        public void BatchSet(string path, string attribute, string unit, object value)
        {
            attributes[path + "\t" + attribute] = Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public void Save()
        {
            SaveCopyAs(CaseFilePath);
        }

        public void SaveAs(string path)
        {
            CaseFilePath = path;
            Save();
        }

        public void SaveCopyAs(string path)
        {
            Write(path);
            Raise(new CxsMessage { MessageType = CxsMessageType.GeneralResult, Text = "Saved " + path });
        }

        /// <summary>"Export" with (code, file name) writes the nodes to the file; other actions do nothing.</summary>
        public object InvokeAction(string target, string action, params object[] args)
        {
            if (action == "Export")
                Write((string)args[1]);
            return null;
        }

        public void CloseCase()
        {
            IsConnected = false;
            Status = "closed";
        }

        public void KillCase()
        {
            CloseCase();
        }

        public void Dispose()
        {
            CloseCase();
        }

        /// <summary>Each node path with its value and limits.</summary>
        internal IEnumerable<(string Path, string Value, string Lower, string Upper)> Values()
        {
            foreach (string key in attributes.Keys.Where(k => k.EndsWith("\tvalue")))
            {
                string path = key.Substring(0, key.Length - "\tvalue".Length);
                yield return (path, attributes[key], BatchGet(path, "lower_limit", null) as string, BatchGet(path, "upper_limit", null) as string);
            }
        }

        internal void Raise(params CxsMessage[] messages)
        {
            Message?.Invoke(this, new CxsMessageEventArgs { Messages = messages });
        }

        private void Write(string path)
        {
            File.WriteAllLines(path, attributes.Select(a => a.Key + "\t" + a.Value));
        }
    }

    public class CxsSolver
    {
        private readonly CxsCase owner;

        internal CxsSolver(CxsCase owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Raises the run's log, then EndOfRun; a value outside its limits gives an error block
        /// ("**  ERROR" line, detail line, empty line) and an Error message instead.
        /// </summary>
        public void Run()
        {
            var messages = new List<CxsMessage> { Log("Run started for " + owner.CaseFileName) };
            int errors = 0;
            foreach (var node in owner.Values())
            {
                double value = Parse(node.Value, double.NaN);
                if (value < Parse(node.Lower, double.NegativeInfinity) || value > Parse(node.Upper, double.PositiveInfinity))
                {
                    errors++;
                    messages.Add(Log("**  ERROR IN " + node.Path));
                    messages.Add(Log($"    VALUE {node.Value} IS OUTSIDE ITS LIMITS {node.Lower} TO {node.Upper}"));
                    messages.Add(Log(string.Empty));
                }
            }
            owner.Status = errors > 0 ? "errors" : "run";
            messages.Add(errors > 0
                ? new CxsMessage { MessageType = CxsMessageType.Error, Text = $"Run ended with {errors} error(s)" }
                : new CxsMessage { MessageType = CxsMessageType.EndOfRun, Text = "Run completed" });
            owner.Raise(messages.ToArray());
        }

        private static CxsMessage Log(string text)
        {
            return new CxsMessage { MessageType = CxsMessageType.Log, Text = text };
        }

        private static double Parse(string text, double otherwise)
        {
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : otherwise;
        }
    }
}
