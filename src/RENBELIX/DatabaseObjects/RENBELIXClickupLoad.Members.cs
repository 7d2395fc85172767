/*
 * Turns one dynamic member entry of a team into a Member record and adds it to a dictionary keyed
 * by the user id as a string, so each user is stored once.
 */
using EvveRo;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Drawing;
using System.Net.Http;
using System.Security.Cryptography;
using System.Web.Configuration;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace EvveRo.RENBELIX.DatabaseObjects
{
    public partial class RENBELIXClickupLoad
    {
        private void ProcessMemberDataAsync(Dictionary<string, Clickup.Model.Member> data, dynamic team, dynamic member)
        {
            // The key is the user id only, so a user met again under another team keeps the first
            // team's Team_Key and fields.
            if (!data.ContainsKey(member.user.id.ToString()))
            {
                // Invited_By becomes 0, not null, when invited_by is absent.
                var newMember = new Clickup.Model.Member()
                {
                    Member_Key = (long)member.user.id,
                    Username = member.user.username,
                    Color = member.user.color,
                    Email = member.user.email,
                    Team_Key = (int?)team.id,
                    Invited_By = (long?)(member.invited_by?.id ?? 0),
                    DateInvited = ConvertTimestampToDateTime(member.user.date_invited),
                    DateJoined = ConvertTimestampToDateTime(member.user.date_joined),
                    Initials = member.user.initials,
                    CustomRole = member.user.custom_role,
                    Role = (int?)member.user.role,
                    LastActive = ConvertTimestampToDateTime(member.user.last_active)

                };
                // Uses the same string key as the lookup above.
                data.Add(member.user.id.ToString(), newMember);
            }
        }
    }
}
