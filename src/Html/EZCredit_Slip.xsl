<?xml version="1.0" encoding="utf-8"?>
<!-- The slip of a cleared card (EZCredit.sSlipXml): NewDataSet/Slip with the transaction's values;
     bNarrowDisplay / iNarrowDisplayWidth (an alternate slip printer) narrow the page. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
<xsl:output method="html" encoding="utf-8"/>
<xsl:template match="/">
<html dir="rtl">
<head><meta charset="utf-8"/><title>EZCredit</title></head>
<body>
<table id="tblSlip">
<xsl:if test="NewDataSet/bNarrowDisplay = 1"><xsl:attribute name="width"><xsl:value-of select="NewDataSet/iNarrowDisplayWidth"/></xsl:attribute></xsl:if>
<xsl:for-each select="NewDataSet/Slip">
<tr><td>תאריך</td><td dir="ltr"><xsl:value-of select="dtTrans"/></td></tr>
<tr><td>מסוף</td><td dir="ltr"><xsl:value-of select="sTermId"/></td></tr>
<tr><td>פעולה</td><td dir="ltr"><xsl:value-of select="sAction"/></td></tr>
<tr><td>כרטיס</td><td><xsl:value-of select="sCardName"/></td></tr>
<tr><td>מספר</td><td dir="ltr"><xsl:value-of select="sCardNumber"/></td></tr>
<tr><td>תוקף</td><td dir="ltr"><xsl:value-of select="sExp"/></td></tr>
<tr><td>סכום</td><td dir="ltr"><xsl:value-of select="cAmount"/></td></tr>
<tr><td>תשלומים</td><td dir="ltr"><xsl:value-of select="iPayments"/> (<xsl:value-of select="cFirstPayment"/> / <xsl:value-of select="cOtherPayment"/>)</td></tr>
<tr><td>מספר אישור</td><td dir="ltr"><xsl:value-of select="sValidationNumber"/></td></tr>
</xsl:for-each>
</table>
</body>
</html>
</xsl:template>
</xsl:stylesheet>
