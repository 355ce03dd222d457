<?xml version="1.0" encoding="utf-8"?>
<!-- Register closing report (KupaRpt_Create): one table per tender and currency (Tender), a row per
     payment line (Table). Ids: chk;tender;currency;row (name = payment line id),
     cAmount;tender;currency;row (name = amount), chkAll;tender;currency, SumcAmount;tender;currency. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
<xsl:output method="html" encoding="utf-8"/>

<xsl:template match="/NewDataSet">
  <div>
    <xsl:attribute name="dir"><xsl:choose><xsl:when test="dir = 1">rtl</xsl:when><xsl:otherwise>ltr</xsl:otherwise></xsl:choose></xsl:attribute>
    <h2><xsl:value-of select="sRptName"/></h2>
    <div><xsl:value-of select="sdtNow"/> - <xsl:value-of select="sClerkName"/></div>
    <xsl:if test="bHasRows = 0"><div id="divNoRows">אין תקבולים שלא דווחו</div></xsl:if>
    <xsl:for-each select="Tender">
      <xsl:variable name="sKey" select="concat(iTenderId, ';', iCurrency)"/>
      <table id="tbl;{$sKey}" border="1">
        <tr>
          <th colspan="5">
            <xsl:choose>
              <xsl:when test="iTenderId = 1">מזומן</xsl:when>
              <xsl:when test="iTenderId = 2">שיקים</xsl:when>
              <xsl:when test="iTenderId = 3">כרטיסי אשראי</xsl:when>
              <xsl:otherwise><xsl:value-of select="iTenderId"/></xsl:otherwise>
            </xsl:choose>
            - <xsl:value-of select="sCurrencyShortDesc"/>
          </th>
        </tr>
        <tr>
          <th><input type="checkbox" id="chkAll;{$sKey}" onclick="bt_Click(this.id)"/></th>
          <th>מסמך</th><th>מספר</th><th>תאריך</th><th>סכום</th>
        </tr>
        <xsl:for-each select="Table">
          <tr>
            <td><input type="checkbox" id="chk;{$sKey};{iLineCounter}" name="{iLineId}" onclick="bt_Click(this.id)"/></td>
            <td>
              <xsl:choose>
                <xsl:when test="iInvoiceType = 0">חשבונית מס</xsl:when>
                <xsl:when test="iInvoiceType = 1">קבלה</xsl:when>
                <xsl:when test="iInvoiceType = 2">חשבונית מס קבלה</xsl:when>
                <xsl:when test="iInvoiceType = 3">חשבונית זיכוי</xsl:when>
                <xsl:otherwise><xsl:value-of select="iInvoiceType"/></xsl:otherwise>
              </xsl:choose>
            </td>
            <td><xsl:value-of select="iInvoiceId"/></td>
            <td><xsl:value-of select="dtValue"/></td>
            <td id="cAmount;{$sKey};{iLineCounter}" name="{cAmount}"><xsl:value-of select="format-number(cAmount, '#,##0.00')"/></td>
          </tr>
        </xsl:for-each>
        <tr>
          <td colspan="4">סה"כ מסומן</td>
          <td id="SumcAmount;{$sKey}"><xsl:value-of select="sCurrencySymbol"/>0.00</td>
        </tr>
      </table>
    </xsl:for-each>
    <input type="button" id="btPrint" value="צור דוח" onclick="bt_Click(this.id)"/>
    <input type="button" id="btPrint2" value="הדפס" onclick="bt_Click(this.id)"/>
    <input type="button" id="btClose" value="סגור" onclick="bt_Click(this.id)"/>
  </div>
</xsl:template>

</xsl:stylesheet>
