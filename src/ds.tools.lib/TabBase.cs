using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using EvveRo;
using EvveRo.RENBELIX;

namespace ds.tools.lib
{
    /// <summary>
    /// The base of the settings tabs (TBGeneral, TBDevices, TBAgentControl, TBJobs): a snapshot of
    /// the tab's input values, taken by SaveInitialValues, that HasChanges compares against.
    /// </summary>
    public class TabBase : UserControl
    {
        private readonly Dictionary<Control, string> dicInitialValues = new Dictionary<Control, string>();

        /// <summary>
        /// Vendor staff in the admin UI, the same gate as the TBDataWarehouse and TBDWClient tabs.
        /// </summary>
        protected bool IsPelvoTorUser
        {
            get { return DSConstantArea.EnvrmDominio_on && DSConstantArea.UIADM_on; }
        }

        protected void SaveInitialValues(Control root)
        {
            dicInitialValues.Clear();
            ReadValues(root, dicInitialValues);
        }

        protected bool HasChanges(Control root)
        {
            Dictionary<Control, string> dicValues = new Dictionary<Control, string>();
            ReadValues(root, dicValues);
            if (dicValues.Count != dicInitialValues.Count) return true;
            foreach (KeyValuePair<Control, string> item in dicValues)
            {
                if (!dicInitialValues.TryGetValue(item.Key, out string sValue) || sValue != item.Value) return true;
            }
            return false;
        }

        /// <summary>
        /// Takes the "*" off the Save button and clears the tab's change flag.
        /// </summary>
        protected void ResetToInitialState(Button bSave, TabSettings tabSettings)
        {
            bSave.Text = bSave.Text.Replace("*", "");
            Default.dicTabSettingsChange[tabSettings] = false;
        }

        /// <summary>
        /// The device list of a grid's "AgentDevice_Key" combo column (Alias, AgentDevice_Key). Under Mono the
        /// combo cell keeps the text it shows as its value, so the grids hold the device's alias and Save turns
        /// it back into the key.
        /// </summary>
        protected static System.Data.DataTable Devices(DataGridView grid) => (System.Data.DataTable)((DataGridViewComboBoxColumn)grid.Columns["AgentDevice_Key"]).DataSource;

        /// <summary>The alias of device key in devices, or the key itself when the list has no such device.</summary>
        protected static object DeviceAlias(System.Data.DataTable devices, object key) =>
            devices.Select("AgentDevice_Key = " + int.Parse(key.ToString())).Select(a => a["Alias"]).FirstOrDefault() ?? key;

        /// <summary>The key of the device listed under alias in devices.</summary>
        protected static int DeviceKey(System.Data.DataTable devices, object alias) =>
            devices.Select("Alias = '" + alias.ToString().Replace("'", "''") + "'").Select(a => (int)a["AgentDevice_Key"]).First();

        private static void ReadValues(Control parent, Dictionary<Control, string> dicValues)
        {
            foreach (Control ctrl in parent.Controls)
            {
                switch (ctrl)
                {
                    case TextBoxBase txt: dicValues[ctrl] = txt.Text; break;
                    case ComboBox cmb: dicValues[ctrl] = cmb.Text; break;
                    case CheckBox chk: dicValues[ctrl] = chk.Checked.ToString(); break;
                    case RadioButton rdb: dicValues[ctrl] = rdb.Checked.ToString(); break;
                    case NumericUpDown num: dicValues[ctrl] = num.Value.ToString(); break;
                    case DateTimePicker dtp: dicValues[ctrl] = dtp.Value.ToString("o"); break;
                    case DataGridView dgv:
                        dicValues[ctrl] = string.Join("\n", dgv.Rows.Cast<DataGridViewRow>()
                            .Select(row => string.Join("\t", row.Cells.Cast<DataGridViewCell>().Select(cell => Convert.ToString(cell.Value)))));
                        break;
                }
                if (ctrl.HasChildren) ReadValues(ctrl, dicValues);
            }
        }
    }
}
