/*
 * Holds an order by a customer with its total, comments and purchased line items. The line-item
 * set starts empty.
 */
namespace store.Models
{
    using System.Collections.Generic;
    
    public partial class Order
    {
        public Order()
        {
            this.PurchaseProducts = new HashSet<PurchaseProduct>();
        }
    
        public int Id { get; set; }
        public int customerID { get; set; }
        /// <summary>
        /// The date is stored as text, not as a date type.
        /// </summary>
        public string Date { get; set; }
        public double total { get; set; }
        public string comments { get; set; }
    
        public virtual User User { get; set; }
        public virtual ICollection<PurchaseProduct> PurchaseProducts { get; set; }
    }
}
