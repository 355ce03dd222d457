<?xml version="1.0" encoding="utf-8"?>
<!-- Income and expenses per room: NewDataSet{sRptName, Room{iSubItemId, sSubItemName,
     Income{Table{iOrderId, iInvoiceId, dtInvoice, sDesc, iCurrency, cExchangeRate, cAmount, cAmountNoVat}},
     Expenses{Table{iLineId, iExpenseId, sDesc, iExpenseType, dtValue, cInputAmount, cAmountNoVat, cVat, cAmount}}}} -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
<xsl:output method="html" encoding="utf-8" indent="no"/>
<xsl:template match="/NewDataSet">
<h3 id="lblRptName"><xsl:value-of select="sRptName"/></h3>
<xsl:for-each select="Room">
<xsl:variable name="iRoom" select="iSubItemId"/>
<table id="tblRoom;{iSubItemId}" border="1" cellspacing="0" cellpadding="3" width="100%">
<tr><th colspan="6"><xsl:value-of select="sSubItemName"/></th></tr>
<tr><th colspan="6">הכנסות</th></tr>
<tr><th>חשבונית</th><th>הזמנה</th><th>תאריך</th><th>תיאור</th><th>סכום</th><th>לפני מע"מ</th></tr>
<xsl:for-each select="Income/Table">
<tr id="trIncome;{$iRoom};{position()}">
<td><xsl:value-of select="iInvoiceId"/></td>
<td><xsl:value-of select="iOrderId"/></td>
<td><xsl:value-of select="substring-before(concat(dtInvoice, ' '), ' ')"/></td>
<td><xsl:value-of select="sDesc"/></td>
<td><xsl:value-of select="format-number(cAmount, '#,##0.00')"/></td>
<td><xsl:value-of select="format-number(cAmountNoVat, '#,##0.00')"/></td>
</tr>
</xsl:for-each>
<tr><th colspan="4">סה"כ הכנסות</th>
<th id="cIncome;{iSubItemId}"><xsl:value-of select="format-number(sum(Income/Table/cAmount), '#,##0.00')"/></th>
<th id="cIncomeNoVat;{iSubItemId}"><xsl:value-of select="format-number(sum(Income/Table/cAmountNoVat), '#,##0.00')"/></th></tr>
<tr><th colspan="6">הוצאות</th></tr>
<tr><th>שורה</th><th>תאריך</th><th>סוג</th><th>סכום שהוזן</th><th>מע"מ</th><th>הוצאה מוכרת</th></tr>
<xsl:for-each select="Expenses/Table">
<tr id="trExpense;{$iRoom};{iLineId}">
<td><xsl:value-of select="iLineId"/></td>
<td><xsl:value-of select="substring-before(concat(dtValue, ' '), ' ')"/></td>
<td><xsl:value-of select="sDesc"/></td>
<td><xsl:value-of select="format-number(cInputAmount, '#,##0.00')"/></td>
<td><xsl:value-of select="format-number(cVat, '#,##0.00')"/></td>
<td><xsl:value-of select="format-number(cAmount, '#,##0.00')"/></td>
</tr>
</xsl:for-each>
<tr><th colspan="5">סה"כ הוצאות</th>
<th id="cExpenses;{iSubItemId}"><xsl:value-of select="format-number(sum(Expenses/Table/cAmount), '#,##0.00')"/></th></tr>
<tr><th colspan="5">יתרה (הכנסות לפני מע"מ פחות הוצאות)</th>
<th id="cBalance;{iSubItemId}"><xsl:value-of select="format-number(sum(Income/Table/cAmountNoVat) - sum(Expenses/Table/cAmount), '#,##0.00')"/></th></tr>
</table>
<br/>
</xsl:for-each>
</xsl:template>
</xsl:stylesheet>
