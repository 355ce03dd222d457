<?xml version="1.0" encoding="utf-8"?>
<!-- Documents report (CData.dsInvoiceRpt, named query Invoices part 0): NewDataSet{sRptName,
     sdtStart, sdtEnd, Table{iInvoiceInternalKey, iInvoiceId, iInvoiceType, sClientName, cAmount,
     cReciepts, sdtInvoice}}. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
<xsl:output method="html" encoding="utf-8" indent="no"/>
<xsl:template match="/NewDataSet">
<h3 id="lblRptName"><xsl:value-of select="sRptName"/></h3>
<table id="tblInvoices" border="1" cellspacing="0" cellpadding="3">
<tr><th>תאריך</th><th>סוג</th><th>מס' מסמך</th><th>לקוח</th><th>סכום</th><th>התקבל</th></tr>
<xsl:for-each select="Table">
<tr id="trInvoice;{iInvoiceInternalKey}">
<td><xsl:value-of select="concat(substring(sdtInvoice, 9, 2), '/', substring(sdtInvoice, 6, 2), '/', substring(sdtInvoice, 1, 4))"/></td>
<td><xsl:call-template name="sType"/></td>
<td><xsl:value-of select="iInvoiceId"/></td>
<td><xsl:value-of select="sClientName"/></td>
<td><xsl:value-of select="format-number(cAmount, '#,##0.00')"/></td>
<td><xsl:if test="iInvoiceType = 1 or iInvoiceType = 2"><xsl:value-of select="format-number(cReciepts, '#,##0.00')"/></xsl:if></td>
</tr>
</xsl:for-each>
</table>
</xsl:template>
<xsl:template name="sType">
<xsl:choose>
<xsl:when test="iInvoiceType = 0">חשבונית</xsl:when>
<xsl:when test="iInvoiceType = 1">קבלה</xsl:when>
<xsl:when test="iInvoiceType = 2">חשבונית מס קבלה</xsl:when>
<xsl:when test="iInvoiceType = 3">חשבונית זיכוי</xsl:when>
<xsl:otherwise><xsl:value-of select="iInvoiceType"/></xsl:otherwise>
</xsl:choose>
</xsl:template>
</xsl:stylesheet>
