"""Printout writer shared by the stand-ins for the print servers (printserver.py, jre/bin/java.exe):
a plain one-page PDF of text lines, and the XML of a printout's data."""
from xml.sax.saxutils import escape


def write_pdf(path, lines):
    text = ''.join('(%s) Tj T*\n' % l.replace('\\', '\\\\').replace('(', '\\(').replace(')', '\\)') for l in lines)
    stream = ('BT /F1 12 Tf 14 TL 50 790 Td\n%sET' % text).encode('latin-1', 'replace')
    objects = [b'<< /Type /Catalog /Pages 2 0 R >>',
               b'<< /Type /Pages /Kids [3 0 R] /Count 1 >>',
               b'<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Contents 4 0 R'
               b' /Resources << /Font << /F1 5 0 R >> >> >>',
               b'<< /Length %d >>\nstream\n%s\nendstream' % (len(stream), stream),
               b'<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>']
    out = b'%PDF-1.4\n'
    offsets = []
    for number, body in enumerate(objects, 1):
        offsets.append(len(out))
        out += b'%d 0 obj\n%s\nendobj\n' % (number, body)
    xref = len(out)
    out += b'xref\n0 %d\n0000000000 65535 f \n' % (len(objects) + 1)
    out += b''.join(b'%010d 00000 n \n' % offset for offset in offsets)
    out += b'trailer\n<< /Size %d /Root 1 0 R >>\nstartxref\n%d\n%%%%EOF\n' % (len(objects) + 1, xref)
    with open(path, 'wb') as f:
        f.write(out)


def write_xml(path, fields, stories):
    body = ''.join('  <%s>%s</%s>\n' % (k.lower(), escape(v), k.lower()) for k, v in fields)
    body += ''.join('  <story id="%s"/>\n' % escape(s) for s in stories)
    with open(path, 'w', encoding='utf-8') as f:
        f.write('<?xml version="1.0" encoding="utf-8"?>\n<printout>\n%s</printout>\n' % body)


def lines_of(fields, stories):
    return ['%s: %s' % (k, v) for k, v in fields] + ['Story: %s' % s for s in stories]
