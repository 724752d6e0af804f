/*
 * Plain record of a user: a Guid identifier and a name.
 */
namespace Nexus.Core.Db.Models
{
    internal class DbUser
    {
        public System.Guid Id { get; set; }
        public string Name { get; set; }
    }
}
