USE GalveTix
GO
CREATE TABLE IF NOT EXISTS Customer (CustomerId INT PRIMARY KEY, [Customer Name] VARCHAR(100) NOT NULL);
GO
INSERT IGNORE INTO Customer (CustomerId, [Customer Name]) VALUES (1, 'First customer'), (2, 'Second customer');
SIGNAL SQLSTATE '01000' SET MESSAGE_TEXT = 'mgswarning: two customers added';
go
