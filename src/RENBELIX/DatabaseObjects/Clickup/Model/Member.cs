/*
 * Holds one member row keyed by a long. It keeps identity text (username, email, color, initials),
 * a numeric role and a custom role name, and activity and invitation dates. It also keeps the team
 * key and Invited_By, a long like Member_Key.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace EvveRo.RENBELIX.DatabaseObjects.Clickup.Model
{
    public class Member
    {
        [Key]
        public long Member_Key { get; set; }
        public string Username { get; set; }
        public string Email { get; set; }
        public string Color { get; set; }
        public string Initials { get; set; }
        public int? Role { get; set; }
        public string CustomRole { get; set; }
        public DateTime? LastActive { get; set; }
        public DateTime? DateJoined { get; set; }
        public DateTime? DateInvited { get; set; }
        public int? Team_Key { get; set; }
        public long? Invited_By { get; set; }
    }

}
