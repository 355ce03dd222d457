<?xml version="1.0" encoding="utf-8"?>
<!-- frmList: one row per Table row; the first column is the row's key, the others are shown. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
<xsl:output method="html" encoding="utf-8"/>
<xsl:template match="/">
<html dir="rtl">
<head><meta charset="utf-8"/><title>List</title></head>
<body>
<table id="tblList">
  <xsl:for-each select="NewDataSet/Table">
  <tr id="{*[1]}" style="cursor: hand" onclick="Row_Click(this.id)">
    <xsl:for-each select="*[position() &gt; 1]">
    <td><xsl:value-of select="."/></td>
    </xsl:for-each>
  </tr>
  </xsl:for-each>
</table>
</body>
</html>
</xsl:template>
</xsl:stylesheet>
