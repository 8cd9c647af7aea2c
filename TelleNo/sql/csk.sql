-- Run data, not part of the shop: a small Commerce Starter Kit (CSK) source database for the import job
-- (CskImportProvider, connection string "CSK"). It has the CSK product table and the stored procedure the
-- import calls, CSK_Store_Product_GetAll, returning the columns the import reads: sku, productName,
-- Descriptors, ourPrice, weight, height, length, width. A product's dimensions may be NULL (the import
-- then keeps the product's own values: 0 for a new product).
--
-- T-SQL; the SQL Server stand-in (stubs/SqlServer) runs it on a new database when started with
-- --init CSK=TelleNo/sql/csk.sql. Batches are separated by GO.

CREATE TABLE [dbo].[CSK_Store_Product] (
    [productID] [int] NOT NULL IDENTITY(1, 1),
    [sku] [nvarchar](50) NOT NULL,
    [productName] [nvarchar](150) NOT NULL,
    [shortDescription] [nvarchar](500) NULL,
    [Descriptors] [nvarchar](max) NULL,
    [ourPrice] [money] NOT NULL,
    [retailPrice] [money] NOT NULL,
    [weight] [decimal](18, 2) NULL,
    [height] [decimal](18, 2) NULL,
    [length] [decimal](18, 2) NULL,
    [width] [decimal](18, 2) NULL,
    [createdOn] [datetime] NOT NULL,
    CONSTRAINT [PK_CSK_Store_Product] PRIMARY KEY ([productID])
);
GO

CREATE PROCEDURE [dbo].[CSK_Store_Product_GetAll]
AS
BEGIN
    SET NOCOUNT ON;
    SELECT [productID], [sku], [productName], [shortDescription], [Descriptors], [ourPrice], [retailPrice],
        [weight], [height], [length], [width], [createdOn]
    FROM [dbo].[CSK_Store_Product]
    ORDER BY [productID];
END
GO

INSERT INTO [dbo].[CSK_Store_Product] ([sku], [productName], [shortDescription], [Descriptors], [ourPrice], [retailPrice],
    [weight], [height], [length], [width], [createdOn]) VALUES
    (N'CSK-1001', N'Canvas Tote Bag', N'Natural canvas tote', N'Heavy natural canvas tote bag with long handles.', 12.50, 15.00, 0.40, 40.00, 38.00, 10.00, '2012-03-01'),
    (N'CSK-1002', N'Enamel Mug', N'White enamel mug', N'Camping mug in white enamel with a blue rim, 350 ml.', 8.95, 9.95, 0.25, 9.00, 8.00, 8.00, '2012-03-01'),
    (N'CSK-1003', N'Wool Blanket', N'Grey wool throw', N'Woven wool throw, 130 by 180 cm.', 59.00, 75.00, 1.80, 8.00, 35.00, 25.00, '2012-03-02');
GO
