// Stand-in for GemBox.Document (not available here): tables of the validation report (rows, cells, border and width
// settings). The settings are kept only; DocumentModel.Save writes each row as one text line.
using System.Collections.Generic;
using System.Linq;

namespace GemBox.Document.Tables
{
    public class Table : Block
    {
        public TableFormat TableFormat { get; } = new TableFormat();
        public List<TableRow> Rows { get; } = new List<TableRow>();

        public Table(DocumentModel document, int rowCount, int columnCount)
        {
            for (int i = 0; i < rowCount; i++)
            {
                var row = new TableRow(document);
                for (int k = 0; k < columnCount; k++)
                    row.Cells.Add(new TableCell(document));
                Rows.Add(row);
            }
        }

        internal override IEnumerable<string> Lines()
        {
            return Rows.Select(r => string.Join(" | ", r.Cells.Select(c => string.Join(" ", c.Blocks.SelectMany(b => b.Lines())))));
        }
    }

    public class TableRow
    {
        public List<TableCell> Cells { get; } = new List<TableCell>();

        public TableRow(DocumentModel document)
        {
        }
    }

    public class TableCell
    {
        public List<Block> Blocks { get; } = new List<Block>();

        public TableCell(DocumentModel document)
        {
        }
    }

    public class TableFormat
    {
        public TableBorders Borders { get; } = new TableBorders();
        public TableWidth PreferredWidth { get; set; }
    }

    public class TableBorders
    {
        (MultipleBorderTypes Types, BorderStyle Style, Color Color, double Width) _borders;

        public void SetBorders(MultipleBorderTypes types, BorderStyle style, Color color, double width)
        {
            _borders = (types, style, color, width);
        }
    }

    public enum TableWidthUnit
    {
        Percentage
    }

    public class TableWidth
    {
        readonly double _value;
        readonly TableWidthUnit _unit;

        public TableWidth(double value, TableWidthUnit unit)
        {
            _value = value;
            _unit = unit;
        }
    }
}
