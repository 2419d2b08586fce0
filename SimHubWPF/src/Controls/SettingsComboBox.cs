using System.Collections;
using System.Windows.Controls;

namespace SimHubWPF.Controls
{
    /// <summary>
    /// A settings choice; given a dictionary, it shows the values and selects by key.
    /// </summary>
    public class SettingsComboBox : ComboBox
    {
        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            if (newValue is IDictionary)
            {
                DisplayMemberPath = "Value";
                SelectedValuePath = "Key";
            }
        }
    }
}
