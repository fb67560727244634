/*
 * Records how many units of one product have sold, linked through pId.
 */
namespace store.Models
{
    public partial class Popular
    {
        public int Id { get; set; }
        public int pId { get; set; }
        public int soldQuantity { get; set; }
    
        public virtual Product Product { get; set; }
    }
}
