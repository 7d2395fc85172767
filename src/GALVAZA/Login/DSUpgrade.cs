/*
 * Dialog that lists the client-type agent devices assigned to one entity and, on confirmation,
 * schedules an upgrade request for each device the user checks. The Load handler fills the checked
 * list from the metadata database. It puts a select-all entry at position 0 and records in a
 * dictionary which device key sits at each later position. The confirm handler walks positions 1
 * onward and, for each checked one, looks up its device key and inserts a scheduled row into
 * AgentProtocol. The list and the dictionary must stay aligned, because the dictionary is the only
 * link from a list position back to a device.
 */
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects;
using ds.tools.lib;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

namespace EvveRo.GALVAZA.Login
{
    public partial class DSUpgrade : Form
    {
        int Entity_Key;
        string EntityID = string.Empty;

        /// <summary>
        /// Maps a list position to its AgentDevice_Key. Positions start at 1 because position 0
        /// holds the select-all entry, so the first device row read is stored under key 1.
        /// </summary>
        Dictionary<int, int> dicDeviceIndexKey = new Dictionary<int, int>();

        public DSUpgrade()
        {
            InitializeComponent();
        }

        public DSUpgrade(int entity_Key, string entityID)
        {
            InitializeComponent();
            Entity_Key = entity_Key;
            EntityID = entityID;

            // Appends the entity ID to the caption set by the designer, separated by " - ".
            Text = Text + " - " + EntityID;
        }

        private void DSUpgrade_Load(object sender, EventArgs e)
        {
            // The select-all entry is added first so that it occupies position 0, which both the
            // selection handler and the confirm loop depend on.
            clbEntities.Items.Clear();
            clbEntities.Items.Add("Mark all devices.");
            LoadClientDevices();
        }

        private void LoadClientDevices()
        {
            // Returns the client-type ('C') devices linked to the entity through
            // EntityAgentDevice; the entity key is passed as a parameter, while the refresh time
            // is formatted into the text.
            string cmmText = $@"
            SELECT 
				ad.AgentDevice_Key,
				ad.AgentType,                                                                                                                                                                                     
				COALESCE(ea.IsDefault, 0) as IsDefault,
				ad.DeviceFullName,
				COALESCE(ad.NetworkPath,'') as AgentPathPort, 
				ad.ExePath as DevicePath,
				ad.Alias,
                ad.Version,
                CASE WHEN ea.LastAssign IS NOT NULL THEN 1 ELSE 0 END as LastAssign,
				CASE WHEN (DATEADD(ss, {DSConstantArea.AgentDeviceRefreshTime}, COALESCE(ad.LastRun,GETDATE()+1)) > GETDATE()) THEN 1  ELSE 0  END  as IsOnline
			FROM [AgentDevice] ad
		    INNER JOIN [EntityAgentDevice] ea on ad.AgentDevice_Key = ea.AgentDevice_Key AND ea.Entity_Key = @Entity_Key
			WHERE ad.AgentType = 'C'";

            try
            {
                using (SqlConnection dbConnection = new SqlConnection(DatabaseObjects.MainConnector.MetaDataSystem.ConnectionStrings))
                {
                    dbConnection.Open();
                    using (SqlCommand dbcmd = new SqlCommand(cmmText, dbConnection))
                    {
                        SqlParameter[] sqlParams = new SqlParameter[] {
                            new SqlParameter("@Entity_Key", SqlDbType.Int)
                            {
                                Value = Entity_Key
                            }
                        };
                        dbcmd.Parameters.AddRange(sqlParams);

                        using (var dr = dbcmd.ExecuteReader())
                        {
                            // Starts at 1 to match the list position each item gets after the
                            // select-all entry; it advances once per added item so the dictionary
                            // and the list stay aligned.
                            int index = 1;

                            while (dr.Read())
                            {
                                var deviceKey = int.Parse(dr["AgentDevice_Key"].ToString());

                                // Pads the alias so that alias plus version fill 50 characters,
                                // lining the versions up in the fixed-width font; for example, a
                                // 5-character version pads the alias to 45 characters before " - "
                                // and the version.
                                clbEntities.Items.Add($"{dr["Alias"].ToString().PadRight(50 - dr["Version"].ToString().Length)} - {dr["Version"]}");

                                dicDeviceIndexKey.Add(index, deviceKey);

                                index++;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure is logged and not rethrown; any devices read before it stay in the
                // list and the dialog still opens.
                Default.DSUtilLog($"DS Error [TBDevices_120,{DSToolkitBase.LineNumber(90)}]  Failed when Load Client Devices! \n {ex.Message}",
                    Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, false, true, 0, 0);
            }
        }

        private void clbEntities_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Only a selection of the select-all entry reacts: its current checked state is copied
            // to every item, itself included, so all devices follow it on or off.
            if (clbEntities.SelectedIndex == 0)
            {
                for (int i = 0; i < clbEntities.Items.Count; i++)
                {
                    clbEntities.SetItemChecked(i, clbEntities.GetItemChecked(0));
                }
            }
        }

        private void bConfirm_Click(object sender, EventArgs e)
        {
            // A second Yes/No prompt guards the inserts; answering No writes nothing.
            if (MessageBox.Show("Upgrade this entity's ETL+ installation(s)?", "Info", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
            {
                // Starts at 1 to skip the select-all entry; each remaining position i resolves to
                // a device through dicDeviceIndexKey[i].
                for (int i = 1; i < clbEntities.Items.Count; i++)
                {
                    if (clbEntities.GetItemChecked(i))
                    {
                        // Logged once for each checked device, before its insert.
                        Default.DSUtilLog($"{DSSecurity.User_UserName},Start Upgrade this entity ETL+ installation(s).", "",
                            DSConstantArea.ETLExecutableName, 100, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false, 0, 0);

                        // Inserts the rows the SELECT yields for this device and entity, copying
                        // the entity ID and device name from the database and building a request
                        // command of the form '-u <EntityID> -dv <DeviceFullName>'; request kind,
                        // status and enabled flag are formatted in as integer enum values.
                        string SqlCmd = $@"
								INSERT INTO [AgentProtocol]
								([Entity_Key],[User_Key],[EntityID],[LastRun_DT],[NextRun_DT],[RequestCode],[RequestCommand],[RefreshRunID],ProcessRunID,[DeviceName],[AgentDevice_Key],[Status],[Enabled],[LineOwnerID])
								(SELECT  
								 ea.Entity_Key,
								 @User_Key,
								 e.EntityID,
								 GETDATE(),
								 GETDATE(),
								 {(int)RefreshRequestKind.ETLUpgrade},
								 '-u ' + trim(e.[EntityID]) + ' -dv ' + ad.[DeviceFullName],
								 @RefreshRunID,
								 @ProcessRunID,
								 ad.[DeviceFullName],
								 @AgentDevice_Key,
								 {(int)DSRefreshStatus.Scheduled}, 
								 {(int)DSProtocol.On},
								 @LineOwnerID
								FROM [AgentDevice] ad
									INNER JOIN [EntityAgentDevice] ea ON ad.AgentDevice_Key = ea.AgentDevice_Key AND ea.Entity_Key = @Entity_Key
									INNER JOIN [Entity] e ON ea.Entity_Key = e.Entity_Key
										WHERE 
									ad.AgentType = 'C' AND ad.AgentDevice_Key = @AgentDevice_Key)";

                        // User_Key falls back to the text "0" when no user key is set; both run
                        // IDs come from the current instance control.
                        SqlParameter[] sqlParams = new SqlParameter[]
                        {
                            new SqlParameter("@RefreshRunID", SqlDbType.NVarChar, 200){ Value = DSInstanceControl.RunIDInstance_Old},
                            new SqlParameter("@ProcessRunID", SqlDbType.BigInt){ Value = DSInstanceControl.DSProcessRunID},
                            new SqlParameter("@Entity_Key", SqlDbType.Int) {Value = Entity_Key },
                            new SqlParameter("@AgentDevice_Key", SqlDbType.Int) {Value = dicDeviceIndexKey[i] },
                            new SqlParameter("@User_Key", SqlDbType.NVarChar, 200) {Value = string.IsNullOrEmpty(Default.vUser_Key) ? "0" : Default.vUser_Key },
                            new SqlParameter("@LineOwnerID", SqlDbType.NVarChar, 200) {Value = Convert.ToString(DSConstantArea.OwnerId) }
                        };

                        // Each checked device gets its own insert through the shared connector,
                        // using its timeout, logging and retry settings.
                        DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery(SqlCmd,
                        DatabaseObjects.MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds, DatabaseObjects.MainConnector.MetaDataSystem.LogOn, DatabaseObjects.MainConnector.MetaDataSystem.RetryCommand_On, sqlParams, false);
                    }
                }
            }
        }
    }
}
