/*
 * Runs the store's public pages and keeps the shopping cart in session as two lists that stay
 * aligned by position: Session["products"] holds PurchaseProduct entries and Session["pro"] holds
 * the matching Product entries. Sign-up hashes the password before saving a User, and sign-in
 * checks that hash and stores the User in Session["user"]. Confirming an order turns the cart into
 * an Order, its PurchaseProduct rows and updated Popular sold counts, then empties both cart
 * lists. Every action shares one database context and the ViewBag listings filled in the
 * constructor.
 */
using store.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Helpers;
using System.Web.Mvc;

namespace store.Controllers
{
    public class homeController : Controller
    {
        /// <summary>
        /// One context serves every query and save made by this controller instance.
        /// </summary>
        dbEntities11 se = new dbEntities11();
        public homeController()
        {
            // Runs on every request because MVC builds a new controller each time, so even plain
            // pages query products, populars, categories, subcategories and brands.
            setViewbag();
        }
        // GET: home
    
        public ActionResult Index()
        {
            
            return View();
        }
        public ActionResult account()
        {

            return View();
        }
        public ActionResult about()
        {

            return View();
        }
        public ActionResult checkout()
        {

            return View();
        }
        public ActionResult check()
        {

            return View();
        }
        public ActionResult contact()
        {

            return View();
        }
        public ActionResult product()
        {
            // Unlike ViewBag.Latest, this product list is not filtered on status.
            ViewBag.AllCat = se.Categories.ToList();
            List<Product> p = se.Products.ToList();
            return View(p);
        }
        public ActionResult register()
        {

            return View();
        }
        public ActionResult single()
        {

            return View();
        }
        public ActionResult error()
        {

            return View();
        }
        /// <summary>
        /// An admin type redirects to the admin area and "user" renders Index. No match, or a type
        /// other than these three exact strings, falls through to the fail branch and the account
        /// view.
        /// </summary>
        public ActionResult SigninforUser(User u)
        {
            User u2 = UserExist(u);
            if (u2 != null)
            { 
                Session["user"] = u2;
                ViewBag.login = "success";
                if (u2.type == "MasterAdmin"||u2.type=="Admin")
                {
                    return RedirectToAction("Index", "admin");
                }
                else if (u2.type == "user")
                {
                    return View("Index");
                }

            }

            ViewBag.login = "fail";
            return View("account");
        }
        public User UserExist(User u)
        {
            User u2 = null;
            // The username is filtered in the database. ToList then moves the password check into
            // memory, since LINQ to Entities cannot translate VerifyHashedPassword. A null
            // password gives an empty list, so null is returned.
            var query = (from x in se.Users
                         where x.username.Equals(u.username)
                         select x).ToList().Where(x => u.password != null && Crypto.VerifyHashedPassword(x.password, u.password)).ToList();
            if (query.Count() > 0)
            {
                u2 = query.First();
                return u2;
            }
            return null;
        }
        public ActionResult SignupforUser(User u)
        {
            if(SaveUser(u))
            {
                ViewBag.CheckforLogin = "done";
                return View("Index");
            }
            ViewBag.CheckforLogin = "notdone";
            return View("register");
        }
        public bool SaveUser(User u)
        {
            var query = from x in se.Users
                         where x.username.Equals(u.username)
                         select x;
            // Only null is rejected, so empty strings pass. An existing row with the same username
            // blocks the save.
            if (query.Count() <= 0 && u.email!=null && u.username!=null && u.password!=null)
            {
                // Overwrites any type sent with the form, so sign-up only creates "user" accounts.
                u.type = "user";
                // Stored in the hashed form that UserExist checks with VerifyHashedPassword.
                u.password = Crypto.HashPassword(u.password);
                se.Users.Add(u);
                se.SaveChanges();
                return true;
            }
            return false;
        }
        public ActionResult contactustodb(Contactu c)
        {
            return View("contact");
        }
        public void AddcontactMessage(Contactu c)
        {
            se.Contactus.Add(c);
            se.SaveChanges();
        }

        /// <summary>
        /// If SaveChanges throws, the exception escapes before the success message is set.
        /// </summary>
        public ActionResult contactmessage(Contactu c)
        {
            AddcontactMessage(c);
            ViewBag.message = "Success";
            return View("Index");
        }
        public void setViewbag()
        {
            var query = (from x in se.Products
                         where x.status.Equals("available")
                         select x);

            // Available products with the highest Id come first.
            List<Product> Latest = query.OrderByDescending(x => x.Id).ToList();
            // All Popular rows, busiest first, with no status filter.
            List<Popular> Pop = se.Populars.OrderByDescending(x => x.soldQuantity).ToList();

            ViewBag.Latest = Latest;
            ViewBag.Popular = Pop;



            ViewBag.cat = se.Categories.ToList();
            ViewBag.subcat = se.Subcategories.ToList();
            ViewBag.brand = se.Brands.ToList();
        }

        public Product EnterInCart1(int id)
        {
            var query = from products in se.Products
                        where products.Id == id
                        select products;
            // First throws InvalidOperationException when no product has this id.
            Product p = query.First();
            return p;
        }
        
        public ActionResult EnterInCart(PurchaseProduct pp)
        {
           

            // Quantities below 1 are refused before any lookup or session change.
            if (pp.quantity < 1) return RedirectToAction("checkout");
            Product p =  EnterInCart1(pp.productId);
            double s = (double)p.price;
            // The subtotal is fixed at add time, for example a price of 12.5 and a quantity of 3
            // give 37.5. Only updateprice recomputes it.
            pp.subtotal = s * pp.quantity;
            // Both keys must exist to append. If either is missing, both lists start fresh, so
            // they stay the same length.
            if(Session["products"] != null && Session["pro"] != null)
            {
                // add
                List<Product> pro = (List<Product>)Session["pro"];
                List<PurchaseProduct> products = (List<PurchaseProduct>)Session["products"];
                products.Add(pp);
                pro.Add(p);
                Session["products"] = products;
                Session["pro"] = pro;
            }

            else
            {
                // fill
                List<PurchaseProduct> products = new List<PurchaseProduct>();
                List<Product> pro = new List<Product>();
                products.Add(pp);
                pro.Add(p);
                Session["products"] = products;
                Session["pro"] = pro;
            }

            return RedirectToAction("checkout");

        }
        
        public Category ShowCategory1(int id)
        {
            var query = from x in se.Categories
                        where x.Id == id
                        select x;
            // First throws when the category id does not exist.
            Category c = query.ToList().Select(x => x).First();
            return c;
        }
        public List<Product> ShowproductsCategory1(Category temp)
        {
            var query = from x in se.Products
                        where x.categoryId == temp.Id && x.status.Equals("available")
                        select x;
            List<Product> products = query.ToList<Product>().Select(x => x).ToList();
            return products;
        }
        public ActionResult ShowCategory(int id)
        {
            Category temp = ShowCategory1(id);
            ViewBag.pagetitle = temp.name;
            List<Product> products = ShowproductsCategory1(temp);
            // Reuses the checkout view to show the category's available products under its name.
            return View("checkout", products);
        }

       
        public ActionResult Logout()
        {
            // Clearing the user and both cart lists together keeps a later session from inheriting
            // this cart.
            Session["user"] = null;
            Session["products"] = null;
            Session["pro"] = null;
            return View("register");
        }
        /// <summary>
        /// The id is a position in the cart lists, not a product Id. A missing session list makes
        /// the foreach throw.
        /// </summary>
        public ActionResult updateprice(int id, int quan)
        {
            if (quan < 1) return RedirectToAction("checkout");
            List<Product> pro = (List<Product>)Session["pro"];
            List<PurchaseProduct> products = (List<PurchaseProduct>)Session["products"];

            int x = 0;
            double y = 0;
            // Gets the price at position id. If id is out of range, y stays 0 and the second loop
            // changes nothing.
            foreach(Product p in pro)
            {
                if(x == id)
                {
                    y = (double)p.price;
                    break;
                }
                x++;
            }
            x = 0;
            foreach(PurchaseProduct pp in products)
            {
                if(x == id)
                {
                    pp.quantity = quan;
                    // Changes the object held in the session list in place, for example quantity 4
                    // at price 10 gives a subtotal of 40.
                    pp.subtotal = quan * y;
                }
                x++;
            }

            return RedirectToAction("checkout");

        }
        public ActionResult Removeitemcart(int id)
        {
            List<Product> pro = (List<Product>)Session["pro"];
            List<PurchaseProduct> products = (List<PurchaseProduct>)Session["products"];

            // Removes the same position from both lists so they stay aligned. An out-of-range id
            // throws ArgumentOutOfRangeException.
            pro.RemoveAt(id);
            products.RemoveAt(id);

            return RedirectToAction("checkout");
        }
        public Category ItemsShowCategory1(int id)
        {
            var query = from x in se.Categories
                        where x.Id == id
                        select x;
            Category c = query.ToList().Select(x => x).First();
            return c;
        }
        public List<Product> ItemsShowproductsCategory1(Category temp)
        {
            var query = from x in se.Products
                        where x.categoryId == temp.Id && x.status.Equals("available")
                        select x;
            List<Product> products = query.ToList<Product>().Select(x => x).ToList();
            return products;
        }
        public ActionResult ItemsShowCategory(int id)
        {
            Category temp = ItemsShowCategory1(id);
            ViewBag.pagetitle = temp.name;
            List<Product> products = ItemsShowproductsCategory1(temp);
            // Same lookup as ShowCategory, but renders the items subcategory view.
            return View("../items/ShowSubCategory", products);
        }
        public void confirmorder1(string com, List<PurchaseProduct> lst, User u)
        {
            // The order total is the sum of the stored subtotals, not a fresh price lookup.
            double total = 0;
            foreach(PurchaseProduct pp in lst)
            {
                total += pp.subtotal;
            }

            Order o = new Order();
            o.comments = com;
            o.customerID = u.Id;
            o.total = total;
            // The date is stored as text in month/day/year form from the server clock.
            o.Date = DateTime.Now.ToString("M/d/yyyy");
            se.Orders.Add(o);
            // The order is saved before the items so o.Id holds its stored key when copied into
            // each purchase row.
            se.SaveChanges();

            foreach (PurchaseProduct pp in lst)
            {
                pp.orderId = o.Id;
                se.PurchaseProducts.Add(pp);
                se.SaveChanges();
            }
            for (int i = 0; i < lst.Count(); i++)
            {
                
               
                
                // First throws when the product has no Popular row, and the catch then creates
                // one. Any other failure in this block also goes to the catch. For example, an
                // existing count of 10 plus a purchase of 2 becomes 12. Repeated cart lines for
                // one product each add their own quantity.
                try
                {
                    int it = lst.ElementAt(i).productId;
                    Popular p = se.Populars.Where(x=> x.pId ==it).First();
                    p.soldQuantity += lst.ElementAt(i).quantity;
                    se.Entry(p).State = System.Data.Entity.EntityState.Modified;
                    se.SaveChanges();

                }
                catch(Exception)
                {
                    Popular p2 = new Popular();
                    p2.pId = lst.ElementAt(i).productId;
                    p2.soldQuantity = lst.ElementAt(i).quantity;
                    se.Populars.Add(p2);
                    se.SaveChanges();
                }

            }
        }
        public ActionResult confirmorder(string com)
        {
            User u = (User)Session["user"];
            List<PurchaseProduct> lst = (List<PurchaseProduct>)Session["products"];
            // Without a signed-in user the cart is kept and the account view is shown.
            if (u == null) return View("account");
            // A non-null but empty cart still creates an Order with a total of 0.
            if (lst != null)
            {
                confirmorder1(com, lst, u);
                Session["products"] = null;
                Session["pro"] = null;
            }

            

            return View("Index");

        }
    }
}
