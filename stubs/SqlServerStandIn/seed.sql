-- Seed of the SQL Server stand-in (not the real product): T-SQL batches, separated by GO lines,
-- that the stand-in runs at start with the same statement forms it applies for the program.
-- Login: spm / Spm#Demo1
CREATE DATABASE [SpmDemo]
GO
CREATE DATABASE [SpmArchive]
GO
CREATE LOGIN [spm] WITH PASSWORD = N'Spm#Demo1', DEFAULT_DATABASE = [master]
GO
ALTER DATABASE [SpmDemo] ADD FILEGROUP [FG1]
ALTER DATABASE [SpmDemo] ADD FILEGROUP [FG2]
ALTER DATABASE [SpmDemo] ADD FILEGROUP [FG3]
ALTER DATABASE [SpmDemo] ADD FILEGROUP [FG4]
GO
USE [SpmDemo]
-- A partitioned table: RANGE RIGHT on int, rows in all four partitions.
CREATE PARTITION FUNCTION [pfOrders] (int) AS RANGE RIGHT FOR VALUES (100, 200, 300)
CREATE PARTITION SCHEME [psOrders] AS PARTITION [pfOrders] TO ([FG1], [FG2], [FG3], [FG4])
CREATE TABLE [dbo].[Orders](
	[OrderId] int NOT NULL,
	[CustomerId] int NOT NULL,
	[Amount] decimal(18, 2) NULL,
	CONSTRAINT [PK_Orders] PRIMARY KEY CLUSTERED ([OrderId]),
) ON [psOrders]([OrderId])
CREATE NONCLUSTERED INDEX IX_Orders_Customer ON [dbo].[Orders] ([CustomerId]) ON [psOrders]([OrderId])
INSERT INTO [dbo].[Orders] VALUES (10, 1, 15.50), (20, 2, 7.25), (150, 1, 99.00), (160, 3, 12.00), (170, 2, 1.99), (250, 4, 45.00), (310, 1, 8.00), (320, 3, 70.10)
-- A clustered primary key referenced by a foreign key, with a check and a trigger.
CREATE TABLE [dbo].[Customers](
	[CustomerId] int IDENTITY(1,1) NOT NULL,
	[Name] nvarchar(50) NOT NULL,
	[City] varchar(30) NULL,
	CONSTRAINT [PK_Customers] PRIMARY KEY CLUSTERED ([CustomerId]),
	CONSTRAINT [CK_Customers_Name] CHECK (len([Name]) > 0)
) ON [PRIMARY]
CREATE UNIQUE NONCLUSTERED INDEX UX_Customers_Name ON [dbo].[Customers] ([Name]) ON [PRIMARY]
INSERT INTO [dbo].[Customers] ([Name], [City]) VALUES (N'Alpha', 'Berlin'), (N'Beta', 'Paris'), (N'Gamma', NULL), (N'Delta', 'Rome')
CREATE TABLE [dbo].[Invoices](
	[InvoiceId] int NOT NULL,
	[CustomerId] int NOT NULL,
	[Total] money NOT NULL,
	CONSTRAINT [PK_Invoices] PRIMARY KEY CLUSTERED ([InvoiceId]),
	CONSTRAINT [CK_Invoices_Total] CHECK ([Total] >= 0)
) ON [FG1]
ALTER TABLE [dbo].[Invoices] ADD CONSTRAINT [FK_Invoices_Customers] FOREIGN KEY ([CustomerId]) REFERENCES [dbo].[Customers]([CustomerId])
INSERT INTO [dbo].[Invoices] VALUES (1, 1, 120.00), (2, 2, 35.50), (3, 1, 8.99), (4, 4, 410.00)
-- A table with a nullable column that holds one NULL.
CREATE TABLE [dbo].[Events](
	[EventId] bigint NOT NULL,
	[Happened] datetime NULL,
	[Kind] char(4) NOT NULL,
	CONSTRAINT [PK_Events] PRIMARY KEY NONCLUSTERED ([EventId]) ON [PRIMARY]
) ON [PRIMARY]
CREATE CLUSTERED INDEX CIX_Events_Happened ON [dbo].[Events] ([Happened]) ON [PRIMARY]
INSERT INTO [dbo].[Events] VALUES (1, '20240105 08:30:00', 'open'), (2, '20240212', 'shut'), (3, NULL, 'open'), (4, '20240320 17:45:10.250', 'open')
-- A table with a datetime key and no NULLs, and a persisted computed column.
CREATE TABLE [dbo].[Sales](
	[SaleDate] datetime NOT NULL,
	[SaleId] int NOT NULL,
	[Qty] smallint NOT NULL,
	[Price] decimal(10, 2) NOT NULL,
	[Total] AS ([Qty]*[Price]) PERSISTED,
	CONSTRAINT [PK_Sales] PRIMARY KEY CLUSTERED ([SaleDate], [SaleId])
) ON [FG2]
INSERT INTO [dbo].[Sales] ([SaleDate], [SaleId], [Qty], [Price]) VALUES ('20230115', 1, 2, 9.99), ('20230620', 2, 1, 150.00), ('20240110', 3, 5, 3.50), ('20240305', 4, 3, 20.00), ('20241201', 5, 10, 1.25)
GO
USE [SpmDemo]
GO
CREATE TRIGGER [dbo].[trCustomers_Audit] ON [dbo].[Customers] AFTER INSERT, UPDATE
AS
BEGIN
	SET NOCOUNT ON
END
GO
USE [SpmArchive]
CREATE TABLE [dbo].[OldOrders]([OrderId] int NOT NULL PRIMARY KEY, [Amount] money NULL)
INSERT INTO [dbo].[OldOrders] VALUES (1, 10.00), (2, 20.00)
ALTER DATABASE [SpmArchive] SET READ_ONLY
