<?xml version="1.0" encoding="utf-8"?>
<!-- The printout of a document (BCInvoice.Print): its header, lines and payments. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
<xsl:output method="html" encoding="utf-8"/>
<xsl:template match="/NewDataSet">
<html dir="rtl">
<head><meta charset="utf-8"/><title>Invoice</title></head>
<body>
<h2>
  <xsl:choose>
    <xsl:when test="InvoiceHeader/iInvoiceType = 0">חשבונית מס</xsl:when>
    <xsl:when test="InvoiceHeader/iInvoiceType = 1">קבלה</xsl:when>
    <xsl:when test="InvoiceHeader/iInvoiceType = 2">חשבונית מס קבלה</xsl:when>
    <xsl:when test="InvoiceHeader/iInvoiceType = 3">חשבונית זיכוי</xsl:when>
    <xsl:when test="InvoiceHeader/iInvoiceType = 32">טיוטה</xsl:when>
    <xsl:otherwise>מסמך</xsl:otherwise>
  </xsl:choose>
  <xsl:text> </xsl:text><xsl:value-of select="InvoiceHeader/iInvoiceId"/>
  <xsl:if test="bCopy = 1"> - העתק</xsl:if>
</h2>
<table border="1">
  <tr><th>תיאור</th><th>כמות</th><th>סכום</th><th>מע"מ %</th></tr>
  <xsl:for-each select="InvoiceLines">
    <tr><td><xsl:value-of select="sDesc"/></td><td><xsl:value-of select="iQty"/></td><td><xsl:value-of select="cAmount"/></td><td><xsl:value-of select="cVat"/></td></tr>
  </xsl:for-each>
</table>
<p>סה"כ: <xsl:value-of select="InvoiceHeader/cAmount"/></p>
<table border="1">
  <tr><th>אמצעי תשלום</th><th>סכום</th><th>מטבע</th></tr>
  <xsl:for-each select="InvoiceTender">
    <tr><td><xsl:value-of select="iTenderId"/></td><td><xsl:value-of select="cAmount"/></td><td><xsl:value-of select="iCurrency"/></td></tr>
  </xsl:for-each>
</table>
</body>
</html>
</xsl:template>
</xsl:stylesheet>
