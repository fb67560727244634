/*
 * Contact message row holding sender name, email and message text.
 */
namespace store.Models
{
    public partial class Contactu
    {
        public int Id { get; set; }
        public string name { get; set; }
        public string email { get; set; }
        public string message { get; set; }
    }
}
