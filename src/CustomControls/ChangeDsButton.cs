using EvveRo.RENBELIX;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace EvveRo.CustomControls
{
    public partial class ChangeDsButton : UserControl
    {
        /// <summary>
        /// Only read by RemoveCurrentDSoption. Set it through CurrentDatasourceType before that
        /// call so the right menu entry is removed.
        /// </summary>
        private DSC.DataSource_Type currentDatasourceType;

        public ChangeDsButton()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each index must match the entry's position in the designer's AddRange order. For
        /// example, MYSQL is item 1 (MMySQL) and MARIADB is item 11. RemoveAt shifts every later
        /// entry down by one, so these indices hold only while all twelve entries are still
        /// present.
        /// </summary>
        public void RemoveCurrentDSoption()
        {
            switch (currentDatasourceType)
            {
                case DataSource_Type.GSHEET:
                    MenuDsChange.Items.RemoveAt(0);
                    break;
                case DataSource_Type.MYSQL:
                    MenuDsChange.Items.RemoveAt(1);
                    break;
                case DataSource_Type.ACCESS:
                    MenuDsChange.Items.RemoveAt(2);
                    break;
                case DataSource_Type.EXCEL:
                    MenuDsChange.Items.RemoveAt(3);
                    break;
                case DataSource_Type.MSSQL:
                    MenuDsChange.Items.RemoveAt(4);
                    break;
                case DataSource_Type.ODATA:
                    MenuDsChange.Items.RemoveAt(5);
                    break;
                case DataSource_Type.ODBC:
                    MenuDsChange.Items.RemoveAt(6);
                    break;
                case DataSource_Type.ORACLE:
                    MenuDsChange.Items.RemoveAt(7);
                    break;
                case DataSource_Type.POSTGRES:
                    MenuDsChange.Items.RemoveAt(8);
                    break;
                case DataSource_Type.CSV:
                    MenuDsChange.Items.RemoveAt(9);
                    break;
                case DataSource_Type.CLICKUP:
                    MenuDsChange.Items.RemoveAt(10);
                    break;
                case DataSource_Type.MARIADB:
                    MenuDsChange.Items.RemoveAt(11);
                    break;
                case DataSource_Type.SQLITE:
                    MenuDsChange.Items.RemoveAt(10);
                    break;
            }
        }

        private void MGSheet_Click(object sender, EventArgs e)
        {
            PrepareChange(DataSource_Type.GSHEET);
        }

        private void MMySQL_Click(object sender, EventArgs e)
        {
            PrepareChange(DataSource_Type.MYSQL);
        }

        private void MMS_Access_Click(object sender, EventArgs e)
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



        /// <summary>
        /// The type is stored as its int value. The cast assumes the control sits directly on a
        /// Form, and closing that form is how the caller learns a choice was made.
        /// </summary>
        private void PrepareChange(DataSource_Type type)
        {
            Settings.Default.changeDataSource = (int)type;
            ((Form)Parent).Close();
        }

        private void bChange_Click(object sender, EventArgs e)
        {

            // (btn.Width, btn.Height) is the button's bottom-right corner in its own coordinates.
            // For the 23x23 button that is (23,23), which becomes screen coordinates so the menu
            // opens just below and right of the button.
            Button btn = (Button)sender;
            Point newgPoint = new Point(btn.Width, btn.Height);
            newgPoint = btn.PointToScreen(newgPoint);
            MenuDsChange.Show(newgPoint);
        }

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
    }
}
