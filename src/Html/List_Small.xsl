<?xml version="1.0" encoding="utf-8"?>
<!-- The invoice screen's client names under the name box (divLstUserNames): columns iId (the
     client, "lst;iId" chooses it), sValue (name) and sTel1. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
<xsl:output method="html" encoding="utf-8" omit-xml-declaration="yes"/>
<xsl:template match="/">
<table id="tblLstUserNames" border="1" cellspacing="0">
<xsl:for-each select="NewDataSet/Table">
<tr id="lst;{iId}" onclick="bt_Click(this.id)" style="cursor:pointer"><td align="right"><xsl:value-of select="sValue"/></td><td align="left" dir="ltr"><xsl:value-of select="sTel1"/></td></tr>
</xsl:for-each>
</table>
</xsl:template>
</xsl:stylesheet>
