-- Inventory database: stock tables, stores and stock changes.

CREATE TABLE [dbo].[TON_KHO] (
    [StoreCode] nvarchar(100) NOT NULL,
    [ItemCode] nvarchar(100) NOT NULL,
    [UOM] nvarchar(100) NOT NULL,
    [LotNo] nvarchar(100) NOT NULL,
    [Qtty] decimal(18,3) NULL,
    CONSTRAINT [PK_TON_KHO] PRIMARY KEY ([StoreCode], [ItemCode], [UOM], [LotNo])
);

CREATE TABLE [dbo].[NHAP_KHO] (
    [StoreCode] nvarchar(100) NOT NULL,
    [ItemCode] nvarchar(100) NOT NULL,
    [UOM] nvarchar(100) NOT NULL,
    [LotNo] nvarchar(100) NOT NULL,
    [Qtty] decimal(18,3) NULL,
    [ChgeDate] datetime2 NULL,
    CONSTRAINT [PK_NHAP_KHO] PRIMARY KEY ([StoreCode], [ItemCode], [UOM], [LotNo])
);

CREATE TABLE [dbo].[XUAT_KHO] (
    [StoreCode] nvarchar(100) NOT NULL,
    [ItemCode] nvarchar(100) NOT NULL,
    [UOM] nvarchar(100) NOT NULL,
    [LotNo] nvarchar(100) NOT NULL,
    [Qtty] decimal(18,3) NULL,
    [ChgeDate] datetime2 NULL,
    CONSTRAINT [PK_XUAT_KHO] PRIMARY KEY ([StoreCode], [ItemCode], [UOM], [LotNo])
);

CREATE TABLE [dbo].[M_Store] (
    [StoreCode] nvarchar(100) NOT NULL,
    [StoreName] nvarchar(100) NULL,
    [PriceList] nvarchar(100) NULL,
    [Blocked] bit NOT NULL DEFAULT 0,
    CONSTRAINT [PK_M_Store] PRIMARY KEY ([StoreCode])
);

CREATE TABLE [dbo].[M_StockChange] (
    [RowIndex] uniqueidentifier NOT NULL,
    [StoreCode] nvarchar(100) NULL,
    [ItemCode] nvarchar(100) NULL,
    [UOM] nvarchar(100) NULL,
    [OnRemQtty] decimal(18,3) NULL,
    [CommitQtty] decimal(18,3) NULL,
    [OnSaleQtty] decimal(18,3) NULL,
    [LotNo] nvarchar(100) NULL,
    [TypeInOut] nvarchar(1) NULL,
    [ChgeDate] datetime2 NULL,
    [Status] int NULL,
    CONSTRAINT [PK_M_StockChange] PRIMARY KEY ([RowIndex])
);

GO

-- Stock on hand per store, item and unit.
CREATE PROCEDURE [dbo].[SP_GetStockBalanceCrownX]
AS
BEGIN
    SELECT [StoreCode], [ItemCode], [UOM], SUM([Qtty]) AS [Qtty] FROM [dbo].[TON_KHO] GROUP BY [StoreCode], [ItemCode], [UOM];
END
GO
-- Stock changes not yet sent (Status 0) per store, item and unit.
CREATE PROCEDURE [dbo].[SP_GetStockChanged]
AS
BEGIN
    SELECT [StoreCode], [ItemCode], [UOM], SUM([CommitQtty]) AS [Qtty] FROM [dbo].[M_StockChange] WHERE [Status] = 0 GROUP BY [StoreCode], [ItemCode], [UOM];
END
GO
