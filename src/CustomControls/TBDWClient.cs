/*
 * Shows the current data warehouse connection details, read from the static DSDataWarehouse
 * settings. For single-tenant setups it also lets the user open the CTDataWSQL dialog prefilled
 * with those values. All label text is built once, in the constructor.
 */
using EvveRo.RENBELIX;
using System;
using System.Windows.Forms;


namespace EvveRo.CustomControls
{
    public partial class TBDWClient : UserControl
    {

        public TBDWClient()
        {
            this.InitializeComponent();
            // Server and database names are trimmed and passed through DSUnBracket before being
            // wrapped in square brackets for the title.
            lTitle.Text = @"Data Warehouse: [" + DSToolkitBase.DSUnBracket(DSDataWarehouse.ServerName.Trim(), false) + @"].[" + DSToolkitBase.DSUnBracket(DSDataWarehouse.DBName.Trim(), false) + @"]";
            // The verbatim string keeps its line breaks and source indentation, so each field
            // appears on its own line in the label.
            lDescription.Text = @"SQL Instance: " + DSDataWarehouse.ServerName.Trim() + @"
									DB Name: " + DSDataWarehouse.DBName.Trim() + @"             
									Default schema: " + DSConstantArea.EnvrmDSDWShm + @"
									" + (DSDataWarehouse.MultiTenant ? "Multi-Tenant" : "Single-Tenant") + @"
									PK: " + DSDataWarehouse.Key + @"
									Device: " + DSDataWarehouse.DW_DeviceFullName  ;
            
            // Editing is offered only for single-tenant warehouses.
            bModify.Visible = !DSDataWarehouse.MultiTenant;
        }

		private void bModify_Click(object sender, EventArgs e)
		{
			// Enabled is always sent as "True", and MultiTenant is sent as the text form of the
			// bool.
			StDataWarehouse dw = new StDataWarehouse()
			{
				DataWarehouse_key = DSDataWarehouse.Key,
				ServerName = DSDataWarehouse.ServerName,
				DBName = DSDataWarehouse.DBName,
				Schema = DSDataWarehouse.Schema_BaseName,
				Username = DSDataWarehouse.Username,
				Password = DSDataWarehouse.Password,
				AuthenticationType = DSDataWarehouse.AutenticationType,
				Enabled = "True",
				MultiTenant = DSDataWarehouse.MultiTenant.ToString(),

				DeviceFullName = DSDataWarehouse.DW_DeviceFullName,
				AgentDevice_Key = DSDataWarehouse.DW_AgentKey,
			};

			CTDataWSQL f = new CTDataWSQL();
			f.DW_Updating = dw;
			Default.ConfirmReturn = false;

			f.ShowDialog();

			if(DSConstantArea.EnvrmDominio_on && DSConstantArea.UIADM_on)
            {
				Show();
			}
		}


	}
}
