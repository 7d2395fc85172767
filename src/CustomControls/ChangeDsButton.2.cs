/*
 * Shows one flat button that, when clicked, pops up a context menu of data source kinds at the
 * button's lower-right corner. Picking an entry stores that kind's enum value as an int in
 * Default.changeDataSource and closes the form that hosts the control, so the host learns the
 * choice by reading that setting after it closes. Callers set CurrentDatasourceType first and may
 * then call RemoveCurrentDSoption to grey out the entry for the kind already in use. That method
 * finds entries by position, so it depends on the menu keeping the item order the designer adds.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

using EvveRo.RENBELIX;

using System.Security.Policy;

namespace EvveRo.CustomControls
{
    public partial class ChangeDsButton: UserControl
    {
        /// <summary>
        /// Backing field for CurrentDatasourceType; RemoveCurrentDSoption reads it to choose which
        /// menu entry to disable.
        /// </summary>
        DataSource_Type currentDatasourceType;



        public ChangeDsButton()
        {
            InitializeComponent();
        }


        public void RemoveCurrentDSoption()
        {
            // Indexes follow the designer's item order: 0 Google Sheets, 1 MySQL, 2 MS Access, 3
            // MS Excel, 4 MS SQL Server, 5 OData, 6 ODBC, 7 Oracle, 8 Postgres, 9 Text/CSV, 10
            // SQLite, 11 MariaDb. If the menu items are reordered, these indexes must change with
            // them.
            switch (currentDatasourceType)
            {
                case DataSource_Type.GSHEET:
                    MenuDsChange.Items[0].Enabled = false;
                    break;
                case DataSource_Type.MYSQL:
                    MenuDsChange.Items[1].Enabled = false;
                    break;
                case DataSource_Type.ACCESS:
                    MenuDsChange.Items[2].Enabled = false;
                    break;
                case DataSource_Type.EXCEL:
                    MenuDsChange.Items[3].Enabled = false;
                    break;
                case DataSource_Type.MSSQL:
                    MenuDsChange.Items[4].Enabled = false;
                    break;
                case DataSource_Type.ODATA:
                    MenuDsChange.Items[5].Enabled = false;
                    break;
                case DataSource_Type.ODBC:
                    MenuDsChange.Items[6].Enabled = false;
                    break;
                case DataSource_Type.ORACLE:
                    MenuDsChange.Items[7].Enabled = false;
                    break;
                case DataSource_Type.POSTGRES:
                    MenuDsChange.Items[8].Enabled = false;
                    break;
                case DataSource_Type.CSV:
                    MenuDsChange.Items[9].Enabled = false;
                    break;
                case DataSource_Type.CLICKUP:
                    MenuDsChange.Items[10].Enabled = false;
                    break;
                case DataSource_Type.MARIADB:
                    MenuDsChange.Items[11].Enabled = false;
                    break;
                // Index 10 is the SQLite entry in the designer order.
                case DataSource_Type.SQLITE:
                    MenuDsChange.Items[10].Enabled = false;
                    break;
                case DataSource_Type.Extract_API:
                    // The count check keeps index 13 in range; with the twelve entries the
                    // designer adds, this type disables nothing.
                    if (MenuDsChange.Items.Count > 13)
                        MenuDsChange.Items[13].Enabled = false;
                    break;

            }
            // Runs on every call, whichever case matched or if none did, so each call shrinks the
            // menu by another 20 pixels; entries are only disabled, never removed.
            MenuDsChange.Height = (MenuDsChange.Height - 20);
        }


        #region[CLICK LIST options]
        private void MGSheet_Click(object sender, System.EventArgs e)
        {
            PrepareChange(DataSource_Type.GSHEET);
        }

        private void MMySQL_Click(object sender, System.EventArgs e)
        {
            PrepareChange(DataSource_Type.MYSQL);
        }

        private void MMS_Access_Click(object sender, System.EventArgs e)
        {
            PrepareChange(DataSource_Type.ACCESS);
        }

        private void MMS_Excel_Click(object sender, EventArgs e)
        {
            PrepareChange(DataSource_Type.EXCEL);
        }

        private void MMS_SQL_Server_Click(object sender, EventArgs e)
        {
            PrepareChange(DataSource_Type.MSSQL);
        }

        private void MOData_Click(object sender, EventArgs e)
        {
            PrepareChange(DataSource_Type.ODATA);
        }

        private void MODBC_Click(object sender, EventArgs e)
        {
            PrepareChange(DataSource_Type.ODBC);
        }

        private void MOracle_Click(object sender, EventArgs e)
        {
            PrepareChange(DataSource_Type.ORACLE);
        }

        private void MPostgres_Click(object sender, EventArgs e)
        {
            PrepareChange(DataSource_Type.POSTGRES);
        }

        private void MText_Click(object sender, EventArgs e)
        {
            PrepareChange(DataSource_Type.CSV);
        }

        private void MSqlite_Click(object sender, EventArgs e)
        {
            PrepareChange(DataSource_Type.SQLITE);
        }

        private void MMariaDb_Click(object sender, EventArgs e)
        {
            PrepareChange(DataSource_Type.MARIADB);
        }
        #endregion

        /// <summary>
        /// The cast requires the control to sit directly on a Form; with any other parent type the
        /// cast throws before Close runs, although the setting has already been written.
        /// </summary>
        private void PrepareChange(DataSource_Type type)
        {
            Default.changeDataSource = (int)type;
            ((Form)this.Parent).Close();
        }

        private void bChange_Click(object sender, EventArgs e)
        {
            Button b = (Button)sender;

            // For the 23×23 button, the client point (23,23) is the bottom-right corner; after
            // PointToScreen it becomes the screen position where the menu's top-left corner
            // appears.
            Point p = new Point(b.Width, b.Height);

            p = b.PointToScreen(p);

            MenuDsChange.Show(p);
        }




        #region[Designer fields]
        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [Bindable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public DataSource_Type CurrentDatasourceType
        {
            get
            {
                return currentDatasourceType;
            }
            set
            {
                currentDatasourceType = value;
            }
        }
        #endregion

    }

}
