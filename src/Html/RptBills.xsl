<?xml version="1.0" encoding="utf-8"?>
<!-- Bills report: NewDataSet{iLang, sRptName, Bills{Table{iLineId, iOrderId, dtBill, sBillNo, sDesc, cAmount, sSubItemName}}} -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
<xsl:output method="html" encoding="utf-8" indent="no"/>
<xsl:template match="/NewDataSet">
<h3 id="lblRptName"><xsl:value-of select="sRptName"/></h3>
<table id="tblBills" border="1" cellspacing="0" cellpadding="3">
<tr><th>תאריך</th><th>הזמנה</th><th>חדר</th><th>מס' חשבון</th><th>תיאור</th><th>סכום</th></tr>
<xsl:for-each select="Bills/Table">
<tr id="trBill;{iLineId}">
<td><xsl:value-of select="concat(substring(dtBill, 9, 2), '/', substring(dtBill, 6, 2), '/', substring(dtBill, 1, 4))"/></td>
<td><span id="btEdtReservation;{iOrderId}" style="cursor:pointer;text-decoration:underline" onclick="bt_Click(this.id)"><xsl:value-of select="iOrderId"/></span></td>
<td><xsl:value-of select="sSubItemName"/></td>
<td><xsl:value-of select="sBillNo"/></td>
<td><xsl:value-of select="sDesc"/></td>
<td><xsl:value-of select="format-number(cAmount, '#,##0.00')"/></td>
</tr>
</xsl:for-each>
<tr><th colspan="5">סה"כ</th><th id="cTotal"><xsl:value-of select="format-number(sum(Bills/Table/cAmount), '#,##0.00')"/></th></tr>
</table>
</xsl:template>
</xsl:stylesheet>
