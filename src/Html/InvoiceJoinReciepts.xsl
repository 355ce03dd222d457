<?xml version="1.0" encoding="utf-8"?>
<!-- Linking receipts and credit invoices to invoices: the open invoices (chkInvoice_n), the open
     receipts and credit invoices (chkReciept_n, one counter), each box carrying the document's
     key and amount, the print buttons (btPrintInvoice1/2/3_n: iItemId, iInvoiceInternalKey), the
     ticked sums (lblTotalInvoices, lblTotalReciepts) and the buttons. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
<xsl:output method="html" encoding="utf-8"/>
<xsl:template match="/NewDataSet">
<div>
  <h3><xsl:value-of select="sRptName"/></h3>
  <p><input type="checkbox" id="bAllOpenInvoices" onclick="bt_Click(this.id)"/><label for="bAllOpenInvoices">כל המסמכים הפתוחים</label></p>
  <h4>חשבוניות</h4>
  <table>
    <tr>
      <th><input type="checkbox" id="chkAllInvoices" onclick="bt_Click(this.id)"/></th>
      <th>מסמך</th><th>לקוח</th><th>תאריך</th><th>סכום</th><th></th>
    </tr>
    <xsl:for-each select="Invoices/Table">
      <tr>
        <td><input type="checkbox" id="chkInvoice_{iLineCounter}" iInvoiceInternalKey="{iInvoiceInternalKey}" cAmount="{cAmount}" onclick="bt_Click(this.id)"/></td>
        <td><xsl:value-of select="iInvoiceId"/></td>
        <td><xsl:value-of select="sClientName"/></td>
        <td><xsl:value-of select="dtValue"/></td>
        <td><xsl:value-of select="format-number(cAmount, '#,##0.00')"/></td>
        <td><input type="button" id="btPrintInvoice1_{iLineCounter}" iItemId="{iItemId}" iInvoiceInternalKey="{iInvoiceInternalKey}" value="הדפס" onclick="bt_Click(this.id)"/></td>
      </tr>
    </xsl:for-each>
    <tr><td colspan="4">סה"כ מסומן</td><td id="lblTotalInvoices">0.00</td><td></td></tr>
  </table>
  <h4>קבלות וחשבוניות זיכוי</h4>
  <table>
    <tr><th></th><th>מסמך</th><th>לקוח</th><th>תאריך</th><th>סכום</th><th></th></tr>
    <xsl:for-each select="Reciepts/Table">
      <tr>
        <td><input type="checkbox" id="chkReciept_{iLineCounter}" iInvoiceInternalKey="{iInvoiceInternalKey}" cAmount="{cAmount}" onclick="bt_Click(this.id)"/></td>
        <td>קבלה <xsl:value-of select="iInvoiceId"/></td>
        <td><xsl:value-of select="sClientName"/></td>
        <td><xsl:value-of select="dtValue"/></td>
        <td><xsl:value-of select="format-number(cAmount, '#,##0.00')"/></td>
        <td><input type="button" id="btPrintInvoice2_{iLineCounter}" iItemId="{iItemId}" iInvoiceInternalKey="{iInvoiceInternalKey}" value="הדפס" onclick="bt_Click(this.id)"/></td>
      </tr>
    </xsl:for-each>
    <xsl:for-each select="InvoiceCredit/Table">
      <tr>
        <td><input type="checkbox" id="chkReciept_{iLineCounter}" iInvoiceInternalKey="{iInvoiceInternalKey}" cAmount="{cAmount}" onclick="bt_Click(this.id)"/></td>
        <td>זיכוי <xsl:value-of select="iInvoiceId"/></td>
        <td><xsl:value-of select="sClientName"/></td>
        <td><xsl:value-of select="dtValue"/></td>
        <td><xsl:value-of select="format-number(cAmount, '#,##0.00')"/></td>
        <td><input type="button" id="btPrintInvoice3_{iLineCounter}" iItemId="{iItemId}" iInvoiceInternalKey="{iInvoiceInternalKey}" value="הדפס" onclick="bt_Click(this.id)"/></td>
      </tr>
    </xsl:for-each>
    <tr><td colspan="4">סה"כ מסומן</td><td id="lblTotalReciepts">0.00</td><td></td></tr>
  </table>
  <input type="button" id="btOK" value="שייך" onclick="bt_Click(this.id)"/>
  <input type="button" id="btCancel" value="ביטול" onclick="bt_Click(this.id)"/>
</div>
</xsl:template>
</xsl:stylesheet>
