<?xml version="1.0" encoding="utf-8"?>
<!-- The card chosen for a payment row (frmInvoice, CreditCards.ToXml): type, last digits, expiry and,
     when the card carries one, its authorisation (number, amount, date). -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
<xsl:output method="html" encoding="utf-8" omit-xml-declaration="yes"/>
<xsl:template match="/">
<xsl:for-each select="CreditCards/CreditCard">
<div class="CreditCard">
<span class="sCardType">
<xsl:choose>
<xsl:when test="iCardType = 1">ישראכרט</xsl:when>
<xsl:when test="iCardType = 2">ויזה</xsl:when>
<xsl:when test="iCardType = 3">דיינרס</xsl:when>
<xsl:when test="iCardType = 4">אמריקן אקספרס</xsl:when>
<xsl:otherwise>כרטיס</xsl:otherwise>
</xsl:choose>
</span>
<xsl:text> </xsl:text><span class="sCardNo" dir="ltr">XXXX<xsl:value-of select="sCardNo"/></span>
<xsl:text> </xsl:text><span class="sExp" dir="ltr"><xsl:value-of select="sExp"/></span>
<xsl:if test="string-length(sAouthorizationNo) &gt; 0">
<xsl:text> אישור </xsl:text><span class="sAouthorizationNo" dir="ltr"><xsl:value-of select="sAouthorizationNo"/></span>
<xsl:text> </xsl:text><span class="cAouthorization" dir="ltr"><xsl:value-of select="cAouthorization"/></span>
<xsl:text> </xsl:text><span class="dtAouthorization" dir="ltr"><xsl:value-of select="dtAouthorization"/></span>
</xsl:if>
</div>
</xsl:for-each>
</xsl:template>
</xsl:stylesheet>
