-- STAND-IN: the POS database's tables that DraleRel reads, with a few demo rows.
-- Applied through the Microsoft.Data.SqlClient replacement (stubs/DemoDatabase).
CREATE TABLE SystemSettings (DepartmentNo VARCHAR(10), LicenseNo VARCHAR(20));
CREATE TABLE MainGroups (MainGroupID INT PRIMARY KEY, Name NVARCHAR(50), PickingListPrinterType INT);
CREATE TABLE Articles (ArticleID INT PRIMARY KEY, ArticleNo VARCHAR(20), Name NVARCHAR(100), MainGroupID INT, PickingListPrinterType INT);
CREATE TABLE OrderlineRules (OrderLineRuleID INT PRIMARY KEY, Name NVARCHAR(50), SortOrder INT);
CREATE TABLE Orders (OrderID INT PRIMARY KEY, OrderRef VARCHAR(20), OrderType INT, DeliveryPhone VARCHAR(20), Closed BIT NOT NULL DEFAULT 0);
CREATE TABLE OrderLines (OrderlineID INT PRIMARY KEY, OrderID INT, ArticleID INT, OrderLineRuleID INT, Count DECIMAL(10,2), Description NVARCHAR(100), Info NVARCHAR(500), RowVersion VARBINARY(8));
CREATE TABLE Employees (EmployeeID INT PRIMARY KEY, Name NVARCHAR(100), Active BIT, EmploymentStatus INT);
CREATE TABLE TimeRegistrations (TimeRegistrationID INT PRIMARY KEY, EmployeeID INT, StartTime DATETIME, StopTime DATETIME);

INSERT INTO SystemSettings VALUES ('1', '1000');
INSERT INTO MainGroups VALUES (1, N'Mat', 0), (2, N'Drikke', 1);
INSERT INTO Articles VALUES (1, '101', N'Suppe', 1, 0), (2, '201', N'Burger', 1, 0), (3, '202', N'Pizza', 1, 0),
    (4, '301', N'Is', 1, 0), (5, '401', N'Cola', 2, 0);
INSERT INTO OrderlineRules VALUES (1, N'Forrett', 1), (2, N'Hovedrett', 2), (3, N'Dessert', 3);
INSERT INTO Orders VALUES (1, '12', 1, '91234567', 0), (2, 'Bord 4', 2, NULL, 0), (3, '14', 3, NULL, 0);
INSERT INTO OrderLines VALUES
    (1, 1, 2, 2, 2, N'Burger', N'Uten løk
Ekstra ost', X'0000000000000001'),
    (2, 1, 5, NULL, 2, N'Cola', NULL, X'0000000000000002'),
    (3, 2, 1, 1, 2, N'Suppe', NULL, X'0000000000000003'),
    (4, 2, 3, 2, 1, N'Pizza', N'Glutenfri', X'0000000000000004'),
    (5, 2, 4, 3, 2, N'Is', NULL, X'0000000000000005'),
    (6, 3, 3, NULL, 1, N'Pizza', NULL, X'0000000000000006');
INSERT INTO Employees VALUES (1, N'Kari', 1, 0), (2, N'Ola', 1, 0);
INSERT INTO TimeRegistrations VALUES (1, 1, DATEADD(HOUR, -3, GETDATE()), NULL), (2, 2, DATEADD(HOUR, -5, GETDATE()), DATEADD(HOUR, -1, GETDATE()));
