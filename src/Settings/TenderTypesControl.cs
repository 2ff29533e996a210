using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Brarovo.Integration.JDE.Settings
{
    /// <summary>
    /// Drop-down grid of payment types, Name and Key per row, that the user can add to, change and
    /// delete; the grid holds its own copies, so the list it was given stays as it was.
    /// </summary>
    public class TenderTypesControl : UserControl
    {
        private readonly DataGridView grid;

        public TenderTypesControl(List<TenderTypeInfo> tenderTypes)
        {
            grid = new DataGridView
            {
                Dock = DockStyle.Fill,
                AllowUserToAddRows = true,
                AllowUserToDeleteRows = true
            };
            grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Name" });
            // An int column, so the grid refuses a key that isn't a whole number.
            grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Key", CellTemplate = new DataGridViewTextBoxCell { ValueType = typeof(int) } });
            foreach (var type in tenderTypes ?? new List<TenderTypeInfo>())
                grid.Rows.Add(type.Name, type.Key);
            Controls.Add(grid);
            Height = 150;
        }

        public List<TenderTypeInfo> GetValues()
        {
            grid.EndEdit();
            return grid.Rows.Cast<DataGridViewRow>().Where(row => !row.IsNewRow)
                .Select(row => new TenderTypeInfo((int?)row.Cells[1].Value ?? 0, (string)row.Cells[0].Value)).ToList();
        }
    }
}
