<?xml version="1.0" encoding="utf-8"?>
<!-- An order's documents (CData.xmlInvoiceRpt, named query RptOrderInvoices part 0): NewDataSet{
     sRptName, sdtStart, sdtEnd, bHideDraftMarks, bShowRecieptsColumn (receipts only), Table{
     iInvoiceInternalKey, iInvoiceId, iInvoiceType, sClientName, cInvoices, cReciepts, iStatus (an invoice: 1 paid),
     sdtInvoice}}; an opening credit comes as a first Table with iInvoiceId 0. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
<xsl:output method="html" encoding="utf-8" indent="no"/>
<xsl:template match="/NewDataSet">
<h3 id="lblRptName"><xsl:value-of select="sRptName"/></h3>
<table id="tblOrderInvoices" border="1" cellspacing="0" cellpadding="3">
<tr><th>תאריך</th><th>סוג</th><th>מס' מסמך</th><th>לקוח</th><th>חויב</th>
<xsl:if test="bShowRecieptsColumn = 1"><th>התקבל</th></xsl:if><th>מצב</th></tr>
<xsl:for-each select="Table">
<tr id="trInvoice;{iInvoiceInternalKey}">
<td><xsl:value-of select="concat(substring(sdtInvoice, 9, 2), '/', substring(sdtInvoice, 6, 2), '/', substring(sdtInvoice, 1, 4))"/></td>
<td><xsl:choose>
<xsl:when test="iInvoiceType = 0">חשבונית</xsl:when>
<xsl:when test="iInvoiceType = 1">קבלה</xsl:when>
<xsl:when test="iInvoiceType = 2">חשבונית מס קבלה</xsl:when>
<xsl:when test="iInvoiceType = 3">חשבונית זיכוי</xsl:when>
<xsl:otherwise><xsl:value-of select="iInvoiceType"/></xsl:otherwise>
</xsl:choose></td>
<td><xsl:value-of select="iInvoiceId"/></td>
<td><xsl:value-of select="sClientName"/></td>
<td><xsl:value-of select="format-number(sum(cInvoices), '#,##0.00')"/></td>
<xsl:if test="../bShowRecieptsColumn = 1"><td><xsl:value-of select="format-number(sum(cReciepts), '#,##0.00')"/></td></xsl:if>
<td><xsl:if test="iInvoiceType = 0 and iStatus = 1">נפרעה</xsl:if><xsl:if test="iInvoiceType = 0 and iStatus != 1">לא נפרעה</xsl:if></td>
</tr>
</xsl:for-each>
<tr><th colspan="4">סה"כ</th><th id="cTotal"><xsl:value-of select="format-number(sum(Table/cInvoices), '#,##0.00')"/></th>
<xsl:if test="bShowRecieptsColumn = 1"><th><xsl:value-of select="format-number(sum(Table/cReciepts), '#,##0.00')"/></th></xsl:if><th></th></tr>
</table>
</xsl:template>
</xsl:stylesheet>
