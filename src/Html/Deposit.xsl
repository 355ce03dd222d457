<?xml version="1.0" encoding="utf-8"?>
<!-- The deposit screen's content: per tender and currency, the payment lines to deposit (all
     ticked), their sum, and the deposit buttons. Ids: chk;t;c;r (name: the payment line's id),
     dtValue;t;c;r, cAmount;t;c;r (name: the amount), chkAll;t;c, SumcAmount;t;c. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
<xsl:output method="html" encoding="utf-8"/>
<xsl:template match="/NewDataSet">
<div>
  <xsl:if test="dir = 1"><xsl:attribute name="dir">rtl</xsl:attribute></xsl:if>
  <h3><xsl:value-of select="sRptName"/> - <xsl:value-of select="sBusinessName"/></h3>
  <xsl:if test="bHasRows = 0"><p>אין תקבולים להפקדה</p></xsl:if>
  <xsl:for-each select="Tender">
    <xsl:variable name="t" select="iTenderId"/>
    <xsl:variable name="c" select="iCurrency"/>
    <h4>
      <xsl:choose>
        <xsl:when test="$t = 1">מזומן</xsl:when>
        <xsl:otherwise>שיקים</xsl:otherwise>
      </xsl:choose>
      <xsl:text> </xsl:text><xsl:value-of select="sCurrencyShortDesc"/>
    </h4>
    <table>
      <tr>
        <th><input type="checkbox" id="chkAll;{$t};{$c}" checked="checked" onclick="bt_Click(this.id)"/></th>
        <th>מסמך</th><th>תאריך</th><th>פרטים</th><th>סכום</th>
      </tr>
      <xsl:for-each select="Table">
        <tr>
          <td><input type="checkbox" id="chk;{$t};{$c};{iLineCounter}" name="{iLineId}" checked="checked" onclick="bt_Click(this.id)"/></td>
          <td><xsl:value-of select="iInvoiceId"/></td>
          <td id="dtValue;{$t};{$c};{iLineCounter}"><xsl:value-of select="dtValue"/></td>
          <td><xsl:value-of select="sDetails"/></td>
          <td id="cAmount;{$t};{$c};{iLineCounter}" name="{cAmount}"><xsl:value-of select="format-number(cAmount, '#,##0.00')"/></td>
        </tr>
      </xsl:for-each>
      <tr>
        <td colspan="4">סה"כ</td>
        <td id="SumcAmount;{$t};{$c}"><xsl:value-of select="sCurrencySymbol"/><xsl:value-of select="format-number(sum(Table/cAmount), '#,##0.00')"/></td>
      </tr>
    </table>
  </xsl:for-each>
  <p>
    <input type="checkbox" id="bSeparateDeposits"/><label for="bSeparateDeposits">הפקדה נפרדת למזומן ולשיקים</label>
  </p>
  <input type="button" id="btPrint" value="צור הפקדה" onclick="bt_Click(this.id)"/>
  <input type="button" id="btClose" value="סגור" onclick="bt_Click(this.id)"/>
</div>
</xsl:template>
</xsl:stylesheet>
