/*
 * Serves a subcategory page. It looks up the subcategory by id, fetches that subcategory's
 * available products, builds a page title from the category and subcategory names, and renders the
 * product list.
 */
using store.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace store.Controllers
{
    public class itemsController : Controller
    {
        /// <summary>
        /// One data context per controller instance, used by both helper queries.
        /// </summary>
        dbEntities11 se = new dbEntities11();
        // GET: items
        [NonAction]
        public ActionResult showsubCategory()
        {
            return View();
        }
        public Subcategory ShowSubCategory1(int id)
        {
          // First throws when no subcategory has this id, so an unknown id fails the request
          // instead of yielding null.
          return se.Subcategories.Where(x => x.Id == id).Select(x => x).ToList().First();

        }
        public List<Product> ShowproductsSubCategory1(Subcategory temp)
        {

            // A product must match both the category id and the subcategory id, and its status
            // must equal "available" exactly.
            var products= se.Products.Where(x => x.categoryId == temp.categoryId && x.subcategoryId==temp.Id && x.status.Equals("available")).Select(x => x).ToList();
            return products;
        }
        public ActionResult ShowSubCategory(int id)
        {
            var subcategory = ShowSubCategory1(id);
            // For example, category "Phones" and subcategory "Android" give "Phones 's Android".
            ViewBag.pagetitle = subcategory.Category.name + " 's " + subcategory.name;
            var products = ShowproductsSubCategory1(subcategory);
            return View(products);
        }
    }
}
