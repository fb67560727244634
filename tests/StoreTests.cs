/*
 * End-to-end tests that drive the running store site over HTTP and check its PostgreSQL tables
 * directly. Browser wraps an HttpClient with its own cookie jar and fails the test on any response
 * that is not OK. StoreTests shares one admin Browser for the back-office forms and opens a fresh
 * Browser per visitor. Helpers create data only through the site's own forms (catalogue, sign-up,
 * cart, order), then read row ids and counts back with raw SQL. Every name carries the per-run
 * suffix, so rows left by earlier runs in the same database do not collide.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using Npgsql;
using NUnit.Framework;

namespace store.Tests
{
    // Drives the site started by `./store.sh test` at 127.0.0.1:8080, each browser with its own cookies.
    class Browser
    {
        /// <summary>
        /// The per-instance CookieContainer keeps each Browser's session (cart, sign-in) apart from
        /// every other, and BaseAddress lets paths like "home/checkout" or "" resolve under the
        /// site root.
        /// </summary>
        readonly HttpClient http = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() })
            { BaseAddress = new Uri("http://127.0.0.1:8080/") };

        public string Get(string path) => Read(http.GetAsync(path).Result);

        /// <summary>
        /// Fields alternate name and value, so ("name", "x", "price", "2.5") gives two form fields;
        /// an odd trailing element is dropped because fields.Length / 2 rounds down.
        /// </summary>
        public string Post(string path, params string[] fields) => Send(path, new FormUrlEncodedContent(
            Enumerable.Range(0, fields.Length / 2).Select(i => new KeyValuePair<string, string>(fields[2 * i], fields[2 * i + 1]))));

        /// <summary>
        /// Taking any HttpContent lets multipart uploads pass through the same status check as
        /// plain forms.
        /// </summary>
        public string Send(string path, HttpContent form) => Read(http.PostAsync(path, form).Result);

        static string Read(HttpResponseMessage response)
        {
            // The body is read before the assertion so a failing status shows the page text;
            // HttpClientHandler follows redirects by default, so status and text are those of the
            // final page.
            var page = response.Content.ReadAsStringAsync().Result;
            Assert.That(response.StatusCode, Is.EqualTo(HttpStatusCode.OK), page);
            return page;
        }
    }

    public class StoreTests
    {
        /// <summary>
        /// Current ticks in hex, appended to each test's names so every run creates rows distinct
        /// from those of earlier runs.
        /// </summary>
        static readonly string run = DateTime.Now.Ticks.ToString("x");
        /// <summary>
        /// One shared Browser, and so one cookie jar, for all admin pages across the tests.
        /// </summary>
        static readonly Browser admin = new Browser();

        /// <summary>
        /// Opens a new connection per call and returns the first column of the first row; SQL NULL
        /// comes back as DBNull.
        /// </summary>
        static object Sql(string sql)
        {
            using (var connection = new NpgsqlConnection("Host=127.0.0.1;Database=store;Username=store;Password=store"))
            {
                connection.Open();
                return new NpgsqlCommand(sql, connection).ExecuteScalar();
            }
        }

        /// <summary>
        /// PostgreSQL count(*) is bigint, hence Convert.ToInt32 rather than a cast; the where text
        /// is spliced in as raw SQL.
        /// </summary>
        static int Count(string table, string where) => Convert.ToInt32(Sql($"select count(*) from \"{table}\" where {where}"));

        /// <summary>
        /// max("Id") picks the newest row when a name repeats; if none matches, max yields NULL and
        /// the (int) cast throws, failing the test.
        /// </summary>
        static int Id(string table, string name) => (int)Sql($"select max(\"Id\") from \"{table}\" where \"{(table == "Users" ? "username" : "name")}\" = '{name}'");

        /// <summary>
        /// Posts the admin product form with status "available", then finds the new product's id by
        /// its name.
        /// </summary>
        static int AddProduct(string name, (int cat, int sub, int brand) c, string price = "2.5")
        {
            admin.Post("admin/addproductIndb", "name", name, "price", price, "Desciption", "d", "status", "available",
                "categoryId", c.cat + "", "subcategoryId", c.sub + "", "brandID", c.brand + "");
            return Id("Products", name);
        }

        // a category, its subcategory and a brand, named after the test, with one available product of price 2.5
        static (int cat, int sub, int brand, int product) Catalogue(string name)
        {
            // The category must exist first, because the subcategory form needs its Id looked up
            // from the database.
            admin.Post("admin/Addcategoryindb", "name", name);
            admin.Post("admin/Addbrandindb", "name", name);
            admin.Post("admin/addsubcategoryindb", "name", name, "categoryId", Id("Categories", name) + "");
            // Tuple positions are (cat, sub, brand), matching AddProduct's named parameter.
            var c = (Id("Categories", name), Id("Subcategories", name), Id("Brands", name));
            return (c.Item1, c.Item2, c.Item3, AddProduct(name, c));
        }

        static Browser SignedIn(string name)
        {
            var user = new Browser();
            // Sign-up and sign-in run on one Browser so its session cookie holds the signed-in
            // user.
            user.Post("home/SignupforUser", "username", name, "email", name + "@mail", "password", "pw");
            user.Post("home/SigninforUser", "username", name, "password", "pw");
            return user;
        }

        static Browser Ordered(string name, int product, string quantity)
        {
            var user = SignedIn(name);
            user.Post("home/EnterInCart", "productId", product + "", "quantity", quantity);
            // The order comment is "note" plus the name, which later SQL uses to find this order.
            user.Post("home/confirmorder", "com", "note" + name);
            return user;
        }

        [Test]
        public void HomePageListsProductCategorySubcategoryAndBrand()
        {
            var n = "Home" + run;
            var c = Catalogue(n);
            // Expects category and subcategory links carrying their ids and names, plus the
            // product as "name, price".
            Assert.That(new Browser().Get(""), Does.Contain($"ShowCategory/{c.cat}\">{n}<").And.Contain($"ShowSubCategory/{c.sub}\">{n}<")
                .And.Contain($"{n}, 2.5").And.Contain($"<p>{n}</p>"));
        }

        /// <summary>
        /// Each case gives a page under home/ and text it must show to a visitor who is not signed
        /// in.
        /// </summary>
        [TestCase("about", "<h2>About"), TestCase("contact", "home/contactmessage"), TestCase("account", "home/SigninforUser"),
         TestCase("register", "home/SignupforUser"), TestCase("single", "<h2>Single"), TestCase("check", "<h2>Check"), TestCase("error", "<h2>Error")]
        public void PlainPage(string page, string shows) => Assert.That(new Browser().Get("home/" + page), Does.Contain(shows));

        /// <summary>
        /// Each admin form page must contain the action it posts to.
        /// </summary>
        [TestCase("AddAdmin", "admin/AddAdminindb"), TestCase("Addcategory", "admin/Addcategoryindb"), TestCase("AddBrand", "admin/Addbrandindb")]
        public void AdminForm(string page, string posts) => Assert.That(admin.Get("admin/" + page), Does.Contain(posts));

        [Test]
        public void AllProductsWithTheirCategories()
        {
            var n = "All" + run;
            var c = Catalogue(n);
            // The product's id appears as a form value attribute on the listing.
            Assert.That(new Browser().Get("home/product"), Does.Contain($"ShowCategory/{c.cat}\">{n}<").And.Contain($"value=\"{c.product}\""));
        }

        [Test]
        public void SignUpRefusesTakenUsernameAndMissingField()
        {
            var user = new Browser();
            var n = "Up" + run;
            Assert.That(user.Post("home/SignupforUser", "username", n, "email", "e", "password", "pw"), Does.Contain("Sign up: done").And.Contain("Latest products"));
            // The same username is refused even with a different email.
            Assert.That(user.Post("home/SignupforUser", "username", n, "email", "f", "password", "pw"), Does.Contain("Sign up: notdone").And.Contain("<h2>Sign up"));
            // Email is left out; the count below matches both n and n+"x" through like, so 1 means
            // this post stored nothing.
            user.Post("home/SignupforUser", "username", n + "x", "password", "pw");
            Assert.That(Count("Users", $"username like '{n}%'"), Is.EqualTo(1));
            // type || password starting with "user" proves the account type, and not being
            // "userpw" proves the password is not stored as the plain text "pw".
            Assert.That(Sql($"select type || password from \"Users\" where username = '{n}'"), Does.StartWith("user").And.Not.EqualTo("userpw"));
        }

        [Test]
        public void SignInSendsUsersHomeAndAdminsToTheDashboard()
        {
            var n = "In" + run;
            Assert.That(SignedIn(n).Get("home/checkout"), Does.Contain("<h2>Cart"));
            Assert.That(new Browser().Post("home/SigninforUser", "username", n, "password", "no"), Does.Contain("Sign in: fail").And.Contain("<h2>Sign in"));
            Assert.That(new Browser().Post("home/SigninforUser", "username", n, "password", "pw"), Does.Contain("Sign in: success").And.Contain("Latest products"));
            // The admin account is created through the admin form, so signing in with it must land
            // on the dashboard.
            admin.Post("admin/AddAdminindb", "username", "A" + n, "email", "e", "password", "pw");
            Assert.That(new Browser().Post("home/SigninforUser", "username", "A" + n, "password", "pw"), Does.Contain("<h2>Dashboard"));
        }

        [Test]
        public void ContactMessageIsStored()
        {
            Assert.That(new Browser().Post("home/contactmessage", "name", "n", "email", "e", "message", "Hi" + run), Does.Contain("Message: Success"));
            // The message is unique to this run, so exactly one stored row is expected.
            Assert.That(Count("Contactus", $"message = 'Hi{run}'"), Is.EqualTo(1));
        }

        [Test]
        public void CartUpdatesAndRemovesTheSecondLine()
        {
            var n = "Cart" + run;
            var c = Catalogue(n);
            var other = AddProduct("Other" + n, (c.cat, c.sub, c.brand), "10");
            var user = new Browser();
            user.Post("home/EnterInCart", "productId", c.product + "", "quantity", "2");
            // Trace: 2 × 2.5 = 5 and 3 × 10 = 30, so the total is 35.
            Assert.That(user.Post("home/EnterInCart", "productId", other + "", "quantity", "3"), Does.Contain("= 5 ").And.Contain("= 30 ").And.Contain("Total: 35<"));
            // Line index 1 is the second line: 4 × 10 = 40, and 5 + 40 = 45.
            Assert.That(user.Post("home/updateprice", "id", "1", "quan", "4"), Does.Contain("= 5 ").And.Contain("= 40 ").And.Contain("Total: 45<"));
            // A negative quantity must change nothing: the next page still shows 40 and a total of
            // 45.
            user.Post("home/EnterInCart", "productId", other + "", "quantity", "-1");
            Assert.That(user.Post("home/updateprice", "id", "1", "quan", "-4"), Does.Contain("= 40 ").And.Contain("Total: 45<"));
            // Removing index 1 drops the "Other" product, leaving 5.
            Assert.That(user.Get("home/Removeitemcart/1"), Does.Contain($"{n}, 2.5").And.Not.Contain("Other").And.Contain("Total: 5<"));
            // A guest confirming is sent to sign in, and the following checkout shows the cart is
            // kept.
            Assert.That(user.Post("home/confirmorder", "com", "guest"), Does.Contain("<h2>Sign in"));
            Assert.That(user.Get("home/checkout"), Does.Contain("Total: 5<"));
        }

        [Test]
        public void BrowsingShowsOnlyAvailableProducts()
        {
            var n = "Browse" + run;
            var c = Catalogue(n);
            var gone = AddProduct("Gone" + n, (c.cat, c.sub, c.brand));
            // Deleting a product marks it "Not available", as the product test checks, so it must
            // vanish from every browse page.
            admin.Get("admin/Deleteproduct/" + gone);
            foreach (var page in new[] { "home/ShowCategory/" + c.cat, "home/ItemsShowCategory/" + c.cat, "items/ShowSubCategory/" + c.sub })
                Assert.That(new Browser().Get(page), Does.Contain($"{n}, 2.5").And.Not.Contain("Gone").And.Contain("<h2>" + n));
            // The subcategory heading pairs the two names, with the apostrophe HTML-encoded as
            // &#39;.
            Assert.That(new Browser().Get("items/ShowSubCategory/" + c.sub), Does.Contain($"<h2>{n} &#39;s {n}</h2>"));
        }

        [Test]
        public void ConfirmedOrdersStoreLinesAndCountPopulars()
        {
            var n = "Order" + run;
            var c = Catalogue(n);
            var user = Ordered(n, c.product, "2");
            Assert.That(user.Get(""), Does.Contain($"{n}: 2 sold"));
            // total || comments: 2 × 2.5 = 5 joined with the order note.
            Assert.That(Sql($"select total || comments from \"Orders\" o join \"Users\" u on u.\"Id\" = o.\"customerID\" where username = '{n}'"), Is.EqualTo($"5note{n}"));
            // One purchase line as productId:quantity:subtotal, here product:2:5.
            Assert.That(Sql($"select string_agg(\"productId\" || ':' || quantity || ':' || subtotal, ',') from \"PurchaseProducts\" p join \"Orders\" o on o.\"Id\" = p.\"orderId\" join \"Users\" u on u.\"Id\" = o.\"customerID\" where username = '{n}'"), Is.EqualTo($"{c.product}:2:5"));
            // Confirming empties the session cart.
            Assert.That(user.Get("home/checkout"), Does.Contain("Total: 0<"));
            // The two no-op updates make PostgreSQL write new versions of every Orders row, and
            // vacuum reclaims the old ones, before the second order is placed; the second order
            // must still get only its own line.
            Sql("update \"Orders\" set comments = comments");
            Sql("update \"Orders\" set comments = comments");
            Sql("vacuum \"Orders\"");
            user.Post("home/EnterInCart", "productId", c.product + "", "quantity", "3");
            user.Post("home/confirmorder", "com", "again" + n);
            Assert.That(Sql($"select string_agg(quantity || '', ',') from \"PurchaseProducts\" p join \"Orders\" o on o.\"Id\" = p.\"orderId\" where comments = 'again{n}'"), Is.EqualTo("3"));
            // Populars accumulates across orders: 2 + 3 = 5.
            Assert.That(user.Get(""), Does.Contain($"{n}: 5 sold"));
            // The second order updates the existing Populars row rather than adding one.
            Assert.That(Count("Populars", $"\"pId\" = {c.product}"), Is.EqualTo(1));
        }

        [Test]
        public void LogoutClearsTheSession()
        {
            var n = "Out" + run;
            var c = Catalogue(n);
            var user = SignedIn(n);
            user.Post("home/EnterInCart", "productId", c.product + "", "quantity", "2");
            Assert.That(user.Get("home/Logout"), Does.Contain("<h2>Sign up"));
            // After logout the cart holds nothing, so the total is 0.
            Assert.That(user.Get("home/checkout"), Does.Contain("Total: 0<"));
        }

        [Test]
        public void DashboardCountsMembersAndProducts()
        {
            Catalogue("Dash" + run);
            // Expected counts are queried after the page is fetched; Catalogue guarantees at least
            // one available product.
            Assert.That(admin.Get("admin/Index"), Does.Contain($"Members: {Count("Users", "type in ('user', 'Admin')")}<")
                .And.Contain($"Products: {Count("Products", "status = 'available'")}<"));
        }

        [Test]
        public void AdminsAreAddedAndListed()
        {
            var n = "Admin" + run;
            // A plain user is created so the admin list can be checked to leave it out.
            SignedIn("U" + n);
            Assert.That(admin.Post("admin/AddAdminindb", "username", n, "email", "e", "password", "pw"), Does.Contain($"{n}, e, Admin"));
            Assert.That(admin.Get("admin/ViewAllAdmin"), Does.Contain($"{n}, e, Admin").And.Not.Contain("U" + n));
            // The admin password must not be stored as plain "pw".
            Assert.That(Sql($"select password from \"Users\" where username = '{n}'"), Is.Not.EqualTo("pw"));
        }

        [Test]
        public void UsersAreSearchedEditedAndDeletedWithTheirOrders()
        {
            var n = "User" + run;
            var c = Catalogue(n);
            Ordered(n, c.product, "1");
            int id = Id("Users", n);
            // This admin shares the user's email, so the search and list checks below must still
            // leave it out.
            admin.Post("admin/AddAdminindb", "username", "A" + n, "email", n + "@mail", "password", "pw");
            Assert.That(admin.Get("admin/Users"), Does.Contain($"{n}, {n}@mail, user").And.Not.Contain("A" + n));
            // Substring(2) drops the first two letters, so the search text is a fragment from
            // inside the email, e.g. "er…@ma" for "User…@mail".
            Assert.That(admin.Get("admin/Searchuser?search=" + n.Substring(2) + "@ma"), Does.Contain($"{n}, {n}@mail").And.Not.Contain("A" + n));
            Assert.That(admin.Get("admin/EditUser/" + id), Does.Contain($"value=\"{n}@mail\""));
            // An empty password keeps the old one, as the next sign-in with "pw" proves.
            Assert.That(admin.Post("admin/EditInDbUser", "Id", id + "", "username", n, "email", "new", "password", "", "type", "user"), Does.Contain($"{n}, new, user"));
            Assert.That(new Browser().Post("home/SigninforUser", "username", n, "password", "pw"), Does.Contain("Sign in: success"));
            // After editing an admin, the page lists admins only, so the edited user is absent.
            Assert.That(admin.Post("admin/EditInDbUser", "Id", Id("Users", "A" + n) + "", "username", "A" + n, "email", "new", "password", "new", "type", "Admin"),
                Does.Contain($"A{n}, new, Admin").And.Not.Contain($"{n}, new, user"));
            Assert.That(new Browser().Post("home/SigninforUser", "username", "A" + n, "password", "new"), Does.Contain("<h2>Dashboard"));
            admin.Get("admin/Deleteuser/" + id);
            // Deleting the user must also remove its orders and their lines; this product was
            // ordered only by this user, so the sum is 0.
            Assert.That(Count("Users", $"\"Id\" = {id}") + Count("Orders", $"\"customerID\" = {id}") + Count("PurchaseProducts", $"\"productId\" = {c.product}"), Is.EqualTo(0));
        }

        [Test]
        public void ProductIsAddedInTwoStepsWithItsPictureEditedAndDeleted()
        {
            var n = "Prod" + run;
            var c = Catalogue(n);
            // Choosing a category offers that category's subcategories as options.
            Assert.That(admin.Post("admin/ChoseproductCategory", "categoryId", c.cat + ""), Does.Contain($"<option value=\"{c.sub}\">{n}<"));
            // Alternating name/value pairs reused by every upload below, so each upload adds
            // another product named "P"+n.
            var fields = new[] { "name", "P" + n, "price", "7", "Desciption", "d", "status", "available", "categoryId", c.cat + "", "subcategoryId", c.sub + "", "brandID", c.brand + "" };
            void Upload(string content, string file)
            {
                var form = new MultipartFormDataContent();
                for (int i = 0; i < fields.Length; i += 2) form.Add(new StringContent(fields[i + 1]), fields[i]);
                form.Add(new StringContent(content), "picture", file);
                admin.Send("admin/addproductIndb", form);
            }
            Upload("picture", "shot.1.png");
            // The first upload gives the smallest id; the test expects the next two uploads to get
            // id + 1 and id + 2.
            int id = Id("Products", "P" + n);
            Upload("second", "shot.png");
            Upload("<%= 6 * 7 %>", "run.aspx");
            // The second product's picture is served under its id with the .png extension.
            Assert.That(new Browser().Get($"Images/{id + 1}.png"), Is.EqualTo("second"));
            foreach (var other in new[] { id, id + 2 })
                Assert.That(new HttpClient().GetAsync($"http://127.0.0.1:8080/Images/{other}.aspx").Result.StatusCode, Is.EqualTo(HttpStatusCode.NotFound));
            // The picture named "shot.1.png" is still stored as {id}.png.
            Assert.That(new Browser().Get($"Images/{id}.png"), Is.EqualTo("picture"));
            Assert.That(admin.Get("admin/Product"), Does.Contain($"<img src=\"/Images/{id}.png\"").And.Contain($"P{n}, 7"));
            Assert.That(admin.Get("admin/Editproduct/" + id), Does.Contain($"value=\"P{n}\""));
            Assert.That(admin.Post("admin/EditInDb", "Id", id + "", "name", "E" + n, "price", "8", "Desciption", "e"), Does.Contain($"E{n}, 8"));
            Assert.That(admin.Get("admin/Deleteproduct/" + id), Does.Not.Contain($"E{n}"));
            // Deletion keeps the row and sets its status to "Not available".
            Assert.That(Sql($"select status from \"Products\" where \"Id\" = {id}"), Is.EqualTo("Not available"));
        }

        [Test]
        public void CategoryIsEditedAndDeletedWithItsSubcategoriesAndProducts()
        {
            var n = "Cat" + run;
            var c = Catalogue(n);
            Assert.That(admin.Get($"admin/EditCategory?Id={c.cat}&name={n}"), Does.Contain($"value=\"{n}\""));
            // The list line links to the edit page with its query, & encoded as &amp;.
            Assert.That(admin.Post("admin/EditcategoryInDb", "Id", c.cat + "", "name", "E" + n), Does.Contain($"E{n} <a href=\"/admin/EditCategory?Id={c.cat}&amp;name=E{n}\""));
            admin.Get($"admin/DeleteCategory?Id={c.cat}&name=E{n}");
            // Deleting a category must remove it, its subcategories and its products.
            Assert.That(Count("Categories", $"\"Id\" = {c.cat}") + Count("Subcategories", $"\"categoryId\" = {c.cat}") + Count("Products", $"\"categoryId\" = {c.cat}"), Is.EqualTo(0));
        }

        [Test]
        public void SubcategoryIsAddedEditedAndDeletedWithItsProducts()
        {
            var n = "Sub" + run;
            var c = Catalogue(n);
            // The add form carries the parent category id in a field.
            Assert.That(admin.Get($"admin/Addsubcategory?Id={c.cat}&name={n}"), Does.Contain($"name=\"categoryId\" value=\"{c.cat}\""));
            Assert.That(admin.Get($"admin/EditsubCategory?Id={c.sub}&name={n}"), Does.Contain($"value=\"{n}\""));
            admin.Post("admin/EditsubcategoryInDb", "Id", c.sub + "", "name", "E" + n);
            Assert.That(admin.Get($"admin/ViewAllsubcategory?Id={c.cat}"), Does.Contain($"E{n} <a href=\"/admin/EditsubCategory?Id={c.sub}&amp;categoryId={c.cat}&amp;name=E{n}\""));
            admin.Get($"admin/DeletesubCategory?Id={c.sub}");
            // Deleting a subcategory must remove it and its products.
            Assert.That(Count("Subcategories", $"\"Id\" = {c.sub}") + Count("Products", $"\"subcategoryId\" = {c.sub}"), Is.EqualTo(0));
        }

        [Test]
        public void BrandIsEditedAndDeletedWithItsProducts()
        {
            var n = "Brand" + run;
            var c = Catalogue(n);
            Assert.That(admin.Get($"admin/EditBrand?Id={c.brand}&name={n}"), Does.Contain($"value=\"{n}\""));
            Assert.That(admin.Post("admin/EditbrandInDb", "Id", c.brand + "", "name", "E" + n), Does.Contain($"E{n} <a href=\"/admin/EditBrand?Id={c.brand}&amp;name=E{n}\""));
            Assert.That(admin.Get($"admin/DeleteBrand?Id={c.brand}&name=E{n}"), Does.Not.Contain($"E{n}"));
            // Deleting a brand must remove it and its products.
            Assert.That(Count("Brands", $"\"Id\" = {c.brand}") + Count("Products", $"\"brandID\" = {c.brand}"), Is.EqualTo(0));
        }

        [Test]
        public void OrdersAreListedWithTheirLines()
        {
            var n = "List" + run;
            var c = Catalogue(n);
            Ordered(n, c.product, "3");
            // The order is found by its unique note; the Id is spliced into the expected links.
            var order = Sql($"select \"Id\" from \"Orders\" where comments = 'note{n}'");
            // The list line shows user, total and note: 3 × 2.5 = 7.5.
            Assert.That(admin.Get("admin/ViewOrders"), Does.Contain($"vieworderdetail/{order}\">Order {order}</a>").And.Contain($", {n}, 7.5, note{n}</p>"));
            Assert.That(admin.Get("admin/vieworderdetail/" + order), Does.Contain($"{n} x 3 = 7.5"));
        }
    }
}
