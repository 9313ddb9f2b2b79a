/*
 * Local user row keyed by UuId, holding the session, expiration and new-user flag as strings.
 */
using SQLite;

namespace SolvoRix
{
    [Table("user")]
    public class UserEntity
    {
        public string NewUser { get; set; }
        public string Session { get; set; }
        public string Expiration { get; set; }
        [PrimaryKey]
        public string UuId { get; set; }
    }
}
