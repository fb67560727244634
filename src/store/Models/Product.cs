/*
 * Holds a product's name, description, price and status text, with optional brand, category and
 * subcategory ids, each backed by a navigation property. Both collections start empty. The items
 * controller lists a product only when its status is "available" and both its category and
 * subcategory ids match.
 */
namespace store.Models
{
    using System;
    using System.Collections.Generic;
    
    public partial class Product
    {
        public Product()
        {
            this.Populars = new HashSet<Popular>();
            this.PurchaseProducts = new HashSet<PurchaseProduct>();
        }
    
        public int Id { get; set; }
        public string name { get; set; }
        public Nullable<int> brandID { get; set; }
        public Nullable<int> categoryId { get; set; }
        public Nullable<double> price { get; set; }
        public Nullable<int> subcategoryId { get; set; }
        public string status { get; set; }
        public string Desciption { get; set; }
    
        public virtual Brand Brand { get; set; }
        public virtual Category Category { get; set; }
        public virtual ICollection<Popular> Populars { get; set; }
        public virtual Subcategory Subcategory { get; set; }
        public virtual ICollection<PurchaseProduct> PurchaseProducts { get; set; }
    }
}
