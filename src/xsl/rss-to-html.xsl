<?xml version="1.0"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" />
  <xsl:template match="/rss/channel">
    <h1><xsl:value-of select="title" /></h1>
    <xsl:for-each select="item">
      <h2><a href="{link}"><xsl:value-of select="title" /></a></h2>
      <p><xsl:value-of select="description" /></p>
    </xsl:for-each>
  </xsl:template>
</xsl:stylesheet>
