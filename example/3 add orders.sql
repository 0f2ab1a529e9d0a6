USE [FNMPDataWarehouse]
GO
CREATE TABLE IF NOT EXISTS [Order] (OrderId INT PRIMARY KEY, CustomerId INT NOT NULL);
INSERT IGNORE INTO [Order] (OrderId, CustomerId) SELECT CustomerId * 10, CustomerId FROM Customer;
GO
