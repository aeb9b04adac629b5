// Stand-in for the simulator's results-database (ADS) reader (namespaces BelneLia.Adb.Interfaces,
// BelneLia.Adb.CsLayer and AdbBrowser), which can't be had here. It reads an XML file in place of
// the binary database: nested <Record name="..." type="..." value="..." unitrow="..."/> elements,
// value and unitrow optional, the root being the top record.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using BelneLia.Adb.CsLayer;
using BelneLia.Adb.Interfaces;
using Stubs;

namespace BelneLia.Adb.Interfaces
{
    public interface IAdbRecord
    {
    }

    public interface IAdbTop
    {
        IAdbRecord TopRecord();
    }
}

namespace BelneLia.Adb.CsLayer
{
    public class AdbBaseRecord : IAdbRecord
    {
        internal AdbBaseRecord(XElement element)
        {
            Name = (string)element.Attribute("name");
            Type = (string)element.Attribute("type");
            Value = (string)element.Attribute("value");
            UnitRow = (int?)element.Attribute("unitrow");
            Records = element.Elements("Record").Select(e => new AdbBaseRecord(e)).ToList();
        }

        public string Name { get; }
        public string Type { get; }
        public string Value { get; }
        public int? UnitRow { get; }
        public IList<AdbBaseRecord> Records { get; }
    }

    public class AdbTop : IAdbTop
    {
        private readonly AdbBaseRecord top;

        private AdbTop(AdbBaseRecord top)
        {
            this.top = top;
        }

        /// <summary>Loads the file; throws where it is missing or not a record tree.</summary>
        public static AdbTop OpenCreate(string path, bool create, bool readOnly)
        {
            XElement root = XDocument.Load(path).Root;
            if (root.Name != "Record")
                throw new InvalidDataException("Not a results file: " + path);
            return new AdbTop(new AdbBaseRecord(root));
        }

        public IAdbRecord TopRecord()
        {
            return top;
        }
    }
}

namespace AdbBrowser
{
    /// <summary>A node of the results browser tree; its children are there only while it is expanded.</summary>
    public abstract class AdbBrowserNode
    {
        public string NodeName { get; protected set; }
        public string MyType { get; protected set; }
        public string Name => NodeName + " (" + MyType + ")";
        public string Value { get; protected set; }
        public int? UnitRow { get; protected set; }
        public ObservableCollection<AdbBrowserNode> Children { get; } = new ObservableCollection<AdbBrowserNode>();

        public abstract void OnExpand();

        public void OnCollapse()
        {
            Children.Clear();
        }
    }

    public class AdbBrowserRecordNode : AdbBrowserNode
    {
        private readonly AdbBaseRecord record;

        public AdbBrowserRecordNode(AdbBaseRecord record, string nodeName, AdbBrowserNode parent)
        {
            this.record = record;
            NodeName = nodeName;
            MyType = record.Type;
            Value = record.Value;
            UnitRow = record.UnitRow;
        }

        /// <summary>Fills the children once; expanding an expanded node adds nothing.</summary>
        public override void OnExpand()
        {
            if (Children.Count > 0)
                return;
            foreach (AdbBaseRecord child in record.Records)
                Children.Add(new AdbBrowserRecordNode(child, child.Name, this));
        }
    }

    /// <summary>The units table: Rows[i] is units-table row i + 1, Columns[0] its SI unit.</summary>
    public static class UnitsTable
    {
        public static IList<UnitsRow> Rows => RcUnitsFile.Rows;
    }
}
