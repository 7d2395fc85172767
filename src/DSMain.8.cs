/*
 * Holds static state for the data-source form and CTBase helpers that check a data-source alias
 * and refresh cached entity timestamps. IfNotValidExitWithoutChangeDataSource runs Validate and,
 * on failure, cancels the pending data-source change in Default. SetUpdatedAt_byDSource reads the
 * entity's last update time from the metadata database and stores it in both Default timestamp
 * fields.
 */
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.Model;
using System.Collections.Generic;
using System.Windows.Forms;

namespace EvveRo
{
    public partial class DSMain : Form
    {
        public static int LastSelectedStatementID = -1;
        private static bool IsParse {
            get;
            set;
        } = true;
        private static bool ignoreDlClick = false;
        private static readonly Dictionary<string, string> editedTypeColumns = new Dictionary<string, string>();
    }

    public static class CTBase
    {
        public static bool IfNotValidExitWithoutChangeDataSource(string name, DSDatasource currDataSource)
        {
            // On failure, ConfirmReturn is cleared and changeDataSource is set to -1. On success,
            // Default is left unchanged.
            if (!Validate(name, currDataSource)) {
                Default.ConfirmReturn = false;
                Default.changeDataSource = -1;
                return false;
            }

            return true;
        }

        public static void SetUpdatedAt_byDSource()
        {
            if (!string.IsNullOrEmpty(Default.vEntity_Key)) {
                // Both keys must parse as long, or the method returns without querying. A null
                // user key fails the parse, so only numeric values reach the SQL text.
                if (!long.TryParse(Default.vEntity_Key.Trim(), out long entityKey) ||
                    !long.TryParse(Default.vUser_Key?.Trim(), out long userKey)) {
                    return;
                }

                // Returns UpdatedAt in style 126 with the 'T' replaced by a space. A row counts
                // only if it is enabled, its saved-at equals UpdatedAt, and the editing user
                // matches.
                var UpdatedAt_byDSource =
                    $@"
                SELECT Top 1 Replace(convert(char(23), [UpdatedAt], 126), 'T', ' ') as UpdatedAt 
                    FROM Entity (nolock)
                        WHERE Entity.[Enabled] = 1 AND Entity.Entity_Key = {entityKey} AND 
                            Page_Source_SavedAt = UpdatedAt AND [Page_Source_EditingUser] = {userKey}";

                var result = MainConnector.MetaDataSystem.ExecuteScalar_String(UpdatedAt_byDSource, true, null);
                // If no row matches, the existing timestamps are kept.
                if (result is not null) {
                    Default.vEntity_UpdatedAt = Default.vEntity_Source_SavedAt = result;
                }
            }
        }

        private static bool Validate(string textField, DSDatasource currDataSource)
        {
            // Checks run in order, and the first one that fails shows its message and returns
            // false.
            if (AliasContainsDefaultName(textField)) {
                System.Windows.Forms.MessageBox.Show(
                    $"You need to name the Alias in a more contested way. \r\nThe name '{textField}' is too generic it could confuse you in the near future!",
                    "Add New DataSource",
                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                return false;
            }

            if (!Default.ValidTextName(textField)) {
                System.Windows.Forms.MessageBox.Show($"Invalid characters in. The name \r\n'{textField}' are not allowed!", "Add New DataSource",
                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                return false;
            }

            // The duplicate check is skipped when no current data source is given.
            if (currDataSource != null && Default.SearchSameDsn(textField, "Add New DataSource", currDataSource.vDataSource_Key)) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The match ignores case, so any alias containing the default new-name counts as generic.
        /// An empty or whitespace-only alias also counts as generic.
        /// </summary>
        private static bool AliasContainsDefaultName(string textField) => textField.ToUpper().Contains(Default.SDataSource_NewName.ToUpper().Trim()) || string.IsNullOrEmpty(textField.Trim());
    }
}
