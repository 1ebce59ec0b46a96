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
INSERT INTO SdReservations (ReservationID, ProductID, ContactID) VALUES (1, 1, 1);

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
