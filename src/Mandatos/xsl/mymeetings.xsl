<?xml version="1.0" encoding="utf-8"?>
<!-- Monatsseite der Sitzungen (mymeetings<yyyy><mm>.htm) aus dem Monats-XML von SessionNet -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes" omit-xml-declaration="yes" />

  <xsl:template match="/sessionnet">
    <html>
      <head>
        <meta http-equiv="Content-Type" content="text/html; charset=utf-8" />
        <title>Sitzungen <xsl:value-of select="header_si/cmonat/@mmmm" />&#160;<xsl:value-of select="header_si/cjahr" /></title>
        <link rel="stylesheet" type="text/css" href="css/mandatos.css" />
      </head>
      <body>
        <xsl:comment>SMCNAVIGATION</xsl:comment>
        <h1>Sitzungen <xsl:value-of select="header_si/cmonat/@mmmm" />&#160;<xsl:value-of select="header_si/cjahr" /></h1>
        <xsl:choose>
          <xsl:when test="recordset/record">
            <table class="smctablesitzungen">
              <tr><th>Datum</th><th>Zeit</th><th>Gremium</th><th>Sitzung</th><th>Lokal</th></tr>
              <xsl:apply-templates select="recordset/record" />
            </table>
          </xsl:when>
          <xsl:otherwise>
            <p class="smcnodata">Für diesen Monat liegen keine Sitzungen vor.</p>
          </xsl:otherwise>
        </xsl:choose>
      </body>
    </html>
  </xsl:template>

  <xsl:template match="record">
    <tr>
      <td><xsl:value-of select="sidat" /></td>
      <td><xsl:value-of select="situhr" /></td>
      <td><xsl:value-of select="grname" /></td>
      <xsl:choose>
        <xsl:when test="sinr/@local = '1'">
          <td><a class="smclocal" href="index_si_{sinr/@nr}.htm"><xsl:value-of select="siname" /></a></td>
          <td>lokal vorhanden</td>
        </xsl:when>
        <xsl:otherwise>
          <td><a class="smcdownload" href="sessionnet_to{sinr/@nr}.htm" title="Sitzung aus SessionNet herunterladen"><xsl:value-of select="siname" /></a></td>
          <td>herunterladen</td>
        </xsl:otherwise>
      </xsl:choose>
    </tr>
  </xsl:template>
</xsl:stylesheet>
