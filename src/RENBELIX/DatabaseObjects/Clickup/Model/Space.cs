/*
 * Holds only a long key for a space; the constructor is empty.
 */
using System.ComponentModel.DataAnnotations;

namespace EvveRo.RENBELIX.DatabaseObjects.Clickup.Model
{
    public class Space
    {
        [Key]
        public long Space_Key { get; set; }
        public Space()
        {
        }
    }

}
