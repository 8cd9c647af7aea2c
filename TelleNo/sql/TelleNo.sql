-- TelleNo's database: the tables Entity Framework 6 expects for the shop's seven code-first contexts, the
-- stored procedures the SqlCommand code calls, and the rows the code assumes. One database serves all of
-- them (connection string "TelleNo"; "umbracoDbDSN" for the promotions context).
--
-- Tables and foreign keys are EF's own DDL: ObjectContext.CreateDatabaseScript() of each context's model
-- (SqlOrderProvider, SqlCustomerProvider, SqlAddressProvider, SqlCurrencyProvider,
-- BandedFulfillmentProvider, StandardPromotionProvider, SqlTransactionProvider) at provider manifest
-- token 2012, merged: a table that several contexts share is created once, and a relationship that two
-- contexts name differently (Customer_Addresses/Address_Customer, Customer_Orders/Order_Customer) gets
-- one constraint. Regenerate it the same way when a model changes. Database initialisation is switched
-- off for these contexts (site/Web.config), so EF creates and checks nothing itself.
--
-- T-SQL for SQL Server 2012 or later; the SQL Server stand-in (stubs/SqlServer) runs it on a new
-- database when started with --init TelleNo=TelleNo/sql/TelleNo.sql. Batches are separated by GO.

-- ---- tables (EF6 CreateDatabaseScript) ----

create table [dbo].[elvavelAddress] (
    [AddressID] [int] not null identity,
    [IsBillingDefault] [bit] not null,
    [IsShippingDefault] [bit] not null,
    [UserName] [nvarchar](max) null,
    [FirstName] [nvarchar](max) null,
    [LastName] [nvarchar](max) null,
    [Phone] [nvarchar](max) null,
    [Address1] [nvarchar](max) null,
    [Address2] [nvarchar](max) null,
    [City] [nvarchar](max) null,
    [CountyState] [nvarchar](max) null,
    [Country] [nvarchar](max) null,
    [ZipCode] [nvarchar](max) null,
    [CreatedOn] [datetime2](7) not null,
    [CreatedBy] [nvarchar](max) null,
    [ModifiedOn] [datetime2](7) null,
    [ModifiedBy] [nvarchar](max) null,
    [Customer_CustomerId] [int] null,
    primary key ([AddressID])
);
create table [dbo].[elvavelCurrency] (
    [CurrencyID] [int] not null identity,
    [Name] [nvarchar](max) null,
    [IsoCode] [nvarchar](max) null,
    [Symbol] [nvarchar](max) null,
    [HtmlSymbol] [nvarchar](max) null,
    [ExchangeRate] [decimal](18, 2) not null,
    [CreatedOn] [datetime2](7) not null,
    [CreatedBy] [nvarchar](max) null,
    [ModifiedOn] [datetime2](7) null,
    [ModifiedBy] [nvarchar](max) null,
    primary key ([CurrencyID])
);
create table [dbo].[elvavelCustomer] (
    [CustomerId] [int] not null identity,
    [UserName] [nvarchar](max) null,
    [Email] [nvarchar](max) null,
    [Title] [nvarchar](max) null,
    [FirstName] [nvarchar](max) null,
    [LastName] [nvarchar](max) null,
    [Telephone] [nvarchar](max) null,
    [Mobile] [nvarchar](max) null,
    primary key ([CustomerId])
);
create table [dbo].[elvavelDiscount] (
    [DiscountID] [int] not null identity,
    [DiscountType] [nvarchar](max) null,
    [DiscountAmount] [decimal](18, 2) not null,
    [OrderID] [int] not null,
    [CreatedOn] [datetime2](7) not null,
    [CreatedBy] [nvarchar](max) null,
    [ModifiedOn] [datetime2](7) null,
    [ModifiedBy] [nvarchar](max) null,
    [OrderLine_OrderLineID] [int] null,
    primary key ([DiscountID])
);
create table [dbo].[elvavelFulfillmentOption] (
    [FulfillmentOptionID] [int] not null identity,
    [Rate] [decimal](18, 2) not null,
    [AmountPerUnit] [decimal](18, 2) not null,
    [Service] [nvarchar](max) null,
    [Zone] [int] not null,
    [LowerBandLimit] [decimal](18, 2) not null,
    [UpperBandLimit] [decimal](18, 2) not null,
    [LowerTotalLimit] [decimal](18, 2) not null,
    [UpperTotalLimit] [decimal](18, 2) not null,
    [IsAirOnly] [bit] not null,
    [IsGroundOnly] [bit] not null,
    [IsDownloadOnly] [bit] not null,
    [CreatedOn] [datetime2](7) not null,
    [CreatedBy] [nvarchar](max) null,
    [ModifiedOn] [datetime2](7) null,
    [ModifiedBy] [nvarchar](max) null,
    primary key ([FulfillmentOptionID])
);
create table [dbo].[elvavelOrder] (
    [OrderID] [int] not null identity,
    [OrderStatusID] [int] not null,
    [OrderGUID] [uniqueidentifier] not null,
    [OrderNumber] [nvarchar](max) null,
    [OrderDate] [datetime2](7) not null,
    [UserName] [nvarchar](max) null,
    [Email] [nvarchar](max) null,
    [FirstName] [nvarchar](max) null,
    [LastName] [nvarchar](max) null,
    [FulfillmentOptionID] [int] null,
    [CouponCode] [nvarchar](max) null,
    [CurrencyID] [int] null,
    [ShippingAddressID] [int] null,
    [BillingAddressID] [int] null,
    [CheckoutStatus] [uniqueidentifier] null,
    [ShippingAmount] [decimal](18, 2) not null,
    [HandlingAmount] [decimal](18, 2) not null,
    [SubTotal] [decimal](18, 2) not null,
    [OrderTotal] [decimal](18, 2) not null,
    [TaxAmount] [decimal](18, 2) not null,
    [TaxRate] [decimal](18, 2) not null,
    [ItemsCount] [int] not null,
    [DiscountAmount] [decimal](18, 2) not null,
    [SpecialInstructions] [nvarchar](max) null,
    [ShippingTrackingNumber] [nvarchar](max) null,
    [NumberOfPackages] [int] not null,
    [UserIP] [nvarchar](max) null,
    [CreatedOn] [datetime2](7) not null,
    [CreatedBy] [nvarchar](max) null,
    [ModifiedOn] [datetime2](7) null,
    [ModifiedBy] [nvarchar](max) null,
    [Customer_CustomerId] [int] null,
    primary key ([OrderID])
);
create table [dbo].[elvavelOrderLine] (
    [OrderLineID] [int] not null identity,
    [OrderID] [int] not null,
    [Sku] [nvarchar](max) null,
    [ProductID] [int] not null,
    [ProductVariantID] [int] not null,
    [ProductName] [nvarchar](max) null,
    [ProductDescription] [nvarchar](max) null,
    [ProductImage] [nvarchar](max) null,
    [ProductUrl] [nvarchar](max) null,
    [Weight] [decimal](18, 2) not null,
    [Width] [decimal](18, 2) not null,
    [Height] [decimal](18, 2) not null,
    [Length] [decimal](18, 2) not null,
    [PricePaid] [decimal](18, 2) not null,
    [TaxAmount] [decimal](18, 2) not null,
    [TaxRate] [decimal](18, 2) not null,
    [Total] [decimal](18, 2) not null,
    [CurrencyID] [int] null,
    [DownloadUrl] [nvarchar](max) null,
    [Quantity] [int] not null,
    [ShipmentID] [int] not null,
    [CreatedOn] [datetime2](7) not null,
    [CreatedBy] [nvarchar](max) null,
    [ModifiedOn] [datetime2](7) null,
    [ModifiedBy] [nvarchar](max) null,
    primary key ([OrderLineID])
);
create table [dbo].[elvavelOrderNote] (
    [OrderNoteID] [int] not null identity,
    [Note] [nvarchar](max) null,
    [OrderID] [int] not null,
    [OrderStatus] [nvarchar](max) null,
    [CreatedOn] [datetime2](7) not null,
    [CreatedBy] [nvarchar](max) null,
    [ModifiedOn] [datetime2](7) null,
    [ModifiedBy] [nvarchar](max) null,
    primary key ([OrderNoteID])
);
create table [dbo].[elvavelOrderShipment] (
    [OrderShipmentID] [int] not null identity,
    [ShippingTrackingNumber] [nvarchar](max) null,
    [NumberOfPackages] [int] not null,
    [PackagingNotes] [nvarchar](max) null,
    [CreatedOn] [datetime2](7) not null,
    [CreatedBy] [nvarchar](max) null,
    [ModifiedOn] [datetime2](7) null,
    [ModifiedBy] [nvarchar](max) null,
    [Order_OrderID] [int] null,
    primary key ([OrderShipmentID])
);
create table [dbo].[elvavelOrderStatus] (
    [OrderStatusID] [int] not null identity,
    [SortOrder] [int] not null,
    [Name] [nvarchar](max) null,
    [CreatedOn] [datetime2](7) not null,
    [CreatedBy] [nvarchar](max) null,
    [ModifiedOn] [datetime2](7) null,
    [ModifiedBy] [nvarchar](max) null,
    primary key ([OrderStatusID])
);
create table [dbo].[elvavelTransaction] (
    [TransactionID] [int] not null identity,
    [GatewayIdentifier] [nvarchar](max) null,
    [OrderID] [int] not null,
    [AuthorizationCode] [nvarchar](max) null,
    [TransactionDate] [datetime] not null,
    [TransactionType] [nvarchar](max) null,
    [Amount] [decimal](18, 2) not null,
    [Notes] [nvarchar](max) null,
    [CreatedOn] [datetime2](7) not null,
    [CreatedBy] [nvarchar](max) null,
    [ModifiedOn] [datetime2](7) not null,
    [ModifiedBy] [nvarchar](max) null,
    primary key ([TransactionID])
);
create table [dbo].[elvavelFulfillmentRestriction] (
    [FulfillmentRestrictionID] [int] not null identity,
    [TypeRestriction] [int] not null,
    [CreatedOn] [datetime2](7) not null,
    [CreatedBy] [nvarchar](max) null,
    [ModifiedOn] [datetime2](7) null,
    [ModifiedBy] [nvarchar](max) null,
    primary key ([FulfillmentRestrictionID])
);
create table [dbo].[elvavelCoupon] (
    [CouponId] [int] not null identity,
    [Code] [nvarchar](max) null,
    [MaxUses] [int] not null,
    [PromotionId] [int] not null,
    primary key ([CouponId])
);
create table [dbo].[elvavelGoal_BuyBundle] (
    [PromotionGoalID] [int] not null,
    [Bundle] [nvarchar](max) null,
    primary key ([PromotionGoalID])
);
create table [dbo].[elvavelGoal_BuyXfromCategory] (
    [PromotionGoalID] [int] not null,
    [CategoryId] [int] not null,
    [Quantity] [int] not null,
    primary key ([PromotionGoalID])
);
create table [dbo].[elvavelGoal_BuyXofProduct] (
    [PromotionGoalID] [int] not null,
    [ProductId] [int] not null,
    [Quantity] [int] not null,
    primary key ([PromotionGoalID])
);
create table [dbo].[elvavelGoal_CouponCode] (
    [PromotionGoalID] [int] not null,
    [Code] [nvarchar](max) null,
    [MaxUses] [int] not null,
    primary key ([PromotionGoalID])
);
create table [dbo].[elvavelGoal_SpendMoreThan] (
    [PromotionGoalID] [int] not null,
    [Amount] [decimal](18, 2) not null,
    primary key ([PromotionGoalID])
);
create table [dbo].[elvavelReward_AmountOffOrder] (
    [PromotionRewardID] [int] not null,
    [DiscountAmount] [decimal](18, 2) not null,
    primary key ([PromotionRewardID])
);
create table [dbo].[elvavelReward_FreeProduct] (
    [PromotionRewardID] [int] not null,
    [ProductID] [int] not null,
    [Quantity] [int] not null,
    primary key ([PromotionRewardID])
);
create table [dbo].[elvavelReward_PercentOffOrder] (
    [PromotionRewardID] [int] not null,
    [DiscountPercent] [decimal](18, 2) not null,
    primary key ([PromotionRewardID])
);
create table [dbo].[elvavelMarketingCampaign] (
    [MarketingCampaignId] [int] not null identity,
    [Name] [nvarchar](max) null,
    [Starts] [datetime] not null,
    [Ends] [datetime] not null,
    [isEnabled] [bit] not null,
    [CreatedOn] [datetime2](7) not null,
    [CreatedBy] [nvarchar](max) null,
    [ModifiedOn] [datetime2](7) null,
    [ModifiedBy] [nvarchar](max) null,
    primary key ([MarketingCampaignId])
);
create table [dbo].[elvavelPromotion] (
    [PromotionId] [int] not null identity,
    [Name] [nvarchar](max) null,
    [isAllowedAdditional] [bit] not null,
    [isEnabled] [bit] not null,
    [MarketingCampaignId] [int] not null,
    [CreatedOn] [datetime2](7) not null,
    [CreatedBy] [nvarchar](max) null,
    [ModifiedOn] [datetime2](7) null,
    [ModifiedBy] [nvarchar](max) null,
    primary key ([PromotionId])
);
create table [dbo].[elvavelPromotionGoal] (
    [PromotionGoalID] [int] not null identity,
    [Name] [nvarchar](max) null,
    [Description] [nvarchar](max) null,
    [Starts] [datetime] null,
    [Ends] [datetime] null,
    [PromotionId] [int] not null,
    [CreatedOn] [datetime2](7) not null,
    [CreatedBy] [nvarchar](max) null,
    [ModifiedOn] [datetime2](7) null,
    [ModifiedBy] [nvarchar](max) null,
    primary key ([PromotionGoalID])
);
create table [dbo].[elvavelPromotionReward] (
    [PromotionRewardID] [int] not null identity,
    [Name] [nvarchar](max) null,
    [Description] [nvarchar](max) null,
    [PromotionId] [int] not null,
    [Starts] [datetime2](7) null,
    [Ends] [datetime2](7) null,
    [CreatedOn] [datetime2](7) not null,
    [CreatedBy] [nvarchar](max) null,
    [ModifiedOn] [datetime2](7) null,
    [ModifiedBy] [nvarchar](max) null,
    [Discriminator] [nvarchar](128) null,
    primary key ([PromotionRewardID])
);
alter table [dbo].[elvavelAddress] add constraint [Customer_Addresses] foreign key ([Customer_CustomerId]) references [dbo].[elvavelCustomer]([CustomerId]);
alter table [dbo].[elvavelOrder] add constraint [Customer_Orders] foreign key ([Customer_CustomerId]) references [dbo].[elvavelCustomer]([CustomerId]);
alter table [dbo].[elvavelOrder] add constraint [Order_BillingAddress] foreign key ([BillingAddressID]) references [dbo].[elvavelAddress]([AddressID]);
alter table [dbo].[elvavelOrder] add constraint [Order_Currency] foreign key ([CurrencyID]) references [dbo].[elvavelCurrency]([CurrencyID]);
alter table [dbo].[elvavelDiscount] add constraint [Order_Discounts] foreign key ([OrderID]) references [dbo].[elvavelOrder]([OrderID]) on delete cascade;
alter table [dbo].[elvavelOrder] add constraint [Order_FulfillmentOption] foreign key ([FulfillmentOptionID]) references [dbo].[elvavelFulfillmentOption]([FulfillmentOptionID]);
alter table [dbo].[elvavelOrderNote] add constraint [Order_Notes] foreign key ([OrderID]) references [dbo].[elvavelOrder]([OrderID]) on delete cascade;
alter table [dbo].[elvavelOrder] add constraint [Order_OrderStatus] foreign key ([OrderStatusID]) references [dbo].[elvavelOrderStatus]([OrderStatusID]) on delete cascade;
alter table [dbo].[elvavelOrderShipment] add constraint [Order_Shipments] foreign key ([Order_OrderID]) references [dbo].[elvavelOrder]([OrderID]);
alter table [dbo].[elvavelOrder] add constraint [Order_ShippingAddress] foreign key ([ShippingAddressID]) references [dbo].[elvavelAddress]([AddressID]);
alter table [dbo].[elvavelTransaction] add constraint [Order_Transactions] foreign key ([OrderID]) references [dbo].[elvavelOrder]([OrderID]) on delete cascade;
alter table [dbo].[elvavelOrderLine] add constraint [OrderLine_Currency] foreign key ([CurrencyID]) references [dbo].[elvavelCurrency]([CurrencyID]);
alter table [dbo].[elvavelDiscount] add constraint [OrderLine_Discounts] foreign key ([OrderLine_OrderLineID]) references [dbo].[elvavelOrderLine]([OrderLineID]);
alter table [dbo].[elvavelOrderLine] add constraint [OrderLine_Order] foreign key ([OrderID]) references [dbo].[elvavelOrder]([OrderID]) on delete cascade;
alter table [dbo].[elvavelReward_AmountOffOrder] add constraint [AmountOffOrder_TypeConstraint_From_PromotionReward_To_elvavelReward_AmountOffOrder] foreign key ([PromotionRewardID]) references [dbo].[elvavelPromotionReward]([PromotionRewardID]);
alter table [dbo].[elvavelGoal_BuyBundle] add constraint [BuyBundle_TypeConstraint_From_PromotionGoal_To_elvavelGoal_BuyBundle] foreign key ([PromotionGoalID]) references [dbo].[elvavelPromotionGoal]([PromotionGoalID]);
alter table [dbo].[elvavelGoal_BuyXfromCategory] add constraint [BuyXfromCategory_TypeConstraint_From_PromotionGoal_To_elvavelGoal_BuyXfromCategory] foreign key ([PromotionGoalID]) references [dbo].[elvavelPromotionGoal]([PromotionGoalID]);
alter table [dbo].[elvavelGoal_BuyXofProduct] add constraint [BuyXofProduct_TypeConstraint_From_PromotionGoal_To_elvavelGoal_BuyXofProduct] foreign key ([PromotionGoalID]) references [dbo].[elvavelPromotionGoal]([PromotionGoalID]);
alter table [dbo].[elvavelGoal_CouponCode] add constraint [CouponCode_TypeConstraint_From_PromotionGoal_To_elvavelGoal_CouponCode] foreign key ([PromotionGoalID]) references [dbo].[elvavelPromotionGoal]([PromotionGoalID]);
alter table [dbo].[elvavelReward_FreeProduct] add constraint [FreeProduct_TypeConstraint_From_PromotionReward_To_elvavelReward_FreeProduct] foreign key ([PromotionRewardID]) references [dbo].[elvavelPromotionReward]([PromotionRewardID]);
alter table [dbo].[elvavelReward_PercentOffOrder] add constraint [PercentOffOrder_TypeConstraint_From_PromotionReward_To_elvavelReward_PercentOffOrder] foreign key ([PromotionRewardID]) references [dbo].[elvavelPromotionReward]([PromotionRewardID]);
alter table [dbo].[elvavelPromotion] add constraint [Promotion_MarketingCampaign] foreign key ([MarketingCampaignId]) references [dbo].[elvavelMarketingCampaign]([MarketingCampaignId]) on delete cascade;
alter table [dbo].[elvavelPromotionGoal] add constraint [PromotionGoal_Promotion] foreign key ([PromotionId]) references [dbo].[elvavelPromotion]([PromotionId]) on delete cascade;
alter table [dbo].[elvavelPromotionReward] add constraint [PromotionReward_Promotion] foreign key ([PromotionId]) references [dbo].[elvavelPromotion]([PromotionId]) on delete cascade;
alter table [dbo].[elvavelGoal_SpendMoreThan] add constraint [SpendMoreThan_TypeConstraint_From_PromotionGoal_To_elvavelGoal_SpendMoreThan] foreign key ([PromotionGoalID]) references [dbo].[elvavelPromotionGoal]([PromotionGoalID]);

GO

-- ---- stored procedures (SqlSpCurrencyProvider) ----
-- The provider reads currencyId, name, isoCode, symbol, htmlSymbol, createdOn (required) and attributes,
-- createdBy, modifiedOn, modifiedBy (optional) from the rows; cfgAddCurrency's first column is the new id.
-- Currencies keep no attributes, so that column is always NULL.

CREATE PROCEDURE [dbo].[cfgGetAllCurrencies]
AS
BEGIN
    SET NOCOUNT ON;
    SELECT [CurrencyID] AS [currencyId], [Name] AS [name], [IsoCode] AS [isoCode], [Symbol] AS [symbol],
        [HtmlSymbol] AS [htmlSymbol], CAST(NULL AS nvarchar(max)) AS [attributes], [ExchangeRate] AS [exchangeRate],
        [CreatedOn] AS [createdOn], [CreatedBy] AS [createdBy], [ModifiedOn] AS [modifiedOn], [ModifiedBy] AS [modifiedBy]
    FROM [dbo].[elvavelCurrency]
    ORDER BY [CurrencyID];
END
GO

CREATE PROCEDURE [dbo].[cfgGetCurrency_ById]
    @currencyID int
AS
BEGIN
    SET NOCOUNT ON;
    SELECT [CurrencyID] AS [currencyId], [Name] AS [name], [IsoCode] AS [isoCode], [Symbol] AS [symbol],
        [HtmlSymbol] AS [htmlSymbol], CAST(NULL AS nvarchar(max)) AS [attributes], [ExchangeRate] AS [exchangeRate],
        [CreatedOn] AS [createdOn], [CreatedBy] AS [createdBy], [ModifiedOn] AS [modifiedOn], [ModifiedBy] AS [modifiedBy]
    FROM [dbo].[elvavelCurrency]
    WHERE [CurrencyID] = @currencyID;
END
GO

CREATE PROCEDURE [dbo].[cfgGetCurrency_ByIsoCode]
    @isoCode nvarchar(max)
AS
BEGIN
    SET NOCOUNT ON;
    SELECT [CurrencyID] AS [currencyId], [Name] AS [name], [IsoCode] AS [isoCode], [Symbol] AS [symbol],
        [HtmlSymbol] AS [htmlSymbol], CAST(NULL AS nvarchar(max)) AS [attributes], [ExchangeRate] AS [exchangeRate],
        [CreatedOn] AS [createdOn], [CreatedBy] AS [createdBy], [ModifiedOn] AS [modifiedOn], [ModifiedBy] AS [modifiedBy]
    FROM [dbo].[elvavelCurrency]
    WHERE [IsoCode] = @isoCode;
END
GO

CREATE PROCEDURE [dbo].[cfgUpdateCurrency]
    @currencyID int,
    @name nvarchar(max),
    @isoCode nvarchar(max),
    @symbol nvarchar(max),
    @htmlSymbol nvarchar(max),
    @exchangeRate decimal(18, 2)
AS
BEGIN
    UPDATE [dbo].[elvavelCurrency]
    SET [Name] = @name, [IsoCode] = @isoCode, [Symbol] = @symbol, [HtmlSymbol] = @htmlSymbol,
        [ExchangeRate] = @exchangeRate, [ModifiedOn] = SYSDATETIME()
    WHERE [CurrencyID] = @currencyID;
END
GO

CREATE PROCEDURE [dbo].[cfgAddCurrency]
    @name nvarchar(max),
    @isoCode nvarchar(max),
    @symbol nvarchar(max),
    @htmlSymbol nvarchar(max),
    @exchangeRate decimal(18, 2)
AS
BEGIN
    SET NOCOUNT ON;
    INSERT INTO [dbo].[elvavelCurrency] ([Name], [IsoCode], [Symbol], [HtmlSymbol], [ExchangeRate], [CreatedOn])
    VALUES (@name, @isoCode, @symbol, @htmlSymbol, @exchangeRate, SYSDATETIME());
    SELECT CAST(SCOPE_IDENTITY() AS int) AS [currencyId];
END
GO

CREATE PROCEDURE [dbo].[cfgDeleteCurrency]
    @currencyID int
AS
BEGIN
    DELETE FROM [dbo].[elvavelCurrency] WHERE [CurrencyID] = @currencyID;
END
GO

-- ---- tax rates (SqlBasicTaxProvider) ----
-- The rate is a fraction of the sub-total (0.2 = 20%), by country code (as in the addresses, e.g. GB) and
-- county or state; a row with no CountyState is the rate for the rest of that country.

create table [dbo].[elvavelTaxRate] (
    [TaxRateID] [int] not null identity,
    [CountryCode] [nvarchar](100) not null,
    [CountyState] [nvarchar](100) null,
    [Rate] [decimal](18, 4) not null,
    primary key ([TaxRateID])
);
GO

-- ---- rows the code assumes ----

-- Order statuses. 1 is the open basket: SqlOrderProvider looks baskets up by OrderStatusID 1 and gives a
-- new basket the first status row. The payment gateways set 3 on payment and the order web service 4 on
-- dispatch (3 again when a dispatch is undone). SqlOrderProvider also looks statuses up by name:
-- "Payment Received" when a payment is applied (so 3 carries that name) and "Cancelled".
-- 2 is an order taken to checkout and not yet paid.
SET IDENTITY_INSERT [dbo].[elvavelOrderStatus] ON;
INSERT INTO [dbo].[elvavelOrderStatus] ([OrderStatusID], [SortOrder], [Name], [CreatedOn], [CreatedBy]) VALUES
    (1, 1, N'Basket', SYSDATETIME(), N'setup'),
    (2, 2, N'Awaiting Payment', SYSDATETIME(), N'setup'),
    (3, 3, N'Payment Received', SYSDATETIME(), N'setup'),
    (4, 4, N'Shipped', SYSDATETIME(), N'setup'),
    (5, 5, N'Cancelled', SYSDATETIME(), N'setup');
SET IDENTITY_INSERT [dbo].[elvavelOrderStatus] OFF;

-- The default currency: both currency providers find it by the ISO code in their defaultCurrency setting
-- (GBP in config/TelleNo/elvavelCommerce.config).
SET IDENTITY_INSERT [dbo].[elvavelCurrency] ON;
INSERT INTO [dbo].[elvavelCurrency] ([CurrencyID], [Name], [IsoCode], [Symbol], [HtmlSymbol], [ExchangeRate], [CreatedOn], [CreatedBy]) VALUES
    (1, N'Pound Sterling', N'GBP', N'£', N'&pound;', 1.00, SYSDATETIME(), N'setup');
SET IDENTITY_INSERT [dbo].[elvavelCurrency] OFF;

-- Shipping bands for BandedFulfillmentProvider. FulfillmentService maps the destination country to a zone
-- (0 = GB, 1 = the European list, 2 = the "rest of world" list of small territories, 3 = everywhere else).
-- Bands are half-open: lower limits inclusive, upper limits exclusive. Per zone one band for light parcels
-- (weight below 2) and one for the rest, each for any order value, so every basket gets exactly one option.
INSERT INTO [dbo].[elvavelFulfillmentOption] ([Rate], [AmountPerUnit], [Service], [Zone], [LowerBandLimit], [UpperBandLimit],
    [LowerTotalLimit], [UpperTotalLimit], [IsAirOnly], [IsGroundOnly], [IsDownloadOnly], [CreatedOn], [CreatedBy]) VALUES
    (3.95, 0, N'Standard', 0, 0, 2, 0, 1000000, 0, 0, 0, SYSDATETIME(), N'setup'),
    (6.95, 0, N'Standard', 0, 2, 100000, 0, 1000000, 0, 0, 0, SYSDATETIME(), N'setup'),
    (5.95, 0, N'Standard', 1, 0, 2, 0, 1000000, 0, 0, 0, SYSDATETIME(), N'setup'),
    (9.95, 0, N'Standard', 1, 2, 100000, 0, 1000000, 0, 0, 0, SYSDATETIME(), N'setup'),
    (7.95, 0, N'Standard', 2, 0, 2, 0, 1000000, 0, 0, 0, SYSDATETIME(), N'setup'),
    (14.95, 0, N'Standard', 2, 2, 100000, 0, 1000000, 0, 0, 0, SYSDATETIME(), N'setup'),
    (11.95, 0, N'Standard', 3, 0, 2, 0, 1000000, 0, 0, 0, SYSDATETIME(), N'setup'),
    (24.95, 0, N'Standard', 3, 2, 100000, 0, 1000000, 0, 0, 0, SYSDATETIME(), N'setup');
GO
