using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace Brarovo.Integration.JDE.Settings
{
    /// <summary>
    /// Drop-down grid of payment types, Name and Key per row, that the user can add to, change and
    /// delete; it edits copies, so the list it was given stays as it was.
    /// </summary>
    public class TenderTypesControl : UserControl
    {
        private readonly BindingList<TenderTypeInfo> rows;
        private readonly DataGridView grid;

        public TenderTypesControl(List<TenderTypeInfo> tenderTypes)
        {
            rows = new BindingList<TenderTypeInfo>((tenderTypes ?? new List<TenderTypeInfo>())
                .Select(t => new TenderTypeInfo(t.Key, t.Name)).ToList());
            grid = new DataGridView
            {
                Dock = DockStyle.Fill,
                AutoGenerateColumns = false,
                AllowUserToAddRows = true,
                AllowUserToDeleteRows = true
            };
            grid.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = "Name", HeaderText = "Name" });
            grid.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = "Key", HeaderText = "Key" });
            grid.DataSource = rows;
            Controls.Add(grid);
            Height = 150;
        }

        public List<TenderTypeInfo> GetValues()
        {
            grid.EndEdit();
            return rows.ToList();
        }
    }
}
