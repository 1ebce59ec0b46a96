-- The tables and columns that the program's SQL reads, in plain types that SQL Server and
-- SQLite both take. Dates are written as 'yyyy-MM-dd HH:mm:ss'.

CREATE TABLE SdlUsers (
    UserID INT NOT NULL PRIMARY KEY,
    Firstname NVARCHAR(50),
    Lastname NVARCHAR(50),
    LoginPassword NVARCHAR(50),
    IsActive BIT NOT NULL DEFAULT 0,
    AuthApps INT,
    IsSuperUser BIT NOT NULL DEFAULT 0
);

CREATE TABLE SdContacts (
    ContactID INT NOT NULL PRIMARY KEY,
    Firstname NVARCHAR(50),
    Lastname NVARCHAR(50)
);

CREATE TABLE SdAccounts (
    AccountID INT NOT NULL PRIMARY KEY,
    Name NVARCHAR(100)
);

CREATE TABLE SdlProductTypes (
    ProductTypeID INT NOT NULL PRIMARY KEY,
    PlateControl BIT NOT NULL DEFAULT 0
);

CREATE TABLE SdlProducts (
    ProductID INT NOT NULL PRIMARY KEY,
    Name NVARCHAR(100),
    SellingOptions INT
);

CREATE TABLE SdReservations (
    ReservationID INT NOT NULL PRIMARY KEY,
    ProductID INT,
    ContactID INT
);

CREATE TABLE SdPosTabs (
    PosTabID INT NOT NULL PRIMARY KEY,
    Name NVARCHAR(100),
    ExternalAccountID INT,
    ExternalReservationID INT,
    CNOrigPosTabID INT
);

CREATE TABLE SdTransactions (
    TransactionID INT NOT NULL PRIMARY KEY,
    PosTabID INT,
    ProductID INT,
    CategoryID INT,
    Room_ProductID INT,
    ReservationID INT,
    AccountID INT,
    Comments NVARCHAR(200),
    POSComment NVARCHAR(1000),
    Quantity SMALLINT NOT NULL,
    UnitPrice DECIMAL(18,2),
    Amount DECIMAL(18,2),
    DateCreated DATETIME,
    IsPOSPrinted BIT NOT NULL DEFAULT 0,
    LevyID INT,
    HasBeenPlated BIT NOT NULL DEFAULT 0,
    Modifier_TransactionID INT,
    PosRateRuleID INT,
    ProcessMessage NVARCHAR(200),
    PaymentTypeID INT,
    IsTransferred BIT NOT NULL DEFAULT 0,
    Cancel_TransactionID INT
);
