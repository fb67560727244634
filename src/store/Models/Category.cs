/*
 * Category row with an integer key and a name.
 */
namespace store.Models
{
    public partial class Category
    {
        public int Id { get; set; }
        public string name { get; set; }
    }
}
