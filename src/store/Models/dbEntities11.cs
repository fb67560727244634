/*
 * Entity Framework context for the store database, opened through the dbEntities11 connection
 * string. Database initialization is turned off, so the existing schema is used as it stands. It
 * exposes one set per table and maps two required relations: each order to its user through
 * customerID, and each popular entry to its product through pId. A product keeps its Populars
 * collection, but a user has none for orders.
 */
namespace store.Models
{
    using System.Data.Entity;

    public partial class dbEntities11 : DbContext
    {
        static dbEntities11()
        {
            Database.SetInitializer<dbEntities11>(null);
        }

        public dbEntities11() : base("name=dbEntities11") { }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Entity<Order>().HasRequired(x => x.User).WithMany().HasForeignKey(x => x.customerID);
            modelBuilder.Entity<Popular>().HasRequired(x => x.Product).WithMany(x => x.Populars).HasForeignKey(x => x.pId);
        }

        public virtual DbSet<User> Users { get; set; }
        public virtual DbSet<Category> Categories { get; set; }
        public virtual DbSet<Subcategory> Subcategories { get; set; }
        public virtual DbSet<Product> Products { get; set; }
        public virtual DbSet<Popular> Populars { get; set; }
        public virtual DbSet<Brand> Brands { get; set; }
        public virtual DbSet<Contactu> Contactus { get; set; }
        public virtual DbSet<Order> Orders { get; set; }
        public virtual DbSet<PurchaseProduct> PurchaseProducts { get; set; }
    }
}
