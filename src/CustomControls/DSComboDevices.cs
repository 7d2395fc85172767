using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects.MainConnector;
using ds.tools.lib;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace EvveRo.CustomControls
{
    /// <summary>
    /// Custom combo box with a data agent. WARNING! This is a Master-Agent specific combobox, 
    /// but it can have others assemblies and references. BUT, to be used inside Master - Agent application.
    /// If the combobox is used to locate an AGENT, set it with label property empty in properties,
    /// available by the combobox properties parent. So, this combo just will show a list of agents,
    /// arranging the local-agent (This computer) between agents, and if necessary, the command line object, too
    /// </summary>
    public partial class DSComboDevices : UserControl
    {
        /// <summary>
        /// Suffix appended to the local device's alias. IsAgentLocal finds the local device by
        /// looking for this text, so changing it changes that check.
        /// </summary>
        public static string THIS_DEVICE = "(This device)"; //Used to display the local agent on combobox.
        private bool haveWTS;

        public event EventHandler SelectedIndexChanged;

        /// <summary>
        /// AGENT super combo
        /// </summary>
        public DSComboDevices()
        {
            InitializeComponent();
            
            // Child's event trigger parent's event trigger
            cbAgents.SelectedIndexChanged += CbAgents_SelectedIndexChanged;
        }

        /// <summary>
        /// child Event trigger
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CbAgents_SelectedIndexChanged(object sender, EventArgs e)
        {
            SelectedIndexChanged?.Invoke(this, e);
        }

        /// <summary>
        /// The getter returns "-1" when nothing is selected. The setter ignores null and keeps the
        /// current selection.
        /// </summary>
        public string SelectedValue
        {
            set
            {
                if (value != null && this.cbAgents != null)
                    cbAgents.SelectedValue = value;
            }
            get
            {
                if (cbAgents != null && cbAgents.SelectedValue != null)
                {
                    return cbAgents.SelectedValue.ToString();
                }
                else
                {
                    return "-1";
                }
            }
        }

        /// <summary>
        /// Exposes the inner ComboBox so callers can work on it directly.
        /// </summary>
        public ComboBox CmbDevices
        {
            get { return cbAgents; }
        }


        /// <summary>
        /// To be sure that the combo will build command line WTS object, if required.
        /// </summary>
        [Browsable(true)]
        public bool HaveWTS
        {
            get
            {
                return haveWTS;
            }
            set
            {
                haveWTS = value;
            }
        }

        public string SelectedText
        {
            get { return cbAgents.SelectedText.ToString(); }
            set { cbAgents.SelectedText = value; }
        }

        /// <summary>
        /// to change the label
        /// </summary>
        [Category("Layout"), Description("Label Text."), Browsable(true)]
        public string AgentLabel
        {
            set
            {
                DSLabel.Text = value;
            }
            get
            {
                return DSLabel.Text;
            }
        }

        /// <summary>
        /// True only when the selected text contains THIS_DEVICE, the suffix that FillComboBox adds
        /// to the local device's row.
        /// </summary>
        public bool IsAgentLocal
        {
            get
            {
                return cbAgents.Text.Contains(THIS_DEVICE);
            }
        }

        /// <summary>
        /// Adjust the auto size combo to fit in form
        /// </summary>
        [Category("Layout"), Description("Set combobox size."), Browsable(true)]
        public float ComboDeviceWidth
        {
            get
            {
                // Column 1 holds the combo. The designer sizes it as a percentage, so the value is
                // a percent (85.42857) and not pixels.
                return tableLayoutPanel1.ColumnStyles[1].Width;
            }
            set
            {
                tableLayoutPanel1.ColumnStyles[1].Width = value;
            }
        }

        /// <summary>
        /// call directly from form_load, because can have locations that need thing combo be done before to be overwrited
        /// </summary>
        /// <param name="isjobs">used in agent page JOB to list only the devices whose key is not positive</param>
        public void FillComboBox(bool isjobs = false)
        {
            try
            {
                // DropDownList limits the user to the listed devices.
                cbAgents.DropDownStyle = ComboBoxStyle.DropDownList;

                DataTable dtDevices = new DataTable();
                dtDevices.Columns.Add("DisplayText", typeof(string));
                dtDevices.Columns.Add("Value", typeof(int));

                // Command Line is OPTIONAL  so it HAS TO BE HERE in first place always!!!
                if (HaveWTS)
                {
                    // Command Line uses value 0. When present it is always the first row, ahead of
                    // every device.
                    dtDevices.Rows.Add("Command Line", 0);
                }

                // Get all DEVICES 
                foreach (KeyValuePair<int, DSAgentDevice> devObjct in DSUtil.dicAgentDeviceList.Where(v => v.Value.Enabled))
                {
                    // With isjobs set, only devices whose key is zero or negative are listed.
                    // Otherwise every enabled device is listed.
                    if (!isjobs || devObjct.Key <= 0)
                    {
                        // The local device is the one whose DeviceFullName equals this machine's
                        // full name.
                        if (devObjct.Value.DeviceFullName.Equals(DSConstantArea.EnvrmFullNam))
                        {
                            dtDevices.Rows.Add(devObjct.Value.Alias + " " + THIS_DEVICE, devObjct.Key);
                        }
                        else
                        {
                            dtDevices.Rows.Add(devObjct.Value.Alias, devObjct.Key);
                        }
                    }
                }

                int MasterDevice_PK = DSUtil.MasterDevicePK;
                // The handler is detached while binding, so the selection that binding sets is not
                // passed on to subscribers of SelectedIndexChanged.
                this.cbAgents.SelectedIndexChanged -= CbAgents_SelectedIndexChanged;
                this.cbAgents.DataSource = dtDevices;
                this.cbAgents.SelectedIndexChanged += CbAgents_SelectedIndexChanged;
                cbAgents.DisplayMember = "DisplayText";
                cbAgents.ValueMember = "Value";

                // Select that device that has the primary key indicated by the writinginfodevice FK
                foreach (DataRow item in dtDevices.Rows)
                {
                    // Both sides are boxed ints, so this compares by value. If no row matches, the
                    // selection stays where binding put it.
                    if (item[1].Equals(MasterDevice_PK))
                    {
                        SelectedValue = MasterDevice_PK.ToString();
                        break;
                    }
                }

            }
            catch (Exception)
            {
                // On any failure the selection is reset to "-1".
                SelectedValue = "-1";
            }
        }

        /// <summary>
        ///   Event to be triggered by LataLoad event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void DSComboDevices_Load(object sender, EventArgs e)
        {
            try
            {
                // A control with this name is not filled here. It has to be filled by an explicit
                // FillComboBox call.
                if (((DSComboDevices)sender).Name == "cbAgentJob")
                {
                    return;
                }

                this.cbAgents.DropDownStyle = ComboBoxStyle.DropDownList;
                FillComboBox();
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("[DS ERROR: Agent 5,{0}] - Failed when filled combo! {1}", DSToolkitBase.LineNumber(), ex.Message));
            }
        }
    }
}
