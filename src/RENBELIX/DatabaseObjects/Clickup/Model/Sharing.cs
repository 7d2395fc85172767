/*
 * Holds sharing settings: a nullable public flag, an expiry time, token text and a nullable
 * optimization flag; no property carries [Key].
 */
using System;

namespace EvveRo.RENBELIX.DatabaseObjects.Clickup.Model
{
    public class Sharing
    {
        public bool? PublicColumn { get; set; }
        public DateTime? PublicShareExpiresOn { get; set; }
        public string Token { get; set; }
        public bool? SeoOptimized { get; set; }
    }

}
