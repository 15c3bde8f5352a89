<?xml version="1.0" encoding="utf-8"?>
<!-- Sample style for the local print server stand-in, which only checks that the file is there. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"/>
