<?xml version="1.0" encoding="utf-8"?>
<!-- The expenses report (RptExpenses): the period's expense lines and their totals. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
<xsl:output method="html" encoding="utf-8"/>
<xsl:template match="/NewDataSet">
<html dir="rtl">
<head><meta charset="utf-8"/><title><xsl:value-of select="sRptName"/></title></head>
<body>
<h2 id="sRptName"><xsl:value-of select="sRptName"/></h2>
<div id="sPeriod"><xsl:value-of select="sdtStart"/> - <xsl:value-of select="sdtEnd"/></div>
<table id="tblRpt" border="1">
<tr><th>תאריך</th><th>הוצאה</th><th>חדר</th><th>סכום</th><th>ללא מע"מ</th><th>מע"מ</th><th>מוכר</th><th>הערה</th></tr>
<xsl:for-each select="Table">
<tr id="trRpt;{iItemId};{iLineId}">
  <td><xsl:value-of select="sdtValue"/></td>
  <td><xsl:value-of select="sDesc"/></td>
  <td><xsl:value-of select="sRoom"/></td>
  <td dir="ltr"><xsl:value-of select="format-number(cInputAmount, '#,##0.00')"/></td>
  <td dir="ltr"><xsl:value-of select="format-number(cAmountNoVat, '#,##0.00')"/></td>
  <td dir="ltr"><xsl:value-of select="format-number(cVat, '#,##0.00')"/></td>
  <td dir="ltr"><xsl:value-of select="format-number(cAmount, '#,##0.00')"/></td>
  <td><xsl:value-of select="sRemark"/></td>
</tr>
</xsl:for-each>
<tr id="trTotal">
  <td colspan="3">סה"כ</td>
  <td dir="ltr"><xsl:value-of select="format-number(sum(Table/cInputAmount), '#,##0.00')"/></td>
  <td dir="ltr"><xsl:value-of select="format-number(sum(Table/cAmountNoVat), '#,##0.00')"/></td>
  <td dir="ltr"><xsl:value-of select="format-number(sum(Table/cVat), '#,##0.00')"/></td>
  <td dir="ltr"><xsl:value-of select="format-number(sum(Table/cAmount), '#,##0.00')"/></td>
  <td></td>
</tr>
</table>
</body>
</html>
</xsl:template>
</xsl:stylesheet>
