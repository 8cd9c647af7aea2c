<?xml version="1.0" encoding="utf-8"?>
<!-- Example XSLT macro: an order with its lines and notes, the order statuses, a product's stock and a
     country's tax rate, read through the extension objects registered in config/xsltExtensions.config.
     Macro parameters: orderId, productId, country. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
  xmlns:orders="urn:TelleNoOrders" xmlns:inventory="urn:TelleNoInventory" xmlns:tax="urn:TelleNoTax"
  exclude-result-prefixes="orders inventory tax">
  <xsl:output method="html" omit-xml-declaration="yes" />
  <xsl:param name="currentPage" />

  <xsl:template match="/">
    <xsl:variable name="order" select="orders:GetOrder(/macro/orderId)/Order" />
    <div class="order">
      <h2>Order <xsl:value-of select="$order/OrderNumber" /> (<xsl:value-of select="$order/OrderStatus/Name" />)</h2>
      <table class="lines">
        <tr><th>Product</th><th>SKU</th><th>Quantity</th><th>Total</th></tr>
        <xsl:for-each select="$order/OrderLines">
          <tr>
            <td><xsl:value-of select="ProductName" /></td>
            <td><xsl:value-of select="Sku" /></td>
            <td><xsl:value-of select="Quantity" /></td>
            <td><xsl:value-of select="LineTotal" /></td>
          </tr>
        </xsl:for-each>
      </table>
      <p class="total">Order total: <xsl:value-of select="$order/OrderTotal" /></p>
      <ul class="notes">
        <xsl:for-each select="orders:GetAllOrderNotes(/macro/orderId)/*/OrderNote">
          <li><xsl:value-of select="Note" /></li>
        </xsl:for-each>
      </ul>
    </div>
    <ol class="statuses">
      <xsl:for-each select="orders:GetAllOrderStatus()/*/OrderStatus">
        <li><xsl:value-of select="Name" /></li>
      </xsl:for-each>
    </ol>
    <xsl:variable name="stock" select="inventory:GetInventoryData(/macro/productId)/InventoryData" />
    <p class="stock">Stock of product <xsl:value-of select="/macro/productId" />: inventory record <xsl:value-of select="$stock/InventoryID" /> for product <xsl:value-of select="$stock/ProductID" /></p>
    <p class="tax">Tax rate for <xsl:value-of select="/macro/country" />: <xsl:value-of select="tax:GetTaxRate(string(/macro/country), '')" /></p>
  </xsl:template>
</xsl:stylesheet>
