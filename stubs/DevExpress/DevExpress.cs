// Stand-ins for the DevExpress controls the plug-in uses (XtraEditors, XtraScheduler): each is a
// thin subclass of the nearest WinForms control, with only the members the plug-in calls.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;

namespace DevExpress.XtraEditors
{
    public class XtraUserControl : UserControl
    {
    }

    public class SimpleButton : Button
    {
    }

    public class LabelControl : Label
    {
    }

    /// <summary>The editor's properties object; BeginInit and EndInit do nothing here.</summary>
    public class RepositoryItem : ISupportInitialize
    {
        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }

    public class MarqueeProgressBarControl : ProgressBar
    {
        public MarqueeProgressBarControl()
        {
            Style = ProgressBarStyle.Marquee;
        }

        public RepositoryItem Properties { get; } = new RepositoryItem();

        public object EditValue { get; set; }
    }

    public class CheckEdit : CheckBox
    {
        public CheckEdit()
        {
            Properties = new CheckEditProperties(this);
        }

        public CheckEditProperties Properties { get; private set; }

        public class CheckEditProperties : RepositoryItem
        {
            private readonly CheckEdit owner;

            public CheckEditProperties(CheckEdit owner)
            {
                this.owner = owner;
            }

            public string Caption
            {
                get { return owner.Text; }
                set { owner.Text = value; }
            }
        }
    }

    /// <summary>A checked list whose items keep their own check state.</summary>
    public class CheckedListBoxControl : CheckedListBox, ISupportInitialize
    {
        public CheckedListBoxControl()
        {
            CheckOnClick = true;
        }

        public void BeginInit()
        {
        }

        /// <summary>Shows each item's own check state once the designer has added the items.</summary>
        public void EndInit()
        {
            for (var i = 0; i < Items.Count; i++)
            {
                if (Items[i] is CheckedListBoxItem item)
                    SetItemCheckState(i, item.CheckState);
            }
        }

        protected override void OnItemCheck(ItemCheckEventArgs ice)
        {
            base.OnItemCheck(ice);
            if (Items[ice.Index] is CheckedListBoxItem item)
                item.CheckState = ice.NewValue;
        }
    }
}

namespace DevExpress.XtraEditors.Controls
{
    public class CheckedListBoxItem
    {
        public CheckedListBoxItem(object value, string description, CheckState checkState)
        {
            Value = value;
            Description = description;
            CheckState = checkState;
        }

        public object Value { get; set; }

        public string Description { get; set; }

        public CheckState CheckState { get; set; }

        public override string ToString()
        {
            return Description;
        }
    }
}

namespace DevExpress.XtraScheduler
{
    /// <summary>A month calendar; picking a date raises Click.</summary>
    public class DateNavigator : MonthCalendar
    {
        public DateTime DateTime
        {
            get { return SelectionStart; }
            set { SetDate(value); }
        }

        public DateTimeFormatInfo DateFormat { get; set; }

        public bool BoldAppointmentDates { get; set; }

        protected override void OnDateSelected(DateRangeEventArgs drevent)
        {
            base.OnDateSelected(drevent);
            OnClick(drevent);
        }
    }
}
