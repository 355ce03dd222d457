<?xml version="1.0" encoding="utf-8"?>
<!-- The printout of a document (BCInvoice.Print): the business, the document's type, number and
     date, its client, lines as the screen showed them, discount, VAT and total, and its payments
     (and the tax withheld beside them) by the names the screen shows
     (Print: the screen's names; InvoiceTender's sTenderName, sCurrencyName). -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
<xsl:output method="html" encoding="utf-8"/>
<xsl:template match="/NewDataSet">
<html dir="rtl">
<head><meta charset="utf-8"/><title>Invoice</title></head>
<body>
<h3><xsl:value-of select="Print/sBusinessName"/> - ע.מ./ח.פ. <xsl:value-of select="Print/sHPNumber"/></h3>
<h2>
  <xsl:if test="InvoiceHeader/iInvoiceType = 32">טיוטה - </xsl:if>
  <xsl:choose>
    <xsl:when test="string(Print/sTypeName) != ''"><xsl:value-of select="Print/sTypeName"/></xsl:when>
    <xsl:when test="InvoiceHeader/iInvoiceType = 0">חשבונית מס</xsl:when>
    <xsl:when test="InvoiceHeader/iInvoiceType = 1">קבלה</xsl:when>
    <xsl:when test="InvoiceHeader/iInvoiceType = 2">חשבונית מס קבלה</xsl:when>
    <xsl:when test="InvoiceHeader/iInvoiceType = 3">חשבונית זיכוי</xsl:when>
    <xsl:otherwise>מסמך</xsl:otherwise>
  </xsl:choose>
  <xsl:text> </xsl:text><xsl:value-of select="InvoiceHeader/iInvoiceId"/>
  <xsl:if test="bCopy = 1"> - העתק</xsl:if>
</h2>
<p>תאריך: <xsl:value-of select="Print/sDate"/></p>
<p>לכבוד: <xsl:value-of select="Print/sClientName"/></p>
<table border="1">
  <tr><th>תיאור</th><th>כמות</th><th>סכום</th><th>מע"מ %</th></tr>
  <xsl:for-each select="InvoiceLines">
    <tr><td><xsl:value-of select="sDesc"/></td><td><xsl:value-of select="iQty"/></td><td><xsl:value-of select="format-number(cAmount, '0.00')"/></td><td><xsl:value-of select="cVat"/></td></tr>
  </xsl:for-each>
</table>
<xsl:if test="InvoiceHeader/cDiscount != 0"><p>הנחה %: <xsl:value-of select="InvoiceHeader/cDiscount"/></p></xsl:if>
<p>מע"מ: <xsl:value-of select="format-number(sum(InvoiceHeader/cVat), '0.00')"/></p>
<p>סה"כ: <xsl:value-of select="format-number(InvoiceHeader/cAmount, '0.00')"/></p>
<xsl:if test="InvoiceTender">
<table border="1">
  <tr><th>אמצעי תשלום</th><th>מטבע</th><th>סכום</th></tr>
  <xsl:for-each select="InvoiceTender">
    <tr><td><xsl:value-of select="sTenderName"/></td><td><xsl:value-of select="sCurrencyName"/></td><td><xsl:value-of select="format-number(cCurrencyAmount, '0.00')"/></td></tr>
  </xsl:for-each>
  <xsl:if test="InvoiceHeader/cNikuyMasBaMakor != 0">
    <tr><td>ניכוי מס במקור</td><td></td><td><xsl:value-of select="format-number(InvoiceHeader/cNikuyMasBaMakor, '0.00')"/></td></tr>
  </xsl:if>
</table>
</xsl:if>
</body>
</html>
</xsl:template>
</xsl:stylesheet>
