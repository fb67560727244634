/*
 * Holds a brand's id and name with the products that reference it; the product set starts empty.
 */
namespace store.Models
{
    using System.Collections.Generic;
    
    public partial class Brand
    {
        public Brand()
        {
            this.Products = new HashSet<Product>();
        }
    
        public int Id { get; set; }
        public string name { get; set; }
    
        public virtual ICollection<Product> Products { get; set; }
    }
}
