-- Staging database: Jobs, the import staging tables, the logs and the procedures the jobs run.

CREATE TABLE [dbo].[Jobs] (
    [AppCode] nvarchar(50) NOT NULL,
    [JobName] nvarchar(100) NOT NULL,
    [SortOrder] int NOT NULL,
    [JobType] nvarchar(20) NULL,
    [StoreProName] nvarchar(100) NULL,
    [Blocked] bit NOT NULL DEFAULT 0,
    [MaxFile] int NOT NULL DEFAULT 0,
    [LocalPath] nvarchar(500) NULL,
    [LocalPathArchived] nvarchar(500) NULL,
    [FileExtension] nvarchar(20) NULL,
    [IsMoveFile] bit NOT NULL DEFAULT 0,
    [SftpHost] nvarchar(100) NULL,
    [SftpPort] int NOT NULL DEFAULT 0,
    [SftpUser] nvarchar(100) NULL,
    [SftpPass] nvarchar(100) NULL,
    [SftpPath] nvarchar(500) NULL,
    [SftpPathArchived] nvarchar(500) NULL,
    [SftpOS] nvarchar(20) NULL,
    [SfptPermissions] int NOT NULL DEFAULT 0,
    CONSTRAINT [PK_Jobs] PRIMARY KEY ([AppCode], [JobName], [SortOrder])
);

CREATE TABLE [dbo].[LogInterface] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [Job_Name] nvarchar(100) NULL,
    [Message] nvarchar(max) NULL,
    [CreationTime] datetime2 NULL,
    [Status] int NOT NULL,
    CONSTRAINT [PK_LogInterface] PRIMARY KEY ([Id])
);

CREATE TABLE [dbo].[LogFileHistory] (
    [IdocFile] nvarchar(255) NOT NULL,
    [Status] int NULL,
    [CreationTime] datetime2 NULL,
    CONSTRAINT [PK_LogFileHistory] PRIMARY KEY ([IdocFile])
);

CREATE TABLE [dbo].[InStore] (
    [COMP_CODE] nvarchar(100) NOT NULL,
    [COUNTRY] nvarchar(100) NULL,
    [DISTR_CHAN] nvarchar(100) NULL,
    [LOC_CURRCY] nvarchar(100) NULL,
    [PURCH_ORG] nvarchar(100) NULL,
    [REGION] nvarchar(100) NULL,
    [RT_LBLDATF] nvarchar(100) NULL,
    [RT_LBLDATT] nvarchar(100) NULL,
    [RT_LCLDAT] nvarchar(100) NULL,
    [RT_LOPDAT] nvarchar(100) NULL,
    [SALESORG] nvarchar(100) NULL,
    [SALES_DIST] nvarchar(100) NULL,
    [SEGMENT] nvarchar(100) NULL,
    [TEL_NUMBER] nvarchar(100) NULL,
    [ZC_CATSIZ] nvarchar(100) NULL,
    [Plant] nvarchar(100) NOT NULL,
    [ALTITUDE] nvarchar(100) NULL,
    [LATITUDE] nvarchar(100) NULL,
    [LONGITUDE] nvarchar(100) NULL,
    [Street] nvarchar(100) NULL,
    [NAME] nvarchar(100) NULL,
    [NAME2] nvarchar(100) NULL,
    [CITY] nvarchar(100) NULL,
    [ZC_REGION] nvarchar(100) NULL,
    [Job_Id] nvarchar(10) NOT NULL,
    [UpdateFlg] nvarchar(1) NULL,
    [SAPIDocNo] nvarchar(100) NULL,
    [IdocFile] nvarchar(255) NOT NULL,
    [CreationTime] datetime2 NULL,
    CONSTRAINT [PK_InStore] PRIMARY KEY ([IdocFile], [Job_Id], [Plant], [COMP_CODE])
);

CREATE TABLE [dbo].[InSiteMaster] (
    [Id] nvarchar(100) NOT NULL,
    [Name] nvarchar(100) NULL,
    [Type] nvarchar(100) NULL,
    [PhoneNo] nvarchar(100) NULL,
    [Mobile] nvarchar(100) NULL,
    [ProvinceId] nvarchar(100) NULL,
    [DistrictId] nvarchar(100) NULL,
    [WardId] nvarchar(100) NULL,
    [StreetId] nvarchar(100) NULL,
    [SupplyRegion] nvarchar(100) NULL,
    [HouseN0] nvarchar(100) NULL,
    [Region] nvarchar(100) NULL,
    [ContactName] nvarchar(100) NULL,
    [Address] nvarchar(100) NULL,
    [SalesData] nvarchar(max) NULL,
    [Job_Id] nvarchar(10) NOT NULL,
    [UpdateFlg] nvarchar(1) NULL,
    [SAPIDocNo] nvarchar(100) NULL,
    [IdocFile] nvarchar(255) NOT NULL,
    [CreationTime] datetime2 NULL,
    CONSTRAINT [PK_InSiteMaster] PRIMARY KEY ([IdocFile], [Job_Id], [Id])
);

CREATE TABLE [dbo].[InStockChange] (
    [Mandt] nvarchar(100) NOT NULL,
    [WarehouseCode] nvarchar(100) NOT NULL,
    [MerchantCode] nvarchar(100) NULL,
    [MerchantSku] nvarchar(100) NOT NULL,
    [Quantity] decimal(18,3) NULL,
    [UOM] nvarchar(100) NOT NULL,
    [MovementType] nvarchar(100) NULL,
    [PostingDate] nvarchar(100) NULL,
    [Intransit] decimal(18,3) NULL,
    [Job_Id] nvarchar(10) NOT NULL,
    [UpdateFlg] nvarchar(1) NULL,
    [SAPIDocNo] nvarchar(100) NULL,
    [IdocFile] nvarchar(255) NOT NULL,
    [CreationTime] datetime2 NULL,
    CONSTRAINT [PK_InStockChange] PRIMARY KEY ([WarehouseCode], [MerchantSku], [UOM], [IdocFile], [Job_Id], [Mandt])
);

CREATE TABLE [dbo].[InItem] (
    [MaterialNo] nvarchar(100) NOT NULL,
    [ShortDescr] nvarchar(100) NULL,
    [FullDescr] nvarchar(100) NULL,
    [BaseUOM] nvarchar(100) NULL,
    [BrandNo] nvarchar(100) NULL,
    [Model] nvarchar(100) NULL,
    [Blocked] nvarchar(100) NULL,
    [SAL_STATUS] nvarchar(100) NULL,
    [PVALIDFROM] nvarchar(100) NULL,
    [SVALIDFROM] nvarchar(100) NULL,
    [VATGroup] nvarchar(100) NULL,
    [SalesUOM] nvarchar(100) NULL,
    [Level5Code] nvarchar(100) NULL,
    [SpecialAttributes] nvarchar(100) NULL,
    [NoStockPosting] nvarchar(100) NULL,
    [SerialNumCheck] nvarchar(100) NULL,
    [BlockZENRIDEX] nvarchar(100) NULL,
    [ArticleType] nvarchar(100) NULL,
    [Job_Id] nvarchar(10) NULL,
    [UpdateFlg] nvarchar(1) NULL,
    [SAPIDocNo] nvarchar(100) NULL,
    [IdocFile] nvarchar(255) NOT NULL,
    [CreationTime] datetime2 NULL,
    CONSTRAINT [PK_InItem] PRIMARY KEY ([MaterialNo], [IdocFile])
);

CREATE TABLE [dbo].[InItemUOM] (
    [ItemNo] nvarchar(100) NOT NULL,
    [Code] nvarchar(100) NOT NULL,
    [NumeratorOfQtyUOM] nvarchar(100) NULL,
    [DenominatorOfQtyUOM] nvarchar(100) NULL,
    [Length] nvarchar(100) NULL,
    [Width] nvarchar(100) NULL,
    [Height] nvarchar(100) NULL,
    [Cubage] nvarchar(100) NULL,
    [Weight] nvarchar(100) NULL,
    [Job_Id] nvarchar(10) NULL,
    [UpdateFlg] nvarchar(1) NULL,
    [SAPIDocNo] nvarchar(100) NULL,
    [IdocFile] nvarchar(255) NOT NULL,
    [CreationTime] datetime2 NULL,
    CONSTRAINT [PK_InItemUOM] PRIMARY KEY ([ItemNo], [IdocFile], [Code])
);

CREATE TABLE [dbo].[InVendor] (
    [MerchantCode] nvarchar(100) NOT NULL,
    [MerchantName] nvarchar(100) NULL,
    [CompanyName] nvarchar(100) NULL,
    [MerchantDescription] nvarchar(100) NULL,
    [PhoneNumber] nvarchar(100) NULL,
    [Fax] nvarchar(100) NULL,
    [Email] nvarchar(100) NULL,
    [Website] nvarchar(100) NULL,
    [BankOwner] nvarchar(100) NULL,
    [BankName] nvarchar(100) NULL,
    [BankNumber] nvarchar(100) NULL,
    [BankBranch] nvarchar(100) NULL,
    [TaxCode] nvarchar(100) NULL,
    [MerchantStatus] nvarchar(100) NULL,
    [MerchantType] nvarchar(100) NULL,
    [ParentMerchantId] nvarchar(100) NULL,
    [MerchantAddress] nvarchar(100) NULL,
    [MerchantContacts] nvarchar(max) NULL,
    [DOCNO] nvarchar(100) NULL,
    [Job_Id] nvarchar(10) NOT NULL,
    [UpdateFlg] nvarchar(1) NULL,
    [SAPIDocNo] nvarchar(100) NULL,
    [IdocFile] nvarchar(255) NOT NULL,
    [CreationTime] datetime2 NULL,
    CONSTRAINT [PK_InVendor] PRIMARY KEY ([IdocFile], [MerchantCode], [Job_Id])
);

CREATE TABLE [dbo].[InBarcode] (
    [ItemNo] nvarchar(100) NOT NULL,
    [BarcodeNo] nvarchar(100) NOT NULL,
    [UOMCode] nvarchar(100) NOT NULL,
    [Job_Id] nvarchar(10) NOT NULL,
    [UpdateFlg] nvarchar(1) NULL,
    [SAPIDocNo] nvarchar(100) NULL,
    [IdocFile] nvarchar(255) NOT NULL,
    [CreationTime] datetime2 NULL,
    CONSTRAINT [PK_InBarcode] PRIMARY KEY ([IdocFile], [Job_Id], [ItemNo], [BarcodeNo], [UOMCode])
);

CREATE TABLE [dbo].[InAssortmentOnline] (
    [StoreNumber] nvarchar(100) NOT NULL,
    [PrroductID] nvarchar(100) NOT NULL,
    [Applicability] nvarchar(100) NULL,
    [DateCreated] nvarchar(100) NULL,
    [DateModified] nvarchar(100) NULL,
    [Desc1] nvarchar(100) NULL,
    [IntegInsDate] nvarchar(100) NULL,
    [IntegInsTime] nvarchar(100) NULL,
    [VMStatus] nvarchar(100) NULL,
    [Job_Id] nvarchar(10) NULL,
    [UpdateFlg] nvarchar(1) NULL,
    [SAPIDocNo] nvarchar(100) NULL,
    [IdocFile] nvarchar(255) NOT NULL,
    [CreationTime] datetime2 NULL,
    CONSTRAINT [PK_InAssortmentOnline] PRIMARY KEY ([IdocFile], [PrroductID], [StoreNumber])
);

CREATE TABLE [dbo].[InPurchasingPrice] (
    [RowIndex] uniqueidentifier NOT NULL,
    [WarehouseCode] nvarchar(100) NULL,
    [MerchantSku] nvarchar(100) NULL,
    [SellPrice] nvarchar(100) NULL,
    [PriceFrom] nvarchar(100) NULL,
    [PriceTo] nvarchar(100) NULL,
    [Delete_Indicator] nvarchar(100) NULL,
    [OldMerchantSku] nvarchar(100) NULL,
    [Barcode] nvarchar(100) NULL,
    [ConditionType] nvarchar(100) NULL,
    [Promo_MD_Ind] nvarchar(100) NULL,
    [PurchasingGroup] nvarchar(100) NULL,
    [SupplyRegion] nvarchar(100) NULL,
    [CondTable] nvarchar(100) NULL,
    [Vendor] nvarchar(100) NULL,
    [VendorSubrange] nvarchar(100) NULL,
    [SiteRegion] nvarchar(100) NULL,
    [InfoType] nvarchar(100) NULL,
    [PurchasingOrg] nvarchar(100) NULL,
    [Job_Id] nvarchar(10) NULL,
    [UpdateFlg] nvarchar(1) NULL,
    [SAPIDocNo] nvarchar(100) NULL,
    [IdocFile] nvarchar(255) NULL,
    [CreationTime] datetime2 NULL,
    CONSTRAINT [PK_InPurchasingPrice] PRIMARY KEY ([RowIndex])
);

CREATE TABLE [dbo].[InSalesPrice] (
    [RowIndex] uniqueidentifier NOT NULL,
    [SITE] nvarchar(100) NULL,
    [ARTICLE] nvarchar(100) NULL,
    [PRICE] nvarchar(100) NULL,
    [Price_UOM] nvarchar(100) NULL,
    [Valid_From] nvarchar(100) NULL,
    [Valid_To] nvarchar(100) NULL,
    [Status] nvarchar(100) NULL,
    [ZMHDRZ] nvarchar(100) NULL,
    [ZMHDHB] nvarchar(100) NULL,
    [ArticleName] nvarchar(100) NULL,
    [Base_UOM] nvarchar(100) NULL,
    [Denominator] nvarchar(100) NULL,
    [Numerator] nvarchar(100) NULL,
    [Job_Id] nvarchar(10) NULL,
    [UpdateFlg] nvarchar(1) NULL,
    [SAPIDocNo] nvarchar(100) NULL,
    [IdocFile] nvarchar(255) NULL,
    [CreationTime] datetime2 NULL,
    CONSTRAINT [PK_InSalesPrice] PRIMARY KEY ([RowIndex])
);

CREATE TABLE [dbo].[InSalesPriceOnline] (
    [RowIndex] uniqueidentifier NOT NULL,
    [WarehouseCode] nvarchar(100) NULL,
    [MerchantCode] nvarchar(100) NULL,
    [MerchantSku] nvarchar(100) NULL,
    [SellPrice] nvarchar(100) NULL,
    [PriceFrom] nvarchar(100) NULL,
    [PriceTo] nvarchar(100) NULL,
    [Delete_Indicator] nvarchar(100) NULL,
    [OldMerchantSku] nvarchar(100) NULL,
    [UoM] nvarchar(100) NULL,
    [Barcode] nvarchar(100) NULL,
    [ConditionType] nvarchar(100) NULL,
    [Promo_MD_Ind] nvarchar(100) NULL,
    [Job_Id] nvarchar(10) NULL,
    [UpdateFlg] nvarchar(1) NULL,
    [SAPIDocNo] nvarchar(100) NULL,
    [IdocFile] nvarchar(255) NULL,
    [CreationTime] datetime2 NULL,
    CONSTRAINT [PK_InSalesPriceOnline] PRIMARY KEY ([RowIndex])
);

CREATE TABLE [dbo].[Assortment] (
    [RowIndex] uniqueidentifier NOT NULL,
    [Assortment] nvarchar(100) NULL,
    [SeqNo] nvarchar(100) NULL,
    [Site] nvarchar(100) NULL,
    [SaleOrg] nvarchar(100) NULL,
    [Channel] nvarchar(100) NULL,
    [AstCat] nvarchar(100) NULL,
    [ValidFrom] nvarchar(100) NULL,
    [ValidTo] nvarchar(100) NULL,
    [IsActive] nvarchar(100) NULL,
    [Job_Id] nvarchar(10) NULL,
    [UpdateFlg] nvarchar(1) NULL,
    [SAPIDocNo] nvarchar(100) NULL,
    [IdocFile] nvarchar(255) NULL,
    [CreationTime] datetime2 NULL,
    CONSTRAINT [PK_Assortment] PRIMARY KEY ([RowIndex])
);

CREATE TABLE [dbo].[AssortArticle] (
    [RowIndex] uniqueidentifier NOT NULL,
    [Assortment] nvarchar(100) NULL,
    [Article] nvarchar(100) NULL,
    [ValidFrom] nvarchar(100) NULL,
    [ValidTo] nvarchar(100) NULL,
    [RackJobber] nvarchar(100) NULL,
    [Job_Id] nvarchar(10) NULL,
    [UpdateFlg] nvarchar(1) NULL,
    [SAPIDocNo] nvarchar(100) NULL,
    [IdocFile] nvarchar(255) NULL,
    [CreationTime] datetime2 NULL,
    CONSTRAINT [PK_AssortArticle] PRIMARY KEY ([RowIndex])
);

CREATE TABLE [dbo].[Forecast] (
    [RowIndex] uniqueidentifier NOT NULL,
    [Site] nvarchar(100) NULL,
    [Article] nvarchar(100) NULL,
    [PeriodIndicator] nvarchar(100) NULL,
    [Period] nvarchar(100) NULL,
    [ForecastValue] nvarchar(100) NULL,
    [Job_Id] nvarchar(10) NULL,
    [UpdateFlg] nvarchar(1) NULL,
    [SAPIDocNo] nvarchar(100) NULL,
    [IdocFile] nvarchar(255) NULL,
    [CreationTime] datetime2 NULL,
    CONSTRAINT [PK_Forecast] PRIMARY KEY ([RowIndex])
);

CREATE TABLE [dbo].[Repleinishment] (
    [RowIndex] uniqueidentifier NOT NULL,
    [Article] nvarchar(100) NULL,
    [Site] nvarchar(100) NULL,
    [RPType] nvarchar(100) NULL,
    [SafetyStock] nvarchar(100) NULL,
    [SupplySource] nvarchar(100) NULL,
    [LeadTime] nvarchar(100) NULL,
    [PlanningCal] nvarchar(100) NULL,
    [DeliveryCal] nvarchar(100) NULL,
    [LotSize] nvarchar(100) NULL,
    [MinLotSize] nvarchar(100) NULL,
    [RoundingValue] nvarchar(100) NULL,
    [ReOrderPoint] nvarchar(100) NULL,
    [StockPlanner] nvarchar(100) NULL,
    [ProcurementType] nvarchar(100) NULL,
    [MinTargetStock] nvarchar(100) NULL,
    [MaxTargetStock] nvarchar(100) NULL,
    [TargetCoverage] nvarchar(100) NULL,
    [TargetStock] nvarchar(100) NULL,
    [Job_Id] nvarchar(10) NULL,
    [UpdateFlg] nvarchar(1) NULL,
    [SAPIDocNo] nvarchar(100) NULL,
    [IdocFile] nvarchar(255) NULL,
    [CreationTime] datetime2 NULL,
    CONSTRAINT [PK_Repleinishment] PRIMARY KEY ([RowIndex])
);

CREATE TABLE [dbo].[CorrectedSale] (
    [RowIndex] uniqueidentifier NOT NULL,
    [Site] nvarchar(100) NULL,
    [Article] nvarchar(100) NULL,
    [Week] nvarchar(100) NULL,
    [AvgSale] nvarchar(100) NULL,
    [BaseUnit] nvarchar(100) NULL,
    [Job_Id] nvarchar(10) NULL,
    [UpdateFlg] nvarchar(1) NULL,
    [SAPIDocNo] nvarchar(100) NULL,
    [IdocFile] nvarchar(255) NULL,
    [CreationTime] datetime2 NULL,
    CONSTRAINT [PK_CorrectedSale] PRIMARY KEY ([RowIndex])
);

CREATE TABLE [dbo].[Sumd11] (
    [RowIndex] uniqueidentifier NOT NULL,
    [StoreCode] nvarchar(100) NULL,
    [EntryDate] nvarchar(10) NULL,
    [TranNo] nvarchar(100) NULL,
    [POSNo] nvarchar(100) NULL,
    [ReceiptNo] nvarchar(100) NULL,
    [TranDate] nvarchar(100) NULL,
    [TranTime] nvarchar(100) NULL,
    [BusinessDay] nvarchar(100) NULL,
    [StaffNo] nvarchar(100) NULL,
    [Returned] nvarchar(100) NULL,
    [TranID] nvarchar(100) NULL,
    [OpeName] nvarchar(100) NULL,
    [UnitPrice] decimal(18,3) NULL,
    [Qty] decimal(18,3) NULL,
    [Amount] decimal(18,3) NULL,
    [WeighedItemCode] nvarchar(100) NULL,
    [SalesUnit] nvarchar(100) NULL,
    [ScaleQty] decimal(18,3) NULL,
    [ScaleName] nvarchar(100) NULL,
    [PLUCode] nvarchar(100) NULL,
    [PLUCodePadding] nvarchar(100) NULL,
    [ItemCode] nvarchar(100) NULL,
    [OldUnitPrice] decimal(18,3) NULL,
    [DeptCode] nvarchar(100) NULL,
    [LdCode] nvarchar(100) NULL,
    [MdCode] nvarchar(100) NULL,
    [SdCode] nvarchar(100) NULL,
    [Commission] decimal(18,3) NULL,
    [DscAmount] decimal(18,3) NULL,
    [TaxDivision] nvarchar(100) NULL,
    [Tax] decimal(18,3) NULL,
    [TaxRefType] nvarchar(100) NULL,
    [TaxCode1] nvarchar(100) NULL,
    [UpdateFlg] nvarchar(1) NULL,
    [CreatedDate] datetime2 NULL,
    CONSTRAINT [PK_Sumd11] PRIMARY KEY ([RowIndex])
);

CREATE TABLE [dbo].[Sumd12] (
    [RowIndex] uniqueidentifier NOT NULL,
    [TranNo] nvarchar(100) NULL,
    [StoreCode] nvarchar(100) NULL,
    [POSNumber] nvarchar(100) NULL,
    [ReceiptNo] nvarchar(100) NULL,
    [BusinessDay] nvarchar(100) NULL,
    [TranTime] nvarchar(100) NULL,
    [ZenriDex_Number] nvarchar(100) NULL,
    [Amount] decimal(18,3) NULL,
    [BankName] nvarchar(100) NULL,
    [CardNumber] nvarchar(100) NULL,
    [CreditCardName] nvarchar(100) NULL,
    [Tid] nvarchar(100) NULL,
    [RefNo] nvarchar(100) NULL,
    [InvoiceNo] nvarchar(100) NULL,
    [UpdateFlg] nvarchar(1) NULL,
    [CreatedDate] datetime2 NULL,
    CONSTRAINT [PK_Sumd12] PRIMARY KEY ([RowIndex])
);

CREATE TABLE [dbo].[HouseKeepDate] (
    [EntryDate] nvarchar(10) NOT NULL,
    [VMPSET] nvarchar(100) NOT NULL,
    [UpdateFlg] nvarchar(1) NULL,
    CONSTRAINT [PK_HouseKeepDate] PRIMARY KEY ([EntryDate], [VMPSET])
);

CREATE TABLE [dbo].[M_Items] (
    [ItemCode] nvarchar(100) NOT NULL,
    [ItemName] nvarchar(100) NULL,
    [Brand] nvarchar(100) NULL,
    [Barcode] nvarchar(100) NULL,
    [Blocked] bit NOT NULL DEFAULT 0,
    CONSTRAINT [PK_M_Items] PRIMARY KEY ([ItemCode])
);

CREATE TABLE [dbo].[M_Offer] (
    [OfferNo] nvarchar(100) NOT NULL,
    [OfferName] nvarchar(100) NULL,
    [OfferType] nvarchar(100) NULL,
    [FromDate] datetime2 NULL,
    [ToDate] datetime2 NULL,
    [LimitQty] decimal(18,3) NULL,
    CONSTRAINT [PK_M_Offer] PRIMARY KEY ([OfferNo])
);

CREATE TABLE [dbo].[M_OfferBuy] (
    [OfferNo] nvarchar(100) NOT NULL,
    [OfferType] nvarchar(100) NOT NULL,
    [LineNo] int NOT NULL,
    [ItemNo] nvarchar(100) NULL,
    [UnitOfMeasure] nvarchar(100) NULL,
    [Quantity] decimal(18,3) NULL,
    [DiscountType] nvarchar(100) NULL,
    [DiscountValue] decimal(18,3) NULL,
    [StepAmount] decimal(18,3) NULL,
    CONSTRAINT [PK_M_OfferBuy] PRIMARY KEY ([OfferNo], [OfferType], [LineNo])
);

CREATE TABLE [dbo].[M_OfferSite] (
    [OfferNo] nvarchar(100) NOT NULL,
    [StoreNo] nvarchar(100) NOT NULL,
    CONSTRAINT [PK_M_OfferSite] PRIMARY KEY ([OfferNo], [StoreNo])
);

GO

-- Each import procedure marks the rows staged under @Job_Id as taken (UpdateFlg = 'Y'),
-- logs the count (Status 1 when there was no such row) and returns that LogInterface row.

CREATE PROCEDURE [dbo].[IFI_Store] @Job_Id nvarchar(10)
AS
BEGIN
    DECLARE @Rows int;
    SELECT @Rows = COUNT(*) FROM [dbo].[InStore] WHERE [Job_Id] = @Job_Id;
    UPDATE [dbo].[InStore] SET [UpdateFlg] = 'Y' WHERE [Job_Id] = @Job_Id;
    INSERT INTO [dbo].[LogInterface] ([Job_Name], [Message], [CreationTime], [Status])
    VALUES ('IFI_Store', 'Job ' + @Job_Id + ': ' + CAST(@Rows AS nvarchar(10)) + ' rows', GETDATE(), CASE WHEN @Rows = 0 THEN 1 ELSE 0 END);
    SELECT TOP 1 [Id], [Job_Name], [Message], [CreationTime], [Status] FROM [dbo].[LogInterface] WHERE [Job_Name] = 'IFI_Store' ORDER BY [Id] DESC;
END
GO

CREATE PROCEDURE [dbo].[IFI_SiteMaster] @Job_Id nvarchar(10)
AS
BEGIN
    DECLARE @Rows int;
    SELECT @Rows = COUNT(*) FROM [dbo].[InSiteMaster] WHERE [Job_Id] = @Job_Id;
    UPDATE [dbo].[InSiteMaster] SET [UpdateFlg] = 'Y' WHERE [Job_Id] = @Job_Id;
    INSERT INTO [dbo].[LogInterface] ([Job_Name], [Message], [CreationTime], [Status])
    VALUES ('IFI_SiteMaster', 'Job ' + @Job_Id + ': ' + CAST(@Rows AS nvarchar(10)) + ' rows', GETDATE(), CASE WHEN @Rows = 0 THEN 1 ELSE 0 END);
    SELECT TOP 1 [Id], [Job_Name], [Message], [CreationTime], [Status] FROM [dbo].[LogInterface] WHERE [Job_Name] = 'IFI_SiteMaster' ORDER BY [Id] DESC;
END
GO

CREATE PROCEDURE [dbo].[IFI_StockBalance] @Job_Id nvarchar(10)
AS
BEGIN
    DECLARE @Rows int;
    SELECT @Rows = COUNT(*) FROM [dbo].[InStockChange] WHERE [Job_Id] = @Job_Id;
    UPDATE [dbo].[InStockChange] SET [UpdateFlg] = 'Y' WHERE [Job_Id] = @Job_Id;
    INSERT INTO [dbo].[LogInterface] ([Job_Name], [Message], [CreationTime], [Status])
    VALUES ('IFI_StockBalance', 'Job ' + @Job_Id + ': ' + CAST(@Rows AS nvarchar(10)) + ' rows', GETDATE(), CASE WHEN @Rows = 0 THEN 1 ELSE 0 END);
    SELECT TOP 1 [Id], [Job_Name], [Message], [CreationTime], [Status] FROM [dbo].[LogInterface] WHERE [Job_Name] = 'IFI_StockBalance' ORDER BY [Id] DESC;
END
GO

CREATE PROCEDURE [dbo].[IFI_StockChange] @Job_Id nvarchar(10)
AS
BEGIN
    DECLARE @Rows int;
    SELECT @Rows = COUNT(*) FROM [dbo].[InStockChange] WHERE [Job_Id] = @Job_Id;
    UPDATE [dbo].[InStockChange] SET [UpdateFlg] = 'Y' WHERE [Job_Id] = @Job_Id;
    INSERT INTO [dbo].[LogInterface] ([Job_Name], [Message], [CreationTime], [Status])
    VALUES ('IFI_StockChange', 'Job ' + @Job_Id + ': ' + CAST(@Rows AS nvarchar(10)) + ' rows', GETDATE(), CASE WHEN @Rows = 0 THEN 1 ELSE 0 END);
    SELECT TOP 1 [Id], [Job_Name], [Message], [CreationTime], [Status] FROM [dbo].[LogInterface] WHERE [Job_Name] = 'IFI_StockChange' ORDER BY [Id] DESC;
END
GO

CREATE PROCEDURE [dbo].[IFI_Item] @Job_Id nvarchar(10)
AS
BEGIN
    DECLARE @Rows int;
    SELECT @Rows = COUNT(*) FROM [dbo].[InItem] WHERE [Job_Id] = @Job_Id;
    UPDATE [dbo].[InItem] SET [UpdateFlg] = 'Y' WHERE [Job_Id] = @Job_Id;
    INSERT INTO [dbo].[LogInterface] ([Job_Name], [Message], [CreationTime], [Status])
    VALUES ('IFI_Item', 'Job ' + @Job_Id + ': ' + CAST(@Rows AS nvarchar(10)) + ' rows', GETDATE(), CASE WHEN @Rows = 0 THEN 1 ELSE 0 END);
    SELECT TOP 1 [Id], [Job_Name], [Message], [CreationTime], [Status] FROM [dbo].[LogInterface] WHERE [Job_Name] = 'IFI_Item' ORDER BY [Id] DESC;
END
GO

CREATE PROCEDURE [dbo].[IFI_UnitOfMeasure] @Job_Id nvarchar(10)
AS
BEGIN
    DECLARE @Rows int;
    SELECT @Rows = COUNT(*) FROM [dbo].[InItemUOM] WHERE [Job_Id] = @Job_Id;
    UPDATE [dbo].[InItemUOM] SET [UpdateFlg] = 'Y' WHERE [Job_Id] = @Job_Id;
    INSERT INTO [dbo].[LogInterface] ([Job_Name], [Message], [CreationTime], [Status])
    VALUES ('IFI_UnitOfMeasure', 'Job ' + @Job_Id + ': ' + CAST(@Rows AS nvarchar(10)) + ' rows', GETDATE(), CASE WHEN @Rows = 0 THEN 1 ELSE 0 END);
    SELECT TOP 1 [Id], [Job_Name], [Message], [CreationTime], [Status] FROM [dbo].[LogInterface] WHERE [Job_Name] = 'IFI_UnitOfMeasure' ORDER BY [Id] DESC;
END
GO

CREATE PROCEDURE [dbo].[IFI_Vendor] @Job_Id nvarchar(10)
AS
BEGIN
    DECLARE @Rows int;
    SELECT @Rows = COUNT(*) FROM [dbo].[InVendor] WHERE [Job_Id] = @Job_Id;
    UPDATE [dbo].[InVendor] SET [UpdateFlg] = 'Y' WHERE [Job_Id] = @Job_Id;
    INSERT INTO [dbo].[LogInterface] ([Job_Name], [Message], [CreationTime], [Status])
    VALUES ('IFI_Vendor', 'Job ' + @Job_Id + ': ' + CAST(@Rows AS nvarchar(10)) + ' rows', GETDATE(), CASE WHEN @Rows = 0 THEN 1 ELSE 0 END);
    SELECT TOP 1 [Id], [Job_Name], [Message], [CreationTime], [Status] FROM [dbo].[LogInterface] WHERE [Job_Name] = 'IFI_Vendor' ORDER BY [Id] DESC;
END
GO

CREATE PROCEDURE [dbo].[IFI_Barcode] @Job_Id nvarchar(10)
AS
BEGIN
    DECLARE @Rows int;
    SELECT @Rows = COUNT(*) FROM [dbo].[InBarcode] WHERE [Job_Id] = @Job_Id;
    UPDATE [dbo].[InBarcode] SET [UpdateFlg] = 'Y' WHERE [Job_Id] = @Job_Id;
    INSERT INTO [dbo].[LogInterface] ([Job_Name], [Message], [CreationTime], [Status])
    VALUES ('IFI_Barcode', 'Job ' + @Job_Id + ': ' + CAST(@Rows AS nvarchar(10)) + ' rows', GETDATE(), CASE WHEN @Rows = 0 THEN 1 ELSE 0 END);
    SELECT TOP 1 [Id], [Job_Name], [Message], [CreationTime], [Status] FROM [dbo].[LogInterface] WHERE [Job_Name] = 'IFI_Barcode' ORDER BY [Id] DESC;
END
GO

CREATE PROCEDURE [dbo].[IFI_AssortmentOnline] @Job_Id nvarchar(10)
AS
BEGIN
    DECLARE @Rows int;
    SELECT @Rows = COUNT(*) FROM [dbo].[InAssortmentOnline] WHERE [Job_Id] = @Job_Id;
    UPDATE [dbo].[InAssortmentOnline] SET [UpdateFlg] = 'Y' WHERE [Job_Id] = @Job_Id;
    INSERT INTO [dbo].[LogInterface] ([Job_Name], [Message], [CreationTime], [Status])
    VALUES ('IFI_AssortmentOnline', 'Job ' + @Job_Id + ': ' + CAST(@Rows AS nvarchar(10)) + ' rows', GETDATE(), CASE WHEN @Rows = 0 THEN 1 ELSE 0 END);
    SELECT TOP 1 [Id], [Job_Name], [Message], [CreationTime], [Status] FROM [dbo].[LogInterface] WHERE [Job_Name] = 'IFI_AssortmentOnline' ORDER BY [Id] DESC;
END
GO

CREATE PROCEDURE [dbo].[IFI_PurchasingPrice] @Job_Id nvarchar(10)
AS
BEGIN
    DECLARE @Rows int;
    SELECT @Rows = COUNT(*) FROM [dbo].[InPurchasingPrice] WHERE [Job_Id] = @Job_Id;
    UPDATE [dbo].[InPurchasingPrice] SET [UpdateFlg] = 'Y' WHERE [Job_Id] = @Job_Id;
    INSERT INTO [dbo].[LogInterface] ([Job_Name], [Message], [CreationTime], [Status])
    VALUES ('IFI_PurchasingPrice', 'Job ' + @Job_Id + ': ' + CAST(@Rows AS nvarchar(10)) + ' rows', GETDATE(), CASE WHEN @Rows = 0 THEN 1 ELSE 0 END);
    SELECT TOP 1 [Id], [Job_Name], [Message], [CreationTime], [Status] FROM [dbo].[LogInterface] WHERE [Job_Name] = 'IFI_PurchasingPrice' ORDER BY [Id] DESC;
END
GO

CREATE PROCEDURE [dbo].[IFI_SalesPrice] @Job_Id nvarchar(10)
AS
BEGIN
    DECLARE @Rows int;
    SELECT @Rows = COUNT(*) FROM [dbo].[InSalesPrice] WHERE [Job_Id] = @Job_Id;
    UPDATE [dbo].[InSalesPrice] SET [UpdateFlg] = 'Y' WHERE [Job_Id] = @Job_Id;
    INSERT INTO [dbo].[LogInterface] ([Job_Name], [Message], [CreationTime], [Status])
    VALUES ('IFI_SalesPrice', 'Job ' + @Job_Id + ': ' + CAST(@Rows AS nvarchar(10)) + ' rows', GETDATE(), CASE WHEN @Rows = 0 THEN 1 ELSE 0 END);
    SELECT TOP 1 [Id], [Job_Name], [Message], [CreationTime], [Status] FROM [dbo].[LogInterface] WHERE [Job_Name] = 'IFI_SalesPrice' ORDER BY [Id] DESC;
END
GO

CREATE PROCEDURE [dbo].[IFI_SalesPriceOnline] @Job_Id nvarchar(10)
AS
BEGIN
    DECLARE @Rows int;
    SELECT @Rows = COUNT(*) FROM [dbo].[InSalesPriceOnline] WHERE [Job_Id] = @Job_Id;
    UPDATE [dbo].[InSalesPriceOnline] SET [UpdateFlg] = 'Y' WHERE [Job_Id] = @Job_Id;
    INSERT INTO [dbo].[LogInterface] ([Job_Name], [Message], [CreationTime], [Status])
    VALUES ('IFI_SalesPriceOnline', 'Job ' + @Job_Id + ': ' + CAST(@Rows AS nvarchar(10)) + ' rows', GETDATE(), CASE WHEN @Rows = 0 THEN 1 ELSE 0 END);
    SELECT TOP 1 [Id], [Job_Name], [Message], [CreationTime], [Status] FROM [dbo].[LogInterface] WHERE [Job_Name] = 'IFI_SalesPriceOnline' ORDER BY [Id] DESC;
END
GO

CREATE PROCEDURE [dbo].[FRE_AssortmentSite] @Job_Id nvarchar(10)
AS
BEGIN
    DECLARE @Rows int;
    SELECT @Rows = COUNT(*) FROM [dbo].[Assortment] WHERE [Job_Id] = @Job_Id;
    UPDATE [dbo].[Assortment] SET [UpdateFlg] = 'Y' WHERE [Job_Id] = @Job_Id;
    INSERT INTO [dbo].[LogInterface] ([Job_Name], [Message], [CreationTime], [Status])
    VALUES ('FRE_AssortmentSite', 'Job ' + @Job_Id + ': ' + CAST(@Rows AS nvarchar(10)) + ' rows', GETDATE(), CASE WHEN @Rows = 0 THEN 1 ELSE 0 END);
    SELECT TOP 1 [Id], [Job_Name], [Message], [CreationTime], [Status] FROM [dbo].[LogInterface] WHERE [Job_Name] = 'FRE_AssortmentSite' ORDER BY [Id] DESC;
END
GO

CREATE PROCEDURE [dbo].[FRE_AssortmentArticle] @Job_Id nvarchar(10)
AS
BEGIN
    DECLARE @Rows int;
    SELECT @Rows = COUNT(*) FROM [dbo].[AssortArticle] WHERE [Job_Id] = @Job_Id;
    UPDATE [dbo].[AssortArticle] SET [UpdateFlg] = 'Y' WHERE [Job_Id] = @Job_Id;
    INSERT INTO [dbo].[LogInterface] ([Job_Name], [Message], [CreationTime], [Status])
    VALUES ('FRE_AssortmentArticle', 'Job ' + @Job_Id + ': ' + CAST(@Rows AS nvarchar(10)) + ' rows', GETDATE(), CASE WHEN @Rows = 0 THEN 1 ELSE 0 END);
    SELECT TOP 1 [Id], [Job_Name], [Message], [CreationTime], [Status] FROM [dbo].[LogInterface] WHERE [Job_Name] = 'FRE_AssortmentArticle' ORDER BY [Id] DESC;
END
GO

CREATE PROCEDURE [dbo].[FRE_Forecast] @Job_Id nvarchar(10)
AS
BEGIN
    DECLARE @Rows int;
    SELECT @Rows = COUNT(*) FROM [dbo].[Forecast] WHERE [Job_Id] = @Job_Id;
    UPDATE [dbo].[Forecast] SET [UpdateFlg] = 'Y' WHERE [Job_Id] = @Job_Id;
    INSERT INTO [dbo].[LogInterface] ([Job_Name], [Message], [CreationTime], [Status])
    VALUES ('FRE_Forecast', 'Job ' + @Job_Id + ': ' + CAST(@Rows AS nvarchar(10)) + ' rows', GETDATE(), CASE WHEN @Rows = 0 THEN 1 ELSE 0 END);
    SELECT TOP 1 [Id], [Job_Name], [Message], [CreationTime], [Status] FROM [dbo].[LogInterface] WHERE [Job_Name] = 'FRE_Forecast' ORDER BY [Id] DESC;
END
GO

CREATE PROCEDURE [dbo].[FRE_Repleinishment] @Job_Id nvarchar(10)
AS
BEGIN
    DECLARE @Rows int;
    SELECT @Rows = COUNT(*) FROM [dbo].[Repleinishment] WHERE [Job_Id] = @Job_Id;
    UPDATE [dbo].[Repleinishment] SET [UpdateFlg] = 'Y' WHERE [Job_Id] = @Job_Id;
    INSERT INTO [dbo].[LogInterface] ([Job_Name], [Message], [CreationTime], [Status])
    VALUES ('FRE_Repleinishment', 'Job ' + @Job_Id + ': ' + CAST(@Rows AS nvarchar(10)) + ' rows', GETDATE(), CASE WHEN @Rows = 0 THEN 1 ELSE 0 END);
    SELECT TOP 1 [Id], [Job_Name], [Message], [CreationTime], [Status] FROM [dbo].[LogInterface] WHERE [Job_Name] = 'FRE_Repleinishment' ORDER BY [Id] DESC;
END
GO

CREATE PROCEDURE [dbo].[FRE_CorrectedSale] @Job_Id nvarchar(10)
AS
BEGIN
    DECLARE @Rows int;
    SELECT @Rows = COUNT(*) FROM [dbo].[CorrectedSale] WHERE [Job_Id] = @Job_Id;
    UPDATE [dbo].[CorrectedSale] SET [UpdateFlg] = 'Y' WHERE [Job_Id] = @Job_Id;
    INSERT INTO [dbo].[LogInterface] ([Job_Name], [Message], [CreationTime], [Status])
    VALUES ('FRE_CorrectedSale', 'Job ' + @Job_Id + ': ' + CAST(@Rows AS nvarchar(10)) + ' rows', GETDATE(), CASE WHEN @Rows = 0 THEN 1 ELSE 0 END);
    SELECT TOP 1 [Id], [Job_Name], [Message], [CreationTime], [Status] FROM [dbo].[LogInterface] WHERE [Job_Name] = 'FRE_CorrectedSale' ORDER BY [Id] DESC;
END
GO

-- Sales procedures named by AppSetting:stored_procedure: each returns the staged Sumd11 rows
-- not yet sent (UpdateFlg 'N') and marks them as sent ('Y').
CREATE PROCEDURE [dbo].[SP_GET_SALES_ETON] @Batch nvarchar(20)
AS
BEGIN
    SELECT @Batch AS [Batch], [StoreCode], [EntryDate], [ItemCode], [SalesUnit] AS [Uom], SUM([Qty]) AS [Quantity]
    FROM [dbo].[Sumd11] WHERE [UpdateFlg] = 'N'
    GROUP BY [StoreCode], [EntryDate], [ItemCode], [SalesUnit];
    UPDATE [dbo].[Sumd11] SET [UpdateFlg] = 'Y' WHERE [UpdateFlg] = 'N';
END
GO
CREATE PROCEDURE [dbo].[SP_GET_SELLOUT_ETON] @Batch nvarchar(20)
AS
BEGIN
    SELECT s.[StoreCode], CAST(s.[EntryDate] AS datetime2) AS [EntryDate], s.[TranNo], s.[POSNo] AS [PosNo], s.[ReceiptNo], s.[TranTime],
        m.[Brand], s.[ItemCode], m.[ItemName], s.[SalesUnit] AS [Uom], m.[Barcode], s.[Qty] AS [Quantity], s.[UnitPrice], s.[Amount] AS [TotalAmount]
    FROM [dbo].[Sumd11] s LEFT JOIN [dbo].[M_Items] m ON m.[ItemCode] = s.[ItemCode]
    WHERE s.[UpdateFlg] = 'N';
    UPDATE [dbo].[Sumd11] SET [UpdateFlg] = 'Y' WHERE [UpdateFlg] = 'N';
END
GO
-- Offers valid today for store 1998 or 1999 (the stores the offer export sends), and the buy lines of one offer.
CREATE PROCEDURE [dbo].[SP_GET_OFFER_ETON]
AS
BEGIN
    SELECT [OfferNo], [OfferName], [OfferType], [FromDate], [ToDate], [LimitQty] FROM [dbo].[M_Offer]
    WHERE [FromDate] <= GETDATE() AND [ToDate] >= CAST(GETDATE() AS date)
        AND [OfferNo] IN (SELECT [OfferNo] FROM [dbo].[M_OfferSite] WHERE [StoreNo] IN ('1998', '1999'));
END
GO
CREATE PROCEDURE [dbo].[SP_GET_OFFERBUY_ETON] @OfferNo nvarchar(100), @OfferType nvarchar(100)
AS
BEGIN
    SELECT [LineNo], [ItemNo], [UnitOfMeasure], [Quantity], [DiscountType], [DiscountValue], [StepAmount] FROM [dbo].[M_OfferBuy]
    WHERE [OfferNo] = @OfferNo AND [OfferType] = @OfferType ORDER BY [LineNo];
END
GO
