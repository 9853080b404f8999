-- Example rows for the orders of shop.xml (the GodoApi stand-in's example shop), loaded after db/schema.sql:
-- the shop's keys, office 1 with its storehouse, the buyer and goods mappings, stock, and the sale-sync option on.
INSERT INTO offices (code, name) VALUES (1, '본사');
INSERT INTO storehouses (code, keep) VALUES (1, 1);
INSERT INTO office_x_storehouse (ocode, scode) VALUES (1, 1);
INSERT INTO godo5_key (code, name, partner_key, api_key, ocode, ccode, sync_type) VALUES (1, '예제몰', 'PARTNER-TEST', 'KEY-TEST', 1, NULL, 0);
INSERT INTO customers (code, code1, ocode, comp_name, comp_alias, vattype, sale_price_no) VALUES (1, 'C0001', 1, '홍길동상회', '홍길동', 0, 1);
INSERT INTO godo5_cust (g5_kcode, ordername, memno, memid, ccode) VALUES (1, '홍길동', '101', 'hong', 1);
INSERT INTO product_m (code, code1, name, norm, tax_yn) VALUES (1, '1', '일반상품', '', 1), (100, 'P100', '사과', '', 1), (101, 'P101', '배', '대', 1), (102, 'P102', '배', '소', 1);
INSERT INTO product_d (pcode, ocode, saleprice) VALUES (100, 1, 5000), (101, 1, 11000), (102, 1, 9000);
INSERT INTO godo5_prod (g5_kcode, g5_pmcode, g5_pdcode, pcode) VALUES (1, '1000', '', 100), (1, '2000', '21', 101), (1, '2000', '22', 102);
INSERT INTO stock_current (pcode, ocode, scode, qty) VALUES (100, 1, 1, 30), (101, 1, 1, 10), (102, 1, 1, 20);
UPDATE options SET optvalue = '1' WHERE optname = '현동자동수집주문동기화여부';
