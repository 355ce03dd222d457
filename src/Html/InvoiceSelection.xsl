<?xml version="1.0" encoding="utf-8"?>
<!-- Choosing open documents: a box per document (chk_n: iInvoiceInternalKey, cAmount), the amount
     chosen (cAmount_n, name: the amount; blank until ticked), the sum (lblTotal) and the buttons. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
<xsl:output method="html" encoding="utf-8"/>
<xsl:template match="/NewDataSet">
<div>
  <h3><xsl:value-of select="sRptName"/></h3>
  <p id="Area_AllOpenInvoices"><input type="checkbox" id="bAllOpenInvoices" onclick="bt_Click(this.id)"/><label for="bAllOpenInvoices">כל המסמכים הפתוחים</label></p>
  <table>
    <tr><th></th><th>מסמך</th><th>לקוח</th><th>תאריך</th><th>סכום</th><th>לתשלום</th></tr>
    <xsl:for-each select="Table">
      <tr>
        <td><input type="checkbox" id="chk_{iLineCounter}" iInvoiceInternalKey="{iInvoiceInternalKey}" cAmount="{cAmount}" onclick="bt_Click(this.id)"/></td>
        <td><xsl:value-of select="iInvoiceId"/></td>
        <td><xsl:value-of select="sClientName"/></td>
        <td><xsl:value-of select="dtValue"/></td>
        <td><xsl:value-of select="format-number(cAmount, '#,##0.00')"/></td>
        <td id="cAmount_{iLineCounter}" name="{cAmount}"><xsl:text> </xsl:text></td>
      </tr>
    </xsl:for-each>
    <tr><td colspan="5">סה"כ</td><td id="lblTotal">0.00</td></tr>
  </table>
  <input type="button" id="btOk" value="אישור" onclick="bt_Click(this.id)"/>
  <input type="button" id="btCancel" value="ביטול" onclick="bt_Click(this.id)"/>
</div>
</xsl:template>
</xsl:stylesheet>
