/*
 * Holds a subcategory under an optional category. The items controller uses both names for a page
 * title and both ids to select products.
 */
namespace store.Models
{
    using System;
    using System.Collections.Generic;
    
    public partial class Subcategory
    {
        public Subcategory()
        {
            this.Products = new HashSet<Product>();
        }
    
        public int Id { get; set; }
        public string name { get; set; }
        public Nullable<int> categoryId { get; set; }
    
        public virtual Category Category { get; set; }
        public virtual ICollection<Product> Products { get; set; }
    }
}
