CREATE TABLE "Users" ("Id" serial PRIMARY KEY, "username" text, "password" text, "email" text, "type" text);
CREATE TABLE "Categories" ("Id" serial PRIMARY KEY, "name" text);
CREATE TABLE "Subcategories" ("Id" serial PRIMARY KEY, "name" text, "categoryId" int4);
CREATE TABLE "Brands" ("Id" serial PRIMARY KEY, "name" text);
CREATE TABLE "Products" ("Id" serial PRIMARY KEY, "name" text, "brandID" int4, "categoryId" int4, "price" float8,
  "subcategoryId" int4, "status" text, "Desciption" text);
CREATE TABLE "Populars" ("Id" serial PRIMARY KEY, "pId" int4 NOT NULL, "soldQuantity" int4 NOT NULL);
CREATE TABLE "Contactus" ("Id" serial PRIMARY KEY, "name" text, "email" text, "message" text);
CREATE TABLE "Orders" ("Id" serial PRIMARY KEY, "customerID" int4 NOT NULL, "Date" text, "total" float8 NOT NULL, "comments" text);
CREATE TABLE "PurchaseProducts" ("Id" serial PRIMARY KEY, "productId" int4 NOT NULL, "subtotal" float8 NOT NULL,
  "quantity" int4 NOT NULL, "orderId" int4 NOT NULL);
