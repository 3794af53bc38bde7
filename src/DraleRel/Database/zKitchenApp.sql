-- DraleRel's own tables beside the POS database (SQL Server).
CREATE TABLE zKitchenAppOrdersStatus (
    ID INT IDENTITY(1,1) PRIMARY KEY,
    OrderRef INT NOT NULL,
    Status INT NOT NULL,
    StatusDescription VARCHAR(20),
    ActiveOrderlineRule INT NOT NULL DEFAULT 0,
    Notified BIT NOT NULL DEFAULT 0,
    ActionTimeStamp DATETIME
);

CREATE TABLE zKitchenAppOrderlinesStatus (
    ID INT IDENTITY(1,1) PRIMARY KEY,
    OrderlineRef INT NOT NULL,
    ReceivedCount INT NOT NULL DEFAULT 0,
    InMakingCount INT NOT NULL DEFAULT 0,
    AwaitingCount INT NOT NULL DEFAULT 0,
    CompletedCount INT NOT NULL DEFAULT 0,
    ClaimedCount INT NOT NULL DEFAULT 0,
    CanceledCount INT NOT NULL DEFAULT 0,
    ReceivedTimestamp DATETIME,
    CompletedTimestamp DATETIME,
    ClaimedTimestamp DATETIME
);

CREATE TABLE zKitchenAppInternalMessages (
    ID INT IDENTITY(1,1) PRIMARY KEY,
    DepartmentNo VARCHAR(10) NOT NULL,
    TableRef VARCHAR(50) NOT NULL,
    Message NVARCHAR(500) NOT NULL,
    Status INT NOT NULL,
    StatusDescription VARCHAR(20),
    MessageTimestamp DATETIME NOT NULL
);
