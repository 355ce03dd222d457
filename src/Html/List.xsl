<?xml version="1.0" encoding="utf-8"?>
<!-- The list picker's rows (frmList): columns iId (returned) and sValue (shown). -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
<xsl:output method="html" encoding="utf-8"/>
<xsl:template match="/">
<html dir="rtl">
<head><meta charset="utf-8"/><title>List</title></head>
<body>
<table id="tblList">
<xsl:for-each select="NewDataSet/Table">
<tr id="lst;{iId}" onclick="bt_Click(this.id)" style="cursor:pointer"><td><xsl:value-of select="sValue"/></td></tr>
</xsl:for-each>
</table>
</body>
</html>
</xsl:template>
</xsl:stylesheet>
