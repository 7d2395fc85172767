/*
 * Shows the entities held in the parallel Default.vCtlLstADM_* lists in a read-only grid and
 * preselects the one being edited. Each button, or a double-click on a row, makes a single
 * SelectEntity call. SelectEntity copies the chosen row's key, name and ID into shared static
 * fields, records the action, and closes the form with OK. The grid row index is used directly as
 * the index into the Default lists, so row i must stay aligned with list entry i.
 */
using System;
using System.Windows.Forms;
using EvveRo.RENBELIX;

namespace EvveRo
{
    /// <summary>
    /// The administrator's entity list of Maintenance_Interface (filled by GetAdmList): the chosen
    /// entity and what to do with it (new, edit, duplicate, delete) are handed back through
    /// Default.vEntity_Key / vEntity_Name_Entity and DSInstanceControl.MainSelectControl. Closing
    /// it without a choice leaves MainSelectControl at None.
    /// </summary>
    public partial class DSADMClientLs : Form
    {
        public DSADMClientLs()
        {
            InitializeComponent();
            // The loop count comes from vCtlLstADM_EKey, and the other four lists are read at the
            // same index, so they must each be at least that long. The Locked cell shows "Yes"
            // when the lock value prints as "1" or "True" (for example int 1 or bool true), and is
            // blank otherwise.
            for (int i = 0; i < Default.vCtlLstADM_EKey.Count; i++)
            {
                dgvEntities.Rows.Add(Default.vCtlLstADM_EID[i], Default.vCtlLstADM_EName[i], Default.vCtlLstADM_EVersion[i], Default.vCtlLstADM_ELock[i].ToString() is "1" or "True" ? "Yes" : "");
                // Every matching name moves the current cell, so if several rows share the name,
                // the last one stays selected.
                if (Default.vCtlLstADM_EName[i].ToString() == Default.vEditEntity_Name_Entity)
                {
                    dgvEntities.CurrentCell = dgvEntities.Rows[i].Cells[0];
                }
            }
        }

        private void SelectEntity(DSInstanceControl.SelectControl selectControl)
        {
            // NewEntity needs no row, so the entity fields are left holding whatever values they
            // had before.
            if (selectControl != DSInstanceControl.SelectControl.NewEntity)
            {
                // With no selected row (for example an empty list), nothing is set and the form
                // stays open.
                if (dgvEntities.CurrentRow == null)
                {
                    return;
                }
                int i = dgvEntities.CurrentRow.Index;
                // The Delete prompt defaults to No; any answer other than Yes returns and leaves
                // the form open with nothing changed.
                if (selectControl == DSInstanceControl.SelectControl.Delete &&
                    MessageBox.Show("Delete the entity " + Default.vCtlLstADM_EID[i] + " - " + Default.vCtlLstADM_EName[i] + "?", Text, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
                {
                    return;
                }
                // A chained assignment writes the same key string to both Default.vEntity_Key and
                // DSSecurity.User_Select_Entity_Key.
                Default.vEntity_Key = DSSecurity.User_Select_Entity_Key = Default.vCtlLstADM_EKey[i].ToString();
                Default.vEntity_Name_Entity = Default.vCtlLstADM_EName[i].ToString();
                Default.DSAdm_ID = Default.vCtlLstADM_EID[i].ToString();
            }
            DSInstanceControl.MainSelectControl = selectControl;
            DialogResult = DialogResult.OK;
            Close();
        }

        private void bNew_Click(object sender, EventArgs e) => SelectEntity(DSInstanceControl.SelectControl.NewEntity);

        private void bEdit_Click(object sender, EventArgs e) => SelectEntity(DSInstanceControl.SelectControl.Edit);

        private void bDuplicate_Click(object sender, EventArgs e) => SelectEntity(DSInstanceControl.SelectControl.Duplicate);

        private void bDelete_Click(object sender, EventArgs e) => SelectEntity(DSInstanceControl.SelectControl.Delete);

        private void dgvEntities_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            // RowIndex is -1 for the column header, so a double-click there opens nothing.
            if (e.RowIndex >= 0)
            {
                SelectEntity(DSInstanceControl.SelectControl.Edit);
            }
        }
    }
}
