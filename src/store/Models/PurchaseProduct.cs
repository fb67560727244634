/*
 * Holds one line of an order: a product, its quantity and its subtotal, linked through orderId and
 * productId.
 */
namespace store.Models
{
    public partial class PurchaseProduct
    {
        public int Id { get; set; }
        public int productId { get; set; }
        public double subtotal { get; set; }
        public int quantity { get; set; }
        public int orderId { get; set; }
    
        public virtual Order Order { get; set; }
        public virtual Product Product { get; set; }
    }
}
