-- A few rows for the examples; load after schema.sql.
INSERT INTO SdlUsers VALUES (1, 'Anna', 'Botha', 'secret', 1, 2048, 1);
INSERT INTO SdlUsers VALUES (2, 'Ben', 'Cele', 'pos123', 1, 2049, 0);
INSERT INTO SdlUsers VALUES (3, 'Carl', 'Dube', 'CRS', 1, 2048, 0);
INSERT INTO SdlUsers VALUES (4, 'Dina', 'Els', 'old', 0, 2048, 0);
INSERT INTO SdlUsers VALUES (5, 'Eve', 'Fick', 'desk', 1, 1, 0);

INSERT INTO SdContacts VALUES (1, 'Grace', 'Hope');
INSERT INTO SdAccounts VALUES (1, 'City Tours');
INSERT INTO SdlProductTypes VALUES (1, 1);
INSERT INTO SdlProducts (ProductID, Name, SellingOptions) VALUES (1, 'Room 101', 0);
INSERT INTO SdlProducts (ProductID, Name, SellingOptions) VALUES (2, 'Burger', 0);
INSERT INTO SdlRateNames VALUES (1, 'Bed and breakfast');
INSERT INTO SdReservations (ReservationID, ProductID, ContactID, RateNameID, DateArrival, DateDepart, Adults, Child1, Child2, Child3, ETA, ETD)
    VALUES (1, 1, 1, 1, datetime('now', 'start of day', '-1 day', '+14 hours'), datetime('now', 'start of day', '+2 days', '+10 hours'), 2, 1, 0, 0, '14:00', '10:00');

INSERT INTO SdPosTabs VALUES (1, 'Table 4', NULL, NULL, NULL);
INSERT INTO SdTransactions (TransactionID, PosTabID, ProductID, CategoryID, Comments, POSComment, Quantity, UnitPrice, Amount, DateCreated)
    VALUES (1, 1, 2, 1, 'Burger', 'no onions' || char(10) || 'well done' || char(10), 2, 85.00, 170.00, '2024-03-05 12:00:00');
INSERT INTO SdTransactions (TransactionID, PosTabID, ProductID, CategoryID, Comments, Quantity, UnitPrice, Amount, DateCreated, Cancel_TransactionID)
    VALUES (2, 1, 2, 1, 'Burger', 1, 85.00, 85.00, '2024-03-05 12:05:00', 3);
INSERT INTO SdTransactions (TransactionID, PosTabID, Comments, Quantity, UnitPrice, Amount, DateCreated, Cancel_TransactionID)
    VALUES (3, 1, 'Cancel Burger', -1, -85.00, -85.00, '2024-03-05 12:06:00', 2);
INSERT INTO SdTransactions (TransactionID, PosTabID, ReservationID, Comments, Quantity, UnitPrice, Amount, DateCreated)
    VALUES (4, 1, 1, 'Room charge', 1, 100.00, 100.00, '2024-03-05 12:10:00');
INSERT INTO SdTransactions (TransactionID, PosTabID, AccountID, Comments, Quantity, UnitPrice, Amount, DateCreated)
    VALUES (5, 1, 1, 'Account charge', 1, 70.00, 70.00, '2024-03-05 12:15:00');

-- 001: product 10 in the Bar (storage area 2) since stock take 1 or stock close 1.
INSERT INTO SdlProducts (ProductID, Name, SellingOptions) VALUES (10, 'Cola 330ml', 0);
INSERT INTO SdAccounts VALUES (2, 'Beverage Supplies');
INSERT INTO SdlStorageAreas VALUES (1, 'Main Store');
INSERT INTO SdlStorageAreas VALUES (2, 'Bar');
INSERT INTO SdlStorageAreas VALUES (3, 'Kitchen');
INSERT INTO SdStockTakeSchedules VALUES (1, '2024-03-01 08:00:00');
INSERT INTO SdStockTakeSchedules VALUES (2, NULL);
INSERT INTO SdStockCloses VALUES (1, '2024-02-01 00:00:00');
INSERT INTO SdGoodsOnHand VALUES (10, 2, 40);
INSERT INTO SdStockReceived VALUES (10, 2, 2, 30, 6.50, '2024-03-02 09:00:00');
INSERT INTO SdStockSales VALUES (10, 2, 12, 6.50, 15.00, '2024-03-03 20:00:00');
INSERT INTO SdStockTransfers VALUES (10, 1, 2, 10, 6.50, '2024-03-04 10:00:00');
INSERT INTO SdStockTransfers VALUES (10, 2, 3, 3, 6.50, '2024-03-04 11:00:00');
INSERT INTO SdStockTakeVariances VALUES (1, 10, 2, -5, 6.50, 'Broken crate', '2024-03-05 08:00:00');
INSERT INTO SdStockIssues VALUES (10, 2, 1, 6.50, 'Staff function', '2024-03-06 12:00:00');
INSERT INTO SdStockLosses VALUES (10, 2, 2, 6.50, 'Expired', '2024-03-07 12:00:00');
INSERT INTO SdStockReceived VALUES (10, 2, 2, 24, 6.20, '2024-02-10 09:00:00');

-- 002: meals posted to reservation 1 today and tomorrow, in two meal categories.
INSERT INTO SdlMealCategories VALUES (1, 'Breakfast');
INSERT INTO SdlMealCategories VALUES (2, 'Dinner');
INSERT INTO SdlProducts (ProductID, Name, Description, MealCategoryID) VALUES (20, 'Breakfast', 'Full breakfast', 1);
INSERT INTO SdlProducts (ProductID, Name, Description, MealCategoryID) VALUES (21, 'Dinner', 'Set dinner', 2);
INSERT INTO SdTransactions (TransactionID, ReservationID, ProductID, Quantity, Amount, DateEffective, Adults, Child1, Child2, Child3)
    VALUES (20, 1, 20, 2, 300.00, datetime('now', 'start of day'), 2, 0, 0, 0);
INSERT INTO SdTransactions (TransactionID, ReservationID, ProductID, Quantity, Amount, DateEffective, Adults, Child1, Child2, Child3)
    VALUES (21, 1, 20, 1, 80.00, datetime('now', 'start of day'), 0, 1, 0, 0);
INSERT INTO SdTransactions (TransactionID, ReservationID, ProductID, Quantity, Amount, DateEffective, Adults, Child1, Child2, Child3)
    VALUES (22, 1, 21, 3, 450.00, datetime('now', 'start of day', '+1 day'), 2, 1, 0, 0);
