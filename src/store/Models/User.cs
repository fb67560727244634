/*
 * Account row; tests store type values "user" and "Admin" for signing in.
 */
namespace store.Models
{
    public partial class User
    {
        public int Id { get; set; }
        public string username { get; set; }
        public string password { get; set; }
        public string email { get; set; }
        public string type { get; set; }
    }
}
