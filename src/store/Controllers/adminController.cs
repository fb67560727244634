/*
 * Serves the store's admin pages: admins and users, products with an uploaded image, categories,
 * subcategories, brands and orders. Most actions call a helper whose name ends in "1" to do the
 * data work on the shared context field se, then render a view or redirect. The constructor fills
 * the ViewBag with member and product counts and the category, subcategory and brand lists, so
 * views from this controller can read them. Deletes of users, categories, subcategories and brands
 * remove dependent rows first and then commit everything with one SaveChanges call.
 */
using store.Models;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Helpers;
using System.Web.Mvc;

namespace store.Controllers
{



    public class adminController : Controller
    {
        /// <summary>
        /// Every helper reads and writes through this one context, so the removals and edits it
        /// tracks are committed together at the next SaveChanges.
        /// </summary>
        dbEntities11 se = new dbEntities11();

        public adminController()
        {
            // Runs at construction, before any action, so its five queries run for every action of
            // this controller.
            this.setViewbag();
        }
        // GET: admin
        public ActionResult Index()
        {
            return View();
        }
        public ActionResult Addproduct()
            {
            return View();
        }
        public ActionResult AddAdmin()
        {
            return View();
        }


        //add new admin in database
        public ActionResult AddAdminindb(User u)
        {
            // The admin is saved first, so the list re-queried on the next line already contains
            // it when the Users view renders.
            AddAdminindb1(u);
            var m = GetAllAdmins1();
            return View("Users", m);
        
        }
        public void AddAdminindb1(User u)
        {
            // The type is forced to "Admin" whatever the form posted, and the plain password is
            // replaced by its Crypto.HashPassword hash before the row is added.
            u.type = "Admin";
            u.password = Crypto.HashPassword(u.password);
            this.se.Users.Add(u);
            this.se.SaveChanges();
        }

        public List<User> GetAllAdmins1()
        {
            // Only rows whose type equals "Admin" are returned; ordinary accounts use type "user"
            // and come from GetAllUsers1.
            return this.se.Users.Where(x => x.type.Equals("Admin")).Select(x => x).ToList();
        }





        //view all admin

        public ActionResult ViewAllAdmin()
        {
            var m= GetAllAdmins1();
            return View("Users",m);
        }
        public List<Subcategory> ChoseproductCategory1(int id)
        {
            return this.se.Subcategories.Where(x => x.categoryId == id).Select(x => x).ToList();
        }
        //add product in categ and subcateg
        public ActionResult ChoseproductCategory(string categoryId)
        {
            // The raw string goes back to the view so the chosen category stays selected;
            // int.Parse throws on a null or non-numeric value before any query runs.
            ViewBag.chosecat = categoryId;
            int id = int.Parse(categoryId);
            ViewBag.reqsub = ChoseproductCategory1(id);
            return View("Addproduct");
        }

        
//add prod in database

        public void Saveproduct1(Product p)
        {
            this.se.Products.Add(p);
            this.se.SaveChanges();
         }

       
        public Product getproductforpic1(Product p)
        {
            // Finds the saved product again by its Id; First throws InvalidOperationException if
            // no row matches.
            return this.se.Products.First(x => x.Id == p.Id);
        }
        [HttpPost]
        public ActionResult addproductIndb(Product p)
        {
            Saveproduct1(p);
            Product p1 = getproductforpic1(p);
            // The unconditional break ends the loop after index 0, so only the first uploaded file
            // is examined. Its extension is the text after the last dot: "shoe.photo.PNG" gives
            // "PNG", which lowers to "png" and passes, and it is saved as "~/Images/42.PNG" for
            // product 42, keeping the original case. A disallowed extension, or a name with no
            // dot, saves nothing.
            for (int i=0;i< Request.Files.Count;i++)
            {
                HttpPostedFileBase file = Request.Files[i];
                string[] b = file.FileName.Split('.');
                if (new[] { "jpg", "jpeg", "png", "gif" }.Contains(b[b.Length - 1].ToLower()))
                    file.SaveAs(Server.MapPath("~/Images/" + p1.Id + "." + b[b.Length - 1]));
                break;

            }
            return RedirectToAction("Index");
        }

        public List<Product> GetAllProducts1()
        {
            // Products whose status is "Not available" after Deleteproduct are left out here and
            // in the constructor's product count.
            return this.se.Products.Where(x => x.status.Equals("available")).Select(x => x).ToList();
        }
        public List<User> GetAllUsers1()
        {
            return this.se.Users.Where(x => x.type.Equals("user")).Select(x => x).ToList();
        }

        //return all prods
        public ActionResult Product()
        {
            return View("product", GetAllProducts1());
        }
        public ActionResult Users()
        {
            var users= GetAllUsers1();
            return View(users);
        }
        public void Deleteproduct1(int id)
        {
            // Deleting a product only changes its status; the row stays in the table. First throws
            // if the id does not exist.
            Product p = this.se.Products.First(x => x.Id == id);

            p.status="Not available";
            this.se.Entry(p).State = EntityState.Modified;
            this.se.SaveChanges();

        }
        public ActionResult Deleteproduct(int id)
        {
            Deleteproduct1(id);
            return View("product", GetAllProducts1());
        }
        public void DeleteUser1(int id)
        {
            // Each order's purchase lines are marked for removal before the order, and the orders
            // before the user. Nothing reaches the database until the SaveChanges below, so if
            // First finds no user and throws, none of the removals are saved.
            var m = this.se.Orders.Where(x => x.customerID == id).Select(x => x).ToList();
            foreach(Order o in m)
            {
                var m1 = this.se.PurchaseProducts.Where(x => x.orderId == o.Id).Select(x => x).ToList();
                foreach(PurchaseProduct p in m1)
                {
                    this.se.PurchaseProducts.Remove(p);
                }
                this.se.Orders.Remove(o);

            }
            var us = this.se.Users.Where(x => x.Id == id).Select(x => x).First();
            this.se.Users.Remove(us);
            this.se.SaveChanges();

        }
        public ActionResult Deleteuser(int id)
        {
            DeleteUser1(id);
            // Redirects instead of rendering, so the list is rebuilt by the Users action from
            // current data.
            return RedirectToAction("Users");
        }
        public User EditUser1(int id)
        {
            return this.se.Users.First(x => x.Id == id);

        }
        public Product Editproduct1(int id)
        {
            return this.se.Products.Where(x => x.Id == id).First();

        }
        public ActionResult EditUser(int id)
        {
            User u = EditUser1(id);
            return View(u);
        }
        public ActionResult Editproduct(int id)
        {
            Product p = Editproduct1(id);
            return View(p);
        }
        public void EditproductinDb1(Product p)
        {
            // Only name, price and Desciption are copied from the posted product; other posted
            // fields are ignored and keep their stored values.
            Product p1 = this.se.Products.First(x => x.Id== p.Id);
            p1.name = p.name;
            p1.price = p.price;
            p1.Desciption = p.Desciption;
            this.se.Entry(p1).State = EntityState.Modified;
            this.se.SaveChanges();

        }
        public ActionResult EditInDb(Product p)
        {
            EditproductinDb1(p);
            return View("product", GetAllProducts1());

        }
        public User EditUserinDb1(User u)
        {
            User u1 = this.se.Users.Where(x => x.Id == u.Id).First();
            u1.username = u.username;
            // A null password keeps the stored hash, so the form can leave it blank. Otherwise the
            // new value is hashed the same way as in AddAdminindb1.
            if (u.password != null) u1.password = Crypto.HashPassword(u.password);
            // The type comes from the form, so an edit can turn a user into an admin or back.
            u1.type = u.type;
            u1.email = u.email;
            this.se.Entry(u1).State = EntityState.Modified;
            this.se.SaveChanges();
            return u1;
        }
        public ActionResult EditInDbUser(User u)
        {
            User u1 = EditUserinDb1(u);
            // The redirect follows the saved type: exactly "user" returns to the user list, and
            // any other value goes to the admin list. A null type throws here after the save.
            if (u1.type.Equals("user"))
            {
                return RedirectToAction("Users");
            }
            return RedirectToAction("ViewAllAdmin");



        }
        public ActionResult Addcategory()
        {
            return View();
        }
        public List<Category> GetAllcatagories1()
        {
            return this.se.Categories.ToList();
        }
        public ActionResult ViewAllCategory()
        {
            return View(GetAllcatagories1());
        }
        public void Addcategoryindb1(Category c)
        {
            this.se.Categories.Add(c);
            this.se.SaveChanges();
        }
        public ActionResult Addcategoryindb(Category c)
        {
            Addcategoryindb1(c);
            return View("ViewAllCategory", GetAllcatagories1());
        }
        /// <summary>
        /// Renders the Category bound from the request values without reloading it from the
        /// database.
        /// </summary>
        public ActionResult EditCategory(Category c)
        {
            return View(c);
        }
        public void EditcategoryInDb1(Category b)
        {
            Category c = this.se.Categories.First(x => x.Id == b.Id);
            c.name = b.name;
            this.se.Entry(c).State = EntityState.Modified;
            this.se.SaveChanges();
         }
        public ActionResult EditcategoryInDb(Category b)
        {
            EditcategoryInDb1(b);
            return View("ViewAllCategory", GetAllcatagories1());
        }
        public void DeleteCategory1(Category c)
        {
            // Products in the category are hard-deleted, unlike Deleteproduct's status change.
            // Subcategories are removed next and the category last, all in one SaveChanges.
            var prodwithcateg = this.se.Products.Where(x => x.categoryId == c.Id).Select(x => x);
            foreach (Product p in prodwithcateg)
            {
                this.se.Products.Remove(p);
            }
            var subCat = this.se.Subcategories.Where(x => x.categoryId == c.Id).Select(x => x);
            foreach(Subcategory sub in subCat)
            {
                this.se.Subcategories.Remove(sub);
            }
            var catg = this.se.Categories.First(x => x.Id == c.Id);
            this.se.Categories.Remove(catg);
            this.se.SaveChanges();
        }
        public ActionResult DeleteCategory(Category c)
        {
            DeleteCategory1(c);
            return RedirectToAction("ViewAllCategory");
        }

        public void DeletesubCategory1(Subcategory c)
        {
            // Products in the subcategory are removed before the subcategory itself; First throws
            // if the subcategory id does not exist.
            var prodwithsubcateg= this.se.Products.Where(x => x.subcategoryId == c.Id).Select(x => x);
            foreach (Product p in prodwithsubcateg)
            {
                this.se.Products.Remove(p);
            }
            var subcat = this.se.Subcategories.First(x => x.Id == c.Id);
            this.se.Subcategories.Remove(subcat);
            this.se.SaveChanges();

        }
        public ActionResult DeletesubCategory(Subcategory c)
        {
            DeletesubCategory1(c);
            return RedirectToAction("ViewAllCategory");
        }
        public ActionResult Addsubcategory(Category c)
        {
            return View(c);
        }

        public void addsubcategoryindb1(Subcategory s)
        {
            this.se.Subcategories.Add(s);
            this.se.SaveChanges();

        }
        public ActionResult addsubcategoryindb(Subcategory s)
        {
            addsubcategoryindb1(s);
            return View("ViewAllCategory", GetAllcatagories1());
        }
        public List<Subcategory> ViewAllsubcategory1(Category c)
        {
            return this.se.Subcategories.Where(x => x.categoryId == c.Id).Select(y => y).ToList();
        }
        public ActionResult ViewAllsubcategory(Category c)
        {
            return View(ViewAllsubcategory1(c));
        }
        public ActionResult EditsubCategory(Subcategory c)
        {
            return View(c);
        }
        public void EditsubcategoryInDb1(Subcategory b)
        {
            Subcategory c = this.se.Subcategories.First(x => x.Id == b.Id);
            c.name = b.name;
            this.se.Entry(c).State = EntityState.Modified;
            this.se.SaveChanges();
        }
        public ActionResult EditsubcategoryInDb(Subcategory b)
        {
            EditsubcategoryInDb1(b);
            return View("ViewAllCategory", GetAllcatagories1());
        }
        public ActionResult AddBrand()
        {
            return View();
        }
        public void Addbrandindb1(Brand b)
        {
            this.se.Brands.Add(b);
            this.se.SaveChanges();
        }
        public ActionResult Addbrandindb(Brand b)
        {
            Addbrandindb1(b);
            return View("AddBrand");
        }
        public List<Brand> ViewAllBrand1()
        {
            return this.se.Brands.ToList();
        }
        public ActionResult ViewAllBrands()
        {
            return View(ViewAllBrand1());
        }
        public ActionResult EditBrand(Brand b)
        {
            return View(b);
        }
        public void EditbrandInDb1(Brand b)
        {
            Brand c = this.se.Brands.First(x => x.Id == b.Id);
            c.name = b.name;
            this.se.Entry(c).State = EntityState.Modified;
            this.se.SaveChanges();
        }
        public ActionResult EditbrandInDb(Brand b)
        {
            EditbrandInDb1(b);
            return View("ViewAllBrands", ViewAllBrand1());
        }
        public void DeleteBrand1(Brand b)
        {
            // Every product of the brand is removed along with the brand. An unknown brand id
            // makes First throw before SaveChanges, so nothing is saved.
            var Products = this.se.Products.Where(x => x.brandID == b.Id).Select(x => x).ToList();
            foreach (Product p in Products)
            {
                this.se.Products.Remove(p);
            }
            var brand = this.se.Brands.Where(x => x.Id == b.Id).Select(x => x).ToList().First();
            this.se.Brands.Remove(brand);
            this.se.SaveChanges();
        }
        public ActionResult DeleteBrand(Brand b)
        {
            DeleteBrand1(b);
            return View("ViewAllBrands", ViewAllBrand1());

        }
        public List<Order> ViewOrders1()
        {
            return this.se.Orders.ToList();
        }
        public ActionResult ViewOrders()
        {
            return View(ViewOrders1());
        }

        public List<PurchaseProduct>vieworderdetail1(int id)
        {
            // Returns the purchase lines of one order; an unknown id yields an empty list.
            List<PurchaseProduct> m=this.se.PurchaseProducts.Where(x => x.orderId == id).Select(x=>x).ToList();
            return m;


        }
    public ActionResult vieworderdetail(int id)
        {
            return View(vieworderdetail1(id));
        }
        public List<User> Searchuser1(string search)
        {
            // Searches only type "user" accounts and matches the trimmed text anywhere in the
            // username or email. A null search throws at Trim, and text that is empty after
            // trimming matches every user.
            return this.se.Users.Where(x => x.type.Equals("user") && (x.username.Contains(search.Trim())|| x.email.Contains(search.Trim()))).Select(x => x).ToList();
        }
        public ActionResult Searchuser(string search)
        {
            var m1=Searchuser1(search);
            return View("Users", m1);

        }
      
        public void setViewbag()
        {
            // Counts users and admins together; rows with any other type are not counted.
            ViewBag.TotalMember = this.se.Users.Where(x => x.type.Equals("user") || x.type.Equals("Admin")).Select(x=>x).ToList().Count;
            ViewBag.Totalproducts = this.se.Products.Where(x => x.status.Equals("available")).Select(x => x).ToList().Count;
            ViewBag.cat = this.se.Categories.ToList();
            ViewBag.subcat = this.se.Subcategories.ToList();
            ViewBag.brand = this.se.Brands.ToList();
        }



    }
}
