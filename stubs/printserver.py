#!/usr/bin/python3
"""Stand-in for the remote print server: Debian's pyftpdlib serves FTP on 127.0.0.1:21, one home
per user (print: online; offprint: its status says offline), each with status/, incoming/ and
output/, copied from the sample data in stubs/printserver/ to /tmp/printclient-stubs/ftp. A plain
stand-in for the print daemon answers each request file in incoming/ (once its .lck is gone) in
output/: a lock, then the PDF drawn from the request, plus name.xml for PDF_AND_XML_REQUEST, then
the lock removed. A style that the system's [SYSTEM] section of iNewsSystems.txt does not name is
answered by a file that starts with 'ERROR '."""
import logging
import os
import shutil
import threading
import time

from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.handlers import FTPHandler
from pyftpdlib.servers import FTPServer

from printout import lines_of, write_pdf, write_xml

SAMPLES = os.path.join(os.path.dirname(os.path.abspath(__file__)), 'printserver')
ROOT = '/tmp/printclient-stubs/ftp'
USERS = {'print': 'secret', 'offprint': 'secret'}


def offered_styles(home, system):
    styles, section = set(), None
    with open(os.path.join(home, 'status', 'iNewsSystems.txt')) as f:
        for line in f:
            line = line.strip()
            if line.startswith('['):
                section = line[1:-1]
            elif section == system and line and not line.startswith('@'):
                styles.add(line.split()[0])
    return styles


def answer(home, request):
    with open(os.path.join(home, 'incoming', request)) as f:
        lines = f.read().split('\n')
    name, queue, style, system, filetype = lines[0], lines[1], lines[2], lines[3], lines[7]
    stories = [l for l in lines[9:] if l]
    out = os.path.join(home, 'output', name)
    open(out + '.lck', 'w').close()
    if style not in offered_styles(home, system):
        with open(out, 'w') as f:
            f.write('ERROR The style %s is not offered for the system %s.\n' % (style, system))
    else:
        fields = [('System', system), ('Queue', queue), ('Style', style)]
        write_pdf(out, lines_of(fields, stories))
        if filetype == 'PDF_AND_XML_REQUEST':
            write_xml(out + '.xml', fields, stories)
    os.remove(os.path.join(home, 'incoming', request))
    os.remove(out + '.lck')


def daemon():
    while True:
        for user in USERS:
            incoming = os.path.join(ROOT, user, 'incoming')
            for request in os.listdir(incoming):
                if not request.endswith('.lck') and not os.path.exists(os.path.join(incoming, request + '.lck')):
                    answer(os.path.join(ROOT, user), request)
        time.sleep(0.2)


if __name__ == '__main__':
    shutil.rmtree(ROOT, ignore_errors=True)
    authorizer = DummyAuthorizer()
    for user, password in USERS.items():
        shutil.copytree(os.path.join(SAMPLES, user), os.path.join(ROOT, user))
        for folder in ('incoming', 'output'):
            os.makedirs(os.path.join(ROOT, user, folder))
        authorizer.add_user(user, password, os.path.join(ROOT, user), perm='elradfmw')
    logging.basicConfig(level=logging.WARNING)
    threading.Thread(target=daemon, daemon=True).start()
    FTPHandler.authorizer = authorizer
    FTPServer(('127.0.0.1', 21), FTPHandler).serve_forever()
