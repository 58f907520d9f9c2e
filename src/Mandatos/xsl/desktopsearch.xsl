<?xml version="1.0" encoding="utf-8"?>
<!-- Seite der Desktop-Suche (desktopsearch.htm) aus dem XML von XmlResultSet/WebXmlResultSet -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes" omit-xml-declaration="yes" />
  <xsl:param name="ImageSize" select="0" />

  <xsl:variable name="image">
    <xsl:choose>
      <xsl:when test="$ImageSize = 1">im/pdf32.gif</xsl:when>
      <xsl:otherwise>im/pdf.gif</xsl:otherwise>
    </xsl:choose>
  </xsl:variable>

  <xsl:template match="/session">
    <html>
      <head>
        <meta http-equiv="Content-Type" content="text/html; charset=utf-8" />
        <title>Desktop-Suche</title>
        <link rel="stylesheet" type="text/css" href="css/desktopsearch.css" />
      </head>
      <body>
        <form action="desktopsearch:start" method="get">
          <input type="text" name="__swords" size="40" value="{controlset/searchstring/@value}" />
          <select name="__xissort">
            <option value="0">Relevanz</option>
            <option value="1"><xsl:if test="controlset/sort/@value = 1"><xsl:attribute name="selected">selected</xsl:attribute></xsl:if>Datum</option>
          </select>
          <input type="submit" value="Suchen" />
        </form>
        <xsl:if test="controlset/searchstring/@value != ''">
          <p class="dscount"><xsl:value-of select="controlset/ResultCount/@value" /> Treffer für "<xsl:value-of select="controlset/searchstring/@value" />"</p>
        </xsl:if>
        <xsl:apply-templates select="resultset/resultitem" />
        <xsl:if test="controlset/controlitem">
          <p class="dspages">Seite:
            <xsl:for-each select="controlset/controlitem">
              <xsl:choose>
                <xsl:when test="@nr = ../ActivePage/@value"><b><xsl:value-of select="@nr" /></b></xsl:when>
                <xsl:otherwise><a href="desktopsearch:page{@nr}"><xsl:value-of select="@nr" /></a></xsl:otherwise>
              </xsl:choose>
            </xsl:for-each>
          </p>
        </xsl:if>
      </body>
    </html>
  </xsl:template>

  <xsl:template match="resultitem">
    <div class="dshit">
      <xsl:value-of select="position/@value" />.
      <xsl:choose>
        <xsl:when test="uri">
          <a href="document:{uri/@value}"><img src="{$image}" border="0" alt="" /><xsl:value-of select="title/@value" /></a>
        </xsl:when>
        <xsl:otherwise><xsl:value-of select="title/@value" /></xsl:otherwise>
      </xsl:choose>
      <xsl:if test="special"> (<xsl:value-of select="special/@value" />)</xsl:if>
      <xsl:if test="file">
        <div class="dsfile">Datei: <xsl:value-of select="file/file/@value" /></div>
      </xsl:if>
      <xsl:if test="lastchanged/@value != ''">
        <div class="dschanged">Letzte Änderung: <xsl:value-of select="lastchanged/@value" /></div>
      </xsl:if>
      <xsl:for-each select="smcdata">
        <div class="dsmeta">
          <span class="dsdoname"><xsl:value-of select="doname/@value" /></span>
          <xsl:if test="normalize-space(siname/@value) != ''"> – Sitzung: <xsl:value-of select="siname/@value" /></xsl:if>
          <xsl:if test="normalize-space(voname/@value) != ''"> – Vorlage: <xsl:value-of select="voname/@value" /></xsl:if>
        </div>
      </xsl:for-each>
      <xsl:for-each select="original">
        <div class="dsversions">Original: <a href="document:{uri/@value}"><xsl:value-of select="file/@value" /></a> (<xsl:value-of select="lastchanged/@value" />)</div>
      </xsl:for-each>
      <xsl:for-each select="versions/version">
        <div class="dsversions">Version: <a href="document:{uri/@value}"><xsl:value-of select="file/@value" /></a> (<xsl:value-of select="lastchanged/@value" />)</div>
      </xsl:for-each>
    </div>
  </xsl:template>
</xsl:stylesheet>
