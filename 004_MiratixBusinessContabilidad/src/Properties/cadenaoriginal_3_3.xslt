<?xml version="1.0" encoding="UTF-8"?>
<!--
  Cadena original del CFDI 3.3 en su forma más simple: "||" + los valores de los atributos de cada nodo, en el orden
  del documento, separados por "|" y con los espacios normalizados + "||". Quedan fuera Sello, Certificado,
  xsi:schemaLocation, la Addenda y el Timbre Fiscal Digital. Una plantilla guardada por sucursal
  (PlantillaComprobante "CadenaOriginalXSLT_V3_3") la reemplaza.
-->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
                xmlns:cfdi="http://www.sat.gob.mx/cfd/3"
                xmlns:tfd="http://www.sat.gob.mx/TimbreFiscalDigital"
                xmlns:xsi="http://www.w3.org/2001/XMLSchema-instance">
  <xsl:output method="text" version="1.0" encoding="UTF-8" indent="no" />

  <xsl:template match="/">|<xsl:apply-templates select="/cfdi:Comprobante" />||</xsl:template>

  <xsl:template match="*">
    <xsl:for-each select="@*[not(local-name() = 'schemaLocation' and namespace-uri() = 'http://www.w3.org/2001/XMLSchema-instance')]">
      <xsl:if test="not(parent::cfdi:Comprobante) or (local-name() != 'Sello' and local-name() != 'Certificado')">|<xsl:value-of select="normalize-space(.)" /></xsl:if>
    </xsl:for-each>
    <xsl:apply-templates select="*" />
  </xsl:template>

  <xsl:template match="cfdi:Addenda | tfd:TimbreFiscalDigital" />
</xsl:stylesheet>
