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

CREATE TABLE SdlMealCategories (
    MealCategoryID INT NOT NULL PRIMARY KEY,
    Description NVARCHAR(100)
);

CREATE TABLE SdlProducts (
    ProductID INT NOT NULL PRIMARY KEY,
    Name NVARCHAR(100),
    Description NVARCHAR(200),
    SellingOptions INT,
    MealCategoryID INT
);

CREATE TABLE SdlRateNames (
    RateNameID INT NOT NULL PRIMARY KEY,
    Name NVARCHAR(100)
);

-- ProductID is the room; Child1 to Child3 count the venue's three child age groups.
CREATE TABLE SdReservations (
    ReservationID INT NOT NULL PRIMARY KEY,
    ProductID INT,
    ContactID INT,
    RateNameID INT,
    DateArrival DATETIME,
    DateDepart DATETIME,
    Adults INT,
    Child1 INT,
    Child2 INT,
    Child3 INT,
    ETA NVARCHAR(5),
    ETD NVARCHAR(5),
    KeyCardCreated BIT NOT NULL DEFAULT 0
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
    DateEffective DATETIME,
    Adults INT,
    Child1 INT,
    Child2 INT,
    Child3 INT,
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

CREATE TABLE SdlStorageAreas (
    StorageAreaID INT NOT NULL PRIMARY KEY,
    Name NVARCHAR(100)
);

-- What each storage area holds now.
CREATE TABLE SdGoodsOnHand (
    ProductID INT NOT NULL,
    StorageAreaID INT NOT NULL,
    Quantity DECIMAL(18,2) NOT NULL
);

CREATE TABLE SdStockReceived (
    ProductID INT NOT NULL,
    StorageAreaID INT NOT NULL,
    SupplierID INT,
    Quantity DECIMAL(18,2) NOT NULL,
    CostPrice DECIMAL(18,2),
    DateReceived DATETIME NOT NULL
);

CREATE TABLE SdStockSales (
    ProductID INT NOT NULL,
    StorageAreaID INT NOT NULL,
    Units DECIMAL(18,2) NOT NULL,
    CostPrice DECIMAL(18,2),
    SalesPrice DECIMAL(18,2),
    DateCreated DATETIME NOT NULL
);

-- Stock moved from one storage area to another.
CREATE TABLE SdStockTransfers (
    ProductID INT NOT NULL,
    FromStorageAreaID INT NOT NULL,
    ToStorageAreaID INT NOT NULL,
    Quantity DECIMAL(18,2) NOT NULL,
    CostPrice DECIMAL(18,2),
    DateTransferred DATETIME NOT NULL
);

CREATE TABLE SdStockTakeSchedules (
    ScheduleID INT NOT NULL PRIMARY KEY,
    DateStockUpdated DATETIME
);

-- Counted less expected, per product and storage area of a stock take.
CREATE TABLE SdStockTakeVariances (
    ScheduleID INT NOT NULL,
    ProductID INT NOT NULL,
    StorageAreaID INT NOT NULL,
    Variance DECIMAL(18,2) NOT NULL,
    CostPrice DECIMAL(18,2),
    Reason NVARCHAR(200),
    DateCreated DATETIME NOT NULL
);

CREATE TABLE SdStockIssues (
    ProductID INT NOT NULL,
    StorageAreaID INT NOT NULL,
    Quantity DECIMAL(18,2) NOT NULL,
    CostPrice DECIMAL(18,2),
    Reason NVARCHAR(200),
    DateIssued DATETIME NOT NULL
);

CREATE TABLE SdStockLosses (
    ProductID INT NOT NULL,
    StorageAreaID INT NOT NULL,
    Quantity DECIMAL(18,2) NOT NULL,
    CostPrice DECIMAL(18,2),
    Reason NVARCHAR(200),
    DateCreated DATETIME NOT NULL
);

CREATE TABLE SdStockCloses (
    StockCloseID INT NOT NULL PRIMARY KEY,
    DateClosed DATETIME NOT NULL
);
