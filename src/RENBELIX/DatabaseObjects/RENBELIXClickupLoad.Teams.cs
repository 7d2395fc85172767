using EvveRo.RENBELIX.DatabaseObjects.Clickup.Model;
using Newtonsoft.Json.Linq;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Security.Cryptography;
using System.Security.Policy;
using static EvveRo.RENBELIX.DatabaseObjects.Clickup.Model.Space;
using static System.Net.Mime.MediaTypeNames;
using DataTable = System.Data.DataTable;

namespace EvveRo.RENBELIX.DatabaseObjects
{
    public partial class RENBELIXClickupLoad
    {
        #region additional methods


        private void ProcessTeamDataAsync(Dictionary<string, Team> teams, dynamic team)
        {
            // Only the first team seen with a given id is kept; later entries with that id are
            // skipped rather than merged, so repeated replies never overwrite stored fields.
            if (!teams.ContainsKey(team.id.ToString()))
            {
                var newTeam = new Team()
                {
                    Team_Key = team.id,
                    Name = team.name,
                    Color = team.color,
                    Avatar = team.avatar
                };

                // Keyed by the id's string form, the same key the lookup above checks.
                teams.Add(team.id.ToString(), newTeam);
            }

        }

        #endregion
    }
}
