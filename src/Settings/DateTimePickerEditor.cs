/*
 * Property-grid drop-down editor that picks a date with a DevExpress DateNavigator. EditValue
 * shows the navigator seeded with the current value, waits while the drop-down is open, and
 * returns the navigator's date. A click in the navigator closes the drop-down, so one click both
 * selects and commits.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Globalization;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using DevExpress.XtraScheduler;

namespace Brarovo.Integration.JDE.Settings
{
    public class DateTimePickerEditor : UITypeEditor
    {
        /// <summary>
        /// Set in EditValue and read by the click handler; when the provider offers no editor
        /// service it stays null and the value is returned unchanged.
        /// </summary>
        private IWindowsFormsEditorService editorService;
        private readonly DateNavigator dateNavigator = new DateNavigator();

        public DateTimePickerEditor()
        {
            dateNavigator.Click += DateNavigatorOnClick;
            dateNavigator.DateFormat = DateTimeFormatInfo.CurrentInfo;
            dateNavigator.BoldAppointmentDates = false;
            dateNavigator.ShowWeekNumbers = false;
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        public override Object EditValue(ITypeDescriptorContext context, IServiceProvider provider, Object value)
        {
            if (provider != null)
                editorService = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;

            if (editorService != null)
            {
                // A null value starts the navigator at the current date and time.
                dateNavigator.DateTime = value == null ? DateTime.Now : (DateTime)value;

                editorService.DropDownControl(dateNavigator);
                value = dateNavigator.DateTime;
            }
            return value;
        }

        private void DateNavigatorOnClick(Object sender, EventArgs eventArgs)
        {
            if (editorService != null)
                editorService.CloseDropDown();
        }
    }
}
