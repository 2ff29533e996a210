/*
 * Drop-down editor for the payment type list: it opens a TenderTypesControl seeded with the edited
 * settings object's current list and takes the control's values once the drop-down closes. With no
 * provider or no context, the value comes back unchanged.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;

namespace Brarovo.Integration.JDE.Settings
{
    public class TenderTypesEditor : UITypeEditor
    {
        private IWindowsFormsEditorService editorService;

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        public override Object EditValue(ITypeDescriptorContext context, IServiceProvider provider, Object value)
        {
            if (provider == null)
                return value;
            
            editorService = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
            if (context != null)
            {
                // The edited object must be a JdeIntegrationSettings, or the cast throws; the
                // control starts from settings.TenderTypes, not from value.
                var settings = (JdeIntegrationSettings)context.Instance;
                var control = new TenderTypesControl(settings.TenderTypes);
                editorService.DropDownControl(control);
                // The new list is set on the settings object and returned, so the grid's own
                // assignment keeps it.
                value = settings.TenderTypes = control.GetValues();
            }
            return value;
        }
    }
}
