CREATE TABLE products (id INTEGER PRIMARY KEY, name TEXT, price TEXT);
INSERT INTO products (name, price) VALUES ('Red Shoes', '49.00'), ('Blue Boots', '89.00'), ('Green Sandals', '29.00');
GO
CREATE PROCEDURE usp_products AS SELECT id, name, price FROM products ORDER BY id
GO
